/*
 * Forwards insole sensor frames as OSC messages to a configured address and, for pressure and
 * accelerometer frames, derives linear estimates of ground reaction force and centre of pressure.
 * Each public send method takes the insole side, a Unix millisecond timestamp and a frame, and
 * sends a /right/... or /left/... message, with the primary insole mapped to right. When GRF
 * output is enabled, pressure and accel frames are also cached per side, and each accepted frame
 * triggers OSCSendGRF, which combines the latest cached frames of that side.
 * CreateNewSenderInstance must run before anything goes out, because every send uses a
 * null-conditional call on OSCSender. One lock guards the sender and all cached frames, and every
 * public method returns at once while mOSCDisabled is set.
 */
using System;
using System.Net;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.Base;
using Rug.Osc;
using dorviVo.App.Models;

namespace dorviVo.App.Utils
{
    /// <summary>
    /// Sends data out to the given OSC IP and port.
    /// </summary>
    public sealed class OSCController : IDisposable
    {
        /// <summary>
        /// Checked first by every public method, so while it is true no sender is created, disposed
        /// or used.
        /// </summary>
        private readonly bool mOSCDisabled = true;
        /// <summary>
        /// Gates both the caching of pressure and accel frames for the /grf_reg output and the /grf
        /// messages of SendOSCGRFDataMessage.
        /// </summary>
        private readonly bool mEnableOSCGRFData;
        /// <summary>
        /// Held around every use of OSCSender and of the Latest* fields, so sender replacement and
        /// frame caching never interleave between threads.
        /// </summary>
        private readonly object OSCSenderLock = new object();
        private OscSender OSCSender;
        
        // Period between updates of the pressure and/or accel data to be discarded (i.e. do not compute and send an updated GRF message)
        const long MAX_VALID_GRF_COEF_INTERVAL = 1000; // ms
        
        // Coefficients the apply on the pressure and accelerometer data to get ML, AP and V GRF references.
        static readonly double[] GRF_ML_COEF = new double[]{
            -0.10785,  0.096739,  0.028088,         0,  -0.01489,
            0.009062,  0.083148,  -0.19576,  0.024662,  0.109892,
            0.043787, -0.059170,  0.004966, -0.002700,         0};
        
        /// <summary>
        /// Same 15-entry layout as GRF_ML_COEF: entries 0 to 11 weight the twelve pressure cells
        /// and entries 12 to 14 weight the three accelerometer axes, as read by
        /// ApplyGRFCoefficients.
        /// </summary>
        static readonly double[] GRF_AP_COEF = new double[]{
            0.509605, -0.208380, -233.000000, -0.208950, 0.162237,
            0.448070, -0.454820, 0.098479, -0.063460, 0.000000,
           -0.144390, 0.020206,  0.014022, -0.022290, 0.009829};
        
        static readonly double[] GRF_V_COEF = new double[]{
            0.000000, 0.551812, -0.259560, 1.185368, -0.725280,
           -0.155390, 0.427592, -0.387840, 0.000000, 0.538249,
            0.182952, 0.000000, 0.094015, -0.061970, -0.016330};
        
        static readonly double[] GRF_COP_ML_COEF = new double[]{
            0.533999, -0.542890, 0.000000, -0.473380, 0.316188,
            0.170506,  0.759139, 0.400007, -0.866140, -0.845610,
            0.266613, 0.345253,  0.024138, -0.031450, -0.001550};
        
        static readonly double[] GRF_COP_AP_COEF = new double[]{
            0.000000, -0.287120, 0.309000, -0.372000, 0.693000,
            -0.334970, 0.359692, -0.060920, -0.175780, 0.000000,
            -0.175140, 0.136152, -0.008530, 0.004346, 0.001694};

        // Store the latest valid data read from the decoder (e.g. entire sensor frames and timestamps)
        int[] LatestPressureDataR;
        int[] LatestPressureDataL;
        
        /// <summary>
        /// Cached accelerometer frames; only indexes 0 to 2 are read, by ApplyGRFCoefficients.
        /// </summary>
        int[] LatestAccelDataR;
        int[] LatestAccelDataL;
        
