/*
 * Stand-in for DrariDex.GarrovanInterface, the soles' native protocol library, which is not available.
 * Written from the calls the program makes; it does plain work on the bytes it is given:
 *
 * Requests become bytes through the send delegate: [opcode] or [opcode, interval (ushort LE)];
 * the timestamp update is [0x01, ms since 1970 (ulong LE)].
 *   0x10+m record start, 0x14+m record stop, 0x20+m live start, 0x24+m live stop, 0x40+m query record status
 *   (m: 0 pressure, 1 accel, 2 gyro, 3 magn); 0x30 erase flash, 0x31 factory reset, 0x32 sync start,
 *   0x33 sync stop, 0x44 firmware info, 0x45 secondary info, 0x46 status report, 0x47 sync status.
 * Messages of the sole (interpretMsgData) become JSON datasets, first byte = type:
 *   0x80 status [interaction_state, battery, charging, battery, charging, sole_status] (primary, then secondary)
 *   0x81 record status [m, sole_id, active]; 0x82 flash status [sole_id, wipe in progress, empty];
 *   0x83 sync info [value]; 0x84 record status [data transmitted]; 0x86 secondary info [mac x6];
 *   0x85 firmware info [product id, major, minor, patch] primary, then secondary.
 * Live pressure (interpretPressureData) and sync data use the 21-byte pressure packet: byte 0 top bits 11 =
 * primary (right), 10 = secondary (left); 38-bit timestamp ((ms - 1483228800000) >> 2) big-endian in the rest
 * of bytes 0-4; 12 x 10-bit values MSB-first in bytes 5-20. Sync accel packets are 20 bytes with header 16.
 * Live accel/gyro/magn: [sole_id, timestamp ms (ulong LE), x, y, z (short LE)].
 * While collecting, sync packets are kept and handed, in time order, to the file delegates (the plain
 * concatenation of packets) and as CSV ("index;primary;timestamp;values...") to the CSV delegates.
 * A data container file is [text length (ushort LE), text (UTF-8), sample period (ushort LE), sync packets].
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DrariDex
{
    /// <summary>
    /// Stand-in for the soles' protocol library (see the file header).
    /// </summary>
    public class GarrovanInterface : IDisposable
    {
        private const ulong TIMESTAMP_OFFSET = 1483228800000ul;
        private static readonly string[] MODULE_STATUS = { "record_pressure_status", "record_accel_status", "record_gyro_status", "record_magn_status" };

        private SendDataDelegate mSendData;
        private DataReceivedDelegate mDataReceived;
        private SyncDataReceivedDelegate mSyncDataReceived;
        private LogMessageDelegate mLogMessage;
        private PressureDataReceivedDelegate mPressureData;
        private PressureFileReceivedDelegate mPressureFile;
        private PressureCsvFileReceivedDelegate mPressureCsv;
        private AccelDataReceivedDelegate mAccelData;
        private AccelFileReceivedDelegate mAccelFile;
        private AccelCsvFileReceivedDelegate mAccelCsv;
        private GyroDataReceivedDelegate mGyroData;
        private GyroFileReceivedDelegate mGyroFile;
        private GyroCsvFileReceivedDelegate mGyroCsv;
        private MagnDataReceivedDelegate mMagnData;
        private MagnFileReceivedDelegate mMagnFile;
        private MagnCsvFileReceivedDelegate mMagnCsv;
        private HeatmapPrimaryDelegate mHeatmapPrimary;
        private HeatmapSecondaryDelegate mHeatmapSecondary;

        private readonly double[][] mHeatmapWeights = new double[12][];
        private ushort mHeatmapWidth;
        private ushort mHeatmapHeight;
        private byte[] mHeatmapBufferPrimary;
        private byte[] mHeatmapBufferSecondary;
        private bool mHeatmapActive;
        private bool mAdaptiveMax;
        private int mMaxValue = 1023;
        private bool mAdaptiveMin;
        private int[] mMinValues = new int[12];

        private bool mCollecting;
        private readonly List<(ulong time, byte[] packet, bool primary, string values)> mPressurePackets = new List<(ulong, byte[], bool, string)>();
        private readonly List<(ulong time, byte[] packet, bool primary, string values)> mAccelPackets = new List<(ulong, byte[], bool, string)>();
        private Tuple<string, ushort> mRecordMetadata;

        public void setSendDataDelegate(SendDataDelegate d) { mSendData = d; }
        public void setDataReceivedDelegate(DataReceivedDelegate d) { mDataReceived = d; }
        public void setSyncDataReceivedDelegate(SyncDataReceivedDelegate d) { mSyncDataReceived = d; }
        public void setLogMessageDelegate(LogMessageDelegate d) { mLogMessage = d; }
        public void setPressureDataReceivedDelegate(PressureDataReceivedDelegate d) { mPressureData = d; }
        public void setPressureFileReceivedDelegate(PressureFileReceivedDelegate d) { mPressureFile = d; }
        public void setPressureCsvFileReceivedDelegate(PressureCsvFileReceivedDelegate d) { mPressureCsv = d; }
        public void setAccelDataReceivedDelegate(AccelDataReceivedDelegate d) { mAccelData = d; }
        public void setAccelFileReceivedDelegate(AccelFileReceivedDelegate d) { mAccelFile = d; }
        public void setAccelCsvFileReceivedDelegate(AccelCsvFileReceivedDelegate d) { mAccelCsv = d; }
        public void setGyroDataReceivedDelegate(GyroDataReceivedDelegate d) { mGyroData = d; }
        public void setGyroFileReceivedDelegate(GyroFileReceivedDelegate d) { mGyroFile = d; }
        public void setGyroCsvFileReceivedDelegate(GyroCsvFileReceivedDelegate d) { mGyroCsv = d; }
        public void setMagnDataReceivedDelegate(MagnDataReceivedDelegate d) { mMagnData = d; }
        public void setMagnFileReceivedDelegate(MagnFileReceivedDelegate d) { mMagnFile = d; }
        public void setMagnCsvFileReceivedDelegate(MagnCsvFileReceivedDelegate d) { mMagnCsv = d; }
        public void setHeatmapPrimaryDelegate(HeatmapPrimaryDelegate d) { mHeatmapPrimary = d; }
        public void setHeatmapSecondaryDelegate(HeatmapSecondaryDelegate d) { mHeatmapSecondary = d; }

        #region Requests

        public void requestUpdateTimestamp()
        {
            Send(new byte[] { 0x01 }.Concat(BitConverter.GetBytes((ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())).ToArray());
        }

        public void requestRecordPressureStartInterval(ushort interval) { Send(0x10, interval); }
        public void requestRecordAccelStartInterval(ushort interval) { Send(0x11, interval); }
        public void requestRecordGyroStartInterval(ushort interval) { Send(0x12, interval); }
        public void requestRecordMagnStartInterval(ushort interval) { Send(0x13, interval); }
        public void requestRecordPressureStop() { Send(0x14); }
        public void requestRecordAccelStop() { Send(0x15); }
        public void requestRecordGyroStop() { Send(0x16); }
        public void requestRecordMagnStop() { Send(0x17); }
        public void requestLivePressureStartInterval(ushort interval) { Send(0x20, interval); }
        public void requestLiveAccelStartInterval(ushort interval) { Send(0x21, interval); }
        public void requestLiveGyroStartInterval(ushort interval) { Send(0x22, interval); }
        public void requestLiveMagnStartInterval(ushort interval) { Send(0x23, interval); }
        public void requestLivePressureStop() { Send(0x24); }
        public void requestLiveAccelStop() { Send(0x25); }
        public void requestLiveGyroStop() { Send(0x26); }
        public void requestLiveMagnStop() { Send(0x27); }
        public void requestEraseFlash() { Send(0x30); }
        public void requestFactoryReset() { Send(0x31); }
        public void requestSyncStart() { Send(0x32); }
        public void requestSyncStop() { Send(0x33); }
        public void queryRecordPressureStatus() { Send(0x40); }
        public void queryRecordAccelStatus() { Send(0x41); }
        public void queryRecordGyroStatus() { Send(0x42); }
        public void queryRecordMagnStatus() { Send(0x43); }
        public void queryFirmwareInfo() { Send(0x44); }
        public void querySecondaryInfo() { Send(0x45); }
        public void queryStatusReport() { Send(0x46); }
        public void querySyncStatus() { Send(0x47); }

        private void Send(byte opcode, ushort interval)
        {
            Send(new byte[] { opcode, (byte)interval, (byte)(interval >> 8) });
        }

        private void Send(params byte[] data)
        {
            mSendData?.Invoke(data, (byte)data.Length);
        }

        #endregion

        #region Decoding

        public void interpretMsgData(byte[] data)
        {
            if (data == null || data.Length < 2)
            {
                return;
            }
            string json;
            switch (data[0])
            {
                case 0x80:
                    json = $"{{\"status_dataset\":{{\"interaction_state\":{data[1]},\"status_data_primary\":{{\"battery\":{data[2]},\"is_charging\":{Bool(data[3])}}},"
                        + $"\"status_data_secondary\":{{\"battery\":{data[4]},\"is_charging\":{Bool(data[5])},\"sole_status\":{data[6]}}}}}}}";
                    break;
                case 0x81:
                    json = $"{{\"{MODULE_STATUS[data[1] & 3]}\":{{\"module_active\":{Bool(data[3])},\"sole_id\":{data[2]}}}}}";
                    break;
                case 0x82:
                    json = $"{{\"flash_status\":{{\"sole_id\":{data[1]},\"flash_wipe_in_progress\":{Bool(data[2])},\"flash_is_empty\":{Bool(data[3])}}}}}";
                    break;
                case 0x83:
                    json = $"{{\"sync_info_dataset\":{{\"sync_info\":{data[1]}}}}}";
                    break;
                case 0x84:
                    json = $"{{\"record_status\":{{\"record_data_transmitted\":{data[1]}}}}}";
                    break;
                case 0x85:
                    json = $"{{\"firmware_info_dataset\":{{\"info_data_primary\":{{\"product_id\":{data[1]},\"firmware_version\":[{data[2]},{data[3]},{data[4]}]}},"
                        + $"\"info_data_secondary\":{{\"product_id\":{data[5]},\"firmware_version\":[{data[6]},{data[7]},{data[8]}]}}}}}}";
                    break;
                case 0x86:
                    json = $"{{\"secondary_info_dataset\":{{\"mac_address\":\"{BitConverter.ToString(data, 1, 6).Replace("-", "")}\"}}}}";
                    break;
                default:
                    mLogMessage?.Invoke(LogSeverityLevel.LOG_WARNING, "unknown message type " + data[0]);
                    return;
            }
            mDataReceived?.Invoke(json);
        }

        public void interpretPressureData(byte[] data)
        {
            if (data == null || data.Length < 21)
            {
                return;
            }
            var (time, primary, values) = DecodePressurePacket(data, 0);
            mPressureData?.Invoke(SensorJson("sensor_dataset", "sensor_data", primary ? 1 : 2, time, values));
            if (mHeatmapActive)
            {
                RenderHeatmap(primary, values);
            }
        }

        public void interpretAccelData(byte[] data) { InterpretMotion(data, "accelerometer_dataset", "accelerometer_data", s => mAccelData?.Invoke(s)); }
        public void interpretGyroData(byte[] data) { InterpretMotion(data, "gyro_dataset", "gyro_data", s => mGyroData?.Invoke(s)); }
        public void interpretMagnData(byte[] data) { InterpretMotion(data, "magn_dataset", "magn_data", s => mMagnData?.Invoke(s)); }

        private static void InterpretMotion(byte[] data, string dataset, string field, Action<string> deliver)
        {
            if (data == null || data.Length < 15)
            {
                return;
            }
            var values = new int[] { BitConverter.ToInt16(data, 9), BitConverter.ToInt16(data, 11), BitConverter.ToInt16(data, 13) };
            deliver(SensorJson(dataset, field, data[0], BitConverter.ToUInt64(data, 1), values));
        }

        public void interpretSyncData(byte[] data)
        {
            int i = 0;
            while (data != null && i < data.Length)
            {
                if ((data[i] & 0x80) != 0 && i + 21 <= data.Length)
                {
                    var (time, primary, values) = DecodePressurePacket(data, i);
                    if (mCollecting)
                    {
                        mPressurePackets.Add((time, data.Skip(i).Take(21).ToArray(), primary, string.Join(";", values)));
                    }
                    mSyncDataReceived?.Invoke(SensorJson("sensor_dataset", "sensor_data", primary ? 1 : 2, time, values));
                    i += 21;
                }
                else if (data[i] == 16 && i + 20 <= data.Length)
                {
                    var packet = data.Skip(i).Take(20).ToArray();
                    ulong time = TIMESTAMP_OFFSET;
                    for (int j = 1; j <= 5; j++)
                    {
                        time += (ulong)packet[j] << (8 * (5 - j));
                    }
                    bool primary = !(packet[6] == 0x7F && packet[7] == 0xFF);
                    if (mCollecting)
                    {
                        int o = primary ? 6 : 14;
                        var values = string.Join(";", Enumerable.Range(0, 3).Select(k => (short)(packet[o + 2 * k] << 8 | packet[o + 2 * k + 1])));
                        mAccelPackets.Add((time, packet, primary, values));
                    }
                    mSyncDataReceived?.Invoke($"{{\"accelerometer_dataset\":{{\"timestamp\":{time}}}}}");
                    i += 20;
                }
                else
                {
                    mLogMessage?.Invoke(LogSeverityLevel.LOG_WARNING, $"unknown sync packet at {i}");
                    return;
                }
            }
        }

        public void loadDataContainerFile(byte[] data)
        {
            int textLength = BitConverter.ToUInt16(data, 0);
            mRecordMetadata = Tuple.Create(Encoding.UTF8.GetString(data, 2, textLength), BitConverter.ToUInt16(data, 2 + textLength));
            interpretSyncData(data.Skip(4 + textLength).ToArray());
        }

        public Tuple<string, ushort> getRecordMetadata()
        {
            return mRecordMetadata;
        }

        private static (ulong time, bool primary, int[] values) DecodePressurePacket(byte[] data, int offset)
        {
            ulong scaled = (ulong)(data[offset] & 0x3F);
            for (int j = 1; j < 5; j++)
            {
                scaled = (scaled << 8) | data[offset + j];
            }
            var values = new int[12];
            for (int k = 0; k < 12; k++)
            {
                int bit = 40 + 10 * k;
                int pair = data[offset + bit / 8] << 8 | data[offset + bit / 8 + 1];
                values[k] = (pair >> (6 - bit % 8)) & 0x3FF;
            }
            return ((scaled << 2) + TIMESTAMP_OFFSET, (data[offset] & 0xC0) == 0xC0, values);
        }

        private static string SensorJson(string dataset, string field, int soleId, ulong time, int[] values)
        {
            return $"{{\"{dataset}\":{{\"{field}\":[{string.Join(",", values)}],\"sole_id\":{soleId},\"timestamp\":{time}}}}}";
        }

        private static string Bool(byte b)
        {
            return b != 0 ? "true" : "false";
        }

        #endregion

        #region Data collecting

        public void startDataCollecting()
        {
            mPressurePackets.Clear();
            mAccelPackets.Clear();
            mCollecting = true;
        }

        public void cancelDataCollecting()
        {
            mCollecting = false;
            mPressurePackets.Clear();
            mAccelPackets.Clear();
        }

        public void stopDataCollecting()
        {
            mCollecting = false;
            var pressure = mPressurePackets.OrderBy(p => p.time).ToList();
            var accel = mAccelPackets.OrderBy(p => p.time).ToList();
            var pressureBytes = pressure.SelectMany(p => p.packet).ToArray();
            var pressureCsv = Csv("index;primary;timestamp;" + string.Join(";", Enumerable.Range(0, 12).Select(k => "p" + k)), pressure);
            var accelBytes = accel.SelectMany(p => p.packet).ToArray();
            var accelCsv = Csv("index;primary;timestamp;x;y;z", accel);
            mPressureFile?.Invoke(pressureBytes);
            mPressureCsv?.Invoke(pressureCsv);
            mAccelFile?.Invoke(accelBytes);
            mAccelCsv?.Invoke(accelCsv);
            mGyroFile?.Invoke(new byte[0]);
            mGyroCsv?.Invoke(new byte[0]);
            mMagnFile?.Invoke(new byte[0]);
            mMagnCsv?.Invoke(new byte[0]);
        }

        private static byte[] Csv(string header, List<(ulong time, byte[] packet, bool primary, string values)> packets)
        {
            var sb = new StringBuilder(header).Append('\n');
            for (int i = 0; i < packets.Count; i++)
            {
                sb.Append(string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3}\n", i, packets[i].primary ? 1 : 0, packets[i].time, packets[i].values));
            }
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        #endregion

        #region Heatmap

        public void setHeatmapParam(byte id, int[] pixels, ushort width, ushort height, byte colorOrder)
        {
            // each pixel's weight (see RenderHeatmap), worked out once; the caller fills one array for all twelve
            mHeatmapWeights[id % 12] = pixels.Select(p => ((p & 0xFF) + (p >> 8 & 0xFF) + (p >> 16 & 0xFF)) / 765.0 * (p >> 24 & 0xFF) / 255.0).ToArray();
            mHeatmapWidth = width;
            mHeatmapHeight = height;
        }

        public void setHeatmapPixelformat(byte format) { }

        public void setHeatmapRenderThreadCount(byte count) { }

        public void setHeatmapBuffer(byte id, byte[] buffer)
        {
            if (id == 1)
            {
                mHeatmapBufferPrimary = buffer;
            }
            else
            {
                mHeatmapBufferSecondary = buffer;
            }
        }

        public void setHeatmapActive(bool active) { mHeatmapActive = active; }

        public void setHeatmapAdaptiveCalibration(bool adaptiveMaxActive, int adaptiveMaxInitValue, bool adaptiveMinActive, int[] adaptiveMinInitValues)
        {
            mAdaptiveMax = adaptiveMaxActive;
            mMaxValue = adaptiveMaxInitValue;
            mAdaptiveMin = adaptiveMinActive;
            mMinValues = (int[])adaptiveMinInitValues.Clone();
        }

        /// <summary>
        /// Renders the 12 values as BGRA: each pixel is the sum of the values weighted by the parameter images
        /// (ARGB pixels: grey level times alpha), scaled between the calibration minimum and maximum, blue (low) to red (high).
        /// </summary>
        private void RenderHeatmap(bool primary, int[] values)
        {
            var buffer = primary ? mHeatmapBufferPrimary : mHeatmapBufferSecondary;
            if (buffer == null || mHeatmapHeight == 0 || mHeatmapWeights.Any(w => w == null))
            {
                return;
            }
            var level = new double[12];
            for (int k = 0; k < 12; k++)
            {
                if (mAdaptiveMax && values[k] > mMaxValue) mMaxValue = values[k];
                if (mAdaptiveMin && values[k] < mMinValues[k]) mMinValues[k] = values[k];
                level[k] = Math.Max(0, values[k] - mMinValues[k]) / (double)Math.Max(1, mMaxValue - mMinValues[k]);
            }
            int stride = buffer.Length / mHeatmapHeight;
            for (int y = 0; y < mHeatmapHeight; y++)
            {
                for (int x = 0; x < mHeatmapWidth && x * 4 + 3 < stride; x++)
                {
                    int pixel = y * mHeatmapWidth + x;
                    double v = 0;
                    for (int k = 0; k < 12; k++)
                    {
                        v += level[k] * mHeatmapWeights[k][pixel];
                    }
                    byte c = (byte)(Math.Min(1.0, v) * 255);
                    int o = y * stride + x * 4;
                    buffer[o] = (byte)(255 - c);
                    buffer[o + 1] = 0;
                    buffer[o + 2] = c;
                    buffer[o + 3] = 255;
                }
            }
            if (primary)
            {
                mHeatmapPrimary?.Invoke(buffer, (uint)buffer.Length, mHeatmapWidth, mHeatmapHeight);
            }
            else
            {
                mHeatmapSecondary?.Invoke(buffer, (uint)buffer.Length, mHeatmapWidth, mHeatmapHeight);
            }
        }

        #endregion

        public void Dispose()
        {
            cancelDataCollecting();
        }
    }
}
