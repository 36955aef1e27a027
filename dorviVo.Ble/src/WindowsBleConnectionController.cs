/*
 * Manages a single Windows Bluetooth LE device. It connects by device id, finds the primary GATT
 * service and its characteristics, pairs, reads status flags, sends outgoing bytes, and routes
 * incoming notifications to caller-supplied callbacks. Calls must come in order: ConnectToDevice,
 * then SearchForPrimaryService, then SearchForPrimaryServiceCharacteristics, before any read,
 * subscribe or send, because each step depends on the field the previous one filled and most
 * methods throw otherwise. The connection-lost and notification callbacks live in static fields,
 * so every instance shares them. CloseConnections releases the device and clears that shared
 * state.
 */
using dorviVo.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace dorviVo.Ble
{
    public class WindowsBleConnectionController : IWindowsBleConnectionController
    {
        readonly ILogger mLogger;

        public WindowsBleConnectionController(ILogger logger)
        {
            mLogger = logger;
        }

        /// <summary>
        /// Static, so it is shared across instances. It is invoked when the device reports
        /// Disconnected and is cleared by CloseConnections.
        /// </summary>
        static Action mConnectionLostCallback;

        /// <summary>
        /// The device, service and characteristic list are each filled once by their setup method
        /// and reused until CloseConnections sets them to null.
        /// </summary>
        BluetoothLEDevice mBleDevice;
        GattDeviceService mPrimaryService;
        IReadOnlyList<GattCharacteristic> mCharacteristics;
        
        /// <summary>
        /// These are static because the static DataCharateristic_ValueChanged must reach them. It
        /// picks one of them by subscription type.
        /// </summary>
        static Action<byte[]> mHandleRxMsgData;
        static Action<byte[]> mHandleRxPressureData;
        static Action<byte[]> mHandleRxAccelData;
        static Action<byte[]> mHandleRxGyroData;
        static Action<byte[]> mHandleRxMagnData;
        static Action<byte[]> mHandleRxSyncData;

        public bool IsConnected => mBleDevice != null && mBleDevice.ConnectionStatus == BluetoothConnectionStatus.Connected;
        /// <summary>
        /// Set only when PairAsync actually runs. If the OS already reports the device as paired,
        /// PairWithDevice returns early and leaves this value unchanged.
        /// </summary>
        public bool IsAlreadyPaired { get; private set; }

        public void SetConnectionLostCallback(Action connectionLostCallback) => mConnectionLostCallback = connectionLostCallback;

        /// <summary>
        /// The device is torn down unless its DeviceId equals keepAliveDeviceId. With the default
        /// empty string, any connected device is closed. With the current device's id, nothing
        /// happens beyond the log line.
        /// </summary>
        public async void CloseConnections(string keepAliveDeviceId = "")
        {
            var device = mBleDevice == null ? "No device connected" : mBleDevice.DeviceId;
            var keepAlive = string.IsNullOrEmpty(keepAliveDeviceId) ? string.Empty : $", keep device id: {keepAliveDeviceId}";
            var header = $"[Closing Connections] {device}{keepAlive}";
            mLogger.Log(header, LogTag.BLE);

            if (mBleDevice != null && mBleDevice.DeviceId != keepAliveDeviceId)
            {
                // The device and service are copied to locals and every field is cleared before
                // the await. Code that runs during the unpair then sees no device and no
                // callbacks, while disposal still uses the locals.
                var bleDevice = mBleDevice;
                var primaryService = mPrimaryService;
                mBleDevice = null;
                mPrimaryService = null;
                mConnectionLostCallback = null;
                mCharacteristics = null;
                mHandleRxMsgData = null;
                mHandleRxPressureData = null;
                mHandleRxAccelData = null;
                mHandleRxGyroData = null;
                mHandleRxMagnData = null;
                mHandleRxSyncData = null;
                // The status handler is detached before unpairing, so the disconnect that
                // unpairing may cause does not reach this class.
                bleDevice.ConnectionStatusChanged -= BluetoothLeDevice_ConnectionStatusChanged;
                try
                {
                    // A failed unpair is only logged as a warning, and disposal below still runs.
                    var unpair = await bleDevice.DeviceInformation.Pairing.UnpairAsync();
                    mLogger.Log($"Unpairing result: {unpair.Status}", LogTag.BLE);
                }
                catch (Exception ex)
                {
                    mLogger.Log($"Unpairing failed: {ex.Message}", LogTag.BLE, LogLevel.Warning);
                }
                primaryService?.Dispose();
                bleDevice.Dispose();
            }
        }

        public async Task<bool> ConnectToDevice(string deviceId)
        {
            // FromIdAsync yields null for an id it cannot resolve, and this method then returns
            // false.
            mBleDevice = await BluetoothLEDevice.FromIdAsync(deviceId);
            if (mBleDevice == null) return false;
            mBleDevice.ConnectionStatusChanged += BluetoothLeDevice_ConnectionStatusChanged;

            // The device object can exist while not yet connected, so this may return false even
            // though the status handler is already attached.
            return IsConnected;
        }

        void BluetoothLeDevice_ConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            var status = sender.ConnectionStatus;

            // Every status change is logged at Error level, not only disconnects.
            mLogger.Log($"Connection Status Changed {sender.Name}: {status}", LogTag.BLE, LogLevel.Error);

            if (status == BluetoothConnectionStatus.Disconnected)
            {
                mLogger.Log("Invoking Connection Lost Callback", LogTag.BLE, LogLevel.Error);
                mConnectionLostCallback?.Invoke();
            }
        }

        #region Service and Characteristics


        /// <summary>
        /// Requires ConnectToDevice. A service found earlier is returned as true without querying
        /// again. A non-success GATT status leaves the field null, so the method returns false.
        /// </summary>
        public async Task<bool> SearchForPrimaryService()
        {
            if (mBleDevice == null)
            {
                throw new Exception("Can't search for a service when not connected to a device");
            }

            if (mPrimaryService != null)
            {
                return true;
            }
            
            var result = await mBleDevice.GetGattServicesAsync();
            
            if (result.Status == GattCommunicationStatus.Success)
            {
                var services = result.Services;
                // The first service whose UUID matches the primary UUID is kept. If none matches,
                // the field stays null.
                mPrimaryService = services.FirstOrDefault(s => s.Uuid == WindowsBleConstants.Garrovan_Primary_UUID_GUID);
            }

            return mPrimaryService != null;
        }

        /// <summary>
        /// This method will look for all available characteristics that are registered with our service
        /// Register any new characteristics to the Characteristic guids always gotten within
        /// WindowsBleConstants, which can be referenced in other classes.
        /// </summary>
        public async Task<bool> SearchForPrimaryServiceCharacteristics()
        {
            if (mPrimaryService == null)
            {
                throw new Exception("Can't search for characteristics when there is no service");
            }

            if (mCharacteristics != null)
            {
                return true;
            }

            // The list is cached only on success. After a failure the next call queries the
            // service again.
            var results = await mPrimaryService.GetCharacteristicsAsync();

            if (results.Status == GattCommunicationStatus.Success)
            {
                // GetGattCharacteristic searches this stored list by UUID for every read,
                // subscribe and send.
                mCharacteristics = results.Characteristics;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The first byte decides the flag: any nonzero value means true. A failed read returns
        /// null and so gives false, while a missing characteristic throws from ReadCharacteristic.
        /// </summary>
        public async Task<bool> GetIsBlocking()
        {
            var data = await ReadCharacteristic(WindowsBleConstants.Guid_UUID_Rx_Primary_Blocking);
            if (data == null) return false;
            return data[0] != 0x00;
        }
        
        public async Task<bool> PairWithDevice()
        {
            if (mBleDevice == null)
            {
                throw new Exception("No device to pair with");
            }

            if (mBleDevice.DeviceInformation.Pairing.IsPaired)
            {
                return true;
            }

            var customPairing = mBleDevice.DeviceInformation.Pairing.Custom;
            // The handler is attached only for the duration of PairAsync and removed right after
            // it completes.
            customPairing.PairingRequested += PairingRequestedHandler;
            // Pairing asks only for confirmation but requires encryption and authentication.
            // PairingRequestedHandler accepts the confirmation automatically.
            var result = await customPairing.PairAsync(DevicePairingKinds.ConfirmOnly, DevicePairingProtectionLevel.EncryptionAndAuthentication);
            customPairing.PairingRequested -= PairingRequestedHandler;

            mLogger.Log($"Pairing result: {result.Status}", LogTag.BLE);
            IsAlreadyPaired = result.Status == DevicePairingResultStatus.AlreadyPaired;

            // Paired and AlreadyPaired both count as success. Every other status gives false.
            return result.Status == DevicePairingResultStatus.Paired || result.Status == DevicePairingResultStatus.AlreadyPaired;
        }

        /// <summary>
        /// Only confirm-only requests are accepted. Any other pairing kind throws inside the event
        /// handler.
        /// </summary>
        static void PairingRequestedHandler(object sender, DevicePairingRequestedEventArgs args)
        {
            if (args.PairingKind == DevicePairingKinds.ConfirmOnly)
            {
                args.Accept();
            }
            else
            {
                throw new Exception($"Unexpected pairing type: {args.PairingKind}");
            }
        }

        /// <summary>
        /// Same rule as GetIsBlocking: a nonzero first byte means ready, and a failed read means
        /// not ready.
        /// </summary>
        public async Task<bool> GetIsReady()
        {
            var data = await ReadCharacteristic(WindowsBleConstants.Guid_UUID_Rx_Primary_Ready);
            if (data == null) return false;
            return data[0] != 0x00;
        }
        
        /// <summary>
        /// Throws if the characteristic was not discovered. Otherwise it returns the value's bytes
        /// on success. On any failure it logs a warning and returns null, whether PairAsync threw
        /// or returned a bad status.
        /// </summary>
        async Task<byte[]> ReadCharacteristic(Guid characteristicGuid)
        {
            var characteristic = GetGattCharacteristic(characteristicGuid);
            if (characteristic == null)
            {
                throw new Exception("Can't read characteristic if there isn't one");
            }

            GattReadResult result = null;
            string error = null;
            try
            {
                result = await characteristic.ReadValueAsync();
            }
            catch (Exception ex)
            {
                // The exception is kept as text instead of rethrown, so callers only ever see null
                // for a failed read.
                error = ex.ToString();
            }
            
            if (result != null && result.Status == GattCommunicationStatus.Success)
            {
                var reader = DataReader.FromBuffer(result.Value);
                // The array is sized from UnconsumedBufferLength, so the whole returned buffer is
                // copied.
                var input = new byte[reader.UnconsumedBufferLength];
                reader.ReadBytes(input);

                return input;
            }

            // A non-null result means no exception occurred, so this message replaces nothing. For
            // a protocol error the text becomes, for example, "Protocol Communication error:
            // ProtocolError: " followed by the helper's description of the error code.
            if (result != null)
            {
                error = $"Protocol Communication error: {result.Status}: ";
            }

            if (result != null && result.Status == GattCommunicationStatus.ProtocolError)
            {
                error += GattProtocolErrorHelper.ToString(result.ProtocolError);
            }

            mLogger.Log($"Error in reading value from characteristic: {error}", LogTag.BLE, LogLevel.Warning);
            return null;
        }

        #endregion

        #region Rx Data

        /// <summary>
        /// The handler is stored before notifications are enabled, so the first notification
        /// already finds it. It remains stored even if enabling fails. The other subscribe methods
        /// follow the same pattern.
        /// </summary>
        public async Task<bool> SubscribeToRXDataUUID(Action<byte[]> interpretMsgData)
        {
            var dataCharacteristic = GetGattCharacteristic(WindowsBleConstants.Guid_UUID_Rx_Primary);
            if (dataCharacteristic == null) { throw new Exception("No primary data characteristic"); }

            mHandleRxMsgData = interpretMsgData; 
            return await SubscribeToCharacteristicNotifications(dataCharacteristic, WindowsBleConstants.RxSubscribtionType.Data) == GattCommunicationStatus.Success;
        }

        public async Task<bool> SubscribeToRXDataPressureUUID(Action<byte[]> handleRxPressureData)
        {
            var dataCharacteristic = GetGattCharacteristic(WindowsBleConstants.Guid_UUID_Rx_Primary_Pressure);
            if (dataCharacteristic == null) { throw new Exception("No pressure data characteristic"); }

            mHandleRxPressureData = handleRxPressureData; 
            return await SubscribeToCharacteristicNotifications(dataCharacteristic, WindowsBleConstants.RxSubscribtionType.Pressure) == GattCommunicationStatus.Success;
        }

        public async Task<bool> SubscribeToRXDataAccelUUID(Action<byte[]> handleRxAccelData)
        {
            var dataCharacteristic = GetGattCharacteristic(WindowsBleConstants.Guid_UUID_Rx_Primary_Accel);
            if (dataCharacteristic == null) { throw new Exception("No acceleration data characteristic"); }

            mHandleRxAccelData = handleRxAccelData; 
            return await SubscribeToCharacteristicNotifications(dataCharacteristic, WindowsBleConstants.RxSubscribtionType.Acceleration) == GattCommunicationStatus.Success;
        }

        public async Task<bool> SubscribeToRXDataSyncUUID(Action<byte[]> handleRxSyncData)
        {
            var dataCharacteristic = GetGattCharacteristic(WindowsBleConstants.Guid_UUID_Rx_Primary_Sync);
            if (dataCharacteristic == null) { throw new Exception("No sync data characteristic"); }
        
            mHandleRxSyncData = handleRxSyncData; 
            return await SubscribeToCharacteristicNotifications(dataCharacteristic, WindowsBleConstants.RxSubscribtionType.Sync) == GattCommunicationStatus.Success;
        }

        #endregion

        #region Tx Data

        /// <summary>
        /// A missing Tx characteristic yields false instead of throwing. GetGattCharacteristic
        /// still throws if discovery has not run.
        /// </summary>
        public async Task<bool> DelegatedSendData(byte[] data)
        {
            var outgoingCharacteristic = GetGattCharacteristic(WindowsBleConstants.Guid_UUID_Tx_Primary);
            if (outgoingCharacteristic == null)
            {
                return false;
            }

            // AsBuffer wraps the array as a WinRT buffer for the write. Only a Success status
            // counts as sent.
            return await outgoingCharacteristic.WriteValueAsync(data.AsBuffer()) == GattCommunicationStatus.Success;
        }

        #endregion

        #region Low Level Communications

        /// <summary>
        /// Throws if characteristic discovery has not run. Returns null when no characteristic has
        /// this UUID.
        /// </summary>
        GattCharacteristic GetGattCharacteristic(Guid Uuid)
        {
            if (mCharacteristics == null)
            {
                throw new Exception("Can't read characteristic if there aren't any");
            }

            return mCharacteristics.FirstOrDefault(c => c.Uuid == Uuid);
        }

        async Task<GattCommunicationStatus> SubscribeToCharacteristicNotifications(GattCharacteristic characteristic, WindowsBleConstants.RxSubscribtionType type)
        {
            // Writing Notify to the client configuration descriptor makes the device push value
            // changes.
            var result = await characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);

            if (result == GattCommunicationStatus.Success)
            {
                // The lambda captures the subscription type, so one static method can route all
                // characteristics. Each successful call adds another handler to this
                // characteristic.
                characteristic.ValueChanged += (s, a) => DataCharateristic_ValueChanged(s, a, type);
            }

            return result;
        }

        static void DataCharateristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args, WindowsBleConstants.RxSubscribtionType type)
        {
            // The notification buffer is copied to a new array before it is passed to the handler.
            var data = args.CharacteristicValue.ToArray();
            
            // The type chooses the static handler. If that handler is null, or the type is not
            // listed, the data is dropped.
            switch (type)
            {
                case WindowsBleConstants.RxSubscribtionType.Data:         mHandleRxMsgData?.Invoke(data);      break;
                case WindowsBleConstants.RxSubscribtionType.Pressure:     mHandleRxPressureData?.Invoke(data);   break;
                case WindowsBleConstants.RxSubscribtionType.Acceleration: mHandleRxAccelData?.Invoke(data);      break;
                case WindowsBleConstants.RxSubscribtionType.Gyroscope:    mHandleRxGyroData?.Invoke(data);     break;
                case WindowsBleConstants.RxSubscribtionType.Magnetometer: mHandleRxMagnData?.Invoke(data);     break;
                case WindowsBleConstants.RxSubscribtionType.Sync:         mHandleRxSyncData?.Invoke(data);     break;
                default:                                                                break;
            }

        }

        #endregion
    }
}
