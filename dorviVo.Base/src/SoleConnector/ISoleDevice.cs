/*
 * Describes a discovered device: its identifiers, primary and secondary addresses, signal strength
 * and firmware version for each side. Firmware and secondary address can be changed through the
 * two setters, while every property has a getter only.
 */
namespace dorviVo.Base.SoleConnector
{
    using System.Collections.Generic;

    public interface ISoleDevice
    {
        string Id { get; }

        string Name { get; }

        IReadOnlyList<byte> Address { get; }

        IReadOnlyList<byte> SecondaryAddress { get; }

        byte AddressType { get; }

        double Rssi { get; }

        IReadOnlyList<int> FirmwareVersionLeft { get; }

        IReadOnlyList<int> FirmwareVersionRight { get; }

        string GetFormattedAddress();

        string GetFormattedSecondaryAddress();

        void SetFirmwareVersion((int[] firmwareLeft, int[] firmwareRight) firmwareVersion);

        void SetSecondaryMacAddress(string secondaryMacAddress);

        string ToJsonString();
    }
}
