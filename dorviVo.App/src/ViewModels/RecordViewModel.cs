/*
 * Drives the live recording screen and converts CSV sensor logs into binary sensor files. The
 * nested DataConversion class parses each CSV row, packs it into the byte layout that the
 * interface library's interpretSyncData reads, and writes whatever the library hands back to a
 * shared output path. The view model binds the screen to live heatmaps, centre-of-pressure values,
 * the camera preview and the entry fields for patient, rating, comment and aides. Recording runs
 * in this order: start the soles and the video writer, stop them, then request a sync. Saving,
 * discarding and importing act on the temporary record in TestModel.TempRecordInformation and on
 * the StateManager flags IsSavePossible and IsSyncing. OnResumeAsync subscribes handlers and
 * starts the camera, and OnSuspendAsync undoes the same steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Media;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Win32;
using OpenCvSharp;
using dorviVo.App.Models;
using dorviVo.App.Properties;
using dorviVo.App.Utils;
using dorviVo.App.Utils.StateManager;
using dorviVo.App.ViewModels.Dialogs;
using dorviVo.Base;
using dorviVo.Base.FileOperator;
using dorviVo.Base.SoleConnector;
using dorviVo.Base.Utils;
using dorviVo.Ble;
using dorviVo.SoleConnector.Controller;
using dorviVo.IxlaLio.Utils;

namespace dorviVo.App.ViewModels
{
    /// <summary>
    /// Implements IDisposable only to release the video writer. Most resources are acquired in
    /// OnResumeAsync and released in OnSuspendAsync, and these two must be called as a pair.
    /// </summary>
    public sealed class RecordViewModel : SubContentViewModel, IDisposable
    {

        #region Inner classes

        /// <summary>
        /// Class which handles the conversion of the CSV datacollection files (as they are stored in BT recording)
        /// to the binary files used by binary collection.
        /// </summary>
        public static class DataConversion
        {
            /// <summary>
            /// path to the output binary file. see convertDataFileCsvToBinary(...)
            /// </summary>
            private static string binPath = "";

            /// <summary>
            /// Callback which handles the conversion results from the decoding functions.
            /// It does so by saving the converted data to the correct location as specified
            /// at the beginning of each timestamp.
            /// </summary>
            /// <param name="data">bytes to write into the new binary file</param>
            private static void pressureFileReceived(byte[] data)
            {
                // Each callback replaces the whole output file, so the file holds only the last
                // data the library delivered. A null buffer still produces an empty file at
                // binPath.
                File.WriteAllBytes(binPath, data ?? new byte[] { });
            }

            /// <summary>
            /// Empty placeholder function. Since there is no way to transfer a null pointer from
            /// C# to CLI, we use an empty function.
            /// </summary>
            /// <param name="severityLevel">unused</param>
            /// <param name="message">unused</param>
            private static void pressureLogMessageReceived(DrariDex.LogSeverityLevel severityLevel,
                                                           string message)
            {
            }

            /// <summary>
            /// Struct used to handle pressure data
            /// </summary>
            private struct pressure_data_msg_dataset_t
            {
                /// <summary>
                ///        a boolean indicating whether the data is
                ///         from the primary sole (true) or secondary sole (false)
                /// </summary>
                public bool primary;

                /// <summary>
                ///  timestamp of of changed pressure sample, ms
                /// </summary>
                public ulong timestamp;

                /// <summary>
                ///  measured_value of pressure sensor
                /// </summary>
                public ushort[] values;
            }

            /// <summary>
            /// Encodes a pressure dataset into a sync data package.
            /// </summary>
            /// <param name="pressure_data">pressure dataset to encode</param>
            /// <returns>encoded package</returns>
            private static byte[] encode_pressure_sensor_data(pressure_data_msg_dataset_t pressure_data)
            {
                // Bytes 0–4 hold the timestamp and flags, and bytes 5–19 hold twelve 10-bit values
                // packed back to back. Byte 20 is never written and stays zero.
                byte[] package = new byte[21];
                // shift is the number of high bits of the current value that fit in the free low
                // part of the current byte. It cycles 2, 4, 6, 8, so every four values fill
                // exactly five bytes.
                var shift = (byte) 2;
                byte i = 0;
                // The timestamp field counts 4 ms steps from the offset. For example, offset +
                // 4000 ms becomes 1000 (0x3E8) and is written as bytes 00 00 00 03 E8. A timestamp
                // below the offset wraps around, because ulong subtraction is unchecked by
                // default.
                ulong scaledTimestamp = pressure_data.timestamp;
                // milliseconds between 1970-01-01 and 2017-01-01 (UTC)
                scaledTimestamp -= 1483228800000ul;
                // Shifting right by two divides by 4 and drops the remainder. Timestamps 4000 and
                // 4003 ms past the offset therefore encode to the same value.
                scaledTimestamp = scaledTimestamp >> 2;
                // Writes the low 40 bits big-endian. j = 0 takes bits 32–39 and j = 4 takes bits
                // 0–7.
                for (byte j = 0; j < 5; j++)
                {
                    package[j] = (byte) (scaledTimestamp >> (8 * (5 - 1 - j)));
                }

                package[0] &= 63;
                // The mask 63 clears the top two bits of byte 0. Primary rows then set both bits
                // (192) and secondary rows set only the top bit (128), so bit 6 tells the sides
                // apart.
                if (pressure_data.primary)
                {
                    package[0] |= 192;
                }
                else
                {
                    package[0] |= 128;
                }

                // Value packing starts after the five timestamp bytes.
                i += 5;
                // Trace for the first four values: v0 goes to byte 5 as bits 9–2 and to the top
                // two bits of byte 6. v1 fills the rest of byte 6 and the top four bits of byte 7.
                // v2 fills the rest of byte 7 and the top six bits of byte 8. v3 fills all of byte
                // 8 and byte 9. Values above 1023 spill bits into the neighbouring field.
                for (byte j = 0; j < 12; j++)
                {
                    package[i] |= (byte) (pressure_data.values[j] >> shift);
                    // The remaining low bits of the value go into the top of the next byte. The
                    // byte cast drops everything shifted past bit 7.
                    i++;
                    package[i] |= (byte) (pressure_data.values[j] << (8 - shift));
                    // After each value the next one finds two fewer free bits in the shared byte.
                    shift += 2;
                    // Once shift passes 8, the previous value ended exactly on a byte boundary.
                    // The next value starts in a fresh byte with shift reset to 2.
                    if (shift > 8)
                    {
                        shift = 2;
                        i++;
                    }
                }

                // With twelve values the loop ends with i at 20, so the trailing byte is left as
                // zero.
                return package;
            }

            /// <summary>
            /// Opens a file Containing Pressure Datasets in CSV format.
            /// 
            /// Converts them to byte arrays, and passes those arrays onto the Interface Library.
            /// </summary>
            /// <param name="csvPath">path to read the <code>*.csv</code> file from</param>
            /// <param name="binPath">path to write the new <code>*.bin</code> file to</param>
            /// <returns></returns>
            public static bool convertDataFileCsvToBinary(string csvPath, string binPath)
            {
                // The callback has no path parameter, so the target is kept in this static field.
                // Pressure and acceleration conversion share it, so one conversion must finish
                // before another sets a different path.
                DataConversion.binPath = binPath;

                // Create DrariDex object.
                var interfaceLibrary = new DrariDex.GarrovanInterface();
                // create Callback Delegate.
                var pressureFilter = new DrariDex.PressureFileReceivedDelegate(pressureFileReceived);
                // dummy delegate
                var pressureLogMethod =
                    new DrariDex.LogMessageDelegate(pressureLogMessageReceived);

                // bind delegates
                interfaceLibrary.setLogMessageDelegate(pressureLogMethod);
                // Both delegates are bound before startDataCollecting, so the library has a
                // destination for log and file output from the first package on.
                interfaceLibrary.setPressureFileReceivedDelegate(pressureFilter);
                // read file and split into lines
                var lines = File.ReadAllLines(csvPath);
                // begin data collecting...
                interfaceLibrary.startDataCollecting();

                // iterate.
                for (var i = 1; i < lines.Length; i++)
                {
                    // Row 0 is skipped as a header. Columns are separated by ';'. Column 1 is the
                    // side flag ("1" means primary), column 2 the timestamp in ms, and columns
                    // 3–14 the twelve sensor values. A row with fewer than 15 fields, including a
                    // blank line, throws IndexOutOfRangeException.
                    var row = lines[i].Split(';');

                    // prepare struct from csv row
                    var readData = new pressure_data_msg_dataset_t
                    {
                        primary = row[1].Equals("1"),
                        timestamp = Convert.ToUInt64(row[2]),
                        values = new ushort[12]
                        {
                            Convert.ToUInt16(row[3]),
                            Convert.ToUInt16(row[4]),
                            Convert.ToUInt16(row[5]),
                            Convert.ToUInt16(row[6]),
                            Convert.ToUInt16(row[7]),
                            Convert.ToUInt16(row[8]),
                            Convert.ToUInt16(row[9]),
                            Convert.ToUInt16(row[10]),
                            Convert.ToUInt16(row[11]),
                            Convert.ToUInt16(row[12]),
                            Convert.ToUInt16(row[13]),
                            Convert.ToUInt16(row[14])
                        }
                    };
                    // Each row is encoded and passed on immediately, so the library sees packages
                    // in file order. A file with only a header still starts and stops collection
                    // without any package.
                    var encodedPackage = encode_pressure_sensor_data(readData);
                    // pass the package to the interface library, which hands the converted data
                    // to pressureFileReceived(...)
                    interfaceLibrary.interpretSyncData(encodedPackage);
                }

                // end data collecting...
                interfaceLibrary.stopDataCollecting();

                // Always returns true. Parse or I/O failures surface as exceptions from File or
                // Convert rather than as false.
                return true;
            }

            /// <summary>
            /// Struct used to handle accelerator data 
            /// </summary>
            private struct accel_data_msg_dataset_t
            {
                /// <summary>
                ///  timestamp of of changed acceleration sample, ms
                /// </summary>
                public ulong timestamp;

                /// <summary>
                ///  acceleration on the x-axis in milli-gravitational force
                /// </summary>
                public short accel_x_mg;
                /// <summary>
                ///  acceleration on the y-axis in milli-gravitational force
                /// </summary>
                public short accel_y_mg;
                /// <summary>
                ///  acceleration on the z-axis in milli-gravitational force
                /// </summary>
                public short accel_z_mg;
            }

            /// <summary>
            /// Works the same way as pressureFileReceived: it writes to the shared binPath,
            /// replaces any earlier content, and turns a null buffer into an empty file.
            /// </summary>
            private static void accelFileReceived(byte[] data)
            {
                File.WriteAllBytes(binPath, data ?? new byte[] { });
            }

            /// <summary>
            /// Writes the value big-endian at offset and returns the byte count (2), so callers can
            /// advance their write index. For example, 32767 gives 7F FF.
            /// </summary>
            private static byte write_uint16_t_to_package(byte[] package, ushort value, byte offset)
            {
                // The loop shifts by 8 for the first byte and by 0 for the second.
                var uint16Size = (byte) 2;
                for (byte i = 0; i < uint16Size; i++)
                {
                    package[i + offset] = (byte) (value >> (8 * (uint16Size - 1 - i)));
                }

                // Callers add this return value to their running index, so returning 2 keeps the
                // layout in step.
                return uint16Size;
            }

            /// <summary>
            /// Serializes an int16_t into an array of bytes
            /// </summary>
            /// <param name="package">int16_t will be written to this array</param>
            /// <param name="value">int16_t to write</param>
            /// <param name="offset">where data starts. bytes smaller than offset will not be used</param>
            /// <returns>number of bytes written</returns>
            private static byte write_int16_t_to_package(byte[] package, short value, byte offset)
            {
                // For negative values the arithmetic shift keeps the sign bits, and the byte cast
                // takes the two's-complement bytes. For example, -2 gives FF FE and -5 gives FF
                // FB.
                var int16Size = (byte) 2;
                for (byte i = 0; i < int16Size; i++)
                {
                    package[i + offset] = (byte) (value >> (8 * (int16Size - 1 - i)));
                }

                // Same contract as the unsigned writer: two bytes are written and 2 is returned.
                return int16Size;
            }

            /// <summary>
            /// Writes the timestamp as 5 big-endian bytes starting at offset and returns 5. Unlike
            /// the pressure encoder, the value is not divided by 4, so this field counts whole
            /// milliseconds after the offset.
            /// </summary>
            private static byte
                write_timestamp_to_package(byte[] package, ulong timestamp,
                                           byte offset) // wie interpretSyncData, aber rückwärts
            {
                // Five bytes keep only the low 40 bits of the shifted timestamp. Higher bits are
                // dropped by the shifts and byte casts.
                byte timestampSize = 5;
                // milliseconds between 1970-01-01 and 2017-01-01 (UTC)
                var unixOffset = 1483228800000ul;
                // The subtraction happens on the local copy, so the caller's value is unchanged.
                // It wraps around if the timestamp is below the offset.
                timestamp -= unixOffset;
                // For example, offset + 1000 ms writes 00 00 00 03 E8 at offset..offset+4.
                for (byte i = 0; i < timestampSize; i++)
                {
                    package[i + offset] = (byte) (timestamp >> (8 * (timestampSize - 1 - i)));
                }

                // The caller adds this to its index, moving it from 1 to 6, just past the
                // timestamp.
                return timestampSize;
            }

            /// <summary>
            /// Encodes data in a way that it can be read from <code>GarrovanInterface::interpretSyncData</code>.
            /// interpretSyncData needs a byte[] containing a Header of accel data and bytes containing readings from both accelerometers. This is how such a byte[] will be composed:
            /// 
            /// byte[0] = header/flags
            /// byte[1] = shared timestamp 4 most significant bytes
            /// byte[2] = shared timestamp 3 most significant bytes
            /// byte[3] = shared timestamp 2 most significant bytes
            /// byte[4] = shared timestamp 1 most significant bytes
            /// byte[5] = shared timestamp least significant byte
            /// 
            /// byte[6] = primary sole acceleration data on the x-axis
            /// byte[7] = primary sole acceleration data on the x-axis
            /// byte[8] = primary sole acceleration data on the y-axis
            /// byte[9] = primary sole acceleration data on the y-axis
            /// byte[10] = primary sole acceleration data on the z-axis
            /// byte[11] = primary sole acceleration data on the z-axis
            /// 
            /// byte[12] = secondary sole timestamp (timestamp - timestamp_primary); 2 most significant bytes (can both be 0x00 if secondary sole missing)
            /// byte[13] = secondary sole timestamp (timestamp - timestamp_primary); 1 least significant byte (can be both 0x00 if secondary sole missing)
            /// 
            /// byte[14] = secondary sole acceleration data on the x-axis
            /// byte[15] = secondary sole acceleration data on the x-axis
            /// byte[16] = secondary sole acceleration data on the y-axis
            /// byte[17] = secondary sole acceleration data on the y-axis
            /// byte[18] = secondary sole acceleration data on the z-axis
            /// byte[19] = secondary sole acceleration data on the z-axis
            /// 
            /// !!! Important !!!<br/>
            /// * For accelerations on the x-axis, positive values correspond to the toes pointing downwards.<br/>
            /// * For accelerations on the y-axis, positive values correspond to the toes pointing toward the big toe.<br/>
            /// * For accelerations on the z-axis, positive values correspond to the foot being pressed into the ground.<br/>
            /// </summary>
            /// <param name="primary_data">accel data instance from the primary sole</param>
            /// <param name="secondary_data">accel data instance from the secondary sole</param>
            /// <returns>byte array</returns>
            private static byte[] encode_accel_sensor_data(accel_data_msg_dataset_t? primary_data,
                                                           accel_data_msg_dataset_t? secondary_data)
            {
                // The buffer starts zeroed, so any field the code below skips reads as zero.
                byte[] package = new byte[20];
                ulong timestamp = 0;

                // With no primary reading, 32767 is written into bytes 6–7 and the primary
                // timestamp is not used. Bytes 8–11 stay zero because the main write pass skips
                // this block.
                if (!primary_data.HasValue)
                {
                    // no primary sole data
                    write_uint16_t_to_package(package, 32767, 6);
                }
                else
                {
                    // The shared timestamp comes from the primary reading whenever one is present.
                    timestamp = primary_data?.timestamp ?? 0;
                }

                // With no secondary reading, 32767 goes into bytes 14–15. Bytes 12–13 (delta) and
                // 16–19 stay zero.
                if (!secondary_data.HasValue)
                {
                    // no secondary sole data
                    write_uint16_t_to_package(package, 32767, 14);
                }
                else if (!primary_data.HasValue)
                {
                    // With only a secondary reading, its own timestamp becomes the shared one. The
                    // delta written later is then 0.
                    timestamp = secondary_data?.timestamp ?? 0;
                }

                // i is the write index. Every helper returns its byte count, so the layout is
                // built by adding those counts: 1 + 5 + 6 + 2 + 6 = 20.
                byte i = 0;
                // accel data header
                package[i++] = 16;
                // The header byte 16 sits at index 0, and the timestamp fills indices 1–5.
                i += write_timestamp_to_package(package, timestamp, i);
                // Primary x, y and z are written big-endian at 6–7, 8–9 and 10–11.
                if (primary_data.HasValue)
                {
                    i += write_int16_t_to_package(package,
                                                  primary_data?.accel_x_mg ?? 0,
                                                  i);
                    i += write_int16_t_to_package(package, primary_data?.accel_y_mg ?? 0,
                                                  i);
                    i += write_int16_t_to_package(package, primary_data?.accel_z_mg ?? 0,
                                                  i);
                }
                else
                {
                    // Skipping six bytes keeps the secondary block at index 12. The 32767 marker
                    // written earlier stays in bytes 6–7.
                    i += 6;
                }

                if (secondary_data.HasValue)
                {
                    // The delta is the secondary timestamp minus the shared one, cut to 16 bits. A
                    // difference of 70000 ms keeps only 70000 mod 65536 = 4464, and a negative
                    // difference wraps.
                    i += write_uint16_t_to_package(package, (ushort) ((secondary_data?.timestamp ?? 0) - timestamp),
                                                   i);
                    // Secondary x, y and z go to 14–15, 16–17 and 18–19, after the two delta
                    // bytes.
                    i += write_int16_t_to_package(package, secondary_data?.accel_x_mg ?? 0, i);
                    i += write_int16_t_to_package(package, secondary_data?.accel_y_mg ?? 0, i);
                    i += write_int16_t_to_package(package, secondary_data?.accel_z_mg ?? 0, i);
                }

                // Converting rows one at a time (see below) means each package carries exactly one
                // side, with the other side marked as missing.
                return package;
            }

            /// <summary>
            /// Opens a file Containing Acceleration Datasets in CSV format.
            /// 
            /// Converts them to byte arrays, and passes those arrays onto the Interface Library.
            /// </summary>
            /// <param name="csvPath">path to read the <code>*.csv</code> file from</param>
            /// <param name="binPath">path to write the new <code>*.bin</code> file to</param>
            /// <returns></returns>
            public static bool convertAccelDataFileCsvToBinary(string csvPath, string binPath)
            {
                // Reuses the static path field shared with the pressure conversion; the
                // accelFileReceived callback writes there.
                DataConversion.binPath = binPath;
                // Create GarrovanInterfaceLibrary object.
                var interfaceLibrary = new DrariDex.GarrovanInterface();
                // create Callback Delegate.
                var accelFilter = new DrariDex.AccelFileReceivedDelegate(accelFileReceived);


                // bind delegates
                interfaceLibrary.setAccelFileReceivedDelegate(accelFilter);
                // read file and split into lines
                var lines = File.ReadAllLines(csvPath);
                // begin data collecting...
                interfaceLibrary.startDataCollecting();

                // iterate.
                for (int i = 1; i < lines.Length; i++)
                {
                    // get row
                    var row = lines[i].Split(';');

                    // prepare struct from csv row
                    var readData = new accel_data_msg_dataset_t
                    {
                        timestamp = Convert.ToUInt64(row[2]),
                        accel_x_mg = Convert.ToInt16(row[3 + 0]),
                        accel_y_mg = Convert.ToInt16(row[3 + 1]),
                        accel_z_mg = Convert.ToInt16(row[3 + 2])
                    };
                    // Column 1 decides the side, as in the pressure conversion. Columns 3–5 hold
                    // x, y and z in milli-g and are parsed as Int16, so values outside
                    // −32768..32767 throw OverflowException.
                    byte[] encodedPackage;
                    // Only the string "1" counts as primary; any other value, including "01" or "
                    // 1", is treated as secondary.
                    if (row[1].Equals("1"))
                    {
                        // A primary row is encoded with the secondary slot empty, so bytes 14–15
                        // carry the 32767 marker.
                        encodedPackage = encode_accel_sensor_data(readData, null);
                    }
                    else
                    {
                        // A secondary row is encoded with the primary slot empty. Its own
                        // timestamp becomes the shared one, so the delta is 0.
                        encodedPackage = encode_accel_sensor_data(null, readData);
                    }

                    // pass the package to the interface library, which hands the converted data
                    // to accelFileReceived(...)
                    interfaceLibrary.interpretSyncData(encodedPackage);
                }

                // end data collecting...
                interfaceLibrary.stopDataCollecting();

                // Always returns true, as in the pressure conversion; failures arrive as
                // exceptions.
                return true;
            }
        }

        #endregion

        #region Constants

        /// <summary>
        /// StartSyncingAsync is attempted at most this many times after a recording stops. Only
        /// TaskCanceledException leads to another attempt.
        /// </summary>
        private const int SYNC_START_RETRIES = 10;

        #endregion

        #region Events

        /// <summary>
        /// Raised by the CenterCOP setter after PropertyChanged, and only when the new value
        /// differs under ==.
        /// </summary>
        public event EventHandler<EventArgs> UpdateCenterCOP;

        /// <summary>
        /// Raised by the LeftCOP setter under the same rule as UpdateCenterCOP.
        /// </summary>
        public event EventHandler<EventArgs> UpdateLeftCOP;

        /// <summary>
        /// Raised by the RightCOP setter under the same rule as UpdateCenterCOP.
        /// </summary>
        public event EventHandler<EventArgs> UpdateRightCOP;

        #endregion

        #region Local Variables

        /// <summary>
        /// Source of the patient list used for the selection combo and the patient dialog.
        /// </summary>
        private PatientModel mPatientModel;

        /// <summary>
        /// Shared model holding the temporary record (TempRecordInformation) and the saved
        /// entry-mask fields. Several properties below read and write it directly instead of
        /// keeping their own fields.
        /// </summary>
        private TestModel mTestModel;

        /// <summary>
        /// Copied from CentreOfPressureController on every live pressure sample.
        /// </summary>
        private int mRightBalanceValue;

        private int mLeftBalanceValue;

        /// <summary>
        /// Starts as an all-zero COP so the bindings have a value before the first live sample.
        /// </summary>
        private COPModel mCenterCOP = new COPModel(0, 0, 0, false);

        private COPModel mRightCOP = new COPModel(0, 0, 0, false);

        private COPModel mLeftCOP = new COPModel(0, 0, 0, false);

        /// <summary>
        /// EmptyBmp doubles as a marker: NewLiveHeatmap checks for it to decide that the writable
        /// bitmap must be assigned for the first time.
        /// </summary>
        private BitmapSource mLeftLiveHeatMap = BitmapHelper.EmptyBmp;

        private BitmapSource mRightLiveHeatMap = BitmapHelper.EmptyBmp;

        /// <summary>
        /// Backing field for IsHeatMapActive. The setter has side effects, so code should go
        /// through the property.
        /// </summary>
        private bool mIsHeatMapActive;

        /// <summary>
        /// Mirrors StateManager.IsSyncing for this view. It is set at resume, at sync start and
        /// cancel, and when a sync finishes.
        /// </summary>
        private bool mIsSyncActive;

        /// <summary>
        /// Written under mVideoLock from the stream-state handler. StartRecordingAsync reads it
        /// there to decide whether to create a video writer.
        /// </summary>
        private bool mIsCamAvailable;

        // index of current rating
        private int mSelectedRating = 0;

        /// <summary>
        /// Ticks every 100 ms while recording to refresh RecordDuration. It runs on the dispatcher
        /// thread that creates it.
        /// </summary>
        private DispatcherTimer mRecordTimer;

        /// <summary>
        /// The sound is loaded in the constructor, so Play at recording start does not wait for
        /// loading.
        /// </summary>
        private SoundPlayer mRecordStartSoundPlayer;

        /// <summary>
        /// Stream width and height are captured with IsCamAvailable under mVideoLock and size the
        /// VideoWriter frames.
        /// </summary>
        private double mStreamWidth;

        private double mStreamHeight;

        /// <summary>
        /// Overwritten by every call to GetLiveHeatmapConfiguration, so it holds the configuration
        /// last passed to the sole model.
        /// </summary>
        private IRecordConfiguration LiveHeatmapConfiguration;

        /// <summary>
        /// Turns raw live pressure samples into the left, right and centre COP and the balance
        /// values. Enabling the heatmap resets its adaptive calibration.
        /// </summary>
        private CentreOfPressureController mCentreOfPressureController;

        /// <summary>
        /// Guards mVideoWriter, the stream size and IsCamAvailable. The camera callback thread and
        /// the recording start/stop code both touch them.
        /// </summary>
        private readonly object mVideoLock = new object();

        /// <summary>
        /// Non-null only between StartRecordingAsync and StopRecordingAsync (or the start's failure
        /// path). Frames are written only while it is set.
        /// </summary>
        private VideoWriter mVideoWriter;

        /// <summary>
        /// Forwards each live sample to OSC. It is disposed in OnSuspendAsync, and OnResumeAsync
        /// calls CreateNewSenderInstance on the same instance.
        /// </summary>
        private OSCController mOSCController;

        #endregion

        #region Properties

        /// <summary>
        /// Balance percentage for the right side, pushed from the COP controller. The equality
        /// check avoids redundant PropertyChanged events at the live sample rate.
        /// </summary>
        public int RightBalanceValue
        {
            get => mRightBalanceValue;
            set
            {
                if (mRightBalanceValue == value)
                {
                    return;
                }

                mRightBalanceValue = value;
                RaisePropertyChanged("RightBalanceValue");
            }
        }

        public int LeftBalanceValue
        {
            get => mLeftBalanceValue;
            set
            {
                if (mLeftBalanceValue == value)
                {
                    return;
                }

                mLeftBalanceValue = value;
                RaisePropertyChanged("LeftBalanceValue");
            }
        }

        /// <summary>
        /// Besides PropertyChanged, the setter raises UpdateCenterCOP, so listeners can redraw
        /// without subscribing to PropertyChanged.
        /// </summary>
        public COPModel CenterCOP
        {
            get => mCenterCOP;
            set
            {
                if (mCenterCOP == value)
                {
                    return;
                }

                mCenterCOP = value;
                RaisePropertyChanged("CenterCOP");
                UpdateCenterCOP?.Invoke(this, new EventArgs());
            }
        }

        public COPModel RightCOP
        {
            get => mRightCOP;
            set
            {
                if (mRightCOP == value)
                {
                    return;
                }

                mRightCOP = value;
                RaisePropertyChanged("RightCOP");
                UpdateRightCOP?.Invoke(this, new EventArgs());
            }
        }

        public COPModel LeftCOP
        {
            get => mLeftCOP;
            set
            {
                if (mLeftCOP == value)
                {
                    return;
                }

                mLeftCOP = value;
                RaisePropertyChanged("LeftCOP");
                UpdateLeftCOP?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Usually holds the same WriteableBitmap instance from frame to frame. NewLiveHeatmap
        /// reassigns it only when it gets a new bitmap or still holds the placeholder.
        /// </summary>
        public BitmapSource LeftLiveHeatMap
        {
            get => mLeftLiveHeatMap;
            set
            {
                if (mLeftLiveHeatMap == value)
                {
                    return;
                }

                mLeftLiveHeatMap = value;
                RaisePropertyChanged("LeftLiveHeatMap");
            }
        }

        public BitmapSource RightLiveHeatMap
        {
            get => mRightLiveHeatMap;
            set
            {
                if (mRightLiveHeatMap == value)
                {
                    return;
                }

                mRightLiveHeatMap = value;
                RaisePropertyChanged("RightLiveHeatMap");
            }
        }

        /// <summary>
        /// Setting true resets the COP calibration and configures the live heatmap before the flag
        /// flips. Setting false only clears the flag; callers stop the heatmap themselves.
        /// </summary>
        public bool IsHeatMapActive
        {
            get => mIsHeatMapActive;
            set
            {
                if (mIsHeatMapActive == value)
                {
                    return;
                }

                if (value)
                {
                    // The reset happens on every off-to-on switch, so COP values after re-enabling
                    // start from a fresh calibration.
                    mCentreOfPressureController.ResetAdaptiveCalibration();
                    // The heatmap is configured 400 wide, with the same height of 210 for each of
                    // the twelve entries in the array.
                    int W = 400;
                    int H = 210;
                    // The async configuration call is not awaited, so it may still be running when
                    // the flag and bindings change.
                    SimpleIoc.Default.GetInstance<SoleModel>()
                             .ConfigLiveHeatmapAsync(true, W, true, new int[] { H, H, H, H, H, H, H, H, H, H, H, H });
                }

                mIsHeatMapActive = value;
                RaisePropertyChanged("IsHeatMapActive");
                // IsConnectedAndHeatmapActive is derived from this flag, so it gets its own
                // notification.
                RaisePropertyChanged(nameof(IsConnectedAndHeatmapActive));
            }
        }

        public bool IsSyncActive
        {
            get => mIsSyncActive;
            set
            {
                if (mIsSyncActive == value)
                {
                    return;
                }

                mIsSyncActive = value;
                RaisePropertyChanged("IsSyncActive");
            }
        }

        public bool IsCamAvailable
        {
            get => mIsCamAvailable;
            set
            {
                if (mIsCamAvailable == value)
                {
                    return;
                }

                mIsCamAvailable = value;
                RaisePropertyChanged("IsCamAvailable");
            }
        }

        /// <summary>
        /// The setter mirrors the value into TempRecordInformation.RecordingLength. The constructor
        /// subscribes the reverse direction, and the equality check stops a value that is already
        /// equal from being written again.
        /// </summary>
        public TimeSpan RecordDuration
        {
            get => mRecordDuration;
            set
            {
                if (mRecordDuration == value)
                {
                    return;
                }

                mRecordDuration = value;
                // Writing into the temporary record means a reset of that record also resets the
                // length the save path uses.
                mTestModel.TempRecordInformation.RecordingLength = value;
                RaisePropertyChanged("RecordDuration");
            }
        }

        private TimeSpan mRecordDuration = new TimeSpan(0);

        /// <summary>
        /// Has no field of its own: it reads and writes the temporary record.
        /// ResetTempRecordInformation therefore also clears what the timer measures from.
        /// </summary>
        private DateTime? FirstFrameTime
        {
            get => mTestModel.TempRecordInformation.FirstFrameTime;
            set
            {
                if (mTestModel.TempRecordInformation.FirstFrameTime == value)
                {
                    return;
                }

                mTestModel.TempRecordInformation.FirstFrameTime = value;
                RaisePropertyChanged("FirstFrameTime");
            }
        }

        /// <summary>
        /// Time of the last frame written to the video. Only the camera callback sets it, under
        /// mVideoLock.
        /// </summary>
        private DateTime? LastFrameTime
        {
            get => mTestModel.TempRecordInformation.LastFrameTime;
            set
            {
                if (mTestModel.TempRecordInformation.LastFrameTime == value)
                {
                    return;
                }

                mTestModel.TempRecordInformation.LastFrameTime = value;
                RaisePropertyChanged("LastFrameTime");
            }
        }

        /// <summary>
        /// Count of frames written to the video, kept in the temporary record. StartRecordingAsync
        /// zeroes it; each written frame increments it.
        /// </summary>
        private int WrittenFrames
        {
            get => mTestModel.TempRecordInformation.WrittenFrames;
            set
            {
                if (mTestModel.TempRecordInformation.WrittenFrames == value)
                {
                    return;
                }

                mTestModel.TempRecordInformation.WrittenFrames = value;
                RaisePropertyChanged("WrittenFrames");
            }
        }

        /// <summary>
        /// Replaced as a whole list by LoadPatientsAsync. SelectedPatient is matched against it by
        /// SSN, so the selected item is one of these instances.
        /// </summary>
        public IList<PatientBO> AllPatients
        {
            get => mAllPatients;
            set
            {
                if (mAllPatients == value)
                {
                    return;
                }

                mAllPatients = value;
                RaisePropertyChanged("AllPatients");
            }
        }

        private IList<PatientBO> mAllPatients;

        /// <summary>
        /// The console line logs the SSN change from old to new; either side may be empty when
        /// null.
        /// </summary>
        public PatientBO SelectedPatient
        {
            get => mSelectedPatient;
            set
            {
                if (mSelectedPatient == value)
                {
                    return;
                }

                Console.WriteLine("Set SelectedPatient: " + mSelectedPatient?.SSN + " -> " + value?.SSN);
                mSelectedPatient = value;
                RaisePropertyChanged("SelectedPatient");
            }
        }

        private PatientBO mSelectedPatient;

        public string Comment
        {
            get => mComment;
            set
            {
                if (mComment == value)
                {
                    return;
                }

                mComment = value;
                RaisePropertyChanged("Comment");
            }
        }

        private string mComment;

        /// <summary>
        /// A default KeyValuePair has a null Key, so the first assignment always gets past the
        /// check. Later checks compare the enum value and the culture-invariant key text.
        /// </summary>
        public KeyValuePair<string, Aides> AidesUsed
        {
            get => mAidesUsed;
            set
            {
                if (mAidesUsed.Key != null && mAidesUsed.Value == value.Value &&
                    mAidesUsed.Key.Equals(value.Key, StringComparison.InvariantCulture))
                {
                    return;
                }

                mAidesUsed = value;
                RaisePropertyChanged("AidesUsed");
            }
        }

        private KeyValuePair<string, Aides> mAidesUsed;

        /// <summary>
        /// A new dictionary is built on every read, keyed by localized name. ToDictionary throws if
        /// two enum values share a localized name.
        /// </summary>
        public Dictionary<string, Aides> AidesAvailable
        {
            get
            {
                return Enum.GetValues(typeof(Aides)).Cast<Aides>().ToDictionary(
                    e => EnumLocalizer.ToLocalizedString(e), e => e);
            }
        }

        //Selected Rating
        public bool RatingNoRatingSelected
        {
            // The six rating flags act as radio buttons. The rating commands set exactly one of
            // them and store the index in mSelectedRating.
            get => mRatingNoRatingSelected;
            set
            {
                if (mRatingNoRatingSelected == value)
                {
                    return;
                }

                mRatingNoRatingSelected = value;
                RaisePropertyChanged("RatingNoRatingSelected");
            }
        }

        private bool mRatingNoRatingSelected;

        public bool Rating1Selected
        {
            get => mRating1Selected;
            set
            {
                if (mRating1Selected == value)
                {
                    return;
                }

                mRating1Selected = value;
                RaisePropertyChanged("Rating1Selected");
            }
        }

        private bool mRating1Selected;

        public bool Rating2Selected
        {
            get => mRating2Selected;
            set
            {
                if (mRating2Selected == value)
                {
                    return;
                }

                mRating2Selected = value;
                RaisePropertyChanged("Rating2Selected");
            }
        }

        private bool mRating2Selected;

        public bool Rating3Selected
        {
            get => mRating3Selected;
            set
            {
                if (mRating3Selected == value)
                {
                    return;
                }

                mRating3Selected = value;
                RaisePropertyChanged("Rating3Selected");
            }
        }

        private bool mRating3Selected;

        public bool Rating4Selected
        {
            get => mRating4Selected;
            set
            {
                if (mRating4Selected == value)
                {
                    return;
                }

                mRating4Selected = value;
                RaisePropertyChanged("Rating4Selected");
            }
        }

        private bool mRating4Selected;

        public bool Rating5Selected
        {
            get => mRating5Selected;
            set
            {
                if (mRating5Selected == value)
                {
                    return;
                }

                mRating5Selected = value;
                RaisePropertyChanged("Rating5Selected");
            }
        }

        private bool mRating5Selected;

        public BitmapSource CameraPreview
        {
            get => mCameraPreview;
            set
            {
                if (mCameraPreview == value)
                {
                    return;
                }

                mCameraPreview = value;
                RaisePropertyChanged("CameraPreview");
            }
        }

        private BitmapSource mCameraPreview;

        /// <summary>
        /// Apart from notifying, the setter publishes the state to StateManager and re-evaluates
        /// the discard command's CanExecute. DiscardDataCommand is disabled while recording.
        /// </summary>
        public bool IsRecording
        {
            get => mIsRecording;
            set
            {
                if (mIsRecording == value)
                {
                    return;
                }

                mIsRecording = value;
                RaisePropertyChanged("IsRecording");
                // IsDataImportAvailable is constant, but bindings re-read it whenever the
                // recording state changes.
                RaisePropertyChanged(nameof(IsDataImportAvailable));
                SimpleIoc.Default.GetInstance<StateManager>().IsRecording = value;
                // Dispatcher.Invoke runs synchronously on the UI thread, because CanExecuteChanged
                // listeners belong to UI controls and the setter may run on a background
                // continuation.
                Application.Current.Dispatcher?.Invoke(() =>
                {
                    (DiscardDataCommand as RelayCommand).RaiseCanExecuteChanged();
                });
            }
        }

        private bool mIsRecording;

        public bool IsRecordingFinished
        {
            get => mIsRecordingFinished;
            set
            {
                if (mIsRecordingFinished == value)
                {
                    return;
                }

                mIsRecordingFinished = value;
                RaisePropertyChanged("IsRecordingFinished");
            }
        }

        private bool mIsRecordingFinished;

        /// <summary>
        /// Computed on read; the IsConnected and IsHeatMapActive setters both raise its
        /// notification.
        /// </summary>
        public bool IsConnectedAndHeatmapActive => IsConnected && IsHeatMapActive;

        /// <summary>
        /// Driven by the sole connection event registered in OnResumeAsync. A reconnect while the
        /// heatmap is on restarts live data.
        /// </summary>
        public bool IsConnected
        {
            get => mIsConnected;
            set
            {
                if (mIsConnected == value)
                {
                    return;
                }

                mIsConnected = value;
                RaisePropertyChanged("IsConnected");
                RaisePropertyChanged(nameof(IsConnectedAndHeatmapActive));
                if (mIsConnected && IsHeatMapActive)
                {
                    SoleModel sm = SimpleIoc.Default.GetInstance<SoleModel>();
                    // The start runs on the thread pool and blocks there until it completes, so
                    // the setter itself returns at once. A fresh configuration with this view's
                    // delegates is built each time.
                    Task.Run(() => sm.StartLiveHeatmapAsync(NewLiveHeatmap, GetLiveHeatmapConfiguration())
                                     .ConfigureAwait(false).GetAwaiter().GetResult());
                }

                Application.Current.Dispatcher?.Invoke(() =>
                {
                    (DiscardDataCommand as RelayCommand).RaiseCanExecuteChanged();
                });
            }
        }

        private bool mIsConnected;

        /// <summary>
        /// The save command's lambda parameter has the same name and shadows this property inside
        /// it. The navigation choice therefore comes from the command parameter, not from this
        /// value.
        /// </summary>
        public bool NavigateAfterSaveTest
        {
            get => mNavigateAfterSaveTest;
            set
            {
                if (mNavigateAfterSaveTest == value)
                {
                    return;
                }

                mNavigateAfterSaveTest = value;
                RaisePropertyChanged("NavigateAfterSaveTest");
            }
        }

        private bool mNavigateAfterSaveTest = true;

        /// <summary>
        /// Mirrors StateManager.IsSavePossible at the points where this view syncs them: load,
        /// discard, sync finish, save and import.
        /// </summary>
        public bool CanSave
        {
            get => mCanSave;
            set
            {
                if (mCanSave == value)
                {
                    return;
                }

                mCanSave = value;
                RaisePropertyChanged("CanSave");
            }
        }

        private bool mCanSave;

        /// <summary>
        /// Always false, so import controls bound to it stay unavailable.
        /// </summary>
        public bool IsDataImportAvailable => false;

        /// <summary>
        /// Collapsed when IsNotAppVariantAny returns false for the two listed variants, otherwise
        /// Visible.
        /// </summary>
        public Visibility SidebarInfoSettingAidesVisibility =>
            !SimpleIoc.Default.GetInstance<IAppVariant>().IsNotAppVariantAny(
                AppVariantType.DORVIVO_WISSENSCHAFT,
                AppVariantType.DORVIVO_UNI)
                ? Visibility.Collapsed
                : Visibility.Visible;

        /// <summary>
        /// Stored in user settings and saved immediately, so the choice survives a restart. Reads
        /// go straight to the setting.
        /// </summary>
        public bool IsLeftCOPVisible
        {
            get => Settings.Default.IsLiveLeftCOPVisible;
            set
            {
                if (Settings.Default.IsLiveLeftCOPVisible == value)
                {
                    return;
                }

                Settings.Default.IsLiveLeftCOPVisible = value;
                Settings.Default.Save();
                RaisePropertyChanged(nameof(IsLeftCOPVisible));
            }
        }

        public bool IsRightCOPVisible
        {
            get => Settings.Default.IsLiveRightCOPVisible;
            set
            {
                if (Settings.Default.IsLiveRightCOPVisible == value)
                {
                    return;
                }

                Settings.Default.IsLiveRightCOPVisible = value;
                Settings.Default.Save();
                RaisePropertyChanged(nameof(IsRightCOPVisible));
            }
        }

        public bool IsCenterCOPVisible
        {
            get => Settings.Default.IsLiveCenterCOPVisible;
            set
            {
                if (Settings.Default.IsLiveCenterCOPVisible == value)
                {
                    return;
                }

                Settings.Default.IsLiveCenterCOPVisible = value;
                Settings.Default.Save();
                RaisePropertyChanged(nameof(IsCenterCOPVisible));
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Commands are created on first access and cached in the m…Command fields, so bindings
        /// always get the same instance.
        /// </summary>
        public ICommand CreatePatientCommand
        {
            // Create and edit open the same dialog. It receives the current SelectedPatient and
            // the full list, and its result decides what happens.
            get { return mCreatePatientCommand ?? (mCreatePatientCommand = new RelayCommand(() => { HandleExceptions(async () => await ShowPatientDialogAsync()); })); }
        }

        public ICommand EditPatientCommand
        {
            get { return mEditPatientCommand ?? (mEditPatientCommand = new RelayCommand(() => { HandleExceptions(async () => await ShowPatientDialogAsync()); })); }
        }

        public ICommand RatingNoRatingCommand
        {
            get
            {
                // Rating 0 stands for no rating. The other five flags are cleared first, so at
                // most one flag is true when PropertyChanged fires for the selected one.
                return mRatingNoRatingCommand ?? (mRatingNoRatingCommand = new RelayCommand(() => {
                    HandleExceptions(() =>
                        { mSelectedRating = 0; Rating3Selected = Rating4Selected = Rating2Selected = Rating1Selected = Rating5Selected = false; RatingNoRatingSelected = true; });
                }));
            }
        }

        public ICommand Rating1Command
        {
            get
            {
                return mRating1Command ?? (mRating1Command = new RelayCommand(() =>
                {
                    // Same pattern for ratings 1 to 5: the index is stored first, then every other
                    // flag is cleared, and then the chosen flag is set.
                    HandleExceptions(() => { mSelectedRating = 1; Rating3Selected = Rating4Selected = Rating2Selected = RatingNoRatingSelected = Rating5Selected = false; Rating1Selected = true; });
                }));
            }
        }

        public ICommand Rating2Command
        {
            get
            {
                return mRating2Command ?? (mRating2Command = new RelayCommand(() => {
                    HandleExceptions(() => { mSelectedRating = 2;  Rating3Selected = Rating4Selected = Rating5Selected = RatingNoRatingSelected = Rating1Selected = false; Rating2Selected = true; });
                }));
            }
        }

        public ICommand Rating3Command
        {
            get
            {
                return mRating3Command ?? (mRating3Command = new RelayCommand(() => {
                    HandleExceptions(() => { mSelectedRating = 3; Rating5Selected = Rating4Selected = Rating2Selected = RatingNoRatingSelected = Rating1Selected = false; Rating3Selected = true; });
                }));
            }
        }

        public ICommand Rating4Command
        {
            get
            {
                return mRating4Command ?? (mRating4Command = new RelayCommand(() => {
                    HandleExceptions(() => { mSelectedRating = 4; Rating3Selected = Rating5Selected = Rating2Selected = RatingNoRatingSelected = Rating1Selected = false; Rating4Selected = true; });
                }));
            }
        }

        public ICommand Rating5Command
        {
            get { return mRating5Command ?? (mRating5Command = new RelayCommand(() => { HandleExceptions(() => { mSelectedRating = 5; Rating3Selected = Rating4Selected = Rating2Selected = RatingNoRatingSelected = Rating1Selected = false; Rating5Selected = true; }); })); }
        }

        public ICommand DiscardTestCommand
        {
            get
            {
                // Discard asks for confirmation first. The Discard button is the last constructor
                // argument, and only its result, Negative, continues.
                return mDiscardTestCommand ?? (mDiscardTestCommand = new RelayCommand(() => {
                    HandleExceptions(async () =>
                    {
                        StateManager stateManager = SimpleIoc.Default.GetInstance<StateManager>();
                        bool cancelSync = false;

                        // ask for confirmation
                        Task<DialogResult> dlgTask;
                        // While a sync is running, the user is warned that discarding aborts it. A
                        // confirmed choice marks the sync for cancellation.
                        if (stateManager.IsSyncing)
                        {
                            DialogViewModel dlg = new DialogViewModel(Resources.Common_Dialog_Syncing_Title,
                                                                      Resources.Common_Dialog_Syncing_Abort,
                                                                      Resources.Common_No,
                                                                      Resources.Common_Discard);
                            dlgTask = stateManager.ShowDialogAsync(dlg);
                            await dlgTask.ConfigureAwait(false);
                            if (dlgTask.Result != DialogResult.Negative)
                            {
                                return;
                            }

                            // The cancel itself waits until busy mode is entered below, so the UI
                            // is blocked during the sync cancel and the discard.
                            cancelSync = true;
                        }
                        else
                        {
                            DialogViewModel dlg = new DialogViewModel(Resources.Common_Dialog_Discard_Recording_Title,
                                                                      Resources.Common_Dialog_Discard_Recording_Text,
                                                                      Resources.Common_No,
                                                                      Resources.Common_Discard);
                            dlgTask = stateManager.ShowDialogAsync(dlg);
                            await dlgTask.ConfigureAwait(false);
                            if (dlgTask.Result != DialogResult.Negative)
                            {
                                return;
                            }
                        }

                        // discard
                        using (await stateManager.EnterBusyModeAsync().ConfigureAwait(false))
                        {
                            if (cancelSync)
                            {
                                try
                                {
                                    // A TaskCanceledException while cancelling is ignored, so the
                                    // discard still runs after an aborted sync.
                                    await CancelSyncingAsync().ConfigureAwait(false);
                                }
                                catch (TaskCanceledException)
                                {
                                }
                            }

                            await DiscardTestAsync().ConfigureAwait(false);
                        }
                    });
                }));
            }
        }

        /// <summary>
        /// Clears the temporary record in this order: save flags in both the view and StateManager,
        /// the record data in TestModel, then the displayed duration and the finished flag. Nothing
        /// on the soles or in the temp files is touched here.
        /// </summary>
        private async Task DiscardTestAsync()
        {
            StateManager stateManager = SimpleIoc.Default.GetInstance<StateManager>();
            CanSave = stateManager.IsSavePossible = false;
            mTestModel.ResetTempRecordInformation();
            ResetRecordDuration();
            IsRecordingFinished = false;
        }

        public ICommand SaveTestCommand
        {
            get
            {
                // NavigateAfterSaveTest here is the bool command parameter, not the property.
                // StartStopRecordingCommand executes this command with false, so a save started
                // from there never navigates.
                return mSaveTestCommand ?? (mSaveTestCommand = new RelayCommand<bool>((NavigateAfterSaveTest) => {
                    HandleExceptions(async () =>
                    {
                        StateManager sm = SimpleIoc.Default.GetInstance<StateManager>();
                        IFileOperator fileOperator = SimpleIoc.Default.GetInstance<IFileOperator>();

                        // check if sync is over which is not done yet
                        if (sm.IsSyncing)
                        {
                            // Saving during a sync is refused with an information dialog, because
                            // the record data is still being transferred.
                            DialogViewModel dlg = new DialogViewModel(Resources.Common_Dialog_Syncing_Title,
                                                                      Resources.Save_Dialog_Syncing_Text,
                                                                      Resources.Common_Ok);
                            await sm.ShowDialogAsync(dlg).ConfigureAwait(false);
                            return;
                        }

                        // check if data is available for saving
                        if ((RecordHelper.GetRecordConfiguration().IsPressureActivated &&
                             !fileOperator.CheckIfTempPressureDataExists()) ||
                            (RecordHelper.GetRecordConfiguration().IsAccelerationActivated &&
                             !fileOperator.CheckIfTempAccelerationDataExists()))
                        {
                            DialogViewModel dlg = new DialogViewModel(Resources.
                                                                          Record_SavingErrorTitle,
                                                                      Resources.Record_SavingDataError,
                                                                      Resources.Common_Ok);
                            await sm.ShowDialogAsync(dlg).ConfigureAwait(false);
                            return;
                        }

                        TestControlViewModel vm = null;

                        // save test
                        using (await sm.EnterBusyModeAsync().ConfigureAwait(true))
                        {
                            // Saving is disabled for the duration, so a second click cannot start
                            // a parallel save. The failure branch enables it again.
                            CanSave = false;
                            // The entry fields are copied into TestModel before SaveTestAsync
                            // runs, so the saved test includes the current patient, rating,
                            // comment and aides.
                            StoreEntryMaskData();

                            // A false result leaves the temporary record intact, so the user can
                            // retry.
                            if (await RecordHelper.SaveTestAsync())
                            {
                                ResetRecordDuration();
                                IsRecordingFinished = false;
                                TestModel tm = SimpleIoc.Default.GetInstance<TestModel>();
                                if (NavigateAfterSaveTest)
                                {
                                    // The test list is reloaded and the new test selected, so the
                                    // control view opens on it. Index 0 is the default when no
                                    // match is found.
                                    tm.ReturnToRecord = true;

                                    tm.SelectedTestIndex = 0;
                                    await tm.ReloadAllTestsAsync();

                                    // The saved test is identified by its date and patient SSN. A
                                    // test without a patient matches entries whose patient SSN is
                                    // also null.
                                    DateTime currentDate = tm.TempRecordInformation.TestBO.Date;
                                    string currentSSN = tm.TempRecordInformation.TestBO.Patient?.SSN;

                                    // test not always at index 0 in list because list order always by most recent but record txt not showing the record time
                                    for (int i = 0; i < tm.Tests.Count; i++)
                                    {
                                        // FindIndex gives -1 when nothing matches, and the check
                                        // below keeps the earlier index in that case.
                                        int index = tm.Tests.
                                                       FindIndex(t => currentDate.Equals(t.Date) &&
                                                                      currentSSN == t.Patient?.SSN);

                                        // Skip when index not found
                                        if (index != -1)
                                        {
                                            tm.SelectedTestIndex = index;
                                        }
                                    }

                                    // The view model is only created here. The navigation happens
                                    // after busy mode ends, further down.
                                    vm = new TestControlViewModel();
                                }

                                // The temporary record is cleared only after a successful save, so
                                // a failed save keeps the data.
                                tm.ResetTempRecordInformation();
                            }
                            else
                            {
                                CanSave = true;
                                DialogViewModel dlg = new DialogViewModel(Resources.
                                                                              Record_SavingErrorTitle,
                                                                          Resources.Record_SavingDataError,
                                                                          Resources.Common_Ok);
                                await sm.ShowDialogAsync(dlg).ConfigureAwait(false);
                                return;
                            }
                        }

                        if (vm != null)
                        {
                            // need to be outside busy block as the handling of navigation actions may vary
                            await sm.NavigateAsync(vm).ConfigureAwait(true);
                        }
                    });
                }));
            }
        }

        public ICommand StartStopRecordingCommand
        {
            get
            {
                // One command toggles recording. Unsaved data and a running sync are resolved
                // first, and in every branch of those dialogs the command returns without starting
                // or stopping.
                return mStartStopRecordingCommand ?? (mStartStopRecordingCommand = new RelayCommand(() => {
                    HandleExceptions(async () =>
                    {
                        StateManager stateManager = SimpleIoc.Default.GetInstance<StateManager>();

                        // check if we already have recorded something and ask for confirmation
                        Task<DialogResult> dlgTask;
                        // IsSavePossible means a finished recording has not been saved yet.
                        // Positive saves without navigation, Negative discards, and Cancel leaves
                        // everything as it is.
                        if (stateManager.IsSavePossible)
                        {
                            DialogViewModel dlg =
                                new DialogViewModel(Resources.Common_Dialog_Unsafed_Title,
                                                    Resources.Common_Dialog_Unsafed_Text,
                                                    Resources.Common_Save, Resources.Common_Discard,
                                                    Resources.Common_Cancel);
                            dlgTask = stateManager.ShowDialogAsync(dlg);
                            await dlgTask.ConfigureAwait(false);
                            switch (dlgTask.Result)
                            {
                                case DialogResult.Positive:
                                    SaveTestCommand.Execute(false);
                                    return;

                                case DialogResult.Negative:
                                    await DiscardTestAsync().ConfigureAwait(false);
                                    return;

                                case DialogResult.Cancel:
                                    return;
                            }
                        }

                        // check if we already recorded and are currently syncing and ask for confirmation
                        if (stateManager.IsSyncing)
                        {
                            DialogViewModel dlg =
                                new DialogViewModel(Resources.Record_Dialog_Syncing_Title,
                                                    Resources.Record_Dialog_Syncing_Text, Resources.Common_Wait,
                                                    Resources.Common_Discard);
                            dlgTask = stateManager.ShowDialogAsync(dlg);
                            await dlgTask.ConfigureAwait(false);
                            switch (dlgTask.Result)
                            {
                                case DialogResult.Positive:   // wait
                                    return;

                                case DialogResult.Negative:
                                    if (stateManager.IsSyncing)
                                    {
                                        await CancelSyncingAsync().ConfigureAwait(false);
                                    }

                                    await DiscardTestAsync().ConfigureAwait(false);
                                    return;

                                case DialogResult.Cancel:
                                    return;
                            }
                        }

                        // start/stop record
                        using (StateManager.CancelableBusyHandle handle =
                            await stateManager.EnterCancelableBusyModeAsync().ConfigureAwait(true))
                        {
                            // IsRecording decides the direction. Both paths run inside a
                            // cancelable busy handle, whose token is passed to the sole model.
                            if (IsRecording)
                            {
                                // stop recording
                                await StopRecordingAsync(handle.CancellationToken).ConfigureAwait(false);

                                // A cancelled stop has already discarded the test in
                                // StopRecordingAsync, so no sync is started.
                                if (handle.CancellationToken.IsCancellationRequested)
                                {
                                    // cancellation is handled in StopRecordingAsync()
                                    return;
                                }

                                // start syncing
                                bool syncStarted = false;
                                // Retry trace: retries starts at 10 and each failed attempt
                                // subtracts one. After ten TaskCanceledExceptions it reaches 0 and
                                // the loop ends with syncStarted false. Any other exception leaves
                                // the command through HandleExceptions.
                                int retries = SYNC_START_RETRIES;
                                do
                                {
                                    try
                                    {
                                        await StartSyncingAsync(Guid.Empty).ConfigureAwait(false);
                                        // success
                                        syncStarted = true;
                                    }
                                    catch (TaskCanceledException)
                                    {
                                    }

                                    retries--;
                                } while (!syncStarted && retries > 0);

                                // When every attempt fails, the failure is logged under LIVEDATA,
                                // and the recorded data stays on the soles unsynced.
                                if (!syncStarted)
                                {
                                    Debugger.Break();
                                    SimpleIoc.Default.GetInstance<ILogger>().
                                              Log(
                                                  $"Failed to start sync. Giving up after {SYNC_START_RETRIES} retries.",
                                                  LogTag.LIVEDATA);
                                }
                            }
                            else
                            {
                                // start recording
                                await StartRecordingAsync(handle.CancellationToken).ConfigureAwait(false);
                            }
                        }

                    });
                }));
            }
        }

        public ICommand DiscardDataCommand
        {
            get
            {
                // Discards data held by the sole model, and only after confirmation. A running
                // sync blocks it outright.
                return mDiscardDataCommand ?? (mDiscardDataCommand = new RelayCommand(() => {
                    HandleExceptions(async () =>
                    {
                        StateManager sm = SimpleIoc.Default.GetInstance<StateManager>();

                        // check if sync is active
                        if (sm.IsSyncing)
                        {
                            DialogViewModel syncingErrDlg =
                                new DialogViewModel(Resources.Common_Dialog_Syncing_Title,
                                                    Resources.DiscardData_Dialog_Syncing_Text,
                                                    Resources.Common_Ok);
                            await sm.ShowDialogAsync(syncingErrDlg).ConfigureAwait(false);
                            return;
                        }

                        // ask for confirmation
                        DialogViewModel dlg =
                            new DialogViewModel(Resources.Common_Dialog_Discard_Data_On_insoles_Title,
                                                Resources.Common_Dialog_Discard_Data_On_Insoles_Text,
                                                Resources.Common_No, Resources.Common_Discard);
                        Task<DialogResult> dlgTask = sm.ShowDialogAsync(dlg);
                        await dlgTask.ConfigureAwait(false);
                        // Only the Discard button (Negative) continues; any other result leaves
                        // the data in place.
                        if (dlgTask.Result != DialogResult.Negative)
                        {
                            return;
                        }

                        // discard
                        SoleModel som = SimpleIoc.Default.GetInstance<SoleModel>();
                        using (await sm.EnterBusyModeAsync().ConfigureAwait(true))
                        {
                            await som.DiscardDataAsync().ConfigureAwait(true);
                        }
                    });
                },
                                                     () => { return IsConnected && !IsRecording; }));
            }
        }

        public ICommand HeatmapActiveToggleCommand
        {
            get
            {
                // The flag is flipped first, because turning it on resets calibration and
                // configures the heatmap before live data starts. This command does not go through
                // HandleExceptions.
                return mHeatmapActiveToggleCommand ?? (mHeatmapActiveToggleCommand = new RelayCommand(() => {
                    IsHeatMapActive = !IsHeatMapActive;
                    if (IsHeatMapActive)
                    {
                        StartLiveData();
                    }
                    else
                    {
                        StopLiveData();
                    }
                }));
            }
        }

        public ICommand ImportDataCommand
        {
            get
            {
                // Imports a data container file as if it were a finished recording. The busy
                // handle covers the file dialog, the decode, the temp write and the TestBO setup.
                return mImportDataCommand ?? (mImportDataCommand = new RelayCommand(() => {
                    HandleExceptions(async () =>
                    {
                        StateManager dc = SimpleIoc.Default.GetInstance<StateManager>();
                        SimpleIoc.Default.GetInstance<SoleModel>();
                        using (await dc.EnterBusyModeAsync().ConfigureAwait(true))
                        {
                            var openFileDialog = new OpenFileDialog();
                            openFileDialog.Title = "Choose data file to import";

                            // only open if file was chosen
                            if (openFileDialog.ShowDialog() == true)
                            {
                                string filePath = openFileDialog.FileName;

                                // read file
                                byte[] bytes = File.ReadAllBytes(filePath);

                                // determine configuration
                                var config = new RecordConfiguration(true, true, true, true,
                                                                     RecordHelper.
                                                                         GetRecordConfiguration().
                                                                         PressureSamplePeriod,
                                                                     RecordHelper.
                                                                         GetRecordConfiguration().
                                                                         AccelerationSamplePeriod,
                                                                     RecordHelper.
                                                                         GetRecordConfiguration().
                                                                         GyroSamplePeriod,
                                                                     RecordHelper.
                                                                         GetRecordConfiguration().
                                                                         MagnSamplePeriod);

                                // initialize interface library
                                var interfaceLibrary = new BLEController
                                                       (SimpleIoc.Default.GetInstance<ILogger>(),
                                                        SimpleIoc.Default
                                                                .GetInstance<IAcceleratorDataController
                                                                     >(), SimpleIoc.Default
                                                                                  .GetInstance<
                                                                                       IPressureDataController>(),
                                                        SimpleIoc.Default
                                                                .GetInstance<IGyroDataController>(),
                                                        SimpleIoc.Default
                                                                .GetInstance<IMagnDataController>(),
                                                        SimpleIoc.Default
                                                                .GetInstance<
                                                                     IGarrovanInterfaceController>(),
                                                        SimpleIoc.Default.GetInstance<IConnectionController>());
                                // A separate BLEController is built from the container's services
                                // just for decoding. Start, load and stop must run in this order
                                // to get the record data.
                                interfaceLibrary.InitializeGarrovanInterface();
                                await interfaceLibrary.StartDataCollectingAsync(config);
                                await interfaceLibrary.LoadDataContainerFile(bytes);

                                IRecordData recordData = await interfaceLibrary.StopDataCollectingAsync(config);

                                // parse record data
                                IFileOperator fileOp = SimpleIoc.Default.GetInstance<IFileOperator>();
                                // Temp files from earlier recordings are removed first, so only
                                // the imported data is left for the save checks.
                                await fileOp.ClearTempDirectoryAsync();
                                await fileOp.WriteTempCollectedDataAsync(recordData);

                                // get enter comment from file
                                Tuple<string, ushort> metadata = interfaceLibrary.GetRecordMetadata();

                                // get comment
                                Comment = metadata.Item1;

                                // determine test creation date from file stat
                                DateTime creationTime = File.GetCreationTime(filePath);
                                // The date falls back to the earlier of the file's creation and
                                // last-write times. The file name takes priority when it can be
                                // parsed.
                                DateTime lastWriteTime = File.GetLastWriteTime(filePath);
                                DateTime date = creationTime.Ticks < lastWriteTime.Ticks
                                                    ? creationTime
                                                    : lastWriteTime;

                                // if timestamp is part of the file, use that because it's more reliable
                                char[] charArray = filePath.ToCharArray();
                                // The name is expected to end in a timestamp of the format below
                                // followed by a four-character extension such as ".bin". For a
                                // 30-character path, Substring(7, 19) takes the timestamp.
                                int len = charArray.Length;
                                int sublen = 19 + 4;
                                int sublen2 = 19;
                                string format = "yyyy_MM_dd-HH_mm_ss";
                                // The positions len-19, -16, -13, -10 and -7 are where the
                                // separators '_', '_', '-', '_', '_' sit when 19 timestamp
                                // characters are followed by four extension characters.
                                // Short-circuit evaluation skips indexing when the path is too
                                // short.
                                if (len < 19 + 5 || // to few chars or no other date path
                                    charArray[len - 19] != '_' || charArray[len - 19 + 3] != '_' ||
                                    charArray[len - 19 + 6] != '-' || // check underscores and dash
                                    charArray[len - 19 + 9] != '_' || charArray[len - 19 + 12] != '_')
                                {
                                    // check without seconds as the counterparty may not have had a second-distinguished
                                    // naming scheme
                                    if (len >= 19 + 5 - 3 && charArray[len - 16] == '_' &&
                                        charArray[len - 13] == '_' && charArray[len - 10] == '-' &&
                                        charArray[len - 7] == '_')
                                    {
                                        // The fallback without seconds is 16 characters followed
                                        // by 4, so the separators are expected at len-16, -13, -10
                                        // and -7.
                                        format = "yyyy_MM_dd-HH_mm";
                                        sublen = 16 + 4;
                                        sublen2 = 16;
                                    }
                                }

                                try
                                {
                                    // If neither pattern matched, the seconds format is still
                                    // tried and fails, as does a Substring with a negative start.
                                    // The bare catch then keeps the file-time date.
                                    date = DateTime.ParseExact(filePath.
                                                                       Substring(len - sublen,
                                                                                 sublen2),
                                                               format, CultureInfo.InvariantCulture);
                                    Console.WriteLine("Parsed date and time from imported file name: " +
                                                      date.ToString(CultureInfo.InvariantCulture));
                                }
                                catch
                                {
                                    Console.WriteLine("Failed to parse date and time from imported file name");
                                }

                                AuthenticationModel authModel = SimpleIoc.Default.GetInstance<AuthenticationModel>();
                                // The imported test gets an empty Uid and no sole addresses or
                                // firmware versions, because the file carries none. Aides come
                                // from the current selection.
                                mTestModel.TempRecordInformation.TestBO = new TestBO
                                {
                                    Date = date,
                                    Uid = Guid.Empty,
                                    User = authModel.User,
                                    SoleAddress = null,
                                    SoleAddressSec = null,
                                    VideoOffset = 0d,
                                    FirmwareVersionLeft = null,
                                    FirmwareVersionRight = null,
                                    Aides = AidesUsed.Value
                                };

                                IsRecordingFinished = true;

                                // Flags the imported data as unsaved in StateManager and mirrors
                                // that into CanSave, so Save and the unsaved-data prompts treat it
                                // like a recording.
                                SimpleIoc.Default.GetInstance<StateManager>().IsSavePossible = true;
                                CanSave = SimpleIoc.Default.GetInstance<StateManager>().IsSavePossible;
                            }
                        }
                    });
                },
                                                      () => { return !IsRecording && !IsSyncActive; }));
            }
        }

        /// <summary>
        /// toggle the visibility of center cop live
        /// </summary>
        public ICommand CenterCOPVisibilityToggleCommand
        {
            get
            {
                // Created lazily like the other commands; toggling writes the persisted setting
                // through IsCenterCOPVisible.
                if (mCenterCOPVisibilityToggleCommand == null)
                {
                    mCenterCOPVisibilityToggleCommand = new RelayCommand(() => IsCenterCOPVisible = !IsCenterCOPVisible);
                }

                return mCenterCOPVisibilityToggleCommand;
            }
        }

        /// <summary>
        /// toggle the visibility of right and left cop live
        /// </summary>
        public ICommand COPLeftRightVisibilityToggleCommand
        {
            get
            {
                if (mCOPLeftRightVisibilityToggleCommand == null)
                {
                    // Left and right are flipped independently, so if they currently differ, they
                    // stay different after the toggle.
                    mCOPLeftRightVisibilityToggleCommand = new RelayCommand(() =>
                    {
                        IsLeftCOPVisible = !IsLeftCOPVisible;
                        IsRightCOPVisible = !IsRightCOPVisible;
                    });
                }

                return mCOPLeftRightVisibilityToggleCommand;
            }
        }

        #region LocalCommands

        /// <summary>
        /// Cache fields behind the lazily created command properties above. Each is set on the
        /// first read of its property.
        /// </summary>
        private ICommand mCreatePatientCommand;

        private ICommand mEditPatientCommand;

        private ICommand mRatingNoRatingCommand;

        private ICommand mRating1Command;

        private ICommand mRating2Command;

        private ICommand mRating3Command;

        private ICommand mRating4Command;

        private ICommand mRating5Command;

        private ICommand mDiscardTestCommand;

        private ICommand mSaveTestCommand;

        private ICommand mStartStopRecordingCommand;

        private ICommand mDiscardDataCommand;

        private ICommand mHeatmapActiveToggleCommand;

        private ICommand mImportDataCommand;

        private ICommand mCenterCOPVisibilityToggleCommand;

        private ICommand mCOPLeftRightVisibilityToggleCommand;

        #endregion

        #endregion

        #region Lifecycle Methods

        public RecordViewModel()
        {
            // Construction only wires models, timer, sound and controllers. Camera, connection and
            // sync handlers are attached in OnResumeAsync.
            Console.WriteLine("RecordViewModel Create");

            mPatientModel = SimpleIoc.Default.GetInstance<PatientModel>();
            mTestModel = SimpleIoc.Default.GetInstance<TestModel>();
            // Whenever TestModel reports a changed temporary record, the displayed duration
            // follows it, for example after a reset or an import.
            mTestModel.OnTempRecordInformationChange += recordInformation => { RecordDuration = recordInformation.RecordingLength; };

            mSelectedRating = 0;
            mRecordTimer = new DispatcherTimer();
            // A 100 ms interval makes the displayed duration advance in steps of about a tenth of
            // a second.
            mRecordTimer.Interval = TimeSpan.FromMilliseconds(100);
            mRecordTimer.Tick += OnRecordTimerTick;

            // Picks the first localized entry as the default aides choice. LoadTempData can
            // replace it later.
            AidesUsed = AidesAvailable.First();

            mRecordStartSoundPlayer = new SoundPlayer(Resources.RecordStartSound);
            // Load is synchronous, so the sound file is read once here instead of at the start of
            // a recording.
            mRecordStartSoundPlayer.Load();

            mCentreOfPressureController = new CentreOfPressureController();
            // The OSC controller is created once per view model. Suspend disposes it and resume
            // calls CreateNewSenderInstance on it.
            mOSCController = new OSCController();
        }


        /// <summary>
        /// Duration is measured from FirstFrameTime, which the first written video frame sets. For
        /// example, if that frame came 2.5 s ago, RecordDuration becomes 00:00:02.5.
        /// </summary>
        private void OnRecordTimerTick(object sender, EventArgs e)
        {
            if (FirstFrameTime != null)
            {
                RecordDuration = new TimeSpan(DateTime.Now.Ticks - ((DateTime) FirstFrameTime).Ticks);
            }
            else
            {
                // when no camera available, we initialize the timestamp nevertheless
                // this will happen after the first 100ms tick (interval)
                if (!IsCamAvailable)
                {
                    // Without a camera, the first tick sets the start time, so the displayed
                    // duration lags real time by up to one interval.
                    FirstFrameTime = DateTime.Now;
                }
                // Until a start time exists (for example before the first frame is written), the
                // duration shows zero.
                ResetRecordDuration();
            }
        }

        /// <summary>
        /// Joins version parts with dots, for example [1, 4, 2] gives "1.4.2". Null or empty input
        /// gives null, which is stored as an unknown firmware version.
        /// </summary>
        private string VersionToString(IReadOnlyList<int> version)
        {
            if (version == null || version.Count == 0)
            {
                return null;
            }

            var sb = new StringBuilder();
            sb.Append(version[0]);
            for (var i = 1; i < version.Count; i++)
            {
                sb.Append('.').Append(version[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Setting zero also writes zero into TempRecordInformation.RecordingLength through the
        /// RecordDuration setter.
        /// </summary>
        private void ResetRecordDuration()
        {
            RecordDuration = new TimeSpan(0);
        }

        private async Task LoadPatientsAsync()
        {
            // ConfigureAwait(false) means code after an await of this method may continue off the
            // UI thread. OnResumeAsync therefore marshals StartCamera through the dispatcher.
            AllPatients = await mPatientModel.GetAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Restores the screen from TestModel after a resume. Patients must already be loaded,
        /// because the patient is matched by SSN against AllPatients.
        /// </summary>
        private void LoadTempData()
        {
            var sm = SimpleIoc.Default.GetInstance<StateManager>();
            CanSave = sm.IsSavePossible;

            // handle record duration
            if (mTestModel.TempRecordInformation.TestBO == null)
            {
                // With no TestBO there is no finished recording, so the duration display starts
                // from zero.
                IsRecordingFinished = false;
                ResetRecordDuration();
            }
            else
            {
                IsRecordingFinished = true;
            }

            // entry masks
            if (mTestModel.RecordEntryMaskInformation.Patient != null)
            {
                // Matching by SSN picks the instance from the freshly loaded list. If the patient
                // no longer exists, SelectedPatient becomes null.
                SelectedPatient = mAllPatients?.FirstOrDefault(p => p.SSN == mTestModel.RecordEntryMaskInformation.Patient.SSN);
            }

            mSelectedRating = mTestModel.RecordEntryMaskInformation.Rating;
            // Rating 0 or any value outside 1–5 sets no flag here.
            switch (mSelectedRating)
            {
                case 1:
                    Rating1Selected = true;
                    break;
                case 2:
                    Rating2Selected = true;
                    break;
                case 3:
                    Rating3Selected = true;
                    break;
                case 4:
                    Rating4Selected = true;
                    break;
                case 5:
                    Rating5Selected = true;
                    break;
            }

            Comment = mTestModel.RecordEntryMaskInformation.Comment ?? string.Empty;

            // If no aides entry matches, FirstOrDefault gives a default pair with a null key,
            // which the setter accepts as a change.
            AidesUsed = AidesAvailable.FirstOrDefault(a => a.Value == mTestModel.RecordEntryMaskInformation.Aides);
        }

        /// <summary>
        /// Copies the entry fields into TestModel. It is called before saving and before every
        /// navigation attempt, so the fields survive leaving and re-entering the page.
        /// </summary>
        private void StoreEntryMaskData()
        {
            mTestModel.RecordEntryMaskInformation.Patient = SelectedPatient;
            mTestModel.RecordEntryMaskInformation.Rating = mSelectedRating;
            mTestModel.RecordEntryMaskInformation.Comment = Comment;
            mTestModel.RecordEntryMaskInformation.Aides = AidesUsed.Value;
        }

        /// <summary>
        /// Does nothing without a selected camera. The state handler runs once before the stream
        /// starts, so IsCamAvailable and the stream size reflect the current camera state
        /// immediately.
        /// </summary>
        private void StartCamera()
        {
            var cm = SimpleIoc.Default.GetInstance<CameraModel>();
            if (cm.SelectedCamera != null)
            {
                cm.NewStreamFrame += CameraModelOnNewStreamFrame;
                cm.StreamStateChanged += CameraModelOnStreamStateChanged;
                CameraModelOnStreamStateChanged();
                cm.StartStream(cm.SelectedCamera);
            }
        }

        /// <summary>
        /// Runs on the camera's frame callback. A null frame clears the preview and skips writing.
        /// </summary>
        private void CameraModelOnNewStreamFrame(Mat img)
        {
            if (img == null)
            {
                CameraPreview = null;
                return;
            }

            DateTime now = DateTime.Now;
            // Under the lock, a frame is written only while a writer exists. The first written
            // frame sets FirstFrameTime, which the record timer measures from.
            lock (mVideoLock)
            {
                if (mVideoWriter != null)
                {
                    if (FirstFrameTime == null)
                    {
                        FirstFrameTime = now;
                    }

                    LastFrameTime = now;
                    mVideoWriter.Write(img);
                    WrittenFrames++;
                }
            }

            // Force image conversion and handling not on camera callback
            //
            // Although the Dispatcher could be used to update the source image,
            // this would result in a lot of dispatching as we want
            // to update multiple times a second. And this in turn would
            // result in lags if the listeners on the UI thread are otherwise occupied.
            //
            // By doing this on the thread pool, we will also take advantage of
            // multicore systems, but at the price of an additional thread creation
            // the framerates at which we expect frames is so high (20-30fps), that this should not matter
            Task.Run(() =>
            {
                // The frame is encoded as BMP and decoded into a BitmapSource on the thread pool,
                // and the result is assigned to CameraPreview from that thread.
                if (img != null)
                {
                    // UI changes are always synchronized
                    BitmapSource src = BitmapHelper.ToBitmapImage(new MemoryStream(img.ToBytes(".bmp")));
                    CameraPreview = src;
                }
            });
        }

        /// <summary>
        /// Called at start and on stream changes. Everything is updated under the lock, so
        /// StartRecordingAsync never sees a size from one stream state with availability from
        /// another.
        /// </summary>
        private void CameraModelOnStreamStateChanged()
        {
            lock (mVideoLock)
            {
                CameraModel cm = SimpleIoc.Default.GetInstance<CameraModel>();
                IsCamAvailable = cm.IsStreamActive;
                mStreamWidth = cm.StreamWidth;
                mStreamHeight = cm.StreamHeight;
            }
        }

        /// <summary>
        /// Handlers are detached before the stream stops, so no frame or state callback reaches
        /// this view while it shuts down.
        /// </summary>
        private void StopCamera()
        {
            var cm = SimpleIoc.Default.GetInstance<CameraModel>();
            cm.NewStreamFrame -= CameraModelOnNewStreamFrame;
            cm.StreamStateChanged -= CameraModelOnStreamStateChanged;
            cm.StopStream();
            CameraPreview = null;
        }

        /// <summary>
        /// Starts a recording. The soles must both be connected, the temp directory is cleared, and
        /// a video writer is created when a camera stream is available. Any failure or cancellation
        /// undoes the timer, the writer and the recording flag, then rethrows.
        /// </summary>
        private async Task StartRecordingAsync(CancellationToken cancellationToken)
        {

            // prepare sole
            SoleModel sm = SimpleIoc.Default.GetInstance<SoleModel>();
            // Called before anything else, so a missing sole throws before temp files or the
            // writer are touched.
            sm.ThrowIfNotBothSolesConnected();

            // prepare video
            IFileOperator fileOp = SimpleIoc.Default.GetInstance<IFileOperator>();
            await fileOp.ClearTempDirectoryAsync();
            lock (mVideoLock)
            {
                if (IsCamAvailable)
                {
                    fileOp.CreateTempDirectoryIfNotExists();
                    string fileName = fileOp.GetTempVideoPath();
                    // Frame time and frame count are reset before the writer exists, so the first
                    // frame the callback writes starts a clean count.
                    FirstFrameTime = null;
                    LastFrameTime = null;
                    WrittenFrames = 0;
                    SimpleIoc.Default.GetInstance<CameraModel>();
                    var sz = new OpenCvSharp.Size(mStreamWidth, mStreamHeight);
                    // FMP4 is tried first. If that writer does not open, an MJPG writer at the
                    // same path, frame rate and size replaces it.
                    mVideoWriter = new VideoWriter(fileName, FourCC.FromString("FMP4"), TestModel.VIDEO_RECORD_FPS, sz);
                    if (!mVideoWriter.IsOpened())
                    {
                        mVideoWriter = new VideoWriter(fileName, FourCC.MJPG, TestModel.VIDEO_RECORD_FPS, sz);
                    }

                    IsRecordingFinished = false;
                }
            }

            // The timer and flag start before the soles do, so the duration display runs while the
            // start request is pending.
            mRecordTimer.Start();
            IsRecording = true;

            try
            {
                // Passed to the sole model as the start notification. The sound plays only if the
                // setting is on at that moment.
                Action recordingStartedDelegate = () =>
                {
                    if (Settings.Default.IsRecordStartSoundActivated)
                    {
                        mRecordStartSoundPlayer.Play();
                    }
                };

                IRecordingStartResult result = await sm.StartRecordingAsync(cancellationToken,
                                                                            recordingStartedDelegate)
                                                       .ConfigureAwait(true);
                // A cancelled token is turned into an exception, so the catch block below runs the
                // same cleanup as for any failure.
                if (cancellationToken.IsCancellationRequested)
                {
                    // Recording cancelled abruptly by disconnect, no need for error handling as this
                    // is done on other places
                    throw new Exception("Recording cancelled");
                }

                // copy recordInformation from recording result
                var recordId = Guid.NewGuid();

                Console.WriteLine("Latency Right: " + result.StartRecordingLatencyRight);
                Console.WriteLine("Latency Left: " + result.StartRecordingLatencyLeft);
                // create test
                AuthenticationModel authModel = SimpleIoc.Default.GetInstance<AuthenticationModel>();
                // The test date comes from the sole start timestamp in Unix milliseconds,
                // converted to local time. Both sole addresses and firmware versions are copied
                // from the connected device.
                mTestModel.TempRecordInformation.TestBO = new TestBO
                {
                    Date = DateTimeOffset.FromUnixTimeMilliseconds(result.StartRecordingTimestamp).UtcDateTime.ToLocalTime(),
                    Uid = recordId,
                    User = authModel.User,
                    SoleAddress = new PhysicalAddress(sm.SoleDevice.Address.ToArray()),
                    SoleAddressSec = new PhysicalAddress(sm.SoleDevice.SecondaryAddress.ToArray()),
                    VideoOffset = 0d,
                    FirmwareVersionLeft = VersionToString(sm.SoleDevice.FirmwareVersionLeft),
                    FirmwareVersionRight = VersionToString(sm.SoleDevice.FirmwareVersionRight),
                    Aides = AidesUsed.Value
                };

                // Metadata is written only for this app variant. Wait blocks until the write
                // completes before the method returns.
                if (SimpleIoc.Default.GetInstance<IAppVariant>().
                              IsAppVariant(AppVariantType.GARROVAN_CANADA))
                {
                    // write metadata
                    fileOp.WriteTempMetaDataAsync(mTestModel.TempRecordInformation, result).Wait();
                }

            }
            catch (Exception)
            {
                // On failure the writer is released under the lock, so the camera callback stops
                // writing before the reference is cleared.
                lock (mVideoLock)
                {
                    mVideoWriter?.Release();
                    mVideoWriter?.Dispose();
                    mVideoWriter = null;
                }

                mRecordTimer.Stop();
                IsRecording = false;
                ResetRecordDuration();
                // The exception is rethrown so the calling command sees the failure after cleanup.
                throw;
            }
        }

        /// <summary>
        /// Stops the recording. The flag and timer stop first, and the writer is released under the
        /// lock before the soles are told to stop, so no frame is written after the stop request.
        /// </summary>
        private async Task StopRecordingAsync(CancellationToken cancellationToken)
        {
            IsRecording = false;
            mRecordTimer.Stop();

            lock (mVideoLock)
            {
                mVideoWriter?.Release();
                mVideoWriter?.Dispose();
                mVideoWriter = null;
            }

            await SimpleIoc.Default.GetInstance<SoleModel>().StopRecordingAsync(cancellationToken).ConfigureAwait(true);
            // Marked finished before the cancel check. A cancelled stop then discards the test,
            // which sets the flag back to false.
            IsRecordingFinished = true;

            // handle cancellation
            if (cancellationToken.IsCancellationRequested)
            {
                await DiscardTestAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Starts live heatmap data with a fresh configuration bound to this view's delegates. The
        /// returned task is not awaited.
        /// </summary>
        private void StartLiveData()
        {
            SoleModel sm = SimpleIoc.Default.GetInstance<SoleModel>();
            sm.StartLiveHeatmapAsync(NewLiveHeatmap, GetLiveHeatmapConfiguration());
        }

        /// <summary>
        /// Stops live data, passing a fresh configuration again. The returned task is not awaited.
        /// </summary>
        private void StopLiveData()
        {
            SoleModel sm = SimpleIoc.Default.GetInstance<SoleModel>();
            sm.StopLiveHeatmapAsync(GetLiveHeatmapConfiguration());
        }

        /// <summary>
        /// Requests a sync and mirrors StateManager.IsSyncing into IsSyncActive. The heatmap flag
        /// is cleared while the sync runs.
        /// </summary>
        private async Task StartSyncingAsync(Guid recordId)
        {
            StateManager sm = SimpleIoc.Default.GetInstance<StateManager>();
            SoleModel som = SimpleIoc.Default.GetInstance<SoleModel>();
            try
            {
                SimpleIoc.Default.GetInstance<SyncModel>().RequestSync();
                IsSyncActive = sm.IsSyncing;
                IsHeatMapActive = false;
            }
            catch
            {
                sm.IsSyncing = false;
                IsSyncActive = false;
                throw;
            }
        }

        /// <summary>
        /// Cancels the sync, then restarts live heatmap data and sets the flags to match. The
        /// heatmap is on again after an aborted sync.
        /// </summary>
        private async Task CancelSyncingAsync()
        {
            await RecordHelper.CancelSyncAsync().ConfigureAwait(true);

            await SimpleIoc.Default.GetInstance<SoleModel>().
                            StartLiveHeatmapAsync(NewLiveHeatmap,
                                                  GetLiveHeatmapConfiguration()).ConfigureAwait(false);
            IsSyncActive = false;
            IsHeatMapActive = true;
        }

        /// <summary>
        /// Subscribed to SyncModel.SyncFinished while the view is active. It makes the synced
        /// recording saveable and restarts the live heatmap, blocking until the restart completes.
        /// </summary>
        private void OnSyncFinished()
        {
            StateManager sm = SimpleIoc.Default.GetInstance<StateManager>();
            SoleModel som = SimpleIoc.Default.GetInstance<SoleModel>();
            try
            {
                CanSave = sm.IsSavePossible;
                som.StartLiveHeatmapAsync(NewLiveHeatmap, GetLiveHeatmapConfiguration()).ConfigureAwait(false)
                .GetAwaiter().GetResult();
                IsHeatMapActive = true;
            }
            finally
            {
                // Runs even when restarting the heatmap throws, so the sync state never stays set
                // after a finished sync.
                sm.IsSyncing = false;
                IsSyncActive = false;
            }
        }

        /// <summary>
        /// One writable bitmap per side, with its stride and bounds. They are passed by ref so
        /// BitmapHelper can replace or resize them across frames.
        /// </summary>
        private WriteableBitmap wBmpR;
        private int wBmpStrideR;
        private WriteableBitmap wBmpL;
        private int wBmpStrideL;
        private Int32Rect wBmpBoundsR = new Int32Rect(0, 0, 0, 0);
        private Int32Rect wBmpBoundsL = new Int32Rect(0, 0, 0, 0);

        /// <summary>
        /// Receives live heatmap frames. Width, height and BGRA bytes are read before dispatching,
        /// and the UI update runs synchronously on the dispatcher. Primary-sole frames go to the
        /// right image and the others to the left.
        /// </summary>
        private void NewLiveHeatmap(ISoleLiveHeatmapData heatmap)
        {
            int w = (int) heatmap.Width;
            int h = (int) heatmap.Height;
            byte[] bgra = heatmap.ImageBytes;
            Application.Current.Dispatcher?.Invoke(() =>
            {
                if (heatmap.IsPrimarySole)
                {
                    try
                    {
                        // now set new image, but write it to the stride of the current writeable bitmap
                        // this guarantees optimal realtime performance
                        if (BitmapHelper.UpdateWriteableBitmapBgra(ref wBmpR, ref wBmpBoundsR, ref wBmpStrideR, bgra, w, h) ||
                            RightLiveHeatMap == BitmapHelper.EmptyBmp)
                        {
                            RightLiveHeatMap = wBmpR;
                        }
                    }
                    finally
                    {
                        // If the property ended up null, it falls back to the placeholder, so
                        // bindings and the next frame's placeholder check keep working.
                        if (RightLiveHeatMap == null)
                        {
                            // Unexpected behaviour
                            SimpleIoc.Default.GetInstance<ILogger>().Log(
                                                                         "Unexpected behavior: Right heatmap image is null. Use failsafe.",
                                                                         LogTag.LIVEDATA);
                            RightLiveHeatMap = BitmapHelper.EmptyBmp;
                        }
                    }
                }
                else
                {
                    try
                    {
                        // now set new image, but write it to the stride of the current writeable bitmap
                        // this guarantees optimal realtime performance
                        if (BitmapHelper.UpdateWriteableBitmapBgra(ref wBmpL, ref wBmpBoundsL, ref wBmpStrideL, bgra, w, h) ||
                            LeftLiveHeatMap == BitmapHelper.EmptyBmp)
                        {
                            LeftLiveHeatMap = wBmpL;
                        }
                    }
                    finally
                    {
                        if (LeftLiveHeatMap == null)
                        {
                            // Unexpected behaviour
                            SimpleIoc.Default.GetInstance<ILogger>().Log(
                                                                         "Unexpected behavior: Left heatmap image is null. Use failsafe.",
                                                                         LogTag.LIVEDATA);
                            LeftLiveHeatMap = BitmapHelper.EmptyBmp;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Each pressure sample updates the COP controller first, then copies its results into the
        /// bound properties (raising the COP events), and then sends the sample with the new COPs
        /// over OSC.
        /// </summary>
        private void NewLivePressureData(bool isPrimaryInsole, long timestamp, int[] pressureData)
        {
            mCentreOfPressureController.HandleNewLivePressureData(isPrimaryInsole, pressureData);
            RightCOP = mCentreOfPressureController.RightCOP;
            LeftCOP = mCentreOfPressureController.LeftCOP;
            CenterCOP = mCentreOfPressureController.CenterCOP;
            LeftBalanceValue = mCentreOfPressureController.LeftBalanceValue;
            RightBalanceValue = mCentreOfPressureController.RightBalanceValue;

            mOSCController.SendOSCPressureDataMessage(
                                                      isPrimaryInsole, timestamp, pressureData, RightCOP,
                                                      LeftCOP);
        }

        /// <summary>
        /// Acceleration, gyro and magnetometer samples are forwarded to OSC with the latest left
        /// and right COP from the pressure path.
        /// </summary>
        private void NewLiveAccelData(bool isPrimaryInsole, long timestamp, int[] accelData)
        {
            mOSCController.SendOSCAccelDataMessage(isPrimaryInsole, timestamp, accelData, RightCOP, LeftCOP);
        }

        private void NewLiveGyroData(bool isPrimaryInsole, long timestamp, int[] gyroData)
        {
            mOSCController.SendOSCGyroDataMessage(isPrimaryInsole, timestamp, gyroData, RightCOP, LeftCOP);
        }

        private void NewLiveMagnData(bool isPrimaryInsole, long timestamp, int[] magnData)
        {
            mOSCController.SendOSCMagnDataMessage(isPrimaryInsole, timestamp, magnData, RightCOP, LeftCOP);
        }

        /// <summary>
        /// Ground reaction force estimates go to OSC with their estimation type and x, y, z
        /// components. No COP is attached.
        /// </summary>
        private void NewLiveGRFData(bool isPrimaryInsole, long timestamp, int estimationType, float x, float y,
                                    float z)
        {
            mOSCController.SendOSCGRFDataMessage(isPrimaryInsole, timestamp, estimationType, x, y, z);
        }

        /// <summary>
        /// Opens the patient dialog. Cancel returns at once, Negative deletes the dialog's selected
        /// patient, and every non-cancel result reloads patients and reselects by the dialog
        /// patient's SSN.
        /// </summary>
        private async Task ShowPatientDialogAsync()
        {
            var sm = SimpleIoc.Default.GetInstance<StateManager>();

            var dlg = new PatientDialogViewModel(SelectedPatient, AllPatients);
            DialogResult res = await sm.ShowDialogAsync(dlg).ConfigureAwait(false);
            if (res == DialogResult.Cancel)
            {
                return;
            }

            if (res == DialogResult.Negative)
            {
                // Delete patient
                await PatientDeleteHelper.HandleDeletePatientAsync(dlg.SelectedPatient).ConfigureAwait(false);
            }

            // Update All Patients
            await LoadPatientsAsync().ConfigureAwait(false);

            // The reload replaces AllPatients, so the selection is matched by SSN to an instance
            // from the new list.
            SelectedPatient = mAllPatients.FirstOrDefault(p => p.SSN == dlg.Patient.SSN);
        }

        /// <summary>
        /// Entry data is stored first, even if the navigation is then refused. Leaving is blocked
        /// while recording; otherwise RecordHelper decides, based on whether unsaved test data
        /// exists.
        /// </summary>
        public override async Task<bool> HandleNavigateAsync(INavigationState destination)
        {
            StateManager sm = SimpleIoc.Default.GetInstance<StateManager>();
            StoreEntryMaskData();

            // navigation is not possible while recording
            if (IsRecording)
            {
                DialogViewModel dlg = new DialogViewModel(Resources.Record_Dialog_Recording_Title,
                                                          Resources.Record_Dialog_Recording_Text,
                                                          Resources.Common_Ok);
                await sm.ShowDialogAsync(dlg).ConfigureAwait(false);
                return false;
            }

            return await RecordHelper.HandleUnsavedTestAsync(destination).ConfigureAwait(false);
        }

        /// <summary>
        ///  Returns the live heatmap configuration with the live data delegates of this view model bound.
        /// </summary>
        /// <returns>live heatmap configuration object</returns>
        private IRecordConfiguration GetLiveHeatmapConfiguration()
        {
            // Each call fetches a fresh configuration and binds all five live-data delegates.
            // Starting and stopping live data therefore always use callbacks into this instance.
            LiveHeatmapConfiguration = RecordHelper.GetLiveHeatmapConfiguration();
            LiveHeatmapConfiguration.pressureDelegate = NewLivePressureData;
            LiveHeatmapConfiguration.accelDelegate = NewLiveAccelData;
            LiveHeatmapConfiguration.gyroDelegate = NewLiveGyroData;
            LiveHeatmapConfiguration.magnDelegate = NewLiveMagnData;
            LiveHeatmapConfiguration.grfDelegate = NewLiveGRFData;
            return LiveHeatmapConfiguration;
        }

        /// <summary>
        /// Subscribes to connection and sync events, then loads patients, starts the camera,
        /// restarts the OSC sender and clears the heatmap flag under busy mode. The entry fields
        /// are restored only afterwards, once patients are loaded.
        /// </summary>
        public override async Task OnResumeAsync()
        {
            Console.WriteLine("RecordViewModel Resume");

            // Registered with this view as the key, so OnSuspendAsync can unregister it with
            // Unregister(this).
            SimpleIoc.Default.GetInstance<SoleModel>().
                      ConnectionStateEvent.
                      Register(this, s => { IsConnected = s == SoleConnectionState.Connected; });

            SimpleIoc.Default.GetInstance<SyncModel>().SyncFinished += OnSyncFinished;

            // check if we are currently performing a sync
            StateManager sm = SimpleIoc.Default.GetInstance<StateManager>();
            IsSyncActive = sm.IsSyncing;

            using (await sm.EnterBusyModeAsync().ConfigureAwait(true))
            {
                await LoadPatientsAsync().ConfigureAwait(false);
                // Dispatcher.Invoke is needed here because the previous await used
                // ConfigureAwait(false), and camera event subscription and preview updates start
                // from the UI thread.
                Application.Current.Dispatcher.Invoke(new Action(StartCamera));
                mOSCController.CreateNewSenderInstance();
                IsHeatMapActive = false;
            }

            LoadTempData();
        }

        /// <summary>
        /// Undoes OnResumeAsync: stops the camera, stops live data, disposes the OSC sender and
        /// detaches both event handlers. The time of each step goes to debug output.
        /// </summary>
        public override async Task OnSuspendAsync()
        {
            Console.WriteLine("RecordViewModel Suspend");
            Stopwatch sw = new Stopwatch();
            sw.Start();
            long last = sw.ElapsedMilliseconds;
            StopCamera();
            Debug.WriteLine(" -- StopCamera " + (sw.ElapsedMilliseconds - last));
            last = sw.ElapsedMilliseconds;
            try
            {
                // The flag is cleared before the stop call. Errors from stopping live data are
                // swallowed, so the remaining teardown steps still run.
                IsHeatMapActive = false;
                await SimpleIoc.Default.GetInstance<SoleModel>().
                                StopLiveHeatmapAsync(GetLiveHeatmapConfiguration())
                               .ConfigureAwait(true);
            }
            catch
            {
                // ignored
            }
            Debug.WriteLine(" -- SoleModel.StopLiveHeatmap " + (sw.ElapsedMilliseconds - last));
            last = sw.ElapsedMilliseconds;
            mOSCController.Dispose();
            SoleModel soleModel = SimpleIoc.Default.GetInstance<SoleModel>();
            Debug.WriteLine(" -- OSCController.Dispose " + (sw.ElapsedMilliseconds - last));
            last = sw.ElapsedMilliseconds;
            soleModel.ConnectionStateEvent.Unregister(this);
            Debug.WriteLine(" -- SM.ConnectionStateEvent.Unregister " + (sw.ElapsedMilliseconds - last));
            last = sw.ElapsedMilliseconds;
            // Detaching here matches the subscription in OnResumeAsync, so a sync that finishes
            // later does not restart the heatmap for a hidden view.
            SimpleIoc.Default.GetInstance<SyncModel>().SyncFinished -= OnSyncFinished;
            Debug.WriteLine(" -- SyncModel.SyncFinished -= OnSyncFinished " + (sw.ElapsedMilliseconds - last));
        }

        /// <summary>
        /// Only disposes a video writer that is still open. The camera, events and OSC are handled
        /// by OnSuspendAsync.
        /// </summary>
        public void Dispose()
        {
            Console.WriteLine("RecordViewModel Dispose");
            if (mVideoWriter != null)
            {
                mVideoWriter.Dispose();
                mVideoWriter = null;
            }
            GC.SuppressFinalize(this);
        }

        #endregion

    }

}