        /// <summary>
        /// Start at 0, so the first frame with a positive timestamp always passes
        /// IsLatestUpdateAllowed.
        /// </summary>
        long LatestPressureTimeR = 0;
        long LatestPressureTimeL = 0;
        
        long LatestAccelTimeR = 0;
        long LatestAccelTimeL = 0;

        public OSCController()
        {
        }

        public void SendOSCPressureDataMessage(bool isPrimaryInsole, long timestamp, int[] pressureData, COPModel rightCOP, COPModel leftCOP)
        {
            if (mOSCDisabled)
            {
                return;
            }

            lock (OSCSenderLock)
            {
                // The frame must hold at least twelve values, or indexing throws before anything
                // is sent; the timestamp is read as Unix milliseconds and turned into a UTC OSC
                // time tag.
                OSCSender?.Send(new OscMessage("/" + (isPrimaryInsole ? "right" : "left") + "/pressure", 
                        OscTimeTag.FromDataTime(DateTimeOffset.FromUnixTimeMilliseconds(timestamp).UtcDateTime),
                        pressureData[0],  pressureData[1],  pressureData[2],
                        pressureData[3],  pressureData[4],  pressureData[5],
                        pressureData[6],  pressureData[7],  pressureData[8],
                        pressureData[9], pressureData[10], pressureData[11]
                    ));
                if (mEnableOSCGRFData)
                {
                    if (isPrimaryInsole)
                    {
                        if (IsLatestUpdateAllowed(timestamp, LatestPressureTimeR))
                        {
                            // The cache is sized from the first accepted frame and then reused, so
                            // a later, longer frame would make CopyTo throw.
                            if (LatestPressureDataR == null)
                                LatestPressureDataR = new int[pressureData.Length];
                            // Copies rather than keeps the caller's array, so the cached frame
                            // stays fixed if the caller reuses its buffer.
                            pressureData.CopyTo(LatestPressureDataR, 0);
                            LatestPressureTimeR = timestamp;
                            // Called while OSCSenderLock is still held, which OSCSendGRF relies on
                            // since it takes no lock itself.
                            OSCSendGRF(isPrimaryInsole, timestamp, rightCOP, leftCOP);
                        }
                    }
                    else
                    {
                        if (IsLatestUpdateAllowed(timestamp, LatestPressureTimeL))
                        {
                            if (LatestPressureDataL == null)
                                LatestPressureDataL = new int[pressureData.Length];
                            pressureData.CopyTo(LatestPressureDataL, 0);
                            LatestPressureTimeL = timestamp;
                            OSCSendGRF(isPrimaryInsole, timestamp, rightCOP, leftCOP);
                        }
                    }
                }
            }
        }

        public void SendOSCAccelDataMessage(bool isPrimaryInsole, long timestamp, int[] accelData, COPModel rightCOP, COPModel leftCOP)
        {
            if (mOSCDisabled)
            {
                return;
            }

            lock (OSCSenderLock)
            {
                // The accel frame must hold at least three values, one per axis.
                OSCSender?.Send(new OscMessage("/" + (isPrimaryInsole ? "right" : "left") + "/accel", 
                        OscTimeTag.FromDataTime(DateTimeOffset.FromUnixTimeMilliseconds(timestamp).UtcDateTime),
                        accelData[0], accelData[1], accelData[2]
                ));
                if (mEnableOSCGRFData)
                {
                    if (isPrimaryInsole)
                    {
                        if (IsLatestUpdateAllowed(timestamp, LatestAccelTimeR))
                        {
                            if (LatestAccelDataR == null)
                                LatestAccelDataR = new int[accelData.Length];
                            // Copy into a buffer sized on first use, as for pressure; the copy
                            // keeps the cached frame independent of the caller's array.
                            accelData.CopyTo(LatestAccelDataR, 0);
                            LatestAccelTimeR = timestamp;
                            OSCSendGRF(isPrimaryInsole, timestamp, rightCOP, leftCOP);
                        }
                    }
                    else
                    {
                        if (IsLatestUpdateAllowed(timestamp, LatestAccelTimeL))
                        {
                            if (LatestAccelDataL == null)
                                LatestAccelDataL = new int[accelData.Length];
                            accelData.CopyTo(LatestAccelDataL, 0);
                            LatestAccelTimeL = timestamp;
                            OSCSendGRF(isPrimaryInsole, timestamp, rightCOP, leftCOP);
                        }
                    }
                }
            }
        }

