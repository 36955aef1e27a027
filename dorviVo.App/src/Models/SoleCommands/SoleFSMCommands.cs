/*
 * Defines the commands that callers queue to the sole FSM. Each is a SoleFSMCommand that carries
 * the inputs a state needs, and StartRecordingCommand also carries a typed result. The states read
 * these fields in OnEntry or OnRun, call the sole connection with them, and then complete, reject
 * or fail the command. StartSyncingCommand's finish callback is relayed by SyncState into the
 * SyncFinishedCommand that FinishSyncState receives.
 */
using System;
using dorviVo.App.Models.SoleFSM;
using dorviVo.Base.SoleConnector;

namespace dorviVo.App.Models.SoleCommands
{
    /// <summary> Fired by SoleModel.SetTimer for the state that asked for it. </summary>
    public class TimerCommand : SoleFSMCommand<object>
    {
        /// <summary>
        /// Records which state asked for the timer, as passed to ISoleFSM.SetTimer.
        /// </summary>
        public TimerCommand(BaseState state)
        {
            State = state;
        }

        public BaseState State { get; }
    }

    public class ConnectionEstablishedCommand : SoleFSMCommand<object>
    {
    }

    public class ConnectionLostCommand : SoleFSMCommand<object>
    {
    }

    public class ShutdownCommand : SoleFSMCommand<object>
    {
    }

    public class StartLiveHeatmapCommand : SoleFSMCommand<object>
    {
        public StartLiveHeatmapCommand(Action<ISoleLiveHeatmapData> heatMapDelegate, IRecordConfiguration liveHeatmapConfig)
        {
            HeatMapDelegate = heatMapDelegate;
            LiveHeatmapConfig = liveHeatmapConfig;
        }

        public Action<ISoleLiveHeatmapData> HeatMapDelegate { get; }

        public IRecordConfiguration LiveHeatmapConfig { get; }
    }

    public class StopLiveHeatmapCommand : SoleFSMCommand<object>
    {
        public StopLiveHeatmapCommand(IRecordConfiguration liveHeatmapConfig)
        {
            LiveHeatmapConfig = liveHeatmapConfig;
        }

        public IRecordConfiguration LiveHeatmapConfig { get; }
    }

    public class ConfigLiveHeatmapCommand : SoleFSMCommand<object>
    {
        /// <summary>
        /// The array of min init values is kept by reference, so later changes the caller makes to
        /// it are seen by whoever reads this command.
        /// </summary>
        public ConfigLiveHeatmapCommand(bool adaptiveMaxActive, int adaptiveMaxInitValue, bool adaptiveMinActive, int[] adaptiveMinInitValues)
        {
            AdaptiveMaxActive = adaptiveMaxActive;
            AdaptiveMaxInitValue = adaptiveMaxInitValue;
            AdaptiveMinActive = adaptiveMinActive;
            AdaptiveMinInitValues = adaptiveMinInitValues;
        }

        public bool AdaptiveMaxActive { get; }

        public int AdaptiveMaxInitValue { get; }

        public bool AdaptiveMinActive { get; }

        public int[] AdaptiveMinInitValues { get; }
    }

    public class ConnectCommand : SoleFSMCommand<object>
    {
        public ConnectCommand(ISoleDevice soleDevice)
        {
            SoleDevice = soleDevice;
        }

        public ISoleDevice SoleDevice { get; }
    }

    public class DisconnectCommand : SoleFSMCommand<object>
    {
        /// <summary>
        /// The two flags are independent, so starting a new scan and clearing the stored device can
        /// be asked for in any combination.
        /// </summary>
        public DisconnectCommand(bool doStartScanning, bool doClearSavedDevice)
        {
            DoStartScanning = doStartScanning;
            DoClearSavedDevice = doClearSavedDevice;
        }

        public bool DoStartScanning { get; }

        public bool DoClearSavedDevice { get; }
    }

    /// <summary>
    /// The only command here with a typed result: StartRecordingState completes it with the
    /// IRecordingStartResult from StartRecordingAsync, or fails it with the exception thrown.
    /// </summary>
    public class StartRecordingCommand : SoleFSMCommand<IRecordingStartResult>
    {
        public StartRecordingCommand(IRecordConfiguration recordConfiguration, Action recordStartedRightCallback)
        {
            RecordConfiguration = recordConfiguration;
            RecordStartedRightCallback = recordStartedRightCallback;
        }

        public IRecordConfiguration RecordConfiguration { get; }

        /// <summary>
        /// Passed unchanged to SoleConnection.StartRecordingAsync.
        /// </summary>
        public Action RecordStartedRightCallback { get; }
    }

    public class StopRecordingCommand : SoleFSMCommand<object>
    {
        public StopRecordingCommand(IRecordConfiguration recordConfiguration)
        {
            RecordConfiguration = recordConfiguration;
        }

        public IRecordConfiguration RecordConfiguration { get; }
    }

    public class AbortRecordingCommand : SoleFSMCommand<object>
    {
    }

    public class StartSyncingCommand : SoleFSMCommand<object>
    {
        /// <summary>
        /// StartSyncState passes RecordId and LoadingProgressCallback to StartSyncAsync, then hands
        /// this same object to SyncState, which keeps only SyncFinishedCallback.
        /// </summary>
        public StartSyncingCommand(Guid recordId, Action<string> loadingProgressCallback, Action syncFinishedCallback)
        {
            RecordId = recordId;
            LoadingProgressCallback = loadingProgressCallback;
            SyncFinishedCallback = syncFinishedCallback;
        }

        public Guid RecordId { get; }

        public Action<string> LoadingProgressCallback { get; }

        /// <summary> Handed on by SyncState to the SyncFinishedCommand that FinishSyncState reads. </summary>
        public Action SyncFinishedCallback { get; }
    }

    public class AbortSyncingCommand : SoleFSMCommand<object>
    {
    }

    public class SyncFinishedCommand : SoleFSMCommand<object>
    {
        /// <summary> Set by SyncState from the StartSyncingCommand; FinishSyncState calls it. </summary>
        public Action SyncFinishedCallback { get; set; }
    }

    /// <summary>
    /// SyncState completes this command and then moves to AbortSyncState with a fresh
    /// AbortSyncingCommand in its place, so the abort path runs as it does for a user abort.
    /// </summary>
    public class SyncTimeoutCommand : SoleFSMCommand<object>
    {
    }

    public class DiscardDataCommand : SoleFSMCommand<object>
    {
    }
}
