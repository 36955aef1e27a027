/*
 * Public contract for driving a sole through a named serial port: scanning, connecting, recording,
 * collecting and syncing data, querying status, and attaching live data and heatmap callbacks.
 * Every operation returns a Task. Results arrive either as the task's value or through callbacks
 * passed as arguments. The interface extends IDisposable, so holders should dispose it when
 * finished.
 */
using dorviVo.Base.SoleConnector;
using System;
using System.Threading.Tasks;

namespace dorviVo.SoleConnector.Controller
{
    public interface ISoleController : IDisposable
    {
        void InitializeGarrovanInterface(string heatmapPath);
        void DestroyGarrovanInterface();
        /// <summary>
        /// Discovered devices reach the caller through the callback, because the returned Task
        /// carries no result.
        /// </summary>
        Task StartScanningAsync(string portName, Action<ISoleDevice> soleDiscoveredCallback);
        Task StopScanningAsync();
        Task ConnectAsync(string portName, ISoleDevice device, Action<ISoleDeviceStatus> soleDeviceStatusChangedCallback, Action connectionLostCallback);
        Task DisconnectAsync();
        Task CancelRecordingAsync();
        Task DiscardDataAsync();
        Task<ISoleDeviceStatus> RequestStatusAsync();
        Task<ISoleDeviceRecordStatus> RequestRecordStatusAsync();
        Task<ISoleDeviceSyncStatus> RequestSyncStatusAsync();
        /// <summary>
        /// Starting a recording yields a result object and stopping one yields nothing. The
        /// collected data is returned as IRecordData from StopDataCollectingAsync.
        /// </summary>
        Task<IRecordingStartResult> StartRecordingAsync(IRecordConfiguration recordConfiguration, Action recordStartedRightCallback);
        Task StopRecordingAsync(IRecordConfiguration recordConfiguration);
        Task StartDataCollectingAsync(IRecordConfiguration recordConfiguration);
        /// <summary>
        /// Progress text, completion and timeout are reported only through these three callbacks,
        /// because the Task carries no result.
        /// </summary>
        Task StartSyncAsync(Guid recordID, Action<string> loadingStatusCallback, Action finished, Action timeout);
        Task CancelSyncAsync();
        Task<IRecordData> StopDataCollectingAsync(IRecordConfiguration recordConfiguration);
        Task ShutdownAsync();
        Task SetHeatmapActiveAsync(bool active);
        Task SetHeatmapDelegateAsync(Action<ISoleLiveHeatmapData> heatMapCallback);
        /// <summary>
        /// The pressure, acceleration, gyro and magnetometer callbacks share the (bool, long,
        /// int[]) shape of IDataController's callback. The GRF callback takes an int and three
        /// floats in place of the array.
        /// </summary>
        Task SetPressureDataDelegateAsync(Action<bool, long, int[]> pressureDataCallback);
        Task SetAccelDataDelegateAsync(Action<bool, long, int[]> accelDataCallback);
        Task SetGyroDataDelegateAsync(Action<bool, long, int[]> gyroDataCallback);
        Task SetMagnDataDelegateAsync(Action<bool, long, int[]> magnDataCallback);
        Task SetGRFDataDelegateAsync(Action<bool, long, int, float, float, float> grfDataCallback);
        Task RequestLivePressureState(bool active, ushort interval);
        Task RequestLiveAccelState(bool active, ushort interval);
       
        Task ApplyHeatmapConfig(bool adaptiveMaxActive, int adaptiveMaxInitValue, bool adaptiveMinActive, int[] adaptiveMinInitValues);
    }
}