        public void SendOSCGyroDataMessage(bool isPrimaryInsole, long timestamp, int[] gyroData, COPModel rightCOP, COPModel leftCOP)
        {
            if (mOSCDisabled)
            {
                return;
            }

            lock (OSCSenderLock)
            {
                // The COP arguments are not read here; only the raw three-axis frame is sent.
                OSCSender?.Send(new OscMessage("/" + (isPrimaryInsole ? "right" : "left") + "/gyro", 
                        OscTimeTag.FromDataTime(DateTimeOffset.FromUnixTimeMilliseconds(timestamp).UtcDateTime),
                        gyroData[0], gyroData[1], gyroData[2]
                ));
            }
        }

        public void SendOSCMagnDataMessage(bool isPrimaryInsole, long timestamp, int[] magnData, COPModel rightCOP, COPModel leftCOP)
        {
            if (mOSCDisabled)
            {
                return;
            }

            lock (OSCSenderLock)
            {
                OSCSender?.Send(new OscMessage("/" + (isPrimaryInsole ? "right" : "left") + "/magn", 
                        OscTimeTag.FromDataTime(DateTimeOffset.FromUnixTimeMilliseconds(timestamp).UtcDateTime),
                        magnData[0], magnData[1], magnData[2]
                ));
            }
        }

        public void SendOSCGRFDataMessage(bool isPrimaryInsole, long timestamp, int estimationType, float x, float y, float z)
        {
            // Needs both OSC enabled and GRF output enabled, unlike the raw sensor methods, which
            // need only the first.
            if (mOSCDisabled || !mEnableOSCGRFData)
            {
                return;
            }

            lock (OSCSenderLock)
            {
                OSCSender?.Send(new OscMessage("/" + (isPrimaryInsole ? "right" : "left") + "/grf",
                        OscTimeTag.FromDataTime(DateTimeOffset.FromUnixTimeMilliseconds(timestamp).UtcDateTime),
                        estimationType, x, y, z
                ));
            }
        }


        /// <summary>
        /// Create a new OscSender instance if OSC is active.
        /// <para/>Disposes the sender if OSC is not active. 
        /// </summary>
        public void CreateNewSenderInstance()
        {
            if (mOSCDisabled)
            {
                return;
            }

            lock (OSCSenderLock)
            {
                if (RecordHelper.IsOSCActive())
                {
                    try
                    {
                        // The old sender is disposed before the new one is built, so repeated
                        // calls do not leave sockets open.
                        OSCSender?.Dispose();
                        OSCSender = null;
                        // If the address fails to parse, OSCSender stays null after the catch, and
                        // later sends are skipped by their null-conditional calls; if Connect
                        // throws, the unconnected sender stays assigned.
                        OSCSender = new OscSender(IPAddress.Parse(RecordHelper.GetOSCIPAddress()), RecordHelper.GetOSCPort());
                        OSCSender.Connect();
                    }
                    catch (Exception e)
                    {
                        // Failures are logged rather than thrown, so callers keep running without
                        // OSC output.
                        SimpleIoc.Default.GetInstance<ILogger>().Log("Failed to initialize OSC sender: " + e, LogTag.OSC, LogLevel.Error);
                    }
                }
                else
                {
                    // OSC switched off in settings: the sender is dropped, so every later send
                    // becomes a no-op.
                    OSCSender?.Dispose();
                    OSCSender = null;
                }
            }
        }

        public void Dispose()
        {
            if (mOSCDisabled)
            {
                return;
            }

            lock (OSCSenderLock)
            {
                OSCSender?.Dispose();
            }
        }

        /// <summary>
        /// Example: with a latest time of 5000, a frame at 5000 gives a difference of 0 and is
        /// rejected as a repeat; a frame at 20000 after a latest of 35000 gives -15000 and is
        /// accepted, so a stream whose clock jumped back more than 10 s can resume.
        /// </summary>
        private static bool IsLatestUpdateAllowed(long timestamp, long latestTimestamp)
        {
            // Calculate interval between timestamp and latestTimestamp
            long timeDiff = timestamp - latestTimestamp;
            // Current update is valid if it is newer than the latest update, OR the latest update is more than 10s after the current update
            return (timeDiff > 0 || timeDiff < -10000) ? true : false;
        }
        
