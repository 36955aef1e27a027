/*
 * Asynchronous device operations that match ISoleConnection's one for one, without its Device
 * property or Dispose.
 */
namespace dorviVo.Base.SoleConnector
{
    using System;
    using System.Threading.Tasks;

    public interface IConnectionListener
    {
        Task CancelRecordingAsync();

        Task DiscardDataAsync();

        Task<ISoleDeviceStatus> RequestStatusAsync();

        Task<ISoleDeviceRecordStatus> RequestRecordStatusAsync();

        Task<ISoleDeviceSyncStatus> RequestSyncStatusAsync();

        Task StartLiveHeatmapAsync(Action<ISoleLiveHeatmapData> heatMapDelegate, IRecordConfiguration liveHeatmapConfig);

        Task StopLiveHeatmapAsync(IRecordConfiguration liveHeatmapConfig);

        Task ConfigLiveHeatmapAsync(bool adaptiveMaxActive, int adaptiveMaxInitValue, bool adaptiveMinActive, int[] adaptiveMinInitValues);

        /// <summary>
        /// recordStartedRightCallback is a separate Action from the returned task. The
        /// IRecordingStartResult carries the record Guid and a start latency for each side.
        /// </summary>
        Task<IRecordingStartResult> StartRecordingAsync(IRecordConfiguration recordConfiguration, Action recordStartedRightCallback);

        Task StopRecordingAsync(IRecordConfiguration recordConfiguration);

        Task StartDataCollectingAsync(IRecordConfiguration recordConfiguration);

        /// <summary>
        /// The Guid matches IRecordingStartResult.RecordId in type. Progress arrives as strings,
        /// with separate callbacks for completion and timeout.
        /// </summary>
        Task StartSyncAsync(Guid recordID, Action<string> LoadingProgressCallback, Action finished, Action timeout);

        Task CancelSyncAsync();

        /// <summary>
        /// This is the only member that returns recorded data, as raw and CSV bytes per sensor.
        /// </summary>
        Task<IRecordData> StopDataCollectingAsync(IRecordConfiguration recordConfiguration);

        Task DisconnectAsync();
    }
}
