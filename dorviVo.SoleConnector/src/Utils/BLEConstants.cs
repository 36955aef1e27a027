namespace dorviVo.SoleConnector.Utils
{
    public static class BLEConstants
    {
        /// <summary>
        /// Baudrate of the serial connection
        /// </summary>
        public const int SERIALPORT_BAUDRATE = 115200;

        /// <summary>
        /// Number of data bits of the serial connection
        /// </summary>
        public const int SERIALPORT_DATABITS = 8;

        /// <summary>
        /// Time in milliseconds that the serial port is signalling DTR == false
        /// </summary>
        public const int DONGLE_RESET_DURATION = 500;

        // GAP Constants

        /// <summary>
        /// The amount of time between scans in units of 0.625 ms. Valid values are between 0x0004 (2.5 ms) and 0x4000 (10,240 ms), 
        /// which correlates to a range from 0x0004 to 0xFFFF. The Scan Window parameter shall be less than or equal to the Scan Interval parameter.
        /// </summary>
        public const ushort SCAN_INTERVAL = (ushort)160;

        /// <summary>
        /// The duration of the LE scan. Valid values are 0x0004 (2.5 ms) to 0x4000 (10,240 ms), which correlates 
        /// to a range from 0x0004 to 0xFFFF.
        /// </summary>
        public const ushort SCAN_WINDOW = (ushort)80;

        /// <summary>
        /// Passive scanning, no scan requests are sent
        /// </summary>
        public const byte SCAN_NO_ACTIVE = (byte)0;

        /// <summary>
        /// Generic discovery mode used when scanning
        /// </summary>
        public const byte SCAN_DISCOVER_MODE = (byte)1;

        /// <summary>
        /// Bonding Supporting Master or a Bonding Supporting Slave indicating that the master should instantiate bonding procedure.
        /// </summary>
        public const byte DEVICE_BONDABLE_ENABLE = (byte)1;

        /// <summary>
        /// Bonding creation failed due to reasons specified in the status code.
        /// </summary>
        public const byte DEVICE_BONDING_FAILURE = (byte)0xFF;

        /// <summary>
        /// Error code indicating limited memory available. Stack can only support a certain amount of active bonds. 
        /// This error code indicates that this limit has been exceeded.
        /// </summary>
        public const ushort ERROR_OUT_OF_BONDS = (ushort)395;

        /// <summary>
        /// Advertisement data field of a device
        /// </summary>
        public const byte MANUFACTURER_SPECIFIC_DATA = 0xFF;

        /// <summary>
        /// Advertisement data field, indicates the name of the device
        /// </summary>
        public const byte LOCAL_NAME = (byte)9;

        // Connection Constants

        /// <summary>
        /// Minimum connection interval in units of 1.25ms. Values can be between 6 (7.5ms) and 3200 (4 seconds). 
        /// Value of 65535 means no specific minimum.
        /// </summary>
        public const ushort CONNECT_INTERVAL_MIN = (ushort)6;

        /// <summary>
        /// Maximum connection interval in units of 1.25ms. Values can be between 6 (7.5ms) and 3200 (4 seconds). 
        /// Value of 65535 means no specific maximum.
        /// </summary>
        public const ushort CONNECT_INTERVAL_MAX = (ushort)48;

        /// <summary>
        /// Supervsion timeout in units of 10ms. Value of 65535 means no timeout. Value can be between 10 (0.1 second) and 3200 (32 seconds).
        /// </summary>
        public const ushort CONNECT_TIMEOUT = (ushort)2000;

        /// <summary>
        /// slave Latency: How many packets can be missed before slave must respond. Value can be between 0 and 500.
        /// </summary>
        public const ushort CONNECT_LATENCY = (ushort)0;

        /// <summary>
        /// Connection flags indicating the connection exists and has been completed.
        /// </summary>
        public const byte CONNECTION_CONNECTED_COMPLETED = (byte)5;

        /// <summary>
        /// GATT server attribute handle value range
        /// </summary>
        public const ushort CONNECTION_READ_GRP_START = (ushort)1;

        /// <summary>
        /// GATT server attribute handle value range
        /// </summary>
        public const ushort CONNECTION_READ_GRP_END = (ushort)65535;

        /// <summary>
        /// Command was successful and issued procedure was completed.
        /// </summary>
        public const ushort PROCEDURE_SUCCESS = (ushort)0;

        /// <summary>
        /// Default timeout in ms
        /// </summary>
        public const int DEFAULT_TIMEOUT_MS = 15000;

        public const int SEMAPHORE_TIMEOUT_MS = 15000;

        /// <summary>
        /// Timeout for reaching sync end
        /// </summary>
        public const int SYNC_STATUS_TIMEOUT_MS = 15000;

        /// <summary>
        /// Timeout for failed stop procedures
        /// </summary>
        public const int STOP_TIMEOUT_MS = 15000;

        /// <summary>
        /// Pause between polling requests
        /// </summary>
        public const int POLLING_DELAY_MS = 150;

        public const int DIRECT_RESPONSE_TIMEOUT_MS = 3000;
    }
}
