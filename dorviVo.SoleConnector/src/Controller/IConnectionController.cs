/*
 * Contract for a Bluetooth LE link run through a serial dongle: resetting and configuring the
 * dongle, scanning, connecting, bonding, discovering services, subscribing to characteristics,
 * sending data and disconnecting. Most operations return a Task whose result is the matching event
 * or response type from the BLE library. Other results come back through TaskCompletionSource
 * properties that callers await, or through thread-safe queues. ParseBytes takes incoming bytes,
 * and SetCallbacks supplies the delegates that the implementer calls.
 */
using dorviVo.SoleConnector.Bluegiga.BLE.Events.ATTClient;
using dorviVo.SoleConnector.Bluegiga.BLE.Responses.Connection;
using dorviVo.SoleConnector.Bluegiga.BLE.Events.Connection;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using dorviVo.SoleConnector.Bluegiga.BLE.Events.GAP;
using dorviVo.SoleConnector.Bluegiga.BLE.Responses.GAP;
using dorviVo.SoleConnector.Bluegiga.BLE.Responses.SM;
using System;

namespace dorviVo.SoleConnector.Controller
{
    public interface IConnectionController
    {
        ushort ATT_Handlesearch_End { get; }
        /// <summary>
        /// Only the read-only completion source cannot be swapped. The settable ones let a caller
        /// install a fresh source before each operation, because a TaskCompletionSource can be
        /// completed only once.
        /// </summary>
        TaskCompletionSource<bool> BlockingCharacteristicValueCompletion { get; }
        /// <summary>
        /// With BlockingCollection, one thread can add received attribute values or scan responses
        /// while another thread takes them and blocks until an item is available.
        /// </summary>
        BlockingCollection<AttributeValueEventArgs> ChannelRxQueue { get; set; }
        TaskCompletionSource<ProcedureCompletedEventArgs> ProcedureStatusCompletion { get; set; }
        TaskCompletionSource<bool> ReadyCharacteristicValueCompletion { get; set; }
        BlockingCollection<ScanResponseEventArgs> ScanResponseQueue { get; set; }

        /// <summary>
        /// This takes an int index, while CloseHandle and DisconnectAsync take a byte connection
        /// handle.
        /// </summary>
        Task<DisconnectEventArgs> CloseConnectionAsync(int i);
        Task<DisconnectEventArgs> CloseHandle(byte handle);
        Task<StatusEventArgs> CompleteConnectionStatusTask();
        Task<ProcedureCompletedEventArgs> CompleteProcedureStatusTask();
        Task CompleteTask(Task taskToComplete);
        Task<SetScanParametersEventArgs> ConfigScanParameter();
        Task<StatusEventArgs> ConnectToTarget(byte[] address, byte addressType);
        /// <summary>
        /// The length is a byte, so one call can describe at most 255 bytes of payload.
        /// </summary>
        void DelegatedSendData(byte[] data, byte length, byte connectionHandle, ushort att_handle_TX_primary_data);
        Task<DisconnectedEventArgs> DisconnectAsync(byte connectionHandle);
        void DisposeSerialPortAdapter();
        /// <summary>
        /// These parameter names match the attribute-handle fields of GarrovanSole, so pass the
        /// handle stored for that sole's blocking or ready characteristic.
        /// </summary>
        Task<bool> GetIsBlocking(byte connection, ushort handle_RX_primary_blocking);
        Task<bool> GetIsReady(byte connection, ushort handle_RX_primary_rdy);
        Task InitDongleSettingsAsync();
        void ParseBytes(IEnumerable<byte> bytes);
        Task ResetBGDongleAsync();
        void SearchForPrimaryServiceUUID(byte connection);
        void SearchForPrimaryUUID(byte connection);
        void SetCallbacks(Action<ushort, byte[]> clientFindInformationCallback, Action<List<byte>> addToSerialQueueCallback);
        void SetCompletionsNull();
        void SetConnectionLostCallback(Action connectionLostCallback);
        void SetStopScanningCompletion(TaskCompletionSource<bool> completionSource);
        Task<DeleteBondingEventArgs> SMDeleteBonding();
        Task<DiscoverEventArgs> StartScanningForDevices();
        Task StopScanning();
        void SubscribeToRXDataUUID(byte connection, ushort handle, string tag);
        Task<EncryptStartEventArgs> TryBondToSole(byte connection);
        bool VerifySerialPort(string portName);
    }
}