        /// <summary>
        /// Dot product of a 15-entry coefficient vector with twelve pressure values followed by
        /// three accel values; all three arrays must be at least that long or indexing throws.
        /// </summary>
        private static double ApplyGRFCoefficients(int[] pressure, int[] accel, double[] c)
        {
            return pressure[0] * c[0] + pressure[1] * c[1] + pressure[2] * c[2] + pressure[3] * c[3] + pressure[4] * c[4] + pressure[5] * c[5] + pressure[6] * c[6]
                   + pressure[7] * c[7] + pressure[8] * c[8] + pressure[9] * c[9] + pressure[10] * c[10] + pressure[11] * c[11] + accel[0] * c[12] + accel[1] * c[13] + accel[2] * c[14];
        }

        /// <summary>
        /// Must be called with OSCSenderLock held, since it reads the Latest* fields and uses
        /// OSCSender without locking.
        /// </summary>
        private void OSCSendGRF(bool isPrimaryInsole, long timestamp, COPModel rightCOP, COPModel leftCOP)
        {
            
            int[] pressureData = null;
            int[] accelData = null;
            long pressureTimestamp = 0;
            long accelTimestamp = 0;
            if (isPrimaryInsole)
            {
                pressureData = LatestPressureDataR;
                accelData = LatestAccelDataR;
                pressureTimestamp = LatestPressureTimeR;
                accelTimestamp = LatestAccelTimeR;
            }
            else
            {
                pressureData = LatestPressureDataL;
                accelData = LatestAccelDataL;
                pressureTimestamp = LatestPressureTimeL;
                accelTimestamp = LatestAccelTimeL;
            }

            // Both frames must exist for the side and be less than 1000 ms older than the
            // triggering timestamp. Example: pressure cached at 10000, accel at 10400, call at
            // 10400 gives differences 400 and 0, so the message is sent; a pressure time of 9300
            // would give 1100 and skip it.
            if (pressureData != null && accelData != null
                && timestamp - pressureTimestamp < MAX_VALID_GRF_COEF_INTERVAL && timestamp - accelTimestamp < MAX_VALID_GRF_COEF_INTERVAL)
            {
                float MLreg = (float) ApplyGRFCoefficients(pressureData, accelData, GRF_ML_COEF);
                float APreg = (float) ApplyGRFCoefficients(pressureData, accelData, GRF_AP_COEF);
                float Vreg = (float) ApplyGRFCoefficients(pressureData, accelData, GRF_V_COEF);
                float COP_MLreg = (float) ApplyGRFCoefficients(pressureData, accelData, GRF_COP_ML_COEF);
                float COP_APreg = (float) ApplyGRFCoefficients(pressureData, accelData, GRF_COP_AP_COEF);
                // Midpoint of the two frame times, computed in double and truncated; for 10000 and
                // 10400 it is 10200, which becomes the message's time tag.
                var pressureAccelTimestamp = (long) (pressureTimestamp / 2.0 + accelTimestamp / 2.0);
                
                // The side's COP model must not be null, since its X, Y and PressureValue are read
                // unconditionally.
                float copX = (float)(isPrimaryInsole ? rightCOP.X : leftCOP.X);
                float copY = (float)(isPrimaryInsole ? rightCOP.Y : leftCOP.Y);
                float copPressure = (float)(isPrimaryInsole ? rightCOP.PressureValue : leftCOP.PressureValue);
                
                // Sends the five regression values followed by the current COP position and
                // pressure of the same side.
                OSCSender?.Send(new OscMessage("/" + (isPrimaryInsole ? "right" : "left") + "/grf_reg",
                        OscTimeTag.FromDataTime(DateTimeOffset.FromUnixTimeMilliseconds(pressureAccelTimestamp).UtcDateTime),
                        MLreg, APreg, Vreg, COP_MLreg, COP_APreg, copX, copY, copPressure
                ));
                Console.WriteLine("Send OSC: /" + (isPrimaryInsole ? "right" : "left") + "/grf_reg");
            }
        }
    }
}
