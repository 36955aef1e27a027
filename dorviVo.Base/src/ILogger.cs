using System;

namespace dorviVo.Base
{
    public interface ILogger: IDisposable
    {
        void Log(string message, LogTag tag);
        void Log(string message, LogTag tag, LogLevel level);

    }

    /// <summary>
    /// Defines the logging levels.
    /// </summary>
    public enum LogLevel
    {
        /// <summary> No recording. </summary>
        Off,
        /// <summary> Error that caused the application to crash. </summary>
        Fatal, 
        /// <summary> Errors that disrupt normal program execution. </summary>
        Error, 
        /// <summary> Indication of potential error or inadvisable use. </summary>
        Warning, 
        /// <summary> Information about the running behavior of the program. </summary>
        Info,
        /// <summary> Detailed information about program execution.  </summary>
        Debug, 
        /// <summary> All details of the program flow is recorded. </summary>
        Trace,
        /// <summary> Everything is recorded, no filter! </summary>
        All, 

        WARN = Warning,
        INFO = Info,
        DEBUG = Debug,
        Verbose = Trace,
        VERBOSE = Trace,
        DEBUG4 = Trace,
    };
    [Flags]
    public enum LogTag
    {
        None,
        SerialPort,
        BGLib,
        ConnectorLib,
        ISoleController,
        TestDetailView,
        SoleFSM,
        SoleViewModel,
        RecordViewModel,
        AppInfo,
        Analyzer,
        SyncModel,
        TimeoutStats,
        QueueStats,
        TestViewModel,
        FileOperator,
        RecordView,
        WindowsBleConnectionController,
        SoleConnector,
        BLE,
        BLEController,
        Bluegiga,
        CONNECTION,
        CameraModel,
        DEBUG_QUEUE,
        Device,
        Document,
        ERROR,
        EVENTS,
        EXCEPTIONS,
        Export,
        GARROVANINTERFACE,
        General,
        LIVEDATA,
        OSC,
        PATIENT,
        SOLECONNECTOR,
        SOLEDEVICECONNECTOR,
        SOLEHelper,
        Soles,

        /// <summary> Output sinks, combined with | </summary>
        FILE = 0x10000,
        CONSOLE = 0x20000,
    }
}
