/*
 * Connects the app to a sole device through a single worker thread that runs a state machine over
 * a queue of commands. Public async methods build a command, queue it with AddCommand and await
 * its CompletionTask, which the worker finishes. For each command the worker first handles common
 * commands itself in HandleCommandsGlobally, then passes unhandled ones to the current state's
 * OnRun, then applies any transition requested through SetNewState. Every write to the queue takes
 * a lock on it and checks IsAddingCompleted, so nothing is added after ShutDownAsync closes it.
 * Scanning, the device list, saved-device settings and change events for connection, device and
 * status sit beside the state machine.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Models.SoleCommands;
using dorviVo.App.Properties;
using dorviVo.App.Utils;
using dorviVo.App.Utils.Events;
using dorviVo.Base;
using dorviVo.Base.SoleConnector;
using dorviVo.SoleConnector;
using dorviVo.App.Models.SoleFSM;
using dorviVo.App.Utils.StateManager;

using dorviVo.Base.Utils;
using System.Linq;
using System.Globalization;

namespace dorviVo.App.Models
{
    /// <summary>
    /// The pivot model class that holds the connection to the sole and the connection state
    /// which is relevant for the whole app
    /// </summary>
    public sealed class SoleModel : BaseModel, ISoleFSM, IQueueStatusProvider, IDisposable
    {
        /// <summary>
        /// While true, DisplayedConnectionState reports NotAvailable whatever the internal
        /// connection state is.
        /// </summary>
        private bool mIsSetupActive;

        private ILogger mLogger;

        /// <summary>
        /// The only consumer of mCommandQueue; after the constructor, all OnRun, OnExit and OnEntry
        /// calls on states run on this thread.
        /// </summary>
        private Thread mFSMThread;

        /// <summary>
        /// Current state object; it is replaced only by SwitchState, apart from the initial
        /// DisconnectedState set in the constructor.
        /// </summary>
        private BaseState mFSMState;

        /// <summary>
        /// Producers lock this queue and check IsAddingCompleted before Add, because
        /// BlockingCollection.Add throws InvalidOperationException once CompleteAdding has been
        /// called.
        /// </summary>
        private BlockingCollection<ISoleFSMCommand> mCommandQueue;

        /// <summary>
        /// Pending transition target set by SetNewState; null means no transition is pending, and
        /// SwitchState clears it once it has applied it.
        /// </summary>
        private Type mFSMNewState;

        /// <summary>
        /// Command passed to the next state's OnEntry; it carries over across transitions unless
        /// SetNewState is called with DiscardOld or SetNew.
        /// </summary>
        private ISoleFSMCommand mCurrentCommand;

        #region Properties

        public ISoleConnector SoleConnector
        {
            get;
            set;
        }

        public ISoleConnection SoleConnection
        {
            get;
            set;
        }

        /// <summary>
        /// Reports the queue length for diagnostics; after Dispose the field is null, so the
        /// reported count is null.
        /// </summary>
        IEnumerable<KeyValuePair<string, int?>> IQueueStatusProvider.GetQueueLengths()
        {
            yield return new KeyValuePair<string, int?>($"{nameof(SoleModel)}.{nameof(mCommandQueue)}", mCommandQueue?.Count);
        }

        private bool mIsScanning;
        public bool IsScanning
        {
            get => mIsScanning;
            // The event fires only on a real change, so setting the same value twice raises it
            // once.
            private set
            {
                if (mIsScanning == value)
                {
                    return;
                }

                mIsScanning = value;
                IsScanningEvent.Invoke();
            }
        }
        /// <summary>
        /// Created on first access; the delegate it receives reads the backing field, so it returns
        /// the current scanning flag whenever it is called.
        /// </summary>
        private InitialFireEvent<bool> mIsScanningEvent;
        public InitialFireEvent<bool> IsScanningEvent =>
            mIsScanningEvent = mIsScanningEvent ??
                new InitialFireEvent<bool>(() => mIsScanning);

        private ISoleDevice mSoleDevice;

        public ISoleDevice SoleDevice
        {
            get => mSoleDevice;
            set
            {
                if (mSoleDevice== value)
                {
                    return;
                }

                mSoleDevice = value;
                SoleDeviceEvent.Invoke();
            }
        }

        private InitialFireEvent<ISoleDevice> mSoleDeviceEvent;
        public InitialFireEvent<ISoleDevice> SoleDeviceEvent =>
            mSoleDeviceEvent = mSoleDeviceEvent ??
                new InitialFireEvent<ISoleDevice>(() => mSoleDevice);

        /// <summary>
        /// Backing field for InternalConnectionState; it starts as Disconnected to match the
        /// DisconnectedState the constructor enters.
        /// </summary>
        private SoleConnectionState SoleConnectionState = SoleConnectionState.Disconnected;

        private InitialFireEvent<SoleConnectionState> SoleConnectionStateEvent;
        /// <summary>
        /// Its delegate reads DisplayedConnectionState rather than the internal value, so
        /// subscribers see NotAvailable while setup is active.
        /// </summary>
        public InitialFireEvent<SoleConnectionState> ConnectionStateEvent =>
            SoleConnectionStateEvent = SoleConnectionStateEvent ??
                new InitialFireEvent<SoleConnectionState>(() => DisplayedConnectionState);

		/// <summary>
		/// Example: with IsSetupActive true and the internal state Connected, the result is
		/// NotAvailable; with setup off it is Connected.
		/// </summary>
		public SoleConnectionState DisplayedConnectionState => IsSetupActive ? SoleConnectionState.NotAvailable : SoleConnectionState;

		public SoleConnectionState InternalConnectionState
        {
            get => SoleConnectionState;
            set
            {
                if (SoleConnectionState == value)
                {
                    return;
                }

                string oldState = Enum.GetName(typeof(SoleConnectionState), SoleConnectionState);
                string newState = Enum.GetName(typeof(SoleConnectionState), value);
                // Both enum names are logged before the field changes, so the log line shows the
                // old and the new state.
                mLogger?.Log($"$$$$ Connection changed from {oldState} to {newState}", LogTag.FILE|LogTag.CONSOLE);

                // The field is written before the event fires, so handlers that read
                // DisplayedConnectionState see the new value.
                SoleConnectionState = value;
                ConnectionStateEvent.Invoke();
            }
        }

        private ISoleDeviceStatus mSoleDeviceStatus;

        public ISoleDeviceStatus SoleDeviceStatus
        {
            get => mSoleDeviceStatus;
            set
            {
                if (mSoleDeviceStatus == value)
                {
                    return;
                }

                mSoleDeviceStatus = value;
                SoleDeviceStatusEvent.Invoke();
            }
        }

        private InitialFireEvent<ISoleDeviceStatus> mSoleDeviceStatusEvent;
        public InitialFireEvent<ISoleDeviceStatus> SoleDeviceStatusEvent =>
            mSoleDeviceStatusEvent = mSoleDeviceStatusEvent ??
                new InitialFireEvent<ISoleDeviceStatus>(() => mSoleDeviceStatus);

        public bool IsSetupActive
        {
            get => mIsSetupActive;
            set
            {
                if (mIsSetupActive == value)
                {
                    return;
                }

                mIsSetupActive = value;
                // Raises the connection event and not a setup event, because the displayed
                // connection state depends on this flag.
                ConnectionStateEvent.Invoke();
            }
        }

        /// <summary>
        /// True if connection is established or connecting
        /// </summary>
        public bool IsConnectionActive => InternalConnectionState != SoleConnectionState.Disconnected;

        /// <summary>
        /// All devices that were found during the last scanning process
        /// </summary>
        public SmartObservableCollection<ISoleDevice> Devices { get; } =
            new SmartObservableCollection<ISoleDevice>();

        #endregion Properties


        #region FSM Related

        /// <summary>
        /// Raised from OnIdleStateEntered.
        /// </summary>
        public event Action IdleStateEntered;

        /// <summary>
        /// Passes a null command, which is valid only with KeepOld or DiscardOld; SetNew with null
        /// throws.
        /// </summary>
        public void SetNewState(Type newState, NewStateCommand stateCommand)
        {
            SetNewState(newState, stateCommand, null);
        }

        /// <summary>
        /// Only records the transition; SwitchState performs it after the current OnRun or OnEntry
        /// returns, so a state can ask for a transition while it is handling a command.
        /// </summary>
        public void SetNewState(Type newState, NewStateCommand stateCommand, ISoleFSMCommand command)
        {
            if (newState == null)
            {
                throw new ArgumentNullException(nameof(newState));
            }

            // Only direct subclasses of BaseState pass this check; a type derived through another
            // class in between is rejected.
            if (newState.BaseType != typeof(BaseState))
            {
                throw new ArgumentException("New FSM state is not derived from BaseState");
            }

            // Written before the command checks below, and a second call before SwitchState runs
            // overwrites this target.
            mFSMNewState = newState;

            // KeepOld leaves mCurrentCommand as it is, DiscardOld clears it, and SetNew replaces
            // it with the given non-null command.
            switch (stateCommand)
            {
                case NewStateCommand.KeepOld:
                    if (command != null)
                    {
                        Debugger.Break();
                        throw new ArgumentException("Old command is kept but a new one was passed");
                    }
                    break;

                case NewStateCommand.DiscardOld:
                    mCurrentCommand = null;
                    if (command != null)
                    {
                        Debugger.Break();
                        throw new ArgumentException("Old command is discarded but a new one was passed");
                    }
                    break;

                case NewStateCommand.SetNew:
                    if (command == null)
                    {
                        Debugger.Break();
                        throw new ArgumentNullException(nameof(command), "New command is set but it is null");
                    }
                    mCurrentCommand = command;
                    break;

                // Any other enum value leaves mCurrentCommand untouched, although the target state
                // has already been recorded.
                default:
                    return;
            }
        }

        /// <summary>
        /// Queues a TimerCommand tagged with the requesting state after the delay. RunFSM rejects
        /// it if that state is no longer current; for example, a state that asks for 5000 ms and is
        /// left after 2000 ms never receives its timer.
        /// </summary>
        public void SetTimer(BaseState requestingState, int milliseconds)
        {
            Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(milliseconds);
                    // Takes the same lock and completion check as AddCommand, so a timer that
                    // fires after shutdown is simply dropped.
                    lock (mCommandQueue)
                    {
                        if (!mCommandQueue.IsAddingCompleted)
                        {
                            mCommandQueue.Add(new TimerCommand(requestingState));
                        }
                    }
                }
                catch (Exception e)
                {
                    // Nothing awaits this task, so exceptions are only logged here.
                    Debugger.Break();
                    mLogger.Log($"Exception in SoleFSM timer: {e}", LogTag.FILE | LogTag.CONSOLE);
                }
            });
        }

        #endregion FSM Related

        public SoleModel()
        {
            // Only the logger is resolved here; SoleConnector is set later in Initialize.
            mLogger = SimpleIoc.Default.GetInstance<ILogger>();
            mCommandQueue = new BlockingCollection<ISoleFSMCommand>();

            // The initial state is entered with no command before the thread starts, so the first
            // queued command finds a state that has already been entered.
            mFSMState = new DisconnectedState(this);
            mFSMState.OnEntry(null);

            // A Thread is a foreground thread unless IsBackground is set, so this loop keeps the
            // process alive until the queue is completed and drained.
            mFSMThread = new Thread(RunFSM);
            mFSMThread.Name = nameof(SoleModel) + "FSM";
            mFSMThread.Start();
        }

        /// <summary>
        /// GetConsumingEnumerable blocks while the queue is empty and ends only after
        /// CompleteAdding, once every remaining command has been taken.
        /// </summary>
        private void RunFSM()
        {
            foreach (ISoleFSMCommand cmd in mCommandQueue.GetConsumingEnumerable())
            {
                try
                {
                    if (cmd is TimerCommand t)
                    {
                        // Compares state instances, not types, so a timer from an earlier instance
                        // of the same state class is also rejected.
                        if (t.State != mFSMState)
                        {
                            mLogger.Log("Ignoring timer command issued by old " + t.State.GetType().Name, LogTag.FILE | LogTag.CONSOLE);
                            t.SetRejected();
                            continue;
                        }
                    }

                    // The global step can complete or reject a command; only commands whose Status
                    // is not Handled afterwards go on to the current state.
                    HandleCommandsGlobally(cmd);

                    if (cmd.Status != CommandStatus.Handled)
                    {
                        mLogger.Log(mFSMState.GetType().Name + ": Start handling " + cmd.GetType().Name, LogTag.FILE | LogTag.CONSOLE);
                        mFSMState.OnRun(cmd);
                        mLogger.Log(mFSMState.GetType().Name + ": Done handling " + cmd.GetType().Name, LogTag.FILE | LogTag.CONSOLE);
                    }
                    
                    while (SwitchState()) ;
                }
                catch (Exception e)
                {
                    // Exceptions are caught per command, so the loop moves on to the next queued
                    // command.
                    Debugger.Break();
                    mLogger.Log($"Exception in FSM thread: {e}", LogTag.FILE | LogTag.CONSOLE);
                }
            }
        }

        private void HandleCommandsGlobally(ISoleFSMCommand cmd)
        {
            //
            // Handle common commands here so we don't have to handle them in all states
            //

            if (cmd is ConnectionEstablishedCommand)
            {
                // Only the connection state is updated here; the command is not completed, so its
                // Status decides whether the state also receives it.
                InternalConnectionState = SoleConnectionState.Connected;
            }
            else if (cmd is ConnectionLostCommand)
            {
                // Example: a loss reported while already Disconnected keeps Disconnected; from
                // Connected or Connecting it becomes ConnectionError.
                if (InternalConnectionState != SoleConnectionState.Disconnected)
                {
                    InternalConnectionState = SoleConnectionState.ConnectionError;
                }
                (cmd as ConnectionLostCommand).SetCompleted(null);
            }
            else if (cmd is ShutdownCommand)
            {
                // Requests ShutdownState and makes the shutdown command the one that state
                // receives in OnEntry.
                SetNewState(typeof(ShutdownState), NewStateCommand.SetNew, cmd);
            }
            else if (cmd is StartLiveHeatmapCommand)
            {
                // Any state other than Connected, including ConnectionError, makes the heatmap
                // commands below reject.
                if (InternalConnectionState != SoleConnectionState.Connected)
                {
                    cmd.SetRejected();
                    return;
                }
                
                try
                {
                    var realCmd = cmd as StartLiveHeatmapCommand;
                    SoleConnection.StartLiveHeatmapAsync(realCmd.HeatMapDelegate, realCmd.LiveHeatmapConfig);
                    (cmd as StartLiveHeatmapCommand).SetCompleted(null);
                }
                catch (Exception e)
                {
                    cmd.SetException(e);
                }
            }
            else if (cmd is StopLiveHeatmapCommand)
            {
                if (InternalConnectionState != SoleConnectionState.Connected)
                {
                    cmd.SetRejected();
                    return;
                }

                try
                {
                    var realCmd = cmd as StopLiveHeatmapCommand;
                    // Wait blocks the worker until the stop finishes, so no other command runs
                    // meanwhile; a failure arrives as an AggregateException and is stored on the
                    // command.
                    SoleConnection.StopLiveHeatmapAsync(realCmd.LiveHeatmapConfig).Wait();
                    (cmd as StopLiveHeatmapCommand).SetCompleted(null);
                }
                catch (Exception e)
                {
                    cmd.SetException(e);
                }
            }
            else if (cmd is ConfigLiveHeatmapCommand)
            {
                if (InternalConnectionState != SoleConnectionState.Connected)
                {
                    cmd.SetRejected();
                    return;
                }

                try
                {
                    var realCmd = cmd as ConfigLiveHeatmapCommand;
                    // Also blocks the worker until the configuration call finishes, with failures
                    // stored on the command.
                    SoleConnection.ConfigLiveHeatmapAsync(
                        realCmd.AdaptiveMaxActive, realCmd.AdaptiveMaxInitValue, realCmd.AdaptiveMinActive,
                        realCmd.AdaptiveMinInitValues
                        ).Wait();
                    realCmd.SetCompleted(null);
                }
                catch (Exception e)
                {
                    cmd.SetException(e);
                }
            }
        }

        /// <summary>
        /// Returns true when a transition was applied. The old state's OnExit runs first, then the
        /// new state is built by matching its exact type, so a new state class needs its own branch
        /// here.
        /// </summary>
        private bool SwitchState()
        {
            if (mFSMNewState == null)
            {
                return false;
            }

            mLogger.Log("[SoleFSM] " + mFSMState.GetType().Name + ": On exit", LogTag.FILE | LogTag.CONSOLE);
            mFSMState.OnExit();

            if (mFSMNewState == typeof(AbortSyncState))
            {
                mFSMState = new AbortSyncState(this);
            }
            else if (mFSMNewState == typeof(ConnectedRecordingState))
            {
                mFSMState = new ConnectedRecordingState(this);
            }
            else if (mFSMNewState == typeof(ConnectedRequestSyncStatusState))
            {
                mFSMState = new ConnectedRequestSyncStatusState(this);
            }
            else if (mFSMNewState == typeof(ConnectedState))
            {
                mFSMState = new ConnectedState(this);
            }
            else if (mFSMNewState == typeof(ConnectedSyncingState))
            {
                mFSMState = new ConnectedSyncingState(this);
            }
            else if (mFSMNewState == typeof(ConnectingState))
            {
                mFSMState = new ConnectingState(this);
            }
            else if (mFSMNewState == typeof(DiscardDataState))
            {
                mFSMState = new DiscardDataState(this);
            }
            else if (mFSMNewState == typeof(DisconnectedState))
            {
                mFSMState = new DisconnectedState(this);
            }
            else if (mFSMNewState == typeof(FinishSyncState))
            {
                mFSMState = new FinishSyncState(this);
            }
            else if (mFSMNewState == typeof(IdleState))
            {
                mFSMState = new IdleState(this);
            }
            else if (mFSMNewState == typeof(RecordingState))
            {
                mFSMState = new RecordingState(this);
            }
            else if (mFSMNewState == typeof(RecordingUndefinedState))
            {
                mFSMState = new RecordingUndefinedState(this);
            }
            else if (mFSMNewState == typeof(ShutdownState))
            {
                mFSMState = new ShutdownState(this);
            }
            else if (mFSMNewState == typeof(StartRecordingState))
            {
                mFSMState = new StartRecordingState(this);
            }
            else if (mFSMNewState == typeof(StartRecordingUndefinedState))
            {
                mFSMState = new StartRecordingUndefinedState(this);
            }
            else if (mFSMNewState == typeof(StartSyncState))
            {
                mFSMState = new StartSyncState(this);
            }
            else if (mFSMNewState == typeof(StopRecordingState))
            {
                mFSMState = new StopRecordingState(this);
            }
            else if (mFSMNewState == typeof(StopRecordingUndefinedState))
            {
                mFSMState = new StopRecordingUndefinedState(this);
            }
            else if (mFSMNewState == typeof(SyncState))
            {
                mFSMState = new SyncState(this);
            }
            else
            {
                // For an unmatched type the old state has already run OnExit; the exception goes
                // to RunFSM's catch and mFSMNewState is left set.
                Debugger.Break();
                mLogger.Log("Unhandled state " + mFSMNewState.Name + " in SoleFSM", LogTag.FILE | LogTag.CONSOLE);

                throw new Exception("Unhandled state " + mFSMNewState.Name + " in SoleFSM");
            }

            // Cleared before OnEntry, so a transition requested inside OnEntry stays pending and
            // the next loop pass in RunFSM picks it up.
            mFSMNewState = null;

            if (mCurrentCommand == null)
            {
                mLogger.Log(mFSMState.GetType().Name + ": On entry", LogTag.FILE | LogTag.CONSOLE);
            }
            else
            {
                mLogger.Log(mFSMState.GetType().Name + ": On entry handling " + mCurrentCommand.GetType().Name, LogTag.FILE | LogTag.CONSOLE);
            }

            // mCurrentCommand is not cleared after entry, so the same command reaches later states
            // until a DiscardOld or SetNew transition changes it.
            mFSMState.OnEntry(mCurrentCommand);

            return true;
        }

        #region Private Methods

        /// <summary>
        /// Null clears the stored device; anything else is stored as JSON. Save persists it at
        /// once, and LoadSoleDeviceFromSettings reads the same setting back.
        /// </summary>
        public void StoreSoleDeviceToSettings(ISoleDevice soleDevice)
        {
            if (soleDevice == null)
            {
                Settings.Default.SoleDevice = null;
            }
            else
            {
                Settings.Default.SoleDevice = soleDevice.ToJsonString();
            }
            Settings.Default.Save();
        }

        /// <summary>
        /// The status is stored first, then ConnectionEstablished is queued only when the left sole
        /// changes to SecondaryConnected from a known other value. Example: Unknown then
        /// SecondaryConnected queues it, while a first status with no earlier one does not.
        /// </summary>
        public void OnDeviceStatusChanged(ISoleDeviceStatus deviceStatus)
        {
            var oldStatus = SoleDeviceStatus;
            SoleDeviceStatus = deviceStatus;

            if (oldStatus != null &&
                oldStatus.LeftSoleStatus != LeftSoleStatusEnum.SecondaryConnected &&
                deviceStatus != null &&
                deviceStatus.LeftSoleStatus == LeftSoleStatusEnum.SecondaryConnected)
            {
                ConnectionEstablished();
            }
        }

        /// <summary>
        /// The checks run in order and the first one that fails throws with a resource message.
        /// Once the state is Connected, SoleDeviceStatus is read with no null check, so callers
        /// need a status to have been received.
        /// </summary>
        public void ThrowIfNotBothSolesConnected()
        {
            if (InternalConnectionState != SoleConnectionState.Connected)
            {
                throw new Exception(Resources.Error_Sole_Disconnected);
            }

            if (SoleDeviceStatus.LeftSoleStatus == LeftSoleStatusEnum.NoAddress)
            {
                throw new Exception(Resources.Error_Sole_SecondaryNoAddressStored);
            }

            if (SoleDeviceStatus.LeftSoleStatus == LeftSoleStatusEnum.SecondaryDisconnected)
            {
                throw new Exception(Resources.Error_Sole_SecondaryDisconnected);
            }

            if (SoleDeviceStatus.LeftSoleStatus == LeftSoleStatusEnum.Unknown)
            {
                throw new Exception(Resources.Error_Sole_SecondaryStatusUnknown);
            }
        }

        /// <summary>
        /// Tries to scan for sole devices
        /// </summary>
        /// <returns>True if the scanning successfully started</returns>
        public async Task<bool> StartScanningAsync()
        {
            // Returns false while connected or connecting, or while already scanning, so a scan is
            // never started twice.
            if (IsConnectionActive)
            {
                return false;
            }

            if (IsScanning)
            {
                return false;
            }

            // Cleared before the scan, so the list holds only devices reported by this scan.
            Devices.Clear();
            bool isSuccess = await 
                SoleConnector.StartScanningAsync(OnSoleDiscovered, OnSoleRemoved)
            .ConfigureAwait(false);

            if (!isSuccess)
            {
                return false;
            }

            // IsScanning is set only after the connector reports success; on failure the flag and
            // its event stay unchanged.
            IsScanning = true;
            return true;
        }

        /// <summary>
        /// Tries to stop sole scanning
        /// </summary>
        public async Task StopScanningAsync()
        {
            if (!IsScanning)
            {
                return;
            }

            // If the connector's stop throws, the flag below is not reset and IsScanning stays
            // true.
            await SoleConnector.StopScanningAsync().ConfigureAwait(false);
            IsScanning = false;
        }

        private ISoleDevice LoadSoleDeviceFromSettings()
        {
            try
            {
                // Any exception from reading or parsing the setting gives null, so auto-connect
                // then does nothing.
                return SoleDeviceFactory.FromJsonString(Settings.Default.SoleDevice);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Start scanning for connection if we are disconnected.
        /// Scanning is required before using the ISoleDevice of  a SoleDiscoveredEvent for connecting.
        /// 
        /// </summary>
        public async Task<bool> StartScanningIfDisconnected()
        {
            // Unlike StartScanningAsync, this returns true when already connected or scanning, so
            // callers read true as "scanning or connected".
            if (IsConnectionActive)
            {
                return true;
            }

            if (IsScanning)
            {
                // already scanning
                return true;
            }

            Devices.Clear();
            bool isSuccess = await SoleConnector.StartScanningAsync(OnSoleDiscovered, OnSoleRemoved).ConfigureAwait(false);

            if (!isSuccess)
            {
                return false;
            }

            IsScanning = true;
            return true;
        }

        /// <summary>
        /// One-shot flag: only the first HandleAutoConnectAsync call tries to reconnect.
        /// </summary>
        private bool mIsFirstAutoConnect = true;

        /// <summary>
        /// Restore last connected device and try to connect
        /// </summary>
        public async Task HandleAutoConnectAsync()
        {
            if (!mIsFirstAutoConnect)
            {
                return;
            }
            // Cleared before the device is loaded, so a failed load or connect is not tried again
            // on later calls.
            mIsFirstAutoConnect = false;

            ISoleDevice device = LoadSoleDeviceFromSettings();

            if (device == null)
            {
                return;
            }

            Devices.Clear();
            // The restored device becomes the only list entry, so it is listed before any scan has
            // run.
            Devices.Add(device);

            await ConnectAsync(device).ConfigureAwait(false);
        }

        #endregion Private Methods
        #region Commands

        /// <summary>
        /// Queues a command for the FSM thread. After shutdown the queue takes no more commands, so
        /// the command is rejected and its caller does not wait forever.
        /// </summary>
        private void AddCommand(ISoleFSMCommand cmd)
        {
            // The same lock as ShutDownAsync, so checking IsAddingCompleted and adding happen as
            // one step.
            lock (mCommandQueue)
            {
                if (!mCommandQueue.IsAddingCompleted)
                {
                    mCommandQueue.Add(cmd);
                }
                else
                {
                    cmd.SetRejected();
                }
            }
        }

        /// <summary>
        /// Completes when the worker finishes the ConnectCommand; a fault or cancellation on its
        /// CompletionTask reaches the caller.
        /// </summary>
        public async Task ConnectAsync(ISoleDevice device)
        {
            ConnectCommand cmd = new ConnectCommand(device);

            AddCommand(cmd);

            await cmd.CompletionTask.ConfigureAwait(false);
        }

        /// <summary>
        /// Both flags are carried by the command; the states that handle it decide what they do.
        /// </summary>
        public async Task DisconnectAsync(bool doStartScanning, bool doClearSavedDevice)
        {
            DisconnectCommand cmd = new DisconnectCommand(doStartScanning, doClearSavedDevice);

            AddCommand(cmd);

            await cmd.CompletionTask.ConfigureAwait(false);
        }

        #endregion Commands

        #region Live Heatmap
        /// <summary>
        /// Tries to start the live heat map
        /// </summary>
        /// <param name="heatMapDelegate">delegate that will be called when it arrives</param>
        /// <param name="liveHeatmapConfig">sensors and update rates</param>
        /// <returns>A Task that results in true the live heat map is started</returns>
        public async Task<bool> StartLiveHeatmapAsync(
            Action<ISoleLiveHeatmapData> heatMapDelegate,
            IRecordConfiguration liveHeatmapConfig)
        {
            StartLiveHeatmapCommand cmd = new StartLiveHeatmapCommand(heatMapDelegate, liveHeatmapConfig);

            AddCommand(cmd);

            // A cancelled CompletionTask maps to false; any other exception reaches the caller.
            try
            {
                await cmd.CompletionTask.ConfigureAwait(false);
                return true; // connected
            }
            catch (TaskCanceledException)
            {
                return false; // no connection
            }
        }

        /// <summary>
        /// Stops the live heatmap
        /// </summary>
        /// <param name="liveHeatmapConfig">sensors and update rates</param>
        public async Task StopLiveHeatmapAsync(IRecordConfiguration liveHeatmapConfig)
        {
            StopLiveHeatmapCommand cmd = new StopLiveHeatmapCommand(liveHeatmapConfig);

            AddCommand(cmd);

            await cmd.CompletionTask.ConfigureAwait(false);
        }

        public async Task ConfigLiveHeatmapAsync(
            bool adaptiveMaxActive,
            int adaptiveMaxInitValue,
            bool adaptiveMinActive,
            int[] adaptiveMinInitValues)
        {
            ConfigLiveHeatmapCommand cmd = new ConfigLiveHeatmapCommand(
                adaptiveMaxActive, adaptiveMaxInitValue, adaptiveMinActive, adaptiveMinInitValues);

            AddCommand(cmd);

            await cmd.CompletionTask.ConfigureAwait(false);
        }
        #endregion Live Heatmap

        #region Recording Sole DAta
        /// <summary>
        /// Tries to start pressure and acceleration recording on the sole.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for aborting in case of a timeout</param>
        /// <param name="recordStartedRightCallback">Called when sole notified recording start right SoleCommand.CMD_RIGHT_RECORDING_STARTED_FLAG</param>
        public async Task<IRecordingStartResult> StartRecordingAsync(
            CancellationToken cancellationToken, Action recordStartedRightCallback = null)
        {
            // initialize commands
            var recordConfig = RecordHelper.GetRecordConfiguration();

            StartRecordingCommand cmd = new StartRecordingCommand(recordConfig, recordStartedRightCallback);

            AddCommand(cmd);

            // Bridges the token to a task so it can race against the command; if the token is
            // already cancelled, Register runs the callback at once.
            var cancellationCompletion = new TaskCompletionSource<object>();
            cancellationToken.Register(() => cancellationCompletion.SetResult(null));

            Task completedTask = await Task.WhenAny(
                cancellationCompletion.Task, cmd.CompletionTask
            ).ConfigureAwait(false);

            // take into account the cancellation request
            if (completedTask == cancellationCompletion.Task)
            {
                // On cancellation an abort command is queued after the start command, which stays
                // queued, and null is returned instead of a result.
                await CancelRecordingAsync().ConfigureAwait(false);
                return null;
            }

            // completedTask here is the command's task; a fault or cancellation becomes a generic
            // resource-message exception without the original exception attached.
            if (completedTask.IsCanceled || completedTask.IsFaulted)
            {
                throw new Exception(Resources.Error_Sole_StartRecordingFailed);
            }

            return cmd.ResultData;
        }

        /// <summary>
        /// Tries to stop a sole recording
        /// </summary>
        /// <param name="cancellationToken">Allowes for cancelling this taks</param>
        /// <remarks>The cancionation token is necessary because a sync might have to be performed</remarks>
        public async Task StopRecordingAsync(CancellationToken cancellationToken)
        {
            // Same race as StartRecordingAsync; on cancellation both the recording and any sync
            // are aborted, and the busy progress is cleared.
            StopRecordingCommand cmd = new StopRecordingCommand(RecordHelper.GetRecordConfiguration());

            AddCommand(cmd);

            var cancellationCompletion = new TaskCompletionSource<object>();
            cancellationToken.Register(() => cancellationCompletion.SetResult(null));

            Task completedTask = await Task.WhenAny(
                cancellationCompletion.Task, cmd.CompletionTask
            ).ConfigureAwait(false);

            if (completedTask == cancellationCompletion.Task)
            {
                try
                {
                    await CancelRecordingAsync().ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                { }

                try
                {
                    await CancelSyncAsync().ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                { }

                // An empty string clears the navigator's busy progress text.
                OnLoadingProgressChanged(string.Empty);
            }

            // After cancellation, completedTask is the bridge task finished with SetResult, so
            // this check passes and the method returns normally.
            if (completedTask.IsCanceled || completedTask.IsFaulted)
            {
                throw new Exception(Resources.Error_Sole_StopRecordingFailed);
            }
        }

        /// <summary>
        /// Cancels a sole recording
        /// </summary>
        public async Task CancelRecordingAsync()
        {
            AbortRecordingCommand cmd = new AbortRecordingCommand();

            AddCommand(cmd);

            // The awaited task ends when the worker finishes the abort command.
            await cmd.CompletionTask.ConfigureAwait(false);
        }
        #endregion Recording Sole DAta

        #region Sync

        /// <summary>
        /// Starts the data sync of the SoleRecord
        /// </summary>
        /// <param name="syncFinishedCallback">called when the data are sync'ed</param>
        public Task StartSyncAsync(Guid recordId, Action syncFinishedCallback)
        {
            // The returned task is the command's own, not awaited here; sync progress goes to
            // OnLoadingProgressChanged.
            StartSyncingCommand cmd = 
                new StartSyncingCommand(recordId, OnLoadingProgressChanged, syncFinishedCallback);

            AddCommand(cmd);

            // Callers receive the command's CompletionTask directly.
            return cmd.CompletionTask;
        }

        /// <summary>
        /// Cancels the data sync task of the recording.
        /// </summary>
        public async Task CancelSyncAsync()
        {
            AbortSyncingCommand cmd = new AbortSyncingCommand();

            AddCommand(cmd);

            // Awaits the abort command's CompletionTask.
            await cmd.CompletionTask.ConfigureAwait(false);
        }

        #endregion Sync

        /// <summary>
        /// Discards all data recorded for <see cref="SoleRecord"/>
        /// </summary>
        public async Task DiscardDataAsync()
        {
            try
            {
                DiscardDataCommand cmd = new DiscardDataCommand();

                AddCommand(cmd);

                await cmd.CompletionTask.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Every failure, cancellation included, is rewrapped with the resource message,
                // and the original is kept as the inner exception.
                throw new Exception(Resources.Error_Sole_CouldNotEraseData, e);
            }
        }

        /// <summary>
        /// Called while scanning for soles
        /// </summary>
        /// <param name="sole">the found sole</param>
        private void OnSoleDiscovered(ISoleDevice sole)
        {
            // Devices already listed with the same Id are ignored, so repeated discovery reports
            // add nothing.
            if (Devices.Any(d => d?.Id == sole?.Id))
            {
                return;
            }

            // check device first
            string nameBL = sole.Name.Remove(0, 3);
            // Keeps the text after the first '-' in the Id, splits it on ':' and joins the parts
            // from index 3 onwards. Example: Id "x-aa:bb:cc:dd:ee:ff" gives "ddeeff", which is
            // kept only if the name without its first three characters is "DDEEFF".
            string[] addrI = sole.Id.Split('-')[1].Split(':');
            string addr = "";
            for (ushort i = 3; i < addrI.Length; i++)
            {
                addr += addrI[i];
            }
            if (nameBL != addr.ToUpper(CultureInfo.InvariantCulture))
                return;

            Devices.Add(sole);
        }

        private void OnSoleRemoved(string soleId)
        {
            // Only the first device with the matching Id is removed; an unknown Id changes
            // nothing.
            ISoleDevice removedDevice = Devices.FirstOrDefault(d => d.Id == soleId);
            if (removedDevice != null)
            {
                Devices.Remove(removedDevice);
            }
        }

        private void OnLoadingProgressChanged(string progress)
        {
            // The Navigator may be null, in which case the progress is dropped.
            SimpleIoc.Default.GetInstance<StateManager>().Navigator?.SetBusyProgress(progress);
        }

        /// <summary>
        /// Raises IdleStateEntered when there are subscribers.
        /// </summary>
        public void OnIdleStateEntered()
        {
            IdleStateEntered?.Invoke();
        }


        /// <summary>
        /// Must run before the scanning methods, which use SoleConnector without a null check.
        /// </summary>
        public override void Initialize()
        {
            SoleConnector = SimpleIoc.Default.GetInstance<ISoleConnector>();
        }

        /// <summary>
        /// Queues ShutdownCommand and closes the queue in one locked step, so it is the last
        /// command the worker takes. Commands queued before it still run, and later AddCommand
        /// calls reject their commands.
        /// </summary>
        public override async Task ShutDownAsync()
        {
            lock (mCommandQueue)
            {
                if (!mCommandQueue.IsAddingCompleted)
                {
                    mCommandQueue.Add(new ShutdownCommand());
                    mCommandQueue.CompleteAdding();
                }
            }
        }

        /// <summary>
        /// Unlike AddCommand, this drops the command silently after shutdown, since no caller waits
        /// on it.
        /// </summary>
        public void ConnectionLost()
        {
            lock (mCommandQueue)
            {
                if (!mCommandQueue.IsAddingCompleted)
                {
                    mCommandQueue.Add(new ConnectionLostCommand());
                }
            }
        }

        /// <summary>
        /// Queued instead of setting the state directly, so the change happens on the worker in
        /// queue order.
        /// </summary>
        public void ConnectionEstablished()
        {
            lock (mCommandQueue)
            {
                if (!mCommandQueue.IsAddingCompleted)
                {
                    mCommandQueue.Add(new ConnectionEstablishedCommand());
                }
            }
        }


        /// <summary>
        /// Posts to the worker so sync completion is handled in order with other commands.
        /// </summary>
        public void SyncFinished()
        {
             lock (mCommandQueue)
             {
                 if (!mCommandQueue.IsAddingCompleted)
                 {
                    mCommandQueue.Add(new SyncFinishedCommand());
                 }
             }
        }

        /// <summary>
        /// Same pattern as SyncFinished; dropped after shutdown.
        /// </summary>
        public void SyncTimeout()
        {
            lock (mCommandQueue)
            {
                if (!mCommandQueue.IsAddingCompleted)
                {
                    mCommandQueue.Add(new SyncTimeoutCommand());
                }
            }
        }

        public void Dispose()
        {
            // After this, GetQueueLengths reports null because the field is cleared.
            mCommandQueue?.Dispose();
            mCommandQueue = null;

            GC.SuppressFinalize(this);
        }
    }
}
