using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using dorviVo.Base;
using dorviVo.Base.SoleConnector;
using dorviVo.Base.Utils;
using dorviVo.IxlaLio;
using DrariDex;
using System;
using System.Threading;

namespace dorviVo.SoleConnector.Controller
{
    /// <summary>
    /// Wrapper for the GarrovanInterface library, which directly interacts with the measurement
    /// hardware.
    /// </summary>
    public class GarrovanInterfaceController : IGarrovanInterfaceController
    {
        /// <summary>State lock, used to force thread-safety for operations and data</summary>
        private readonly object mGarrovanInterfaceLock = new object();

        /// <summary>Logging instance</summary>
        private readonly ILogger mLogger;

        /// <summary>Internal instance of the GarrovanInterfaceLib</summary>
        private GarrovanInterface mGarrovanInterface;

        /// <summary>Byte array containing the live heatmap data for the right sole</summary>
        private byte[] mLiveHeatmapRightArray;

        /// <summary>Byte array containing the live heatmap data for the left sole</summary>
        private byte[] mLiveHeatmapLeftArray;

        /// <summary>Callback action for new heatmap data</summary>
        private Action<ISoleLiveHeatmapData> mHeatmapCallback;

        /// <summary>
        /// Instantiates a new <see cref="GarrovanInterfaceController"/>.
        /// </summary>
        /// <param name="logger">Logging instance.</param>
        public GarrovanInterfaceController(ILogger logger)
        {
            mLogger = logger;
        }

        /// <summary>
        /// Checks if the controller is initialized.
        /// </summary>
        /// <returns>True if initialized, false otherwise.</returns>
        public bool IsInitialized()
        {
            lock (mGarrovanInterfaceLock)
            {
                return mGarrovanInterface != null;
            }
        }

        /// <summary>
        /// Initalizes an instance of the GarrovanInterfaceLib instance.
        /// Only initalizes, if there is no instance set.
        /// </summary>
        public void Initialize(SendDataDelegate DelegatedSendData, DataReceivedDelegate DelegatedDataReceived, SyncDataReceivedDelegate DelegatedSyncDataReceived, LogMessageDelegate DelegatedLogMessageReceived)
        {
            lock (mGarrovanInterfaceLock)
            {
                if (mGarrovanInterface != null)
                {
                    System.Diagnostics.Debugger.Break();
                    return;
                }

                mLogger.Log(">> InitializeGarrovanInterface", LogTag.GARROVANINTERFACE);

                var garrovanInterface = new GarrovanInterface();
                garrovanInterface.setSendDataDelegate(DelegatedSendData);
                garrovanInterface.setDataReceivedDelegate(DelegatedDataReceived);
                garrovanInterface.setSyncDataReceivedDelegate(DelegatedSyncDataReceived);
                garrovanInterface.setLogMessageDelegate(DelegatedLogMessageReceived);

                // Set heatmap matrices after library initialization
                Analyzer.LoadHeatmapParamMatrices((id, rgba, width, height, colorOrder) =>
                {
                    garrovanInterface.setHeatmapParam(id, rgba, width, height, colorOrder);
                    return true;
                },
                out ushort leftMatrixHeight, out ushort rightMatrixHeight);

                garrovanInterface.setHeatmapPixelformat(2);
                int pixelBytesSize = 4; // 32 Bits
                int numberPaddingPerRow = (4 * (((leftMatrixHeight * (8 * pixelBytesSize) + 7) / 8 + 3) / 4)) - (leftMatrixHeight * pixelBytesSize);
                int liveHeatmapArraySize = (leftMatrixHeight * rightMatrixHeight * pixelBytesSize) + (numberPaddingPerRow * rightMatrixHeight);
                mLiveHeatmapRightArray = new byte[liveHeatmapArraySize];
                mLiveHeatmapLeftArray = new byte[liveHeatmapArraySize];
                garrovanInterface.setHeatmapBuffer(1, mLiveHeatmapRightArray);
                garrovanInterface.setHeatmapBuffer(2, mLiveHeatmapLeftArray);
                garrovanInterface.setHeatmapRenderThreadCount(1);

                int minAdaptiveVal = 250;
                garrovanInterface.setHeatmapAdaptiveCalibration(true, 400, true, new int[] { minAdaptiveVal, minAdaptiveVal, minAdaptiveVal,
                                                                                             minAdaptiveVal, minAdaptiveVal, minAdaptiveVal,
                                                                                             minAdaptiveVal, minAdaptiveVal, minAdaptiveVal,
                                                                                             minAdaptiveVal, minAdaptiveVal, minAdaptiveVal });

                mGarrovanInterface = garrovanInterface;
                mLogger.Log("<< InitializeGarrovanInterface", LogTag.GARROVANINTERFACE);
            }
        }

