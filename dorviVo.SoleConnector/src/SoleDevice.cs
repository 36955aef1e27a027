/*
 * Holds one sole device's scan data in a single private struct and exposes it through read-only
 * properties: name, address bytes, address type, signal strength, per-side firmware versions and a
 * secondary address. Both public constructors fill the struct from scan data. They leave firmware
 * null and the secondary address as six zero bytes until SetFirmwareVersion and
 * SetSecondaryMacAddress fill them in. The struct round-trips through Newtonsoft JSON:
 * ToJsonString serializes it and FromJsonString rebuilds a device through the private constructor.
 */
using Newtonsoft.Json;
using dorviVo.Base.SoleConnector;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace dorviVo.SoleConnector
{
    public class SoleDevice : ISoleDevice
    {
        /// <summary>
        /// Newtonsoft serializes these public fields under their own names, so renaming a field
        /// changes the JSON format and stops older JSON from filling it.
        /// </summary>
        struct MySoleDeviceStruct
        {
            public string Name;
            public byte[] Address;
            public byte AddressType;
            public double Rssi;
            public int[] FirmwareVersionLeft;
            public int[] FirmwareVersionRight;
            public byte[] SecondaryAddress;
        }

        private MySoleDeviceStruct mData;

        public string Name => mData.Name;
        public IReadOnlyList<byte> Address => mData.Address;
        public IReadOnlyList<byte> SecondaryAddress => mData.SecondaryAddress;

        public byte AddressType => mData.AddressType;
        public double Rssi => mData.Rssi;
        public IReadOnlyList<int> FirmwareVersionLeft => mData.FirmwareVersionLeft;
        public IReadOnlyList<int> FirmwareVersionRight => mData.FirmwareVersionRight;

        public string GetFormattedAddress()
        {
            // Each byte becomes two uppercase hex digits joined by colons, e.g. {0x0A, 0xFF} gives
            // "0A:FF"; an empty address gives an empty string.
            return string.Join(":", mData.Address.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
        }

        public string GetFormattedSecondaryAddress()
        {
            return string.Join(":", mData.SecondaryAddress.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
        }

        public void SetFirmwareVersion((int[] left, int[] right) firmwareVersion)
        {
            mData.FirmwareVersionLeft = firmwareVersion.left;
            mData.FirmwareVersionRight = firmwareVersion.right;
        }

        public void SetSecondaryMacAddress(string secondaryMacAddress)
        {
            var macBytes = new byte[6];
            // Any string that is not exactly 12 characters leaves all six bytes zero, so the
            // secondary address is reset to zeros rather than keeping its previous value.
            if (secondaryMacAddress.Length == 12)
            {
                for (int i = 0; i < 6; i++)
                {
                    // Each character pair is parsed as base 16, e.g. "A1B2C3D4E5F6" gives 0xA1,
                    // 0xB2 and so on; a non-hex pair makes Convert.ToByte throw before mData is
                    // touched.
                    macBytes[i] = Convert.ToByte(secondaryMacAddress.Substring(i * 2, 2), 16);
                }
            }
            mData.SecondaryAddress = macBytes;
        }

        private SoleDevice(MySoleDeviceStruct data)
        {
            mData = data;
        }

        public SoleDevice(string name, IList<byte> address, byte addressType, double rssi)
        {
            mData = new MySoleDeviceStruct
            {
                Name = name,
                Address = address.ToArray(),
                AddressType = addressType,
                Rssi = rssi,
                FirmwareVersionLeft = null,
                FirmwareVersionRight = null,
                SecondaryAddress = new byte[6]
            };
        }

        public SoleDevice(byte[] name, List<byte> address, byte addressType, double rssi)
        {
            mData = new MySoleDeviceStruct
            {
                Name = Encoding.ASCII.GetString(name),
                Address = address.ToArray(),
                AddressType = addressType,
                Rssi = rssi,
                FirmwareVersionLeft = null,
                FirmwareVersionRight = null,
                SecondaryAddress = new byte[6]
            };
        }

        public static SoleDevice FromJsonString(string json)
        {
            // Fields missing from the JSON keep their defaults, i.e. null arrays and zero numbers.
            return new SoleDevice(JsonConvert.DeserializeObject<MySoleDeviceStruct>(json));
        }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(mData);
        }
    }
}
