using dorviVo.Base.SoleConnector;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace dorviVo.Ble
{
    /// <summary>
    /// Class for handling the Ble Sole device information and interface access.
    /// </summary>
    public class BleSoleDevice : ISoleDevice
    {
        /// <summary>
        /// Sole device structure for information handling.
        /// </summary>
        struct MySoleDeviceStruct
        {
            /// <summary>
            /// Sole device identifier address to be used as name, preferably the id.
            /// </summary>
            public string Id;
            
            /// <summary>
            /// Sole device name.
            /// </summary>
            public string Name;
            
            /// <summary>
            /// Sole device address.
            /// </summary>
            public byte[] Address;

            /// <summary>
            /// Sole device address type (not implemented in the device code and interface as of now. Value should be BluetoothAddressType).
            /// </summary>
            public byte AddressType;

            /// <summary>
            /// Sole device rssi value.
            /// </summary>
            public double Rssi;

            /// <summary>
            /// Sole device left firmware version, array with 3 elements.
            /// </summary>
            public int[] FirmwareVersionLeft;

            /// <summary>
            /// Sole device right firmware version array with 3 elemnts.
            /// </summary>
            public int[] FirmwareVersionRight;

            /// <summary>
            /// A secondary address, used for the MAC access.
            /// </summary>
            public byte[] SecondaryAddress;
        }

        /// <summary>
        /// Struct with the device values.
        /// </summary>
        private MySoleDeviceStruct mData;

        /// <summary>
        /// Constructor for the json string.
        /// </summary>
        private BleSoleDevice(MySoleDeviceStruct data)
        {
            mData = data;
        }

        /// <summary>
        /// Public constructor for the sole device instances.
        /// </summary>
        /// <param name="name">device name</param>
        /// <param name="address">device 6 byte address</param>
        /// <param name="addressType">device address type</param>
        /// <param name="rssi">device rssi value</param>
        public BleSoleDevice(String name, IList<byte> address, byte addressType, double rssi)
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

        /// <summary>
        /// Public constructor for the sole device instances.
        /// </summary>
        /// <param name="id">Sole device identifier address to be used as name, preferably the id.</param>
        /// <param name="name">Sole device name.</param>
        /// <param name="address">Sole device address.</param>
        /// <param name="addressType">Sole device address type (not implemented in the device code and interface as of now. Value should be BluetoothAddressType).</param>
        /// <param name="rssi">Sole device rssi value.</param>
        public BleSoleDevice(String id, String name, IList<byte> address, byte addressType, double rssi)
        {
            mData = new MySoleDeviceStruct
            {
                Id = id,
                Name = name,
                Address = address.ToArray(),
                AddressType = addressType,
                Rssi = rssi,
                FirmwareVersionLeft = null,
                FirmwareVersionRight = null,
                SecondaryAddress = new byte[6]
            };
        }

        /// <summary>
        /// Public constructor for the sole device instances.
        /// </summary>
        /// <param name="name">device name</param>
        /// <param name="address">device 6 byte address</param>
        /// <param name="rssi">device rssi value</param>
        public BleSoleDevice(byte[] name, List<byte> address, byte addressType, double rssi)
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

        /// <summary>
        /// Device id, optional.
        /// </summary>
        public string Id => mData.Id;

        /// <summary>
        /// Device name if detected.
        /// </summary>
        public string Name => mData.Name;

        /// <summary>
        /// Device address as a readonly list of bytes.
        /// </summary>
        public IReadOnlyList<byte> Address => mData.Address;

        /// <summary>
        /// Secondary device address as a readonly list of bytes.
        /// </summary>
        public IReadOnlyList<byte> SecondaryAddress => mData.SecondaryAddress;

        /// <summary>
        /// Device address type from detection.
        /// </summary>
        public byte AddressType => mData.AddressType;

        /// <summary>
        /// Device radio strenght indication if detected to work out location.
        /// </summary>
        public double Rssi => mData.Rssi;

        /// <summary>
        /// Firmware version from the mMeasurement process.
        /// </summary>
        public IReadOnlyList<int> FirmwareVersionLeft => mData.FirmwareVersionLeft;

        /// <summary>
        /// Firmware version from the Measurement process.
        /// </summary>
        public IReadOnlyList<int> FirmwareVersionRight => mData.FirmwareVersionRight;

        /// <summary>
        /// Convert address to string.
        /// </summary>
        /// <returns>String representation of the address.</returns>
        public string GetFormattedAddress()
        {
            return string.Join(":", mData.Address.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Convert secondary address to string.
        /// </summary>
        /// <returns>String representation of the address.</returns>
        public string GetFormattedSecondaryAddress()
        {
            return string.Join(":", mData.SecondaryAddress.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Set the module version (Left and Right)
        /// </summary>
        /// <param name="firmwareVersion">the version</param>
        public void SetFirmwareVersion((int[],int[]) firmwareVersion)
        {
            mData.FirmwareVersionLeft = firmwareVersion.Item1;
            mData.FirmwareVersionRight = firmwareVersion.Item2;
        }

        /// <summary>
        /// Set the secondary address based on the mac address string.
        /// </summary>
        /// <param name="secondaryMacAddress">Mac address string.</param>
        public void SetSecondaryMacAddress(string secondaryMacAddress)
        {
            byte[] address = new byte[6];
            if (secondaryMacAddress.Length == 12)
            {
                for (int i = 0; i < 6; i++)
                {
                    address[i] = Convert.ToByte(secondaryMacAddress.Substring(i * 2, 2), 16);
                }
            }

            mData.SecondaryAddress = address;
        }

        #region Json

        /// <summary>
        /// Create a Ble Sole device from a description as a json string.
        /// </summary>
        /// <param name="json">Optional json string.</param>
        /// <returns></returns>
        public static BleSoleDevice FromJsonString(string json)
        {
            return new BleSoleDevice(Newtonsoft.Json.JsonConvert.DeserializeObject<MySoleDeviceStruct>(json));
        }

        /// <summary>
        /// Serialize me as a description.
        /// </summary>
        /// <returns>Serialized string.</returns>
        public string ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(mData);
        }
        #endregion
    }
}
