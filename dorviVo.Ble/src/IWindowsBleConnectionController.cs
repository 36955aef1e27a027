/*
 * Declares the connection contract for a single BLE device: a connected flag, asynchronous steps
 * that each report success as a bool, a lost-connection callback, four receive subscriptions that
 * deliver raw byte arrays to handlers, and a byte-array send.
 */
namespace dorviVo.Ble
{
    using System;
    using System.Threading.Tasks;

    public interface IWindowsBleConnectionController
    {
        bool IsConnected { get; }
        /// <summary>
        /// The optional ID defaults to the empty string.
        /// </summary>
        void CloseConnections(string keepAliveId = "");
        void SetConnectionLostCallback(Action connectionLostCallback);
        Task<bool> ConnectToDevice(string deviceId);
        Task<bool> SearchForPrimaryService();
        Task<bool> SearchForPrimaryServiceCharacteristics();
        Task<bool> PairWithDevice();
        Task<bool> GetIsBlocking();
        bool IsAlreadyPaired { get; }
        Task<bool> GetIsReady();
        Task<bool> SubscribeToRXDataAccelUUID(Action<byte[]> handleRxAccelData);
        Task<bool> SubscribeToRXDataPressureUUID(Action<byte[]> handleRxPressureData);
        Task<bool> SubscribeToRXDataSyncUUID(Action<byte[]> handleRxSyncData);
        Task<bool> SubscribeToRXDataUUID(Action<byte[]> handleRxMsgData);
        Task<bool> DelegatedSendData(byte[] data);
    }
}
