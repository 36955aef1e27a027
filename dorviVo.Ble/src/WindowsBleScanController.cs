/*
 * Watches for unpaired Bluetooth LE association endpoints with a Windows DeviceWatcher. Each added
 * device whose name begins with "S1R" is reported as a BleSoleDevice through the discovery
 * callback, and each removed device ID goes to the removal callback. SetupScan must run before
 * StartScan or StopScan, because it creates the watcher both use. StopScan clears both callbacks,
 * so later events are dropped until SetupScan runs again.
 */
namespace dorviVo.Ble
{
    using global::Windows.Devices.Bluetooth;
    using global::Windows.Devices.Enumeration;
    using dorviVo.Base.SoleConnector;
    using System;
    using System.Globalization;
    using System.Linq;

    public class WindowsBleScanController : IWindowsBleScanController
    {
        private Action<ISoleDevice> mSoleDiscoveredCallback;
        private Action<string> mSoleRemovedCallback;
        private DeviceWatcher mDeviceWatcher;

        public void SetupScan(Action<ISoleDevice> soleDiscoveredCallback, Action<string> soleRemovedCallback)
        {
            this.mSoleDiscoveredCallback = soleDiscoveredCallback;
            this.mSoleRemovedCallback = soleRemovedCallback;
            // Both requested properties are added to each device's Properties, and
            // HandleFoundDevice reads the address from there.
            var requestedProperties = new String[] { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected" };
            this.mDeviceWatcher = DeviceInformation.CreateWatcher(BluetoothLEDevice.GetDeviceSelectorFromPairingState(pairingState: false),
                                                            requestedProperties,
                                                            DeviceInformationKind.AssociationEndpoint);
            this.mDeviceWatcher.Added += this.DeviceWatcher_Added;
            this.mDeviceWatcher.Updated += this.DeviceWatcher_Updated;
            this.mDeviceWatcher.Removed += this.DeviceWatcher_Removed;
        }

        public void StartScan()
        {
            this.mDeviceWatcher.Start();
        }

        public void StopScan()
        {
            this.mDeviceWatcher.Stop();
            this.mSoleRemovedCallback = null;
            this.mSoleDiscoveredCallback = null;
        }

        private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            // This ID is the same one given to BleSoleDevice on discovery, so a removal can be
            // matched to an earlier find.
            this.mSoleRemovedCallback?.Invoke(args.Id);
        }

        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
        }

        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            this.HandleFoundDevice(args);
        }
        
        private void HandleFoundDevice(DeviceInformation e)
        {
            var id = e.Id;
            var name = e.Name;
            if(name.StartsWith("S1R")) 
            {
                var addressHex = e.Properties["System.Devices.Aep.DeviceAddress"].ToString();
                // Splits the colon-separated hex address into bytes, so "a1:0f" gives [0xA1,
                // 0x0F]; any non-hex part makes Byte.Parse throw.
                var addessBytes = addressHex.Split(':').Select(x => Byte.Parse(x, NumberStyles.HexNumber)).ToList();

                var device = new BleSoleDevice(id, name, addessBytes, 0, 0);
                this.mSoleDiscoveredCallback?.Invoke(device);
            }
        }
    }
}