        /// <summary>
        /// Clears the internal instance of the GarrovanInterfaceLib and sets all callbacks to dummy functions.
        /// </summary>
        public void Destroy()
        {
            lock (mGarrovanInterfaceLock)
            {
                if (mGarrovanInterface == null)
                {
                    System.Diagnostics.Debugger.Break();
                    return;
                }

                mLogger.Log(">> DestroyGarrovanInterface", LogTag.GARROVANINTERFACE);
                var si = mGarrovanInterface;
                mGarrovanInterface = null;

                si.setSendDataDelegate((data, length) => { });
                si.setDataReceivedDelegate((data) => { });

                si.setSyncDataReceivedDelegate((data) => { });

                si.setPressureDataReceivedDelegate((data) => { });
                si.setPressureFileReceivedDelegate((data) => { });
                si.setPressureCsvFileReceivedDelegate((data) => { });

                si.setAccelDataReceivedDelegate((data) => { });
                si.setAccelFileReceivedDelegate((data) => { });
                si.setAccelCsvFileReceivedDelegate((data) => { });

                si.setGyroDataReceivedDelegate((data) => { });
                si.setGyroFileReceivedDelegate((data) => { });
                si.setGyroCsvFileReceivedDelegate((data) => { });

                si.setMagnDataReceivedDelegate((data) => { });
                si.setMagnFileReceivedDelegate((data) => { });
                si.setMagnCsvFileReceivedDelegate((data) => { });

                si.setLogMessageDelegate((level, message) => { });

                si.Dispose();
                mLogger.Log("<< DestroyGarrovanInterface", LogTag.GARROVANINTERFACE);
            }
        }

        /// <summary>
        /// Interprets received pressure live data.
        /// </summary>
        /// <param name="pressureDataBytes">Pressure data.</param>
        public void InterpretPressureData(byte[] pressureDataBytes)
        {
            lock (mGarrovanInterfaceLock)
            {
                mLogger.Log("pressure forwarding " + Thread.CurrentThread.Name, LogTag.SOLEDEVICECONNECTOR, LogLevel.DEBUG4);
                mGarrovanInterface?.interpretPressureData(pressureDataBytes);
                mLogger.Log("pressure finished " + Thread.CurrentThread.Name, LogTag.SOLEDEVICECONNECTOR, LogLevel.DEBUG4);
            }
        }

        /// <summary>
        /// Interprets received acceleration live data.
        /// </summary>
        /// <param name="accelDataBytes">Acceleration data.</param>
        public void InterpretAccelerationData(byte[] accelDataBytes)
        {
            lock (mGarrovanInterfaceLock)
            {
                mLogger.Log("accel forwarding " + Thread.CurrentThread.Name, LogTag.SOLEDEVICECONNECTOR, LogLevel.DEBUG4);
                mGarrovanInterface?.interpretAccelData(accelDataBytes);
                mLogger.Log("accel finished " + Thread.CurrentThread.Name, LogTag.SOLEDEVICECONNECTOR, LogLevel.DEBUG4);
            }
        }

        /// <summary>
        /// Interprets received gyroscope live data.
        /// </summary>
        /// <param name="gyroDataBytes">Gyroscope data.</param>
        public void InterpretGyroData(byte[] gyroDataBytes)
        {
            lock (mGarrovanInterfaceLock)
            {
                mLogger.Log("gyro forwarding " + Thread.CurrentThread.Name, LogTag.SOLEDEVICECONNECTOR, LogLevel.DEBUG4);
                mGarrovanInterface?.interpretGyroData(gyroDataBytes);
                mLogger.Log("gyro finished " + Thread.CurrentThread.Name, LogTag.SOLEDEVICECONNECTOR, LogLevel.DEBUG4);
            }
        }

        /// <summary>
        /// Interprets received magnetometer live data.
        /// </summary>
        /// <param name="magnDataBytes">Magnetometer data.</param>
        public void InterpretMagnData(byte[] magnDataBytes)
        {
            lock (mGarrovanInterfaceLock)
            {
                mLogger.Log("magn forwarding " + Thread.CurrentThread.Name, LogTag.SOLEDEVICECONNECTOR, LogLevel.DEBUG4);
                mGarrovanInterface?.interpretMagnData(magnDataBytes);
                mLogger.Log("magn finished " + Thread.CurrentThread.Name, LogTag.SOLEDEVICECONNECTOR, LogLevel.DEBUG4);
            }
        }

