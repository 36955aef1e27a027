/*
 * Fakes the sole hardware for app tests. FakeSoleConnector hands out one FakeSoleConnection for
 * any device. That connection serves as its own device, record and sync status, so each status
 * request returns the same object with fixed battery, recording and sync values. Commands complete
 * at once and append their method name to Calls. StartSyncAsync also keeps the finished and
 * timeout callbacks so a test can end a sync when it chooses, and StopDataCollectingAsync returns
 * CollectedData. FakeSoleDevice reports a fixed identity, and its setters change nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using dorviVo.Base.SoleConnector;

namespace dorviVo.Tests.App
{
    /// <summary>
    /// A connection to a pair of soles that answers at once, as both soles would, and notes each call.
    /// </summary>
    public class FakeSoleConnection : ISoleConnection, ISoleDeviceStatus, ISoleDeviceRecordStatus, ISoleDeviceSyncStatus
    {
        /// <summary>
        /// Holds the method names in call order. Note locks the list, so a test reading it while
        /// calls may still arrive should lock it too.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public readonly IRecordData CollectedData = new FakeRecordData { PressureData = new byte[] { 0xC0, 1, 2, 3 } };
        /// <summary>
        /// Null until StartSyncAsync stores the callbacks; invoking them plays the soles' answer.
        /// </summary>
        public Action SyncFinished;
        public Action SyncTimeout;

        private Task Note(string call)
        {
            lock (Calls)
            {
                Calls.Add(call);
            }
            // The task is already complete, so awaiting code carries on without yielding.
            return Task.CompletedTask;
        }

        /// <summary>
        /// No device stands behind the connection.
        /// </summary>
        public ISoleDevice Device => null;
        public Task CancelRecordingAsync() => Note(nameof(CancelRecordingAsync));
        public Task DiscardDataAsync() => Note(nameof(DiscardDataAsync));
        /// <summary>
        /// Status requests return this object, so its properties below are the status.
        /// </summary>
        public Task<ISoleDeviceStatus> RequestStatusAsync() => Task.FromResult<ISoleDeviceStatus>(this);
        public Task<ISoleDeviceRecordStatus> RequestRecordStatusAsync() => Task.FromResult<ISoleDeviceRecordStatus>(this);
        public Task<ISoleDeviceSyncStatus> RequestSyncStatusAsync() => Task.FromResult<ISoleDeviceSyncStatus>(this);
        public Task StartLiveHeatmapAsync(Action<ISoleLiveHeatmapData> heatMapDelegate, IRecordConfiguration liveHeatmapConfig) => Note(nameof(StartLiveHeatmapAsync));
        public Task StopLiveHeatmapAsync(IRecordConfiguration liveHeatmapConfig) => Note(nameof(StopLiveHeatmapAsync));
        /// <summary>
        /// The configuration values are ignored; only the call is noted.
        /// </summary>
        public Task ConfigLiveHeatmapAsync(bool adaptiveMaxActive, int adaptiveMaxInitValue, bool adaptiveMinActive, int[] adaptiveMinInitValues) => Note(nameof(ConfigLiveHeatmapAsync));

        public async Task<IRecordingStartResult> StartRecordingAsync(IRecordConfiguration recordConfiguration, Action recordStartedRightCallback)
        {
            await Note(nameof(StartRecordingAsync));
            // Each call gets a new record id; the other values are fixed.
            return new dorviVo.SoleConnector.RecordingStartResult(Guid.NewGuid(), 1700000000000, 3, 4);
        }

        public Task StopRecordingAsync(IRecordConfiguration recordConfiguration) => Note(nameof(StopRecordingAsync));
        public Task StartDataCollectingAsync(IRecordConfiguration recordConfiguration) => Note(nameof(StartDataCollectingAsync));

        public Task StartSyncAsync(Guid recordID, Action<string> loadingProgressCallback, Action finished, Action timeout)
        {
            SyncFinished = finished;
            SyncTimeout = timeout;
            return Note(nameof(StartSyncAsync));
        }

        public Task CancelSyncAsync() => Note(nameof(CancelSyncAsync));

        public async Task<IRecordData> StopDataCollectingAsync(IRecordConfiguration recordConfiguration)
        {
            await Note(nameof(StopDataCollectingAsync));
            // The same object is returned every time, so tests can compare it with what was saved.
            return CollectedData;
        }

        public Task DisconnectAsync() => Note(nameof(DisconnectAsync));
        public void Dispose() { }

        public double BatteryRight => 90;
        public double BatteryLeft => 80;
        public bool IsChargingRight => false;
        public bool IsChargingLeft => false;
        public LeftSoleStatusEnum LeftSoleStatus => LeftSoleStatusEnum.Connected;

        public bool? IsRecordingPressureLeft => false;
        public bool? IsRecordingPressureRight => false;
        public bool? IsRecordingAccelerationLeft => false;
        public bool? IsRecordingAccelerationRight => false;
        /// <summary>
        /// Checks of a recording state answer Mismatch and checks of a stopped state answer Match,
        /// in line with the false recording flags above.
        /// </summary>
        public CheckRecordStateResult CheckRecordStateRecording(IRecordConfiguration recordConfiguration) => CheckRecordStateResult.Mismatch;
        public CheckRecordStateResult CheckRecordStateStopped() => CheckRecordStateResult.Match;

        /// <summary>
        /// Settable, so a test can switch the sync state.
        /// </summary>
        public bool? IsSyncing { get; set; } = false;
    }

    public class FakeSoleConnector : ISoleConnector
    {
        private readonly FakeSoleConnection mConnection;

        public FakeSoleConnector(FakeSoleConnection connection)
        {
            mConnection = connection;
        }

        /// <summary>
        /// Only ShutdownAsync sets this, and tests read it to see that the connector was shut down.
        /// </summary>
        public bool IsShutDown { get; private set; }
        public Task<bool> StartScanningAsync(Action<ISoleDevice> soleDiscoveredCallback, Action<string> onSoleRemoved) => Task.FromResult(true);
        public Task StopScanningAsync() => Task.CompletedTask;
        /// <summary>
        /// The device and all handlers are ignored; none of the handlers is ever called.
        /// </summary>
        public ISoleConnection Connect(ISoleDevice device, Action connectionLostHandler, Action connectionEstablishedHandler, Action<ISoleDeviceStatus> deviceStatusHandler) => mConnection;

        public Task ShutdownAsync()
        {
            IsShutDown = true;
            return Task.CompletedTask;
        }
    }

    public class FakeSoleDevice : ISoleDevice
    {
        public string Id => "BluetoothLE#BluetoothLE00:00:00:00:00:00-e2:05:00:aa:bb:cc";
        public string Name => "S1RAABBCC";
        /// <summary>
        /// The primary and secondary addresses differ only in the last byte, as do their formatted
        /// strings.
        /// </summary>
        public IReadOnlyList<byte> Address => new byte[] { 0xE2, 5, 0, 0xAA, 0xBB, 0xCC };
        public IReadOnlyList<byte> SecondaryAddress => new byte[] { 0xE2, 5, 0, 0xAA, 0xBB, 0xCD };
        public byte AddressType => 0;
        public double Rssi => -50;
        public IReadOnlyList<int> FirmwareVersionLeft => new[] { 1, 2, 3 };
        public IReadOnlyList<int> FirmwareVersionRight => new[] { 1, 2, 3 };
        public string GetFormattedAddress() => "E2:05:00:AA:BB:CC";
        public string GetFormattedSecondaryAddress() => "E2:05:00:AA:BB:CD";
        /// <summary>
        /// The setters do nothing, so both soles keep reporting firmware 1.2.3.
        /// </summary>
        public void SetFirmwareVersion((int[] firmwareLeft, int[] firmwareRight) firmwareVersion) { }
        public void SetSecondaryMacAddress(string secondaryMacAddress) { }
        public string ToJsonString() => "{}";
    }
}
