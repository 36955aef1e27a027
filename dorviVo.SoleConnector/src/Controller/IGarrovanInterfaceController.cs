/*
 * Contract for the sole's protocol layer. Initialize wires in the delegates for sending, received
 * data, sync data and log messages, and IsInitialized and Destroy cover the rest of its lifecycle.
 * Query and Request methods issue commands. Interpret methods take raw byte payloads for each
 * channel: acceleration, gyroscope, magnetometer, pressure, sync and messages. Set methods install
 * the receivers for live samples, recorded files and heatmaps.
 */
using DrariDex;
using System;
using dorviVo.Base.SoleConnector;

namespace dorviVo.SoleConnector.Controller
{
    public interface IGarrovanInterfaceController
    {
        void CancelCollectingAndUnsetFileDelegates();
        void Destroy();
        Tuple<string, ushort> GetRecordMetadata();
        void Initialize(SendDataDelegate DelegatedSendData, DataReceivedDelegate DelegatedDataReceived, SyncDataReceivedDelegate DelegatedSyncDataReceived, LogMessageDelegate DelegatedLogMessageReceived);
        void InterpretAccelerationData(byte[] accelDataBytes);
        void InterpretGyroData(byte[] gyroDataBytes);
        void InterpretMagnData(byte[] magnDataBytes);
        void InterpretMsgData(byte[] messageDataBytes);
        void InterpretPressureData(byte[] pressureDataBytes);
        void InterpretSyncData(byte[] syncDataBytes);
        /// <summary>
        /// The pixel buffer is passed with a separate length, width and height. None of these
        /// values is derived from the array itself.
        /// </summary>
        void InvokeHeatmap(bool isPrimary, byte[] rgba, uint length, uint width, uint height);
        bool IsInitialized();
        void LoadDataContainerFile(byte[] containerBytes);
        void QueryFirmwareInfo();
        void QuerySecondaryInfo();
        void QueryStatusReport();
        void QuerySyncStatus();
        void RequestAllStatuses();
        void RequestEraseFlash();
        void RequestFactoryReset();
        /// <summary>
        /// Each sensor channel has a start request that takes a sample period and a matching stop
        /// request. The period is a ushort, so it ranges from 0 to 65535.
        /// </summary>
        void RequestRecordAccelStartInterval(ushort accelerationSamplePeriod);
        void RequestRecordAccelStop();
        void RequestRecordGyroStartInterval(ushort gyroSamplePeriod);
        void RequestRecordGyroStop();
        void RequestRecordMagnStartInterval(ushort magnSamplePeriod);
        void RequestRecordMagnStop();
        void RequestRecordPressureStartInterval(ushort pressureSamplePeriod);
        void RequestRecordPressureStop();
        /// <summary>
        /// Live streaming uses one method per channel, with an on/off flag, instead of separate
        /// start and stop methods.
        /// </summary>
        void RequestStartOrStopLiveAcceleration(bool active, ushort interval);
        void RequestStartOrStopLiveGyro(bool active, ushort interval);
        void RequestStartOrStopLiveMagn(bool active, ushort interval);
        void RequestStartOrStopLivePressure(bool active, ushort interval);
        void RequestStopAllRecording();
        void RequestSyncStart();
        void RequestSyncStop();
        void RequestUpdateTimestamp();
        void SetAccelDataReceivedDelegate(AccelDataReceivedDelegate accelDataReceivedDelegate);
        void SetGyroDataReceivedDelegate(GyroDataReceivedDelegate gyroDataReceivedDelegate);
        void SetMagnDataReceivedDelegate(MagnDataReceivedDelegate magnDataReceivedDelegate);
        /// <summary>
        /// Each channel takes an activation flag, a file delegate and a CSV delegate, in the fixed
        /// order pressure, acceleration, gyro, magnetometer. Every delegate has its own type, so
        /// the compiler rejects delegates passed in the wrong position. The four bool flags,
        /// however, can be swapped without any error.
        /// </summary>
        void SetFileDelegates(
            bool isPressureActivated,
            PressureFileReceivedDelegate delegatedPressureFileReceived,
            PressureCsvFileReceivedDelegate delegatePressureCsvFileReceived,
            bool isAccelerationActivated,
            AccelFileReceivedDelegate delegateAccelFileReceived,
            AccelCsvFileReceivedDelegate delegateAccelCsvFileReceived,
            bool isGyroActivated,
            GyroFileReceivedDelegate delegateGyroFileReceived,
            GyroCsvFileReceivedDelegate delegateGyroCsvFileReceived,
            bool isMagnActivated,
            MagnFileReceivedDelegate delegateMagnFileReceived,
            MagnCsvFileReceivedDelegate delegateMagnCsvFileReceived
            );
        void SetHeatmapActive(bool active);
        /// <summary>
        /// The adaptive maximum takes a single initial value, while the adaptive minimum takes an
        /// array of initial values.
        /// </summary>
        void SetHeatmapAdaptiveCalibration(bool adaptiveMaxActive, int adaptiveMaxInitValue, bool adaptiveMinActive, int[] adaptiveMinInitValues);
        void SetHeatmapCallbackAndDelegates(Action<ISoleLiveHeatmapData> heatmapCallback, HeatmapPrimaryDelegate delegateHeatMapPrimaryReceived, HeatmapSecondaryDelegate delegateHeatMapSecondaryReceived);
        void SetPressureDataReceivedDelegate(PressureDataReceivedDelegate pressureDataReceivedDelegate);
        void StopCollectingAndUnsetFileDelegates();
    }
}