        /// <summary>
        /// Interprets received messages.
        /// </summary>
        /// <param name="messageDataBytes">Message data.</param>
        public void InterpretMsgData(byte[] messageDataBytes)
        {
            lock (mGarrovanInterfaceLock)
            {
                mLogger.Log("primary_data forwarding", LogTag.SOLEDEVICECONNECTOR, LogLevel.DEBUG4);
                mGarrovanInterface?.interpretMsgData(messageDataBytes);
                mLogger.Log("primary_data finished", LogTag.SOLEDEVICECONNECTOR, LogLevel.DEBUG4);
            }
        }

        /// <summary>
        /// Interprets received sync data.
        /// </summary>
        /// <param name="syncDataBytes">Sync data.</param>
        public void InterpretSyncData(byte[] syncDataBytes)
        {
            lock (mGarrovanInterfaceLock)
            {
                mLogger.Log("primary_sync forwarding", LogTag.SOLEDEVICECONNECTOR, LogLevel.DEBUG4);
                mGarrovanInterface?.interpretSyncData(syncDataBytes);
                mLogger.Log("primary_sync finished", LogTag.SOLEDEVICECONNECTOR, LogLevel.DEBUG4);
            }
        }

        /// <summary>
        /// Loads the file bytes of a .spel data container file.
        /// </summary>
        /// <param name="containerBytes">File bytes of the .spel container.</param>
        public void LoadDataContainerFile(byte[] containerBytes)
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.loadDataContainerFile(containerBytes);
            }
        }

        /// <summary>
        /// Requests to stop all ongoing record-only measurements.
        /// </summary>
        public void RequestStopAllRecording()
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.requestRecordPressureStop();
                mGarrovanInterface?.requestRecordAccelStop();
                mGarrovanInterface?.requestRecordGyroStop();
                mGarrovanInterface?.requestRecordMagnStop();
            }
        }

        /// <summary>
        /// Requests to stop the ongoing record-only pressure measurement.
        /// </summary>
        public void RequestRecordPressureStop()
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.requestRecordPressureStop();
            }
        }
        /// <summary>
        /// Requests to stop the ongoing record-only acceleration measurement.
        /// </summary>
        public void RequestRecordAccelStop()
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.requestRecordAccelStop();
            }
        }
        /// <summary>
        /// Requests to stop the ongoing record-only gyroscope measurement.
        /// </summary>
        public void RequestRecordGyroStop()
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.requestRecordGyroStop();
            }
        }
        /// <summary>
        /// Requests to stop the ongoing record-only magnetometer measurement.
        /// </summary>
        public void RequestRecordMagnStop()
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.requestRecordMagnStop();
            }
        }
        public void RequestUpdateTimestamp()
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.requestUpdateTimestamp();
            }
        }

        /// <summary>
        /// Requests to start a record pressure measurement.
        /// </summary>
        /// <param name="pressureSamplePeriod">The pressure sample period.</param>
        public void RequestRecordPressureStartInterval(UInt16 pressureSamplePeriod)
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.requestRecordPressureStartInterval(pressureSamplePeriod);
            }
        }
        /// <summary>
        /// Requests to start a record acceleration measurement.
        /// </summary>
        /// <param name="accelerationSamplePeriod">The acceleration sample period.</param>
        public void RequestRecordAccelStartInterval(UInt16 accelerationSamplePeriod)
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.requestRecordAccelStartInterval(accelerationSamplePeriod);
            }
        }
        /// <summary>
        /// Requests to start a record gyroscope measurement.
        /// </summary>
        /// <param name="gyroSamplePeriod">The gyroscope sample period.</param>
        public void RequestRecordGyroStartInterval(UInt16 gyroSamplePeriod)
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.requestRecordGyroStartInterval(gyroSamplePeriod);
            }
        }
        /// <summary>
        /// Requests to start a record magnetometer measurement.
        /// </summary>
        /// <param name="magnSamplePeriod">The magnetometer sample period.</param>
        public void RequestRecordMagnStartInterval(UInt16 magnSamplePeriod)
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.requestRecordMagnStartInterval(magnSamplePeriod);
            }
        }

        /// <summary>
        /// Requests to erase the Flash memory.
        /// </summary>
        public void RequestEraseFlash()
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.requestEraseFlash();
            }
        }

        /// <summary>
        /// Requests the statuses of all record-measurements.
        /// </summary>
        public void RequestAllStatuses()
        {
            lock (mGarrovanInterfaceLock)
            {
                mLogger.Log("- RequestRecordStatusAsync / queryRecordPressureStatus", LogTag.SOLECONNECTOR);
                mGarrovanInterface?.queryRecordPressureStatus();

                mLogger.Log("- RequestRecordStatusAsync / queryRecordAccelStatus", LogTag.SOLECONNECTOR);
                mGarrovanInterface?.queryRecordAccelStatus();

                mLogger.Log("- RequestRecordStatusAsync / queryRecordGyroStatus", LogTag.SOLECONNECTOR);
                mGarrovanInterface?.queryRecordGyroStatus();

                mLogger.Log("- RequestRecordStatusAsync / queryRecordMagnStatus", LogTag.SOLECONNECTOR);
                mGarrovanInterface?.queryRecordMagnStatus();
            }
        }

        /// <summary>
        /// Requests to start synchronized record-only measurements
        /// </summary>
        public void RequestSyncStart()
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.requestSyncStart();
            }
        }

        /// <summary>
        /// Requests to stop all synchronized record-only measurements
        /// </summary>
        public void RequestSyncStop()
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.requestSyncStop();
            }
        }

        /// <summary>
        /// Changes the activation status of live sole pressure data.
        /// </summary>
        /// <param name="active">True if activated, false if deactivated.</param>
        /// <param name="interval">The live pressure sample rate interval.</param>
        public void RequestStartOrStopLivePressure(bool active, ushort interval)
        {
            lock (mGarrovanInterfaceLock)
            {
                if (active)
                {
                    mGarrovanInterface?.requestLivePressureStartInterval(interval);
                }
                else
                {
                    mGarrovanInterface?.requestLivePressureStop();
                }
            }
        }

        /// <summary>
        /// Changes the activation status of live sole acceleration data.
        /// </summary>
        /// <param name="active">True if activated, false if deactivated.</param>
        /// <param name="interval">The live acceleration sample rate interval.</param>
        public void RequestStartOrStopLiveAcceleration(bool active, ushort interval)
        {
            lock (mGarrovanInterfaceLock)
            {
                if (active)
                {
                    mGarrovanInterface?.requestLiveAccelStartInterval(interval);
                }
                else
                {
                    mGarrovanInterface?.requestLiveAccelStop();
                }
            }
        }

        /// <summary>
        /// Changes the activation status of live sole gyro data.
        /// </summary>
        /// <param name="active">True if activated, false if deactivated.</param>
        /// <param name="interval">The live gyroscope sample rate interval.</param>
        public void RequestStartOrStopLiveGyro(bool active, ushort interval)
        {
            lock (mGarrovanInterfaceLock)
            {
                if (active)
                {
                    mGarrovanInterface?.requestLiveGyroStartInterval(interval);
                }
                else
                {
                    mGarrovanInterface?.requestLiveGyroStop();
                }
            }
        }

        /// <summary>
        /// Changes the activation status of live sole magnetometer data.
        /// </summary>
        /// <param name="active">True if activated, false if deactivated.</param>
        /// <param name="interval">The live magnetometer sample rate interval.</param>
        public void RequestStartOrStopLiveMagn(bool active, ushort interval)
        {
            lock (mGarrovanInterfaceLock)
            {
                if (active)
                {
                    mGarrovanInterface?.requestLiveMagnStartInterval(interval);
                }
                else
                {
                    mGarrovanInterface?.requestLiveMagnStop();
                }
            }
        }
        /// <summary>
        /// Requests to reset to factory data.
        /// </summary>
        /// <remarks>All settings will be overwritten.</remarks>
        public void RequestFactoryReset()
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.requestFactoryReset();
            }
        }

        /// <summary>
        /// Requests to query the firmware information.
        /// </summary>
        public void QueryFirmwareInfo()
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.queryFirmwareInfo();
            }
        }

        /// <summary>
        /// Requests to query the secondary info.
        /// </summary>
        public void QuerySecondaryInfo()
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.querySecondaryInfo();
            }
        }

        /// <summary>
        /// Requests to query the status report.
        /// </summary>
        public void QueryStatusReport()
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.queryStatusReport();
            }
        }

        /// <summary>
        /// Requests to query the sync status.
        /// </summary>
        public void QuerySyncStatus()
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.querySyncStatus();
            }
        }


        /// <summary>
        /// Changes the activation status of the live sole heatmap data.
        /// </summary>
        /// <param name="active">True if activated, false if deactivated.</param>
        public void SetHeatmapActive(bool active)
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.setHeatmapActive(active);
            }
        }

        /// <summary>
        /// Enables and disables the built-in adaptive calibration for calculating min and max values of the pressure sensors.
        /// </summary>
        /// <param name="adaptiveMaxActive">True if adaptive maximum calibration is activated, otherwise false.</param>
        /// <param name="adaptiveMaxInitValue">Initial, common maximum value for all 12 pressure sensors.</param>
        /// <param name="adaptiveMinActive">True if adaptive minimum calibration is activated, otherwise false.</param>
        /// <param name="adaptiveMinInitValues">Array holding initial, common minimum values for all 12 pressure sensors.</param>
        public void SetHeatmapAdaptiveCalibration(bool adaptiveMaxActive, int adaptiveMaxInitValue, bool adaptiveMinActive, int[] adaptiveMinInitValues)
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.setHeatmapAdaptiveCalibration(
                    adaptiveMaxActive,
                    adaptiveMaxInitValue,
                    adaptiveMinActive,
                    adaptiveMinInitValues);
            }
        }

        /// <summary>
        /// Sets the callback for receiving the live heatmap data and
        /// registers the associated library delegates.
        /// </summary>
        public void SetHeatmapCallbackAndDelegates(
            Action<ISoleLiveHeatmapData> heatmapCallback,
            HeatmapPrimaryDelegate delegateHeatMapPrimaryReceived,
            HeatmapSecondaryDelegate delegateHeatMapSecondaryReceived)
        {
            mHeatmapCallback = heatmapCallback;

            lock (mGarrovanInterfaceLock)
            {
                if (mHeatmapCallback != null)
                {
                    mGarrovanInterface?.setHeatmapPrimaryDelegate(delegateHeatMapPrimaryReceived);
                    mGarrovanInterface?.setHeatmapSecondaryDelegate(delegateHeatMapSecondaryReceived);
                }
                else
                {
                    mGarrovanInterface?.setHeatmapPrimaryDelegate(null);
                    mGarrovanInterface?.setHeatmapSecondaryDelegate(null);
                }
            }
        }

        /// <summary>
        /// Triggers live heatmap data update using the set heatmap callback.
        /// </summary>
        /// <param name="isPrimary">True if the current sole is marked as primary.</param>
        /// <param name="rgba">Array holding the live heatmap data.</param>
        /// <param name="length">Length of the given array.</param>
        /// <param name="width">Width of the heatmap data in pixels.</param>
        /// <param name="height">Height of the heatmap data in pixels.</param>
        public void InvokeHeatmap(bool isPrimary, byte[] rgba, uint length, uint width, uint height)
        {
            if (mHeatmapCallback == null)
            {
                return;
            }

            if (rgba == null && isPrimary) rgba = mLiveHeatmapRightArray;
            else if (rgba == null && !isPrimary) rgba = mLiveHeatmapLeftArray;

            var res = new SoleLiveHeatmapData(isPrimary, null, rgba, length, width, height, 0);
            mHeatmapCallback?.Invoke(res);
        }

        /// <summary>
        /// Sets the available record-only measurement file received delegates.
        /// </summary>
        public void SetFileDelegates(
            bool isPressureActivated, PressureFileReceivedDelegate delegatedPressureFileReceived, PressureCsvFileReceivedDelegate delegatePressureCsvFileReceived,
            bool isAccelerationActivated, AccelFileReceivedDelegate delegateAccelFileReceived, AccelCsvFileReceivedDelegate delegateAccelCsvFileReceived,
            bool isGyroActivated, GyroFileReceivedDelegate delegateGyroFileReceived, GyroCsvFileReceivedDelegate delegateGyroCsvFileReceived,
            bool isMagnActivated, MagnFileReceivedDelegate delegateMagnFileReceived, MagnCsvFileReceivedDelegate delegateMagnCsvFileReceived)
        {
            lock (mGarrovanInterfaceLock)
            {
                if (isPressureActivated)
                {
                    mGarrovanInterface?.setPressureFileReceivedDelegate(delegatedPressureFileReceived);
                    if (SimpleIoc.Default.GetInstance<IAppVariant>().IsAppVariant(AppVariantType.PROF))
                    {
                        mGarrovanInterface?.setPressureCsvFileReceivedDelegate(delegatePressureCsvFileReceived);
                    }
                }

                if (isAccelerationActivated)
                {
                    mGarrovanInterface?.setAccelFileReceivedDelegate(delegateAccelFileReceived);
                    if (SimpleIoc.Default.GetInstance<IAppVariant>().IsAppVariant(AppVariantType.PROF))
                    {
                        mGarrovanInterface?.setAccelCsvFileReceivedDelegate(delegateAccelCsvFileReceived);
                    }
                }

                if (isGyroActivated)
                {
                    mGarrovanInterface?.setGyroFileReceivedDelegate(delegateGyroFileReceived);
                    if (SimpleIoc.Default.GetInstance<IAppVariant>().IsAppVariant(AppVariantType.PROF))
                    {
                        mGarrovanInterface?.setGyroCsvFileReceivedDelegate(delegateGyroCsvFileReceived);
                    }
                }

                if (isMagnActivated)
                {
                    mGarrovanInterface?.setMagnFileReceivedDelegate(delegateMagnFileReceived);
                    if (SimpleIoc.Default.GetInstance<IAppVariant>().IsAppVariant(AppVariantType.PROF))
                    {
                        mGarrovanInterface?.setMagnCsvFileReceivedDelegate(delegateMagnCsvFileReceived);
                    }
                }

                mGarrovanInterface?.startDataCollecting();
            }
        }

        /// <summary>
        /// Sets the pressure live data received delegate.
        /// </summary>
        /// <param name="pressureDataReceivedDelegate"></param>
        public void SetPressureDataReceivedDelegate(PressureDataReceivedDelegate pressureDataReceivedDelegate)
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.setPressureDataReceivedDelegate(pressureDataReceivedDelegate);
            }
        }
        /// <summary>
        /// Sets the acceleration live data received delegate.
        /// </summary>
        /// <param name="accelDataReceivedDelegate"></param>
        public void SetAccelDataReceivedDelegate(AccelDataReceivedDelegate accelDataReceivedDelegate)
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.setAccelDataReceivedDelegate(accelDataReceivedDelegate);
            }
        }
        /// <summary>
        /// Sets the gyroscope live data received delegate.
        /// </summary>
        /// <param name="gyroDataReceivedDelegate"></param>
        public void SetGyroDataReceivedDelegate(GyroDataReceivedDelegate gyroDataReceivedDelegate)
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.setGyroDataReceivedDelegate(gyroDataReceivedDelegate);
            }
        }
        /// <summary>
        /// Sets the magnetometer live data received delegate.
        /// </summary>
        /// <param name="magnDataReceivedDelegate"></param>
        public void SetMagnDataReceivedDelegate(MagnDataReceivedDelegate magnDataReceivedDelegate)
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.setMagnDataReceivedDelegate(magnDataReceivedDelegate);
            }
        }

        /// <summary>
        /// Cancels the data collecting and unsets record measurement file received delegates.
        /// </summary>
        public void CancelCollectingAndUnsetFileDelegates()
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.cancelDataCollecting();
                UnsetFileDelegates();
            }
        }

        /// <summary>
        /// Stops the data collecting and unsets record measurement file received delegates.
        /// </summary>
        public void StopCollectingAndUnsetFileDelegates()
        {
            lock (mGarrovanInterfaceLock)
            {
                mGarrovanInterface?.stopDataCollecting();
                UnsetFileDelegates();
            }
        }

        /// <summary>
        /// Gets the record measurement file meta data.
        /// </summary>
        /// <returns>Tuple of supported measurements string and sample period count, if successful.</returns>
        public Tuple<string, ushort> GetRecordMetadata()
        {
            lock (mGarrovanInterfaceLock)
            {
                return mGarrovanInterface?.getRecordMetadata();
            }
        }

        /// <summary>
        /// Unsets the record measurement file received delegates.
        /// </summary>
        private void UnsetFileDelegates()
        {
            mGarrovanInterface?.setPressureFileReceivedDelegate(null);
            mGarrovanInterface?.setPressureCsvFileReceivedDelegate(null);
            mGarrovanInterface?.setAccelFileReceivedDelegate(null);
            mGarrovanInterface?.setAccelCsvFileReceivedDelegate(null);
            mGarrovanInterface?.setGyroFileReceivedDelegate(null);
            mGarrovanInterface?.setGyroCsvFileReceivedDelegate(null);
            mGarrovanInterface?.setMagnFileReceivedDelegate(null);
            mGarrovanInterface?.setMagnCsvFileReceivedDelegate(null);
        }
    }
}
