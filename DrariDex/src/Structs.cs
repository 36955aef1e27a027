using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace DrariDex
{
    /// <summary>
    /// Heatmap primary callback delegate
    /// </summary>
    /// <param name="rgba">Data</param>
    /// <param name="length">Data Length</param>
    /// <param name="width">Heatmap Width</param>
    /// <param name="height">Heatmap Height</param>
    public delegate void HeatmapPrimaryDelegate(
        [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 1)] byte[] rgba,
        UInt32 length,
        UInt32 width,
        UInt32 height
    );

    /// <summary>
    /// Heatmap secondary callback delegate
    /// </summary>
    /// <param name="rgba">Data</param>
    /// <param name="length">Data Length</param>
    /// <param name="width">Heatmap Width</param>
    /// <param name="height">Heatmap Height</param>
    public delegate void HeatmapSecondaryDelegate(
        [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 1)] byte[] rgba,
        UInt32 length,
        UInt32 width,
        UInt32 height
    );
    /// <summary>
    /// Magnetometer CSV data delegate
    /// </summary>
    /// <param name="data">CSV Data</param>
    public delegate void MagnCsvFileReceivedDelegate(
        [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)] byte[] data
    );


    /// <summary>
    /// Magnetometer string data delegate
    /// </summary>
    /// <param name="data">Data</param>
    public delegate void MagnDataReceivedDelegate(
        [MarshalAs(UnmanagedType.LPStr)] string data
    );

    /// <summary>
    /// Magnetometer data delegate
    /// </summary>
    /// <param name="data">Data</param>
    public delegate void MagnFileReceivedDelegate(
        [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)] byte[] data
    );

    /// <summary>
    /// Pressure CSV data Delegate
    /// </summary>
    /// <param name="data">CSV Data</param>
    public delegate void PressureCsvFileReceivedDelegate(
        [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)] byte[] data
    );
    /// <summary>
    /// Pressure String Data Delegate
    /// </summary>
    /// <param name="data">Data</param>
    public delegate void PressureDataReceivedDelegate(
        [MarshalAs(UnmanagedType.LPStr)] string data
    );

    /// <summary>
    /// Pressure data delegate
    /// </summary>
    /// <param name="data">Data</param>
    public delegate void PressureFileReceivedDelegate(
        [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)] byte[] data
    );
    /// <summary>
    /// String data delegate
    /// </summary>
    /// <param name="data">Data</param>
    public delegate void DataReceivedDelegate(
        [MarshalAs(UnmanagedType.LPStr)] string data
    );

    /// <summary>
    /// Accelerometer string data delegate
    /// </summary>
    /// <param name="data">Data</param>
    public delegate void AccelDataReceivedDelegate(
        [MarshalAs(UnmanagedType.LPStr)] string data
    );

    /// <summary>
    /// Accelerometer data delegate
    /// </summary>
    /// <param name="data">Data</param>
    public delegate void AccelFileReceivedDelegate(
        [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)] byte[] data
    );

    /// <summary>
    /// Accelerometer CSV data delegate
    /// </summary>
    /// <param name="data">CSV Data</param>
    public delegate void AccelCsvFileReceivedDelegate(
        [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)] byte[] data
    );

    /// <summary>
    /// Gyroscope string data delegate
    /// </summary>
    /// <param name="data">Data</param>
    public delegate void GyroDataReceivedDelegate(
        [MarshalAs(UnmanagedType.LPStr)] string data
    );

    /// <summary>
    /// Gyroscope data delegate
    /// </summary>
    /// <param name="data">Data</param>
    public delegate void GyroFileReceivedDelegate(
        [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)] byte[] data
    );

    /// <summary>
    /// Gyroscope CSV data delegate
    /// </summary>
    /// <param name="data">CSV Data</param>
    public delegate void GyroCsvFileReceivedDelegate(
        [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)] byte[] data
    );

    /// <summary>
    /// Sync data delegate
    /// </summary>
    /// <param name="data">Data</param>
    public delegate void SyncDataReceivedDelegate(
        [MarshalAs(UnmanagedType.LPStr)] string data
    );

    /// <summary>
    /// Application Layer Send Raw Data Callback
    /// </summary>
    /// <param name="data">The Data</param>
    /// <param name="length">The Length of the Data</param>
    public delegate void SendDataDelegate(
        [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 1)] byte[] data, 
        byte length
    );

    /// <summary>
    /// Log severity level for the logging callback
    /// </summary>
    public enum LogSeverityLevel
    {
        LOG_TRACE,
        LOG_DEBUG,
        LOG_INFO,
        LOG_WARNING,
        LOG_ERROR,
        LOG_FATAL
    };

    /// <summary>
    /// Logging callback
    /// </summary>
    /// <param name="severityLevel">The Log Severity Level (TRACE - FATAL)</param>
    /// <param name="message">The Log Message</param>
    public delegate void LogMessageDelegate(
        LogSeverityLevel severityLevel,
        [MarshalAs(UnmanagedType.LPStr)] string message
    );
}
