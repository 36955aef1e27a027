/*
 * Drives a BGLib-based BLE dongle over a serial adapter: each public command method builds a BGLib
 * command, stores a fresh TaskCompletionSource in a field, sends the bytes, and awaits that
 * source. The BGLib events and responses subscribed in the constructor complete those sources, so
 * incoming bytes must reach ParseBytes for any await to finish. Bytes from the adapter go to the
 * serial-queue callback set by SetCallbacks, and ParseBytes is where bytes enter the parser. The
 * disconnect source set by ConnectToTarget is raced against the other sources, so a link drop ends
 * a pending step with an exception. Because each command overwrites its field, one command of each
 * kind should be in flight at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.Base;
using dorviVo.Base.Utils;
using dorviVo.SoleConnector.Adapter;
using dorviVo.SoleConnector.Bluegiga;
using dorviVo.SoleConnector.Bluegiga.BLE.Events.ATTClient;
using dorviVo.SoleConnector.Bluegiga.BLE.Events.Connection;
using dorviVo.SoleConnector.Bluegiga.BLE.Events.GAP;
using dorviVo.SoleConnector.Bluegiga.BLE.Events.SM;
using dorviVo.SoleConnector.Bluegiga.BLE.Responses.ATTClient;
using dorviVo.SoleConnector.Bluegiga.BLE.Responses.Connection;
using dorviVo.SoleConnector.Bluegiga.BLE.Responses.GAP;
using dorviVo.SoleConnector.Bluegiga.BLE.Responses.SM;
using dorviVo.SoleConnector.Utils;

namespace dorviVo.SoleConnector.Controller
{
    public class ConnectionController : IConnectionController
    {
        /// <summary>
        /// Single parser and command builder; all event handlers hang off this instance, so it
        /// lives as long as the controller.
        /// </summary>
        private readonly BGLib mBglib = new BGLib();
        private readonly ILogger mLogger;
        /// <summary>
        /// Null until VerifySerialPort creates it; SendBGCommand drops commands while it is null.
        /// </summary>
        private IAdapter mSerialPortAdapter;
        private string mPortName;
        /// <summary>
        /// This class never sets a result on this source; it is handed out through the
        /// BlockingCharacteristicValueCompletion property so the holder can complete it with the
        /// read value.
        /// </summary>
        private TaskCompletionSource<bool> mBlockingCharacteristicValueCompletion;

        private TaskCompletionSource<StatusEventArgs> mConnectionStatusCompletion;
        private TaskCompletionSource<DisconnectedEventArgs> mDisconnectedCompletion;
        private TaskCompletionSource<DisconnectEventArgs> mDisconnectResponseCompletion;
        private TaskCompletionSource<SetBondableModeEventArgs> mSetBondableModeCompletion;
        private TaskCompletionSource<EncryptStartEventArgs> mSMEncryptStartCompletion;
        private TaskCompletionSource<DeleteBondingEventArgs> mSmDeleteBondingCompletion;
        private TaskCompletionSource<SetScanParametersEventArgs> mSetScanParamsCompletion;
        private TaskCompletionSource<DiscoverEventArgs> mDiscoverStartingCompletion;
        private TaskCompletionSource<bool> mStopScanningCompletion;
        /// <summary>
        /// Handle range of the service whose UUID matches Garrovan_Primary_UUID, filled by
        /// ATTClientGroupFoundEvent and used by SearchForPrimaryUUID; it keeps its old value
        /// (initially 0) if no group matches.
        /// </summary>
        private ushort mATT_Handlesearch_Start;
        private ushort mATT_Handlesearch_End;
        private Action<ushort, byte[]> mClientFindInformationCallback;
        private Action<List<byte>> mAddToSerialQueueCallback;
        private Action mConnectionLostCallback;

        /// <summary>
        /// Wires every BGLib event and response to a handler once; handlers use TrySetResult so a
        /// duplicate or late message after a source is already completed is ignored instead of
        /// throwing.
        /// </summary>
        public ConnectionController(ILogger logger)
        {
            mLogger = logger;
            mBglib.BLEEventGAPScanResponse += GAPScanResponseEvent;
            mBglib.BLEEventConnectionStatus += ConnectionStatusEvent;
            mBglib.BLEEventATTClientGroupFound += ATTClientGroupFoundEvent;
            mBglib.BLEEventATTClientFindInformationFound += ATTClientFindInformationFoundEvent;
            mBglib.BLEEventATTClientProcedureCompleted += ATTClientProcedureCompletedEvent;
            mBglib.BLEEventATTClientAttributeValue += ATTClientAttributeValueEvent;
            mBglib.BLEEventSMBondStatus += BLEEventSMBondStatus;
            mBglib.BLEEventSMBondingFail += BLEEventSMBondingFail;
            mBglib.BLEEventConnectionDisconnected += BLEEventConnectionDisconnected;
            mBglib.BLEResponseATTClientWriteCommand += BLEResponseATTClientAttributeWrite;
            mBglib.BLEResponseSMGetBonds += BLEResponseSMGetBonds;
            mBglib.BLEResponseSMEncryptStart += BLEResponseSMEncryptStart;
            mBglib.BLEResponseGAPEndProcedure += BLEResponseGAPEndProcedure;
            mBglib.BLEResponseConnectionDisconnect += BLEResponseConnectionDisconnect;
            mBglib.BLEResponseSMSetBondableMode += BLEResponseSMSetBondableMode;
            mBglib.BLEResponseSMDeleteBonding += BLEResponseSmDeleteBonding;
            mBglib.BLEResponseGAPSetScanParameters += BLEResponseGAPSetScanParameters;
            mBglib.BLEResponseGAPDiscover += BLEResponseGAPDiscover;
        }
        

        public ushort ATT_Handlesearch_End
        {
            get { return mATT_Handlesearch_End; }
        }
        public BlockingCollection<AttributeValueEventArgs> ChannelRxQueue { get; set; }

        /// <summary>
        /// Creates the adapter of the dongle for a port name; the program makes a <see cref="SerialPortAdapter"/>.
        /// </summary>
        public Func<string, IAdapter> AdapterFactory { get; set; } = portName => new SerialPortAdapter(
            portName, BLEConstants.SERIALPORT_BAUDRATE, BLEConstants.SERIALPORT_DATABITS, Parity.None, StopBits.One, TimeSpan.FromMilliseconds(10));

        public BlockingCollection<ScanResponseEventArgs> ScanResponseQueue { get; set; }

        public TaskCompletionSource<ProcedureCompletedEventArgs> ProcedureStatusCompletion { get; set; }

        public TaskCompletionSource<bool> ReadyCharacteristicValueCompletion { get; set; }

        /// <summary>
        /// Feeds the bytes one at a time to BGLib's parser; completed packets raise the events
        /// subscribed in the constructor on the calling thread.
        /// </summary>
        public void ParseBytes(IEnumerable<byte> bytes)
        {
            foreach (var b in bytes) mBglib.Parse(b);
        }

        /// <summary>
        /// Returns true only when an adapter for this same port already exists; otherwise it
        /// creates one and returns false. For example, with an adapter open on COM3, calling with
        /// COM4 disposes it, waits 500 ms, builds a COM4 adapter through AdapterFactory and returns
        /// false. A second call with COM4 then returns true.
        /// </summary>
        public bool VerifySerialPort(string portName)
        {
            if (mSerialPortAdapter != null && mPortName != portName)
            {
                mSerialPortAdapter?.Dispose();
                mSerialPortAdapter = null;
                // Synchronous wait that blocks the caller, giving the old port time to close
                // before a new adapter opens.
                Task.Delay(500).Wait();
            }

            if (mSerialPortAdapter == null)
            { 
                mSerialPortAdapter = AdapterFactory(portName);
                mPortName = portName;
                // Only the newly created adapter gets this subscription, so incoming data flows to
                // the serial-queue callback from the first byte.
                mSerialPortAdapter.DataReceived += OnSerialPortAdapterDataReceived;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both callbacks are read on event threads and may be null, in which case those events are
        /// only logged or dropped.
        /// </summary>
        public void SetCallbacks(Action<ushort, byte[]> clientFindInformationCallback, Action<List<byte>> addToSerialQueueCallback)
        {
            mClientFindInformationCallback = clientFindInformationCallback;
            mAddToSerialQueueCallback = addToSerialQueueCallback;
        }

        public void SetConnectionLostCallback(Action connectionLostCallback)
        {
            mConnectionLostCallback = connectionLostCallback;
        }

        public async Task<SetScanParametersEventArgs> ConfigScanParameter()
        {
            // The source is created before sending so a response parsed quickly cannot arrive
            // while the field still holds an older source.
            mSetScanParamsCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<SetScanParametersEventArgs>("SetScanParams");
            var cmd = mBglib.BLECommandGAPSetScanParameters(BLEConstants.SCAN_INTERVAL, BLEConstants.SCAN_WINDOW, BLEConstants.SCAN_NO_ACTIVE);
            mLogger.Log("bleSendCommand: StartScanningAsync -> BLECommandGAPSetScanParameters", LogTag.CONNECTION);
            SendBGCommand(cmd);
            return await mSetScanParamsCompletion.Task.ConfigureAwait(false);
        }

        public async Task<DiscoverEventArgs> StartScanningForDevices()
        {
            mDiscoverStartingCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<DiscoverEventArgs>("DiscoverStarting");
            var cmd = mBglib.BLECommandGAPDiscover(BLEConstants.SCAN_DISCOVER_MODE);
            SendBGCommand(cmd);
            return await mDiscoverStartingCompletion.Task.ConfigureAwait(false);
        }

        public void DisposeSerialPortAdapter()
        {
            mSerialPortAdapter?.Dispose();
            mSerialPortAdapter = null;
        }

        /// <summary>
        /// The int is cast to byte, so only its low 8 bits select the connection; 256 becomes
        /// handle 0.
        /// </summary>
        public async Task<DisconnectEventArgs> CloseConnectionAsync(int i)
        {
            var cmd = mBglib.BLECommandConnectionDisconnect((byte)i);
            mDisconnectResponseCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<DisconnectEventArgs>(BLEConstants.DIRECT_RESPONSE_TIMEOUT_MS, "DisconnectResponse");
            SendBGCommand(cmd);
            return await mDisconnectResponseCompletion.Task.ConfigureAwait(false);
        }

        public async Task<DisconnectEventArgs> CloseHandle(byte handle)
        {
            mDisconnectResponseCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<DisconnectEventArgs>(BLEConstants.DIRECT_RESPONSE_TIMEOUT_MS, "DisconnectResponse");
            SendBGCommand(mBglib.BLECommandConnectionDisconnect(handle));
            return await mDisconnectResponseCompletion.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// Sends set-bondable with the bondable-enable flag and waits for the dongle's response,
        /// failing through the timeout source if none comes.
        /// </summary>
        public async Task InitDongleSettingsAsync()
        {
            mLogger.Log("bleSendCommand: ResetBGDongle -> BLECommandSMSetBondableMode", LogTag.CONNECTION);
            var cmdSetBondableMode = mBglib.BLECommandSMSetBondableMode(BLEConstants.DEVICE_BONDABLE_ENABLE);
            mSetBondableModeCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<SetBondableModeEventArgs>(BLEConstants.DIRECT_RESPONSE_TIMEOUT_MS, "SetBondableMode");
            SendBGCommand(cmdSetBondableMode);
            await mSetBondableModeCompletion.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// A system reset drops the serial link, so the adapter is rebuilt on the same port until a
        /// command can be sent again. The deadline is checked before each 500 ms pause, so at most
        /// about 15 s of retries run before TimeoutException. Any exception from disposing,
        /// reopening or sending counts as a failed attempt and loops.
        /// </summary>
        public async Task ResetBGDongleAsync()
        {
            var cmdSystemReset = mBglib.BLECommandSystemReset(0);
            mLogger.Log("bleSendCommand: ResetBGDongle -> BLECommandSystemReset", LogTag.CONNECTION);
            // Sent without waiting because the dongle restarts and will not answer the reset.
            SendBGCommand(cmdSystemReset, false);
            // We have to wait until BLE dongle is up and running again
            var deadline = DateTime.Now.AddMilliseconds(15000);
            bool success;
            do
            {
                if (DateTime.Now > deadline)
                    throw new TimeoutException();
                await Task.Delay(500);
                try
                {
                    var portName = mPortName;
                    // With the adapter set to null, VerifySerialPort always builds a fresh adapter
                    // for the saved port name.
                    mSerialPortAdapter.Dispose();
                    mSerialPortAdapter = null;
                    VerifySerialPort(portName);
                    var cmdSetBondableMode = mBglib.BLECommandSMSetBondableMode(BLEConstants.DEVICE_BONDABLE_ENABLE);
                    mLogger.Log("bleSendCommand: ResetBGDongle -> BLECommandSMSetBondableMode", LogTag.CONNECTION);
                    SendBGCommand(cmdSetBondableMode, false); // Don't wait for response, because response may be missed
                    // Short pause so the set-bondable command is written before the method reports
                    // success.
                    await Task.Delay(100);
                    success = true;
                }
                catch
                {
                    success = false;
                }
            } while (!success);
        }

        public async Task StopScanning()
        {
            // Completed by BLEResponseGAPEndProcedure with true when the end-procedure result is
            // 0, false otherwise.
            mStopScanningCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<bool>("StopScanning");
            var cmd = mBglib.BLECommandGAPEndProcedure();
            mLogger.Log("bleSendCommand: StopScanningAsync -> BLECommandGAPEndProcedure", LogTag.CONNECTION);
            SendBGCommand(cmd);
            await mStopScanningCompletion.Task;
        }

        /// <summary>
        /// Lets a caller install its own source so it can observe the end-procedure response
        /// without going through StopScanning.
        /// </summary>
        public void SetStopScanningCompletion(TaskCompletionSource<bool> completionSource)
        {
            mStopScanningCompletion = completionSource;
        }

        /// <summary>
        /// Clears the sources used by the Complete* helpers; those helpers must not be called again
        /// until ConnectToTarget and a Search or Subscribe method have recreated them.
        /// </summary>
        public void SetCompletionsNull()
        {
            mDisconnectedCompletion = null;
            mConnectionStatusCompletion = null;
            ProcedureStatusCompletion = null;
        }

        /// <summary>
        /// Starts a direct connect and returns the first connection status event. It must run
        /// before the Complete* helpers, since it creates the disconnect source they all race
        /// against.
        /// </summary>
        public async Task<StatusEventArgs> ConnectToTarget(byte[] address, byte addressType)
        {
            // RunContinuationsAsynchronously keeps awaiting code from running inline inside the
            // BGLib event handler that sets the result.
            mDisconnectedCompletion = new TaskCompletionSource<DisconnectedEventArgs>(
                TaskCreationOptions.RunContinuationsAsynchronously);

            var cmd = mBglib.BLECommandGAPConnectDirect(address, addressType, BLEConstants.CONNECT_INTERVAL_MIN, BLEConstants.CONNECT_INTERVAL_MAX, 200, BLEConstants.CONNECT_LATENCY);
            mConnectionStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<StatusEventArgs>("ConnectionStatus");

            mLogger.Log("bleSendCommand: ConnectAsync -> Connect to target", LogTag.CONNECTION);
            SendBGCommand(cmd);
            try
            {
                return await mConnectionStatusCompletion.Task.ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                mStopScanningCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<bool>("StopScanning");
                SendBGCommand(mBglib.BLECommandGAPEndProcedure());
                await mStopScanningCompletion.Task.ConfigureAwait(false);
                throw;
            }
        }
        /// <summary>
        /// Reads groups of the service UUID over the configured handle range; each GroupFoundEvent
        /// may record the handle range, and the procedure-completed event ends the step. Await
        /// CompleteProcedureStatusTask before SearchForPrimaryUUID so the range is set.
        /// </summary>
        public void SearchForPrimaryServiceUUID(byte connection)
        {
            var cmd = mBglib.BLECommandATTClientReadByGroupType(connection, BLEConstants.CONNECTION_READ_GRP_START, BLEConstants.CONNECTION_READ_GRP_END, GarrovanConfig.BLE_Service_UUID);
            ProcedureStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ProcedureCompletedEventArgs>("ProcedureStatus_ReadByGroupType");
            mLogger.Log("bleSendCommand: ConnectAsync -> Search for Garrovan primary service UUID", LogTag.CONNECTION);
            SendBGCommand(cmd);
        }

        /// <summary>
        /// Uses the handle range saved by ATTClientGroupFoundEvent; each found descriptor is passed
        /// to the client-find-information callback with its handle and UUID.
        /// </summary>
        public void SearchForPrimaryUUID(byte connection)
        {
            var cmd = mBglib.BLECommandATTClientFindInformation(connection, mATT_Handlesearch_Start, mATT_Handlesearch_End);
            ProcedureStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ProcedureCompletedEventArgs>("ProcedureStatus_FindInformation");
            mLogger.Log("bleSendCommand: ConnectAsync -> Search for Garrovan primary UUID", LogTag.CONNECTION);
            SendBGCommand(cmd);
        }

        /// <summary>
        /// Races the current procedure source against the disconnect source. Awaiting the winner
        /// rethrows its fault, such as a timeout. If the disconnect wins, its reason is logged and
        /// a generic exception is thrown; otherwise the procedure-completed event is returned.
        /// </summary>
        public async Task<ProcedureCompletedEventArgs> CompleteProcedureStatusTask()
        {
            var completedTask = await Task.WhenAny(
                ProcedureStatusCompletion.Task, mDisconnectedCompletion.Task).ConfigureAwait(false);
            await completedTask.ConfigureAwait(false);
            if (completedTask == mDisconnectedCompletion.Task)
            {
                LogError("Disconnect event during connect", mDisconnectedCompletion.Task.Result.reason);
                throw new Exception("Disconnect event during connect");
            }

            return await ProcedureStatusCompletion.Task;
        }

        /// <summary>
        /// Same race as CompleteProcedureStatusTask but for the connection status source; after
        /// TryBondToSole a bonding failure completes that source with null, so callers can receive
        /// null here.
        /// </summary>
        public async Task<StatusEventArgs> CompleteConnectionStatusTask()
        {
            var completedTask = await Task.WhenAny(
                mConnectionStatusCompletion.Task, mDisconnectedCompletion.Task).ConfigureAwait(false);
            await completedTask.ConfigureAwait(false);
            if (completedTask == mDisconnectedCompletion.Task)
            {
                LogError("Disconnect event during connect", mDisconnectedCompletion.Task.Result.reason);
                throw new Exception("Disconnect event during connect");
            }

            return await mConnectionStatusCompletion.Task;
        }

        /// <summary>
        /// Throws if the link drops before the given task finishes; the task's result is not
        /// returned, so callers await it again afterward.
        /// </summary>
        public async Task CompleteTask(Task taskToComplete)
        {
            var completedTask = await Task.WhenAny(
                taskToComplete, mDisconnectedCompletion.Task).ConfigureAwait(false);
            await completedTask.ConfigureAwait(false);
            if (completedTask == mDisconnectedCompletion.Task)
            {
                LogError("Disconnect event during connect", mDisconnectedCompletion.Task.Result.reason);
                throw new Exception("Disconnect event during connect");
            }
        }

        /// <summary>
        /// Reads the characteristic at the given handle; the read value arrives through
        /// ATTClientAttributeValueEvent into ChannelRxQueue, and the boolean comes from whoever
        /// completes BlockingCharacteristicValueCompletion.
        /// </summary>
        public async Task<bool> GetIsBlocking(byte connection, ushort handle_RX_primary_blocking)
        {
            mBlockingCharacteristicValueCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<bool>("BlockingCharacteristicValue");
            var cmd = mBglib.BLECommandATTClientReadByHandle(connection, handle_RX_primary_blocking);
            SendBGCommand(cmd);
            await CompleteTask(mBlockingCharacteristicValueCompletion.Task);
            return await mBlockingCharacteristicValueCompletion.Task;
        }

        public TaskCompletionSource<bool> BlockingCharacteristicValueCompletion
        {
            get
            {
                return mBlockingCharacteristicValueCompletion;
            }
        }

        /// <summary>
        /// Starts encryption on the connection and returns the dongle's direct response. It also
        /// replaces the connection status source, so a later status event, or null from
        /// BLEEventSMBondingFail, can be awaited with CompleteConnectionStatusTask.
        /// </summary>
        public async Task<EncryptStartEventArgs> TryBondToSole(byte connection)
        {
            var cmd = mBglib.BLECommandSMEncryptStart(connection, 1);
            mSMEncryptStartCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<EncryptStartEventArgs>("SMEncryptStart");
            mConnectionStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<StatusEventArgs>("ConnectionStatus");

            mLogger.Log("bleSendCommand: ConnectAsync -> BLECommandSMEncryptStart", LogTag.CONNECTION);
            SendBGCommand(cmd);

            await CompleteTask(mSMEncryptStartCompletion.Task);
            return await mSMEncryptStartCompletion.Task;
        }
        public async Task<DeleteBondingEventArgs> SMDeleteBonding()
        {
            //Delete all Bondings
            var cmd = mBglib.BLECommandSMDeleteBonding(0xFF);
            mSmDeleteBondingCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<DeleteBondingEventArgs>("SmDeleteBonding");

            mLogger.Log("bleSendCommand: ConnectAsync -> BLECommandSMDeleteBonding", LogTag.CONNECTION);
            SendBGCommand(cmd);

            // Wrapped in CompleteTask so a disconnect during deletion surfaces as an exception
            // instead of waiting for the timeout.
            await CompleteTask(mSmDeleteBondingCompletion.Task);
            return await mSmDeleteBondingCompletion.Task;
        }

        /// <summary>
        /// Same pattern as GetIsBlocking; this class only creates
        /// ReadyCharacteristicValueCompletion and never sets its result.
        /// </summary>
        public async Task<bool> GetIsReady(byte connection, ushort handle_RX_primary_rdy)
        {
            ReadyCharacteristicValueCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<bool>("ReadyCharacteristicValue");
            var cmd = mBglib.BLECommandATTClientReadByHandle(connection, handle_RX_primary_rdy);
            SendBGCommand(cmd);
            await CompleteTask(ReadyCharacteristicValueCompletion.Task);
            return await ReadyCharacteristicValueCompletion.Task;
        }

        /// <summary>
        /// Writes the notify-enable value to the handle; the tag names the timeout source, and
        /// completion comes through ProcedureStatusCompletion when the write procedure ends.
        /// </summary>
        public void SubscribeToRXDataUUID(byte connection, ushort handle, string tag)
        {
            var cmd = mBglib.BLECommandATTClientAttributeWrite(connection, handle, GarrovanConfig.Notify_enable);
            ProcedureStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ProcedureCompletedEventArgs>(tag);
            mLogger.Log("bleSendCommand: ConnectAsync -> Subscribe to RX UUID " + tag, LogTag.CONNECTION);
            SendBGCommand(cmd);
        }
        /// <summary>
        /// Clears the connection-lost callback first so the disconnected event caused by this
        /// deliberate disconnect does not report a lost connection. The disconnect source is
        /// replaced with a timeout source and its event args are returned.
        /// </summary>
        public async Task<DisconnectedEventArgs> DisconnectAsync(byte connectionHandle)
        {
            mConnectionLostCallback = null;
            var cmd = mBglib.BLECommandConnectionDisconnect(connectionHandle);
            mDisconnectedCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<DisconnectedEventArgs>("Disconnected");
            mLogger.Log(Thread.CurrentThread.Name + " bleSendCommand: DisconnectAsync -> BLECommandConnectionDisconnect", LogTag.CONNECTION);
            SendBGCommand(cmd);
            return await mDisconnectedCompletion.Task;
        }
        /// <summary>
        /// Sends the first `length` bytes of data as an attribute write, not waiting on any
        /// completion source; with 20 bytes and length 5 only 5 are sent, and a length above
        /// data.Length sends all of data.
        /// </summary>
        public void DelegatedSendData(byte[] data, byte length, byte connectionHandle, ushort att_handle_TX_primary_data)
        {
            mLogger.Log("Queue SendData: " + BitConverter.ToString(data ?? Array.Empty<byte>()) + " / Len: " + length, LogTag.CONNECTION, LogLevel.DEBUG);
            var cmd = mBglib.BLECommandATTClientAttributeWrite(connectionHandle, att_handle_TX_primary_data, data.Take(length).ToArray());
            SendBGCommand(cmd);
        }

        #region Event Handler

        private void GAPScanResponseEvent(object sender, ScanResponseEventArgs e)
        {
            mLogger.Log(
                $"ble_evt_gap_scan_response: rssi={e.rssi}, packet_type={e.packet_type}, sender=[ {ByteArrayToHexString(e.sender)}], address_type={e.address_type}, bond={e.bond}, data=[ {ByteArrayToHexString(e.data)}]",
                LogTag.EVENTS);
            try
            {
                // Exceptions from the queue, such as one already marked complete for adding, are
                // swallowed so a parser event never throws back into BGLib; a false return from
                // TryAdd is also ignored.
                ScanResponseQueue?.TryAdd(e);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes bytes in reverse order, each as two lowercase hex digits and a space; {0x01,
        /// 0xAB} becomes "ab 01 ". The array must not be null.
        /// </summary>
        private static string ByteArrayToHexString(byte[] ba)
        {
            var hex = new StringBuilder(ba.Length * 2);
            for (var i = ba.Length - 1; i >= 0; i--)
                hex.AppendFormat("{0:x2} ", ba[i]);
            return hex.ToString();
        }

        private void ConnectionStatusEvent(object sender, StatusEventArgs e)
        {
            mLogger.Log(
                $"ble_evt_connection_status: connection={e.connection}, flags={e.flags}, address=[ {ByteArrayToHexString(e.address)}], address_type={e.address_type}, conn_interval={e.conn_interval}, timeout={e.timeout}, latency={e.latency}, bonding={e.bonding}",
                LogTag.EVENTS);
            // With no pending source (null) the status is only logged.
            mConnectionStatusCompletion?.TrySetResult(e);
        }

        private void ATTClientGroupFoundEvent(object sender, GroupFoundEventArgs e)
        {
            mLogger.Log(
                $"ble_evt_attclient_group_found: connection={e.connection}, start={e.start}, end={e.end}, uuid=[ {ByteArrayToHexString(e.uuid)}]",
                LogTag.EVENTS);

            // Only the group matching the primary UUID updates the range, so other services found
            // during the same read leave it unchanged.
            if (e.uuid.SequenceEqual(GarrovanConfig.Garrovan_Primary_UUID))
            {
                mATT_Handlesearch_Start = e.start;
                mATT_Handlesearch_End = e.end;
            }
        }

        private void ATTClientFindInformationFoundEvent(object sender, FindInformationFoundEventArgs e)
        {
            mLogger.Log(
                $"ble_evt_attclient_find_information_found: connection={e.connection}, chrhandle={e.chrhandle}, uuid=[ {ByteArrayToHexString(e.uuid)}]",
                LogTag.EVENTS);
            mClientFindInformationCallback?.Invoke(e.chrhandle, e.uuid);
        }

        private void ATTClientProcedureCompletedEvent(object sender, ProcedureCompletedEventArgs e)
        {
            mLogger.Log($"ble_evt_attclient_procedure_completed: connection={e.connection}, result=0x0{e.result.ToString("X")}, chrhandle={e.chrhandle}", LogTag.EVENTS);
            ProcedureStatusCompletion?.TrySetResult(e);
        }

        /// <summary>
        /// Received values are queued for a consumer rather than handled here, keeping the parser
        /// thread free; failures to queue only produce a warning.
        /// </summary>
        private void ATTClientAttributeValueEvent(object sender, AttributeValueEventArgs e)
        {
            try
            {
                ChannelRxQueue?.TryAdd(e);
            }
            catch
            {
                mLogger.Log("WARNING: Could not add data to mChannelRxQueue.", LogTag.EVENTS, LogLevel.WARN);
            }
        }

        private void BLEEventSMBondStatus(object sender, BondStatusEventArgs e)
        {
            mLogger.Log($"ble_evt_sm_bond_status: bond={e.bond}, keysize={e.keysize}, mitm={e.mitm}, keys={e.keys}", LogTag.EVENTS);
        }

        private void BLEEventSMBondingFail(object sender, BondingFailEventArgs e)
        {
            mLogger.Log($"ble_evt_sm_bonding_fail handle={e.handle}, result=0x0{e.result.ToString("X")}", LogTag.EVENTS);
            // Completes the status source with null, not an exception, so a failed bond reaches
            // callers as a null status.
            mConnectionStatusCompletion?.TrySetResult(null);
        }

        /// <summary>
        /// Completes any pending disconnect source, which makes the Complete* helpers throw, then
        /// reports the loss unless DisconnectAsync cleared the callback.
        /// </summary>
        private void BLEEventConnectionDisconnected(object sender, DisconnectedEventArgs e)
        {
            mLogger.Log(
                $"ble_evt_connection_disconnected connection={e.connection}, reason=0x{e.reason.ToString("X")}: {ErrorCodeToStringHelper.GetString(e.reason)}",
                LogTag.EVENTS);

            mDisconnectedCompletion?.TrySetResult(e);
            mConnectionLostCallback?.Invoke();
        }

        private void BLEResponseATTClientAttributeWrite(object sender, WriteCommandEventArgs e)
        {
            mLogger.Log($"ble_evt_attclient_attribute_write: connection={e.connection}, result=0x0{e.result.ToString("X")}", LogTag.EVENTS);
        }

        private void BLEResponseSMGetBonds(object sender, GetBondsEventArgs e)
        {
            mLogger.Log($"ble_rsp_sm_get_bonds: num of currently bonded devices={e.bonds}", LogTag.EVENTS);
        }

        private void BLEResponseSMEncryptStart(object sender, EncryptStartEventArgs e)
        {
            mLogger.Log($"ble_rsp_sm_encrypt_start: handle={e.handle}, result=0x0{e.result.ToString("X")}", LogTag.EVENTS);
            mSMEncryptStartCompletion?.TrySetResult(e);
        }

        private void BLEResponseGAPEndProcedure(object sender, EndProcedureEventArgs e)
        {
            mLogger.Log($"ble_rsp_gap_end_procedure: result={e.result}", LogTag.EVENTS);
            // Result 0 means the procedure ended; any other code completes the stop source with
            // false rather than faulting it.
            if (e.result == 0)
                mStopScanningCompletion?.TrySetResult(true);
            else mStopScanningCompletion?.TrySetResult(false);
        }

        private void BLEResponseConnectionDisconnect(object sender, DisconnectEventArgs e)
        {
            mDisconnectResponseCompletion?.TrySetResult(e);
        }

        private void BLEResponseSMSetBondableMode(object sender, SetBondableModeEventArgs e)
        {
            mSetBondableModeCompletion?.TrySetResult(e);
        }

        private void BLEResponseSmDeleteBonding(object sender, DeleteBondingEventArgs e)
        {
            mSmDeleteBondingCompletion?.TrySetResult(e);
        }

        private void BLEResponseGAPSetScanParameters(object sender, SetScanParametersEventArgs e)
        {
            mSetScanParamsCompletion?.TrySetResult(e);
        }

        private void BLEResponseGAPDiscover(object sender, DiscoverEventArgs e)
        {
            mDiscoverStartingCompletion?.TrySetResult(e);
        }

        #endregion

        /// <summary>
        /// Default send waits for the dongle's response inside BGLib.SendCommand.
        /// </summary>
        private void SendBGCommand(byte[] cmd)
        {
            SendBGCommand(cmd, true);
        }

        private void SendBGCommand(byte[] cmd, bool doWaitForResponse)
        {
            var bytes = BitConverter.ToString(cmd);
            mLogger.Log("#### => Sending Bytes: " + bytes, LogTag.EVENTS, LogLevel.VERBOSE);
            // A null adapter means the port was disposed or never opened; the command is dropped
            // without an exception, so any source created for it receives no response.
            if(mSerialPortAdapter == null)
            {
                mLogger.Log("SerialPortAdapter has become null unexpectedly. Prevent execution of SendCommand. cmd: "+bytes, LogTag.ERROR, LogLevel.INFO);
                return;
            }
            try
            {
                // Only SerialPortOpeningException is caught; other exceptions reach the caller,
                // which ResetBGDongleAsync relies on to retry.
                mBglib.SendCommand(mSerialPortAdapter, cmd, doWaitForResponse);
            }
            catch (SerialPortOpeningException e)
            {
                mLogger.Log("ERROR: Communication with bluetooth dongle failed!", LogTag.EVENTS, LogLevel.INFO);
                SimpleIoc.Default.GetInstance<ILogger>()?.Log(e.ToString(), LogTag.EXCEPTIONS, LogLevel.DEBUG);
                // Notifies the shared ExceptionObservable from the IoC container so the failure is
                // reported beyond this class.
                SimpleIoc.Default.GetInstance<ExceptionObservable>().Notify(e);
            }
        }
        /// <summary>
        /// Prefixes the message with the caller's file name and line, filled in by the compiler
        /// attributes, and appends the text for the error code.
        /// </summary>
        private void LogError(string msg, ushort err, [CallerFilePath] string file = "", [CallerLineNumber] int lineNumber = 0)
        {
            mLogger.Log(Path.GetFileName(file) + ":" + lineNumber + ": " + msg + ": " + ErrorCodeToStringHelper.GetString(err), LogTag.CONNECTION, LogLevel.INFO);
        }

        private void OnSerialPortAdapterDataReceived(object sender, AdapterDataEventArgs e)
        {
            // Copies the received bytes into a new list before handing them to the serial-queue
            // callback.
            mAddToSerialQueueCallback?.Invoke(e.Data.ToList());
        }
    }
}
