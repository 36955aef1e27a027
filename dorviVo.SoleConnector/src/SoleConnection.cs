namespace dorviVo.SoleConnector
{
    using System;
    using System.Threading.Tasks;

    using dorviVo.Base.SoleConnector;

    /// <summary>
    /// Encapsulates an <see cref="ISoleDevice"/> and a connection connected to that sole (<see cref="dorviVo.Base.SoleConnector.IConnectionListener"/>) and adds higher-level functionality,
    /// e.g. recording or firmware updates.
    /// The connection is handled by a <see cref="IConnectionListener"/>.
    /// </summary>
    public sealed class SoleConnection : ISoleConnection, IDisposable
    {
        private readonly IConnectionListener mConnectionListener;

        private bool mIsDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="SoleConnection"/> class.
        /// </summary>
        /// <param name="device">
        /// <see cref="ISoleDevice"/> to be encapsulated.
        /// </param>
        /// <param name="connectionListener">
        /// <see cref="dorviVo.Base.SoleConnector.IConnectionListener"/> with an open connection to the Sole stored in <paramref name="device"/>.
        /// </param>
        internal SoleConnection(
            ISoleDevice device,
            IConnectionListener connectionListener)
        {
            Device = device;
            this.mConnectionListener = connectionListener;
        }

        /// <summary>
        /// Gets the Sole that <c>this</c> is connected to.
        /// </summary>
        public ISoleDevice Device { get; }
        /// <summary>
        /// Cancels recording on the encapsulated Sole.
        /// The recorded data is discarded.
        /// </summary>
        ///
        /// <exception cref="WrongStateException">
        /// Thrown if <a href="#returns" def="seeToReturns">a task</a> is currently running on <c>this</c>.
        /// </exception>
        public Task CancelRecordingAsync()
        {
            return mConnectionListener.CancelRecordingAsync();
        }

        /// <summary>
        /// Discards recorded data from <c>this</c>' Sole, if present.
        /// </summary>
        ///
        /// <exception cref="WrongStateException">
        /// Thrown if <a href="#returns" def="seeToReturns">a task</a> is currently running on <c>this</c>.
        /// </exception>
        public Task DiscardDataAsync()
        {
            return mConnectionListener.DiscardDataAsync();
        }

        /// <summary>
        /// Requests a status report from the encapsulated Sole (see <see cref="ISoleDeviceStatus"/>).
        /// </summary>
        ///
        /// <returns>
        /// <see cref="ISoleDeviceStatus"/>, containing all current status information.
        /// </returns>
        ///
        /// <exception cref="WrongStateException">
        /// Thrown if <a href="#returns" def="seeToReturns">a task</a> is currently running on <c>this</c>.
        /// </exception>
        public Task<ISoleDeviceStatus> RequestStatusAsync()
        {
            return mConnectionListener.RequestStatusAsync();
        }

        /// <summary>
        /// Requests a record status report from the encapsulated Sole.
        /// This method can only be called in recording firmware modes (see <see cref="FirmwareMode"/>).
        /// </summary>
        ///
        /// <returns>
        /// <see cref="ISoleDeviceRecordStatus"/>, containing the current sync/record status.
        /// </returns>
        ///
        /// <exception cref="WrongStateException">
        /// Thrown if <a href="#returns" def="seeToReturns">a task</a> is currently running on <c>this</c>.
        /// </exception>
        public Task<ISoleDeviceRecordStatus> RequestRecordStatusAsync()
        {
            return mConnectionListener.RequestRecordStatusAsync();
        }

        /// <summary>
        /// Requests a sync status report from the encapsulated Sole.
        /// Call this method to eradicate the situation where <see cref="RequestRecordStatusAsync"/> says the Sole is not recording, but recording is not possible right away
        /// because it is still syncing. This situation can occur when the sync process was either cancelled by the user or by a fatal error.
        /// </summary>
        ///
        /// <returns>
        /// <see cref="ISoleDeviceSyncStatus"/>, containing the current sync status.
        /// </returns>
        ///
        /// <exception cref="WrongStateException">
        /// Thrown if <a href="#returns" def="seeToReturns">a task</a> is currently running on <c>this</c>.
        /// </exception>
        public Task<ISoleDeviceSyncStatus> RequestSyncStatusAsync()
        {
            return mConnectionListener.RequestSyncStatusAsync();
        }

        /// <summary>
        /// Start live heatmap.
        /// </summary>
        ///
        /// <param name="heatMapDelegate">
        /// <see cref="Action"/> to call with <see cref="ISoleLiveHeatmapData"/> when heatmap data is received.
        /// </param>
        /// <param name="liveHeatmapConfig"></param>
        /// <returns>
        /// <see cref="Task"/> that is finished when data is sent.
        /// </returns>
        ///
        /// <exception cref="WrongStateException">
        /// Thrown if <a href="#returns" def="seeToReturns">a task</a> is currently running on <c>this</c>.
        /// </exception>
        public Task StartLiveHeatmapAsync(Action<ISoleLiveHeatmapData> heatMapDelegate, IRecordConfiguration liveHeatmapConfig)
        {
            return this.mConnectionListener.StartLiveHeatmapAsync(heatMapDelegate, liveHeatmapConfig);
        }

        /// <summary>
        /// Stops the liveheatmap notifications (only stops sensor, but keeps a livecycle thread alive)/ to stop the liveheatmap completely (kill
        /// the livecycle thread) use <see cref="DisconnectAsync"/>
        /// </summary>
        ///
        /// <param name="liveHeatmapConfig"></param>
        /// <returns>
        /// <see cref="Task"/> that is finished when the heatmap was stopped.
        /// PLEASE NOTE: heatmap stops only when finished() in delete livecyclethread has been called or disconnected
        /// </returns>
        ///
        /// <exception cref="WrongStateException">
        /// Thrown if <a href="#returns" def="seeToReturns">a task</a> is currently running on <c>this</c>.
        /// </exception>
        public Task StopLiveHeatmapAsync(IRecordConfiguration liveHeatmapConfig)
        {
            return this.mConnectionListener.StopLiveHeatmapAsync(liveHeatmapConfig);
        }

        /// <summary>
        /// Configures the min/max values based on last x collected values inside the SOLE
        /// </summary>
        ///
        /// <param name="adaptiveMaxActive"></param>
        /// <param name="adaptiveMaxInitValue"></param>
        /// <param name="adaptiveMinActive"></param>
        /// <param name="adaptiveMinInitValues"></param>
        /// <returns>
        /// Task completes when message has been sent
        /// <exception>
        /// Throws exception if FirmwareUpdate is ongoing
        /// </exception>
        /// </returns>
        public Task ConfigLiveHeatmapAsync(bool adaptiveMaxActive, int adaptiveMaxInitValue, bool adaptiveMinActive, int[] adaptiveMinInitValues)
        {
            return this.mConnectionListener.ConfigLiveHeatmapAsync(adaptiveMaxActive, adaptiveMaxInitValue, adaptiveMinActive, adaptiveMinInitValues);
        }

        /// <summary>
        /// Starts recording <c>this</c>' encapsulated sole into the sole's RTC via a <see cref="IConnectionListener"/>.
        /// The sole must have critical power when calling this method, since device information need to be read first.
        /// This method can only be called in recording firmware modes (see <see cref="FirmwareMode"/>).
        /// </summary>
        ///
        /// <param name="recordConfiguration">
        /// Configuration to use for recording.
        /// </param>
        /// <param name="recordStartedRightCallback">
        /// called when right sole started here.
        /// </param>
        ///
        /// <returns>
        /// <see cref="IRecordingStartResult"/> containing the ID of the newly created record.
        /// </returns>
        ///
        /// <exception cref="WrongStateException">
        /// Thrown if <a href="#returns" def="seeToReturns">a task</a> is currently running on <c>this</c>.
        /// </exception>
        public Task<IRecordingStartResult> StartRecordingAsync(IRecordConfiguration recordConfiguration, Action recordStartedRightCallback)
        {
            return this.mConnectionListener.StartRecordingAsync(recordConfiguration, recordStartedRightCallback);
        }

        /// <summary>
        /// Stops recording <c>this</c>' encapsulated sole via a <see cref="IConnectionListener"/>.
        /// The recorded data can be synced using the <see cref="StartSyncAsync"/> during the next connection with the Sole.
        /// This method can only be called in recording firmware modes (see <see cref="FirmwareMode"/>).
        /// </summary>
        /// <param name="recordConfiguration"></param>
        /// <returns>
        /// <see cref="Task"/> that is finished after the last data is recorded.
        /// </returns>
        ///
        /// <exception cref="WrongStateException">
        /// Thrown if <a href="#returns" def="seeToReturns">a task</a> is currently running on <c>this</c>.
        /// </exception>
        public Task StopRecordingAsync(IRecordConfiguration recordConfiguration)
        {
            return this.mConnectionListener.StopRecordingAsync(recordConfiguration);
        }

        /// <summary>
        /// Starts recording <c>this</c>' encapsulated sole into the microcontroller's internal memory via a <see cref="IConnectionListener"/>.
        /// The recorded data can be requested using the <see cref="StopDataCollectingAsync"/> during the next connection with the Sole.
        /// This method can only be called in recording firmware modes (see <see cref="FirmwareMode"/>).
        /// </summary>
        ///
        /// <param name="recordConfiguration">
        /// Configuration to use for recording.
        /// </param>
        ///
        /// <returns>
        /// <see cref="Task"/> that finished when recording was started successfully.
        /// </returns>
        ///
        /// <exception cref="WrongStateException">
        /// Thrown if <a href="#returns" def="seeToReturns">a task</a> is currently running on <c>this</c>.
        /// </exception>
        public Task StartDataCollectingAsync(IRecordConfiguration recordConfiguration)
        {
            return this.mConnectionListener.StartDataCollectingAsync(recordConfiguration);
        }

        /// <summary>
        /// Starts the process of syncing recorded data between a Sole and the device using a <see cref="IConnectionListener"/>'s connection.
        /// The status of the sync process is indicated via <paramref name="loadingProgressCallback"/>, which indicates the progress in percent.
        /// <paramref name="finished"/> is called at the end of sync process, except for when the sync was cancelled by the user or a fatal error occured: In that case, neither
        /// <paramref name="finished"/> nor <paramref name="timeout"/> are called.
        /// The sync process can be cancelled with <see cref="CancelSyncAsync"/>, after which the Sole's last syncing stage must be finished.
        /// This method can only be called in recording firmware modes (see <see cref="FirmwareMode"/>).
        /// </summary>
        ///
        /// <param name="recordID">
        /// The <see cref="ISoleRecordMetadata.Identifier"/> of the record to be requested from the Sole.
        /// </param>
        /// <param name="loadingProgressCallback">
        /// <see cref="Action"/> to call to indicate the progress of the sync.
        /// </param>
        /// <param name="finished">
        /// <see cref="Action"/> to call if the sync is finished.
        /// </param>
        /// <param name="timeout">
        /// <see cref="Action"/> to call on connection timeout.
        /// </param>
        ///
        /// <returns>
        /// <see cref="Task"/> that is finished after the sync was started.
        /// </returns>
        ///
        /// <exception cref="WrongStateException">
        /// Thrown if <a href="#returns" def="seeToReturns">a task</a> is currently running on <c>this</c>.
        /// </exception>
        public Task StartSyncAsync(Guid recordID, Action<string> loadingProgressCallback, Action finished, Action timeout)
        {
            return this.mConnectionListener.StartSyncAsync(recordID, loadingProgressCallback, finished, timeout);
        }

        /// <summary>
        /// Cancels the sync process if there is one using a <see cref="IConnectionListener"/>, which was started with <see cref="StartSyncAsync"/>.
        /// This method does not call <c>finished</c> or <c>timeout</c> from <see cref="StartSyncAsync"/>.
        /// This method can only be called in recording firmware modes (see <see cref="FirmwareMode"/>).
        /// </summary>
        ///
        /// <returns>
        /// <see cref="Task"/> that is finished after the sync was successfully cancelled.
        /// </returns>
        ///
        /// <exception cref="WrongStateException">
        /// Thrown if <a href="#returns" def="seeToReturns">a task</a> is currently running on <c>this</c>.
        /// </exception>
        public Task CancelSyncAsync()
        {
            return this.mConnectionListener.CancelSyncAsync();
        }

        /// <summary>
        /// Stops recording the Sole that was started using <see cref="StartDataCollectingAsync"/> and requests the recorded data from a <see cref="IConnectionListener"/>.
        /// This method can only be called in recording firmware modes (see <see cref="FirmwareMode"/>).
        /// </summary>
        /// <param name="recordConfiguration"></param>
        /// <returns>
        /// The collected data of both soles, if any was requested.
        /// </returns>
        ///
        /// <exception cref="WrongStateException">
        /// Thrown if <a href="#returns" def="seeToReturns">a task</a> is currently running on <c>this</c>.
        /// </exception>
        public Task<IRecordData> StopDataCollectingAsync(IRecordConfiguration recordConfiguration)
        {
            return this.mConnectionListener.StopDataCollectingAsync(recordConfiguration);
        }

        public async Task DisconnectAsync()
        {
            if (this.mIsDisposed)
            {
                return;
            }

            this.mIsDisposed = true;

            await this.mConnectionListener.DisconnectAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Synchronous version of <see cref="DisconnectAsync"/>.
        /// </summary>
        public void Dispose()
        {
            this.DisconnectAsync().Wait();
        }
    }
}
