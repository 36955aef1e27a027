/*
 * Runs one worker thread that takes queued commands and carries them out one at a time against the
 * sole controller, as a state machine with four states: idle, scanning, connected and
 * reconnecting. Public methods build a command, queue it and then wait on it, either on the
 * command's completion task or, for scanning, on a completion source that the worker sets. The
 * worker runs each command only if the current state allows it and rejects it otherwise.
 * Controller callbacks for a lost connection queue a command of their own, so reconnection also
 * runs on the worker thread. The connection struct holds the port, the connection and the
 * application handlers that the worker and the callbacks share.
 */
using dorviVo.Base.SoleConnector;
using dorviVo.SoleConnector.Commands;
using dorviVo.SoleConnector.Controller;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace dorviVo.SoleConnector
{

    /// <summary>
    /// Implements the connector, the controller's connection listener and a queue status provider
    /// that reports how long the command queue is.
    /// </summary>
    public sealed class SoleConnector : ISoleConnector, Base.SoleConnector.IConnectionListener, Base.Utils.IQueueStatusProvider
    {
        /// <summary>
        /// Time in milliseconds to wait after a failed reconnect attempt before the next reconnect
        /// command is queued.
        /// </summary>
        const int RECONNECT_LOOP_PERIOD_MS = 500;

        private ISoleController mSoleController;
        /// <summary>
        /// Only this thread reads from the command queue, so controller calls made by the Perform
        /// methods never overlap.
        /// </summary>
        private Thread mFSMThread;
        /// <summary>
        /// Written by the worker thread while it handles commands. Public methods read it only to
        /// refuse calls in the wrong state.
        /// </summary>
        private FSMState mFSMState;
        /// <summary>
        /// Kept from the last Connect call so that reconnects can reuse the port and device and
        /// call the application's handlers. A disconnect resets it to default, which also clears
        /// those handlers.
        /// </summary>
        private ConnectionStruct mConnectionStruct;
        /// <summary>
        /// The producer-consumer queue between callers and the worker thread. Marking it complete
        /// for adding is what lets the worker loop end.
        /// </summary>
        private System.Collections.Concurrent.BlockingCollection<BaseCommand> mCommandQueue;
        /// <summary>
        /// Created by StartScanningAsync before its command is queued, so the worker can always
        /// find it and report the result.
        /// </summary>
        private TaskCompletionSource<bool> mStartScanningCompletionSource;
        private TaskCompletionSource<object> mStopScanningCompletionSource;
        /// <summary>
        /// Set at the start of each heatmap enable or disable request, whether or not that request
        /// then succeeds.
        /// </summary>
        private bool mLiveHeatMapStreamingRequested;
        private bool mLiveHeatMapStreamingActive;


        /// <summary>
        /// The worker thread starts here and keeps running until ShutdownAsync completes the queue.
        /// It is a foreground thread by default, so it keeps the process alive until then.
        /// </summary>
        public SoleConnector(ISoleController soleController)
        {
            mCommandQueue = new System.Collections.Concurrent.BlockingCollection<BaseCommand>();
            mSoleController = soleController;
            mFSMState = FSMState.Idle;
            mFSMThread = new Thread(RunFSM);
            mFSMThread.Name = "RunFSM";
            mFSMThread.Start();
        }

        /// <summary>
        /// The worker loop. Each Perform call is blocked on with Wait, so a command is finished,
        /// and the state updated, before the next one is taken from the queue.
        /// </summary>
        private void RunFSM()
        {
            // Blocks while the queue is empty. It ends once CompleteAdding has been called and
            // every command still in the queue has been taken.
            foreach (BaseCommand cmd in mCommandQueue.GetConsumingEnumerable())
            {
                // The handler is picked from both the state and the command type. For example, a
                // DisconnectCommand taken while Idle goes to the default branch and is rejected.
                switch(mFSMState)
                {
                    case FSMState.Idle:
                        switch (cmd)
                        {
                            case StartScanningCommand cmdStartScanning:
                                PerformStartScanningAsync(cmdStartScanning.PortName, cmdStartScanning.SoleDiscoveredCallback).Wait();
                                break;
                            case ConnectCommand cmdConnect:
                                PerformConnectAsync(cmdConnect).Wait();
                                break;
                            // Any other command is refused while Idle, ShutdownCommand included,
                            // because nothing is open that would need closing.
                            default:
                                cmd.SetRejected();
                                break;
                        }
                        break;

                    case FSMState.Scanning:
                        switch (cmd)
                        {
                            case StopScanningCommand cmdStopScanning:
                            // A shutdown during scanning stops the scan the same way an explicit
                            // stop does, leaving the state Idle.
                            case ShutdownCommand cmdShutdown:
                                PerformStopScanningAsync().Wait();
                                break;
                            default:
                                cmd.SetRejected();
                                break;
                        }
                        break;

                    case FSMState.Connected:
                        switch (cmd)
                        {
                            // Queued by OnConnectionLost. It moves the state to Reconnecting and
                            // tries once to connect again.
                            case ConnectionLostCommand cmdConnectionLost:
                                PerformReconnectAsync().Wait();
                                break;
                            case DisconnectCommand cmdDisconnect:
                                PerformDisconnectAsync(cmdDisconnect).Wait();
                                break;
                            // A shutdown passes a null command because nobody is waiting on the
                            // result of the disconnect.
                            case ShutdownCommand cmdShutdown:
                                PerformDisconnectAsync(null).Wait();
                                break;
                            case CancelRecordingCommand cmdCancelRecording:
                                PerformCancelRecordingAsync(cmdCancelRecording).Wait();
                                break;
                            case DiscardDataCommand cmdDiscardData:
                                PerformDiscardDataAsync(cmdDiscardData).Wait();
                                break;
                            case RequestStatusCommand cmdRequestStatus:
                                PerformRequestStatusAsync(cmdRequestStatus).Wait();
                                break;
                            case RequestRecordStatusCommand cmdReqRecStatus:
                                PerformRequestRecordingStatusAsync(cmdReqRecStatus).Wait();
                                break;
                            case RequestSyncStatusCommand cmdReqSyncStatus:
                                PerformRequestSyncingStatusAsync(cmdReqSyncStatus).Wait();
                                break;
                            case StartRecordingCommand cmdStartRecording:
                                PerformStartRecordingAsync(cmdStartRecording).Wait();
                                break;
                            case StopRecordingCommand cmdStopRecording:
                                PerformStopRecordingAsync(cmdStopRecording).Wait();
                                break;
                            case StartDataCollectingCommand cmdStartDataCollecting:
                                PerformStartDataCollectingAsync(cmdStartDataCollecting).Wait();
                                break;
                            case StartSyncCommand cmdStartSync:
                                PerformStartSyncAsync(cmdStartSync).Wait();
                                break;
                            case CancelSyncCommand cmdCancelSync:
                                PerformCancelSyncAsync(cmdCancelSync).Wait();
                                break;
                            case StopDataCollectingCommand cmdStopDataCollecting:
                                PerformStopDataCollectingAsync(cmdStopDataCollecting).Wait();
                                break;
                            case SetHeatmapEnableCommand cmdSetHeatmapEnable:
                                PerformSetHeatmapEnableCommand(cmdSetHeatmapEnable).Wait();
                                break;
                            case SetHeatmapDisableCommand cmdSetHeatmapDisable:
                                PerformSetHeatmapDisableCommand(cmdSetHeatmapDisable).Wait();
                                break;
                            case SetHeatmapConfigCommand cmdSetHeatmapConfig:
                                PerformSetHeatmapConfigCommand(cmdSetHeatmapConfig).Wait();
                                break;
                            default:
                                cmd.SetRejected();
                                break;
                        }
                        break;

                    // In this state only reconnect attempts, disconnects and shutdown are handled.
                    // Device commands are rejected until the connection is back.
                    case FSMState.Reconnecting:
                        switch (cmd)
                        {
                            // Each failed attempt queues the next ReconnectCommand. Commands
                            // queued in between, such as a disconnect, therefore run before the
                            // next attempt.
                            case ReconnectCommand cmdReconnect:
                                PerformReconnectAsync().Wait();
                                break;
                            case DisconnectCommand cmdDisconnect:
                                PerformDisconnectAsync(cmdDisconnect).Wait();
                                break;
                            case ShutdownCommand cmdShutdown:
                                PerformDisconnectAsync(null).Wait();
                                break;
                            default:
                                cmd.SetRejected();
                                break;
                        }
                        break;
                }
            } //end foreach
        }


        //FSM ACTION METHODS------------------------------------------------------------------------

        private async Task PerformStartScanningAsync(String portName, Action<ISoleDevice> soleDiscoveredCallback)
        {
            //try to call API function
            try
            {
                // The state changes only after the controller call has returned without an
                // exception.
                await mSoleController.StartScanningAsync(portName, soleDiscoveredCallback);
                mFSMState = FSMState.Scanning;
                // Reports true to the caller awaiting StartScanningAsync.
                mStartScanningCompletionSource?.TrySetResult(true);

            } catch
            {
                // A failure goes back to Idle and is reported to the caller as false, not as an
                // exception.
                mFSMState = FSMState.Idle;
                mStartScanningCompletionSource?.TrySetResult(false);
            }
        }


        /// <summary>
        /// Always ends in Idle and releases the waiting caller, even when the controller fails to
        /// stop scanning.
        /// </summary>
        private async Task PerformStopScanningAsync()
        {
            //try to call API function
            try
            {
                await mSoleController.StopScanningAsync();
                
            }
            catch
            {
                //nothing to do here
            }
            mFSMState = FSMState.Idle;
            // Lets StopScanningAsync return. For a shutdown, no stop was requested and the source
            // may be null or already set, which is why it is null-checked and TrySet is used.
            mStopScanningCompletionSource?.TrySetResult(null);
        }


        private async Task PerformConnectAsync(ConnectCommand cmd)
        {
            // The interface is set up before connecting, from the images folder under the current
            // working directory.
            mSoleController.InitializeGarrovanInterface(System.Environment.CurrentDirectory + @"\Resources\Images");

            //try to call API function
            try
            {
                // The two handlers passed in are how the controller reports status updates and a
                // lost connection back to this class.
                await mSoleController.ConnectAsync(cmd.PortName, cmd.Device, OnDeviceStatusReceived, OnConnectionLost);
                mFSMState = FSMState.Connected;  

                cmd.SetCompleted();
            } catch
            {
                // On failure the interface set up above is torn down again, and the state goes
                // back to Idle, so a later Connect starts from a clean state.
                mSoleController.DestroyGarrovanInterface();
                mFSMState = FSMState.Idle;
                
                // The caller gets a generic exception; the controller's own exception is not
                // passed on.
                cmd.SetException(new Exception("Connect failed"));
            }
        }


        /// <summary>
        /// Makes a single connect attempt per command. Retrying is done by queueing a new command
        /// rather than by looping here, which keeps the worker free to handle a disconnect or
        /// shutdown between attempts.
        /// </summary>
        private async Task PerformReconnectAsync()
        {
            mFSMState = FSMState.Reconnecting;

            //try to call API function
            while (true)
            {
                try
                {
                    // Uses the port and device stored when Connect was first called, and registers
                    // the same callbacks again.
                    await mSoleController.ConnectAsync(mConnectionStruct.PortName, mConnectionStruct.Connection.Device, OnDeviceStatusReceived, OnConnectionLost);
                    mFSMState = FSMState.Connected;
                    // Tells the application that the connection has been re-established.
                    mConnectionStruct.ConnectionEstablishedHandler?.Invoke();
                    break;
                }
                catch
                {
                    // The state stays Reconnecting while waiting. For example, if each attempt
                    // takes 200 ms to fail, a new attempt starts about every 700 ms.
                    await Task.Delay(RECONNECT_LOOP_PERIOD_MS);

                    //Start a new command   
                    AddCommandIfNotCompleteAdding(new  ReconnectCommand());
                    // Leaves the loop after this one attempt; the next attempt comes from the
                    // queued ReconnectCommand.
                    break;
                }
            }
        }


        /// <summary>
        /// Used for both an explicit disconnect and a shutdown. Errors from the controller are
        /// swallowed, so the local cleanup below always runs.
        /// </summary>
        private async Task PerformDisconnectAsync(DisconnectCommand cmd)
        {
            //try to call API function
            try
            {
                //send real disconnect request to the base station
                await mSoleController.DisconnectAsync();
            }
            catch
            {
                //nothing to do here
            }

            //ignore exceptions in this FSM cycle

            mSoleController.DestroyGarrovanInterface();
            // Once the state is Idle, OnDeviceStatusReceived drops any status updates that still
            // arrive.
            mFSMState = FSMState.Idle;
            // Clearing the struct drops the application's handlers, so a later lost-connection
            // callback can no longer reach the old handlers.
            mConnectionStruct = new ConnectionStruct();
            cmd?.SetCompleted(); //could be null in case of shutdown
        }


        /// <summary>
        /// This and the following Perform methods share one pattern: call the controller, then
        /// complete the command with its result, or with the exception the controller threw.
        /// </summary>
        private async Task PerformCancelRecordingAsync(CancelRecordingCommand cmd)
        {
            //try to call API function
            try
            {
                await mSoleController.CancelRecordingAsync();
                cmd.SetCompleted();

            }
            catch (Exception ex)
            {
                cmd.SetException(ex);
            }
        }


        private async Task PerformDiscardDataAsync(DiscardDataCommand cmd)
        {
            //try to call API function
            try
            {
                await mSoleController.DiscardDataAsync();
                cmd.SetCompleted();

            }
            catch (Exception ex)
            {
                cmd.SetException(ex);
            }
        }


        private async Task PerformRequestStatusAsync(RequestStatusCommand cmd)
        {
            //try to call API function
            try
            {
                // The status object becomes the result of the caller's RequestStatusAsync task.
                ISoleDeviceStatus status = await mSoleController.RequestStatusAsync();
                cmd.SetCompleted(status);

            }
            catch (Exception ex)
            {
                cmd.SetException(ex);
            }
        }

        private async Task PerformRequestRecordingStatusAsync(RequestRecordStatusCommand cmd)
        {
            //try to call API function
            try
            {
                ISoleDeviceRecordStatus status = await mSoleController.RequestRecordStatusAsync();
                cmd.SetCompleted(status);
            }
            catch (Exception ex)
            {
                cmd.SetException(ex);
            }
        }

        private async Task PerformRequestSyncingStatusAsync(RequestSyncStatusCommand cmd)
        {
            //try to call API function
            try
            {
                ISoleDeviceSyncStatus status = await mSoleController.RequestSyncStatusAsync().ConfigureAwait(false);
                cmd.SetCompleted(status);
            }
            catch (Exception ex)
            {
                cmd.SetException(ex);
            }
        }


        private async Task PerformStartRecordingAsync(StartRecordingCommand cmd)
        {
            //try to call API function
            try
            {
                // The callback is handed to the controller unchanged, and the start result goes
                // back to the caller.
                IRecordingStartResult data = await mSoleController.StartRecordingAsync(cmd.RecordConfiguration, cmd.RecordStartedRightCallback);
                cmd.SetCompleted(data);

            }
            catch (Exception ex)
            {
                cmd.SetException(ex);
            }
        }

        private async Task PerformStopRecordingAsync(StopRecordingCommand cmd)
        {
            //try to call API function
            try
            {
                await mSoleController.StopRecordingAsync(cmd.RecordConfiguration);
                cmd.SetCompleted();

            }
            catch (Exception ex)
            {
                cmd.SetException(ex);
            }
        }

        private async Task PerformStartDataCollectingAsync(StartDataCollectingCommand cmd)
        {
            //try to call API function
            try
            {
                await mSoleController.StartDataCollectingAsync(cmd.RecordConfiguration);
                cmd.SetCompleted();
            }
            catch (Exception ex)
            {
                cmd.SetException(ex);
            }
        }

        private async Task PerformStartSyncAsync(StartSyncCommand cmd)
        {
            //try to call API function
            try
            {
                // The progress, finished and timeout callbacks are passed straight to the
                // controller. The command completes when the controller call returns.
                await mSoleController.StartSyncAsync(cmd.RecordID, cmd.LoadingProgressCallback, cmd.Finished, cmd.Timeout);
                cmd.SetCompleted();
            }
            catch (Exception ex)
            {
                cmd.SetException(ex);
            }
        }

        private async Task PerformCancelSyncAsync(CancelSyncCommand cmd)
        {
            //try to call API function
            try
            {
                await mSoleController.CancelSyncAsync();
                cmd.SetCompleted();
            }
            catch (Exception ex)
            {
                cmd.SetException(ex);
            }
        }

        private async Task PerformStopDataCollectingAsync(StopDataCollectingCommand cmd)
        {
            //try to call API function
            try
            {
                // The collected record data is returned to the caller of StopDataCollectingAsync.
                IRecordData data = await mSoleController.StopDataCollectingAsync(cmd.RecordConfiguration);
                cmd.SetCompleted(data);
            }
            catch (Exception ex)
            {
                cmd.SetException(ex);
            }
        }

        /// <summary>
        /// Sets up live streaming. The heatmap delegate is registered before the heatmap is turned
        /// on, and for each sensor that the configuration enables, its delegate is set before its
        /// live data is requested.
        /// </summary>
        private async Task PerformSetHeatmapEnableCommand(SetHeatmapEnableCommand cmd)
        {
            //try to call API function
            mLiveHeatMapStreamingRequested = true;
            try
            {
                // If any step throws, the steps done before it stay applied and the active flag
                // keeps its old value.
                await mSoleController.SetHeatmapDelegateAsync(cmd.HeatMapDelegate);
                await mSoleController.SetHeatmapActiveAsync(true);

                // enable also recording configured sensors
                IRecordConfiguration config = cmd.LiveHeatmapConfig;
                // The sample period from the configuration is passed along with the request to
                // turn live pressure data on.
                if (config.IsPressureActivated)
                {
                    await mSoleController.SetPressureDataDelegateAsync(config.pressureDelegate);
                    await mSoleController.RequestLivePressureState(true, config.PressureSamplePeriod);
                }
                if (config.IsAccelerationActivated)
                {
                    await mSoleController.SetAccelDataDelegateAsync(config.accelDelegate);
                    await mSoleController.RequestLiveAccelState(true, config.AccelerationSamplePeriod);
                }
                // Ground reaction force only needs its delegate. It has no live-state request of
                // its own here.
                if (config.IsGRFActivated)
                {
                    await mSoleController.SetGRFDataDelegateAsync(config.grfDelegate);
                }
                cmd.SetCompleted();
                // Set only after every step has succeeded.
                mLiveHeatMapStreamingActive = true;
            }
            catch (Exception ex)
            {
                cmd.SetException(ex);
            }

        }

        /// <summary>
        /// Undoes the enable steps in reverse order: each sensor's live data is turned off before
        /// its delegate is cleared, and the heatmap is turned off before its delegate is cleared.
        /// </summary>
        private async Task PerformSetHeatmapDisableCommand(SetHeatmapDisableCommand cmd)
        {
            //try to call API function
            mLiveHeatMapStreamingRequested = false;
            try
            {
                // The sensors to turn off come from the configuration passed in, so it should
                // match the one used to enable them; sensors it leaves out are not touched.
                IRecordConfiguration config = cmd.LiveHeatmapConfig;
                if (config.IsPressureActivated)
                {
                    await mSoleController.RequestLivePressureState(false, config.PressureSamplePeriod);
                    await mSoleController.SetPressureDataDelegateAsync(null);
                }
                if (config.IsAccelerationActivated)
                {
                    await mSoleController.RequestLiveAccelState(false, config.AccelerationSamplePeriod);
                    await mSoleController.SetAccelDataDelegateAsync(null);
                }
                if (config.IsGRFActivated)
                {
                    await mSoleController.SetGRFDataDelegateAsync(null);
                }
                await mSoleController.SetHeatmapActiveAsync(false);
                await mSoleController.SetHeatmapDelegateAsync(null);
                cmd.SetCompleted();
                mLiveHeatMapStreamingActive = false;
            }
            catch (Exception ex)
            {
                cmd.SetException(ex);
            }
        }

        /// <summary>
        /// Passes the adaptive maximum and minimum settings to the controller unchanged.
        /// </summary>
        private async Task PerformSetHeatmapConfigCommand(SetHeatmapConfigCommand cmd)
        {
            //try to call API function
            try
            {
                await mSoleController.ApplyHeatmapConfig(cmd.AdaptiveMaxActive, cmd.AdaptiveMaxInitValue, cmd.AdaptiveMinActive, cmd.AdaptiveMinInitValues);
                cmd.SetCompleted();
            }
            catch (Exception ex)
            {
                cmd.SetException(ex);
            }
        }

        //----------------------------------------------------------------------------------------------


        private void OnDeviceStatusReceived(ISoleDeviceStatus deviceStatus)
        {
            // Status updates can still arrive while reconnecting or after a disconnect. They reach
            // the application only while connected.
            if(mFSMState != FSMState.Connected)
            {
                return;     // discard message if not connected (e.g. after user requested a disconnect, or connection lost). 
            }
            // The handler is null-checked because the struct may have been reset.
            mConnectionStruct.DeviceStatusHandler?.Invoke(deviceStatus);
        }


        /// <summary>
        /// Called by the controller when the link drops. The reconnect is not run here; it is
        /// queued so that it runs on the worker thread, in order with other commands.
        /// </summary>
        private void OnConnectionLost()
        {
            //add command to FSM queue not to execute it asynchronously 
            AddCommandIfNotCompleteAdding(new ConnectionLostCommand());

            //inform application
            mConnectionStruct.ConnectionLostHandler?.Invoke();
        }


        //PUBLIC ACTION METHODS------------------------------------------------------------------------

        /// <summary>
        /// Connect to a given device on the given port.
        /// Connection is made on the calling thread and hence blocks caller
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="device"></param>
        /// <param name="connectionLostHandler">Registers a delegate that will be called if connection has been lost. The application shall assume a shutdown of the connection</param>
        /// <param name="connectionEstablishedHandler">Registers a delegate that will be called if connection has been established. The application shall assume a reestablished connection.</param>
        /// <param name="deviceStatusHandler">Registers a delegate that will be called if a new device status is received, that is as soon as the connection is established, and then in a fixed period of some hundred milliseconds.</param>
        /// <returns></returns>
        public ISoleConnection Connect(String portName, ISoleDevice device, Action connectionLostHandler, Action connectionEstablishedHandler, Action<ISoleDeviceStatus> deviceStatusHandler)
        {
            // Read on the caller's thread. The check refuses a Connect unless the worker's last
            // state was Idle.
            if (mFSMState != FSMState.Idle)
            {
                throw new WrongStateException();
            }

            //create result object
            SoleConnection connection = new SoleConnection(device, this);

            //create connection struct containing a connection and callbacks, the connection is FSM private and shall be set from its thread only
            mConnectionStruct = new ConnectionStruct()
            {
                Connection = connection,
                PortName = portName,
                ConnectionLostHandler = connectionLostHandler,
                ConnectionEstablishedHandler = connectionEstablishedHandler,
                DeviceStatusHandler = deviceStatusHandler,
            };

            // The connection struct is filled in before the command is queued, so the callbacks
            // and reconnect find the handlers as soon as the connect runs.
            ConnectCommand cmd = new ConnectCommand(portName, device);
            AddCommandIfNotCompleteAdding(cmd);

            //block waiting for command execution 
            Task task = cmd.CompletionTask;
            // Blocks the calling thread until the worker has handled the connect.
            task.Wait();    

            // A successful connect returns the connection object created above.
            if(task.Status == TaskStatus.RanToCompletion)
            {
                return connection;
            } else
            {
                // On failure the unused connection object is disposed before the error is raised.
                connection.Dispose();
                // Throws the task's exception if it has one, and otherwise a generic one.
                throw task.Exception ?? throw new Exception("Connection failed");
            }
        }

        /// <summary>
        /// Serial port of the USB dongle, set by the app from its settings.
        /// </summary>
        public static string PortName { get; set; }

        /// <summary>
        /// Same as the main Connect, using the static PortName.
        /// </summary>
        public ISoleConnection Connect(ISoleDevice device, Action connectionLostHandler, Action connectionEstablishedHandler, Action<ISoleDeviceStatus> deviceStatusHandler)
        {
            return Connect(PortName, device, connectionLostHandler, connectionEstablishedHandler, deviceStatusHandler);
        }

        /// <summary>
        /// Scans on the static PortName. The removal callback is not used by this overload.
        /// </summary>
        public Task<bool> StartScanningAsync(Action<ISoleDevice> soleDiscoveredCallback, Action<string> onSoleRemoved)
        {
            return StartScanningAsync(PortName, soleDiscoveredCallback);
        }

        /// <summary>
        /// Refuses the call unless the state is Idle. The result is true when scanning started and
        /// false when the controller failed.
        /// </summary>
        public async Task<bool> StartScanningAsync(String portName, Action<ISoleDevice> soleDiscoveredCallback)
        {
            if (mFSMState != FSMState.Idle)
            {
                throw new WrongStateException();
            }

            // A new completion source for each call; the worker sets it in
            // PerformStartScanningAsync.
            mStartScanningCompletionSource = new TaskCompletionSource<bool>();

            AddCommandIfNotCompleteAdding(new StartScanningCommand(portName, soleDiscoveredCallback));

            return await mStartScanningCompletionSource.Task;
        }


        /// <summary>
        /// Allowed only while Scanning. It waits until the worker has stopped scanning and returned
        /// to Idle.
        /// </summary>
        public async Task StopScanningAsync()
        {
            if (mFSMState != FSMState.Scanning)
            {
                throw new WrongStateException();
            }

            mStopScanningCompletionSource = new TaskCompletionSource<object>();

            AddCommandIfNotCompleteAdding(new StopScanningCommand());

            await mStopScanningCompletionSource.Task;
        }


        /// <summary>
        /// Queues the shutdown, then closes the queue so that the worker ends after it has handled
        /// everything already queued. The controller is shut down last, once nothing can call it
        /// anymore.
        /// </summary>
        public async Task ShutdownAsync()
        {
            AddCommandIfNotCompleteAdding(new ShutdownCommand());
            // Commands added after this are dropped by AddCommandIfNotCompleteAdding.
            mCommandQueue.CompleteAdding();

            // The blocking Join runs on a thread-pool thread, so the caller waits asynchronously.
            await Task.Run(() => { mFSMThread.Join(); }).ConfigureAwait(false);

            await mSoleController.ShutdownAsync().ConfigureAwait(false);
        }


        /// <summary>
        /// Each public device method follows one pattern: queue a command and await its completion
        /// task. The awaited result is the value or exception set by the matching Perform method,
        /// and a command sent in a state that does not handle it is rejected by the worker.
        /// </summary>
        public async Task CancelRecordingAsync()
        {
            CancelRecordingCommand cmd = new CancelRecordingCommand();
            AddCommandIfNotCompleteAdding(cmd);

            //block waiting for command execution 
            await cmd.CompletionTask.ConfigureAwait(false);
        }

        public async Task DiscardDataAsync()
        {
            DiscardDataCommand cmd = new DiscardDataCommand();
            AddCommandIfNotCompleteAdding(cmd);

            //block waiting for command execution 
            await cmd.CompletionTask.ConfigureAwait(false);
        }


        /// <summary>
        /// Returns the device status produced by PerformRequestStatusAsync.
        /// </summary>
        public async Task<ISoleDeviceStatus> RequestStatusAsync()
        {
            RequestStatusCommand cmd = new RequestStatusCommand();
            AddCommandIfNotCompleteAdding(cmd);

            //block waiting for command execution 
            return await cmd.CompletionTask.ConfigureAwait(false);
        }

        public async Task<ISoleDeviceRecordStatus> RequestRecordStatusAsync()
        {
            RequestRecordStatusCommand cmd = new RequestRecordStatusCommand();
            AddCommandIfNotCompleteAdding(cmd);

            //block waiting for command execution 
            return await cmd.CompletionTask.ConfigureAwait(false);
        }

        public async Task<ISoleDeviceSyncStatus> RequestSyncStatusAsync()
        {
            RequestSyncStatusCommand cmd = new RequestSyncStatusCommand();
            AddCommandIfNotCompleteAdding(cmd);

            //block waiting for command execution 
            return await cmd.CompletionTask.ConfigureAwait(false);
        }

        /// <summary>
        /// The delegate and configuration are carried in the command to
        /// PerformSetHeatmapEnableCommand.
        /// </summary>
        public async Task StartLiveHeatmapAsync(Action<ISoleLiveHeatmapData> heatMapDelegate, IRecordConfiguration liveHeatmapConfig)
        {
            SetHeatmapEnableCommand cmd = new SetHeatmapEnableCommand(heatMapDelegate, liveHeatmapConfig);
            AddCommandIfNotCompleteAdding(cmd);

            //block waiting for command execution 
            await cmd.CompletionTask.ConfigureAwait(false);
        }

        /// <summary>
        /// The configuration should list the same sensors that were enabled, because only those are
        /// turned off.
        /// </summary>
        public async Task StopLiveHeatmapAsync(IRecordConfiguration liveHeatmapConfig)
        {
            SetHeatmapDisableCommand cmd = new SetHeatmapDisableCommand(liveHeatmapConfig);
            AddCommandIfNotCompleteAdding(cmd);

            //block waiting for command execution 
            await cmd.CompletionTask.ConfigureAwait(false);
        }

        /// <summary>
        /// The settings are carried in the command and passed on to the controller unchanged.
        /// </summary>
        public async Task ConfigLiveHeatmapAsync(bool adaptiveMaxActive, int adaptiveMaxInitValue, bool adaptiveMinActive, int[] adaptiveMinInitValues)
        {
            SetHeatmapConfigCommand cmd = new SetHeatmapConfigCommand(adaptiveMaxActive, adaptiveMaxInitValue, adaptiveMinActive, adaptiveMinInitValues);
            AddCommandIfNotCompleteAdding(cmd);

            //block waiting for command execution 
            await cmd.CompletionTask.ConfigureAwait(false);
        }

        public async Task<IRecordingStartResult> StartRecordingAsync(IRecordConfiguration recordConfiguration, Action recordStartedRightCallback)
        {
            StartRecordingCommand cmd = new StartRecordingCommand(recordConfiguration, recordStartedRightCallback);
            AddCommandIfNotCompleteAdding(cmd);

            //block waiting for command execution 
            return await cmd.CompletionTask.ConfigureAwait(false);
        }

        public async Task StopRecordingAsync(IRecordConfiguration recordConfiguration)
        {
            StopRecordingCommand cmd = new StopRecordingCommand(recordConfiguration);
            AddCommandIfNotCompleteAdding(cmd);

            //block waiting for command execution 
            await cmd.CompletionTask.ConfigureAwait(false);
        }

        public async Task StartDataCollectingAsync(IRecordConfiguration recordConfiguration)
        {
            StartDataCollectingCommand cmd = new StartDataCollectingCommand(recordConfiguration);
            AddCommandIfNotCompleteAdding(cmd);

            //block waiting for command execution 
            await cmd.CompletionTask.ConfigureAwait(false);
        }

        public async Task StartSyncAsync(Guid recordID, Action<String> LoadingProgressCallback, Action finished, Action timeout)
        {
            StartSyncCommand cmd = new StartSyncCommand(recordID, LoadingProgressCallback, finished, timeout);
            AddCommandIfNotCompleteAdding(cmd);

            //block waiting for command execution 
            await cmd.CompletionTask.ConfigureAwait(false);
        }

        public async Task CancelSyncAsync()
        {
            CancelSyncCommand cmd = new CancelSyncCommand();
            AddCommandIfNotCompleteAdding(cmd);

            //block waiting for command execution 
            await cmd.CompletionTask.ConfigureAwait(false);
        }

        public async Task<IRecordData> StopDataCollectingAsync(IRecordConfiguration recordConfiguration)
        {
            StopDataCollectingCommand cmd = new StopDataCollectingCommand(recordConfiguration);
            AddCommandIfNotCompleteAdding(cmd);

            //block waiting for command execution 
            return await cmd.CompletionTask.ConfigureAwait(false);
        }

        /// <summary>
        /// Queues a disconnect. The worker handles it only while Connected or Reconnecting, and it
        /// ends in Idle even if the controller reports an error.
        /// </summary>
        public async Task DisconnectAsync()
        {
            DisconnectCommand cmd = new DisconnectCommand();
            AddCommandIfNotCompleteAdding(cmd);

            //block waiting for command execution 
            await cmd.CompletionTask.ConfigureAwait(false);
        }


        //OTHER METHODS

        /// <summary>
        /// Tries to add command to queue and ignores InvalidOperationException - which occurs when calling after CompleteAdding()
        /// </summary>
        /// <param name="cmd"></param>
        private void AddCommandIfNotCompleteAdding(BaseCommand cmd)
        {
            // Checking first avoids the exception in the common case. The catch still covers
            // CompleteAdding being called between the check and the Add.
            if (!mCommandQueue.IsAddingCompleted)
            {
                try
                {
                    // If the add is refused, the command is dropped without any error reaching the
                    // caller.
                    mCommandQueue.Add(cmd);
                }
                catch (InvalidOperationException)
                {
                    //do nothing
                }
            }
        }


        /// <summary>
        /// A value type: assigning a new instance replaces the whole set of connection details at
        /// once, and the default value has every field null.
        /// </summary>
        private struct ConnectionStruct
        {
            public String PortName { get; set; }
            /// <summary>
            /// The connection returned to the application by Connect; reconnects read its device.
            /// </summary>
            public ISoleConnection Connection { get; set; }

            public Action ConnectionLostHandler { get; set; }
            public Action ConnectionEstablishedHandler { get; set; }
            public Action<ISoleDeviceStatus> DeviceStatusHandler { get; set; }
        }


        /// <summary>
        /// Idle to Scanning or Connected; Scanning back to Idle; Connected to Reconnecting on a
        /// lost connection and back on success; Connected or Reconnecting to Idle on disconnect or
        /// shutdown.
        /// </summary>
        private enum FSMState { Idle, Scanning, Connected, Reconnecting };


        /// <summary>
        /// Implemented explicitly, so it is reached only through the interface. It yields one
        /// entry, named after the command queue.
        /// </summary>
        IEnumerable<KeyValuePair<string, int?>> Base.Utils.IQueueStatusProvider.GetQueueLengths()
        {
            // The count is taken at the moment of the call. The null-conditional operator gives
            // null if the queue field is null.
            yield return new KeyValuePair<string, int?>("SoleConnector.mCommandQueue", mCommandQueue?.Count);
        }

    }
}
