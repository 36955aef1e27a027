/*
 * Device stand-in: a BLED112-style USB dongle with a right (primary) and a left (secondary) sole, behind the
 * program's IAdapter seam (ConnectionController.AdapterFactory). It is not the real hardware: it answers the
 * BGAPI commands the program sends (scan, connect, service and handle discovery, reads, bonding, notifications,
 * writes, disconnect) as such a dongle would, and the soles answer the requests written to their TX
 * characteristic in the byte format of the GarrovanInterface stand-in (stubs/GarrovanInterface): status,
 * record/flash/sync status, firmware and secondary info, live pressure and acceleration, and the recorded
 * pressure as 21-byte sync packets during a sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using dorviVo.SoleConnector.Adapter;
using dorviVo.SoleConnector.Controller;

namespace DongleStandIn
{
    /// <summary>
    /// A dongle with two soles (see the file header).
    /// </summary>
    public sealed class DongleStandIn : IAdapter
    {
        /// <summary>Value handles of the sole's characteristics; each notification switch (CCCD) sits at handle + 1.</summary>
        public const ushort RX_DATA = 0x10, TX_DATA = 0x13, BLOCKING = 0x16, PRESSURE = 0x19, ACCEL = 0x1C, READY = 0x1F, SYNC = 0x22;
        private const ulong TIMESTAMP_OFFSET = 1483228800000ul;
        private const byte CONNECTION = 0;
        private const int CONNECTION_INTERVAL_MS = 8;

        /// <summary>BLE address of the right sole, most significant byte first.</summary>
        public static readonly byte[] RightMac = { 0xE2, 0x05, 0x00, 0xAA, 0xBB, 0xCC };
        /// <summary>BLE address of the left sole, most significant byte first.</summary>
        public static readonly byte[] LeftMac = { 0xE2, 0x05, 0x00, 0xDD, 0xEE, 0xFF };

        private readonly object mLock = new object();
        private readonly HashSet<ushort> mNotifying = new HashSet<ushort>();
        private readonly bool[] mRecording = new bool[4];
        private readonly Timer[] mLive = new Timer[2];
        private long mRecordStart;
        private long mRecordStop;
        private ushort mRecordPeriod = 10;
        private bool mConnected;
        private bool mBonded;
        private bool mSyncing;
        private Task mSole = Task.CompletedTask;

        public int BatteryRight { get; set; } = 80;
        public int BatteryLeft { get; set; } = 70;
        public bool ChargingRight { get; set; }
        public bool ChargingLeft { get; set; }
        /// <summary>Activity code the right sole reports for the left one (sole_status).</summary>
        public byte SecondaryStatusCode { get; set; } = 20;
        /// <summary>False: the soles give no answer to a secondary info query.</summary>
        public bool AnswersSecondaryInfo { get; set; } = true;
        /// <summary>Time the left sole takes to erase its flash, in ms.</summary>
        public int LeftEraseMs { get; set; } = 200;
        /// <summary>Whether the left sole has reported its flash as erased.</summary>
        public bool LeftErased { get; private set; }
        /// <summary>BGAPI commands received, as "class/id".</summary>
        public List<string> Commands { get; } = new List<string>();

        public event EventHandler<AdapterDataEventArgs> DataReceived;
        public event EventHandler<AdapterDataEventArgs> DataSent;
        public event EventHandler<AdapterIsReadyChangedEventArgs> IsReadyChanged;

        public bool IsDisposed { get; private set; }

        public bool IsReady { get { return !IsDisposed; } }

        public void Send(IReadOnlyList<byte> data)
        {
            DataSent?.Invoke(this, new AdapterDataEventArgs(data, DateTime.Now));
            var p = data.ToArray();
            int i = 4;
            byte cls = p[2], id = p[3];
            lock (Commands)
            {
                Commands.Add($"{cls}/{id}");
            }
            switch ((cls, id))
            {
                case (3, 0):    // connection disconnect
                    bool wasConnected = mConnected && p[i] == CONNECTION;
                    Reply(false, 3, 0, p[i], U16(wasConnected ? 0 : 0x0186));
                    if (wasConnected)
                    {
                        Drop(0x0216);
                    }
                    break;
                case (4, 1):    // read by group type: one primary service
                    Reply(false, 4, 1, CONNECTION, U16(0));
                    Reply(true, 4, 2, CONNECTION, U16(0x0C), U16(0x30), Arr(GarrovanConfig.Garrovan_Primary_UUID));
                    Reply(true, 4, 1, CONNECTION, U16(0), U16(0x30));
                    break;
                case (4, 3):    // find information: the characteristic values
                    Reply(false, 4, 3, CONNECTION, U16(0));
                    foreach (var (valueHandle, uuid) in new[] { (RX_DATA, GarrovanConfig.UUID_Rx_Primary), (TX_DATA, GarrovanConfig.UUID_Tx_Primary),
                        (BLOCKING, GarrovanConfig.UUID_Rx_Primary_Blocking), (PRESSURE, GarrovanConfig.UUID_Rx_Primary_Pressure),
                        (ACCEL, GarrovanConfig.UUID_Rx_Primary_Accel), (READY, GarrovanConfig.UUID_Rx_Primary_Rdy), (SYNC, GarrovanConfig.UUID_Rx_Primary_Sync) })
                    {
                        Reply(true, 4, 4, CONNECTION, U16(valueHandle), Arr(uuid));
                    }
                    Reply(true, 4, 1, CONNECTION, U16(0), U16(0x30));
                    break;
                case (4, 4):    // read by handle: blocking is off, ready once bonded
                    ushort read = (ushort)(p[i + 1] | p[i + 2] << 8);
                    Reply(false, 4, 4, CONNECTION, U16(0));
                    Reply(true, 4, 5, CONNECTION, U16(read), (byte)0, Arr(new byte[] { (byte)(read == READY && mBonded ? 1 : 0) }));
                    break;
                case (4, 5):    // attribute write: a notification switch, or a request to the sole
                    ushort handle = (ushort)(p[i + 1] | p[i + 2] << 8);
                    var value = p.Skip(i + 4).Take(p[i + 3]).ToArray();
                    Reply(false, 4, 5, CONNECTION, U16(0));
                    Reply(true, 4, 1, CONNECTION, U16(0), U16(handle));
                    if (handle == TX_DATA)
                    {
                        lock (mLock)
                        {
                            // the soles answer one connection interval later, in the order asked
                            mSole = mSole.ContinueWith(_ => { Thread.Sleep(CONNECTION_INTERVAL_MS); Request(value); });
                        }
                    }
                    else if (value.Length == 2 && value[0] == 1)
                    {
                        lock (mNotifying)
                        {
                            mNotifying.Add((ushort)(handle - GarrovanConfig.Notify_handle_offset));
                        }
                    }
                    break;
                case (5, 0):    // encrypt start: bond, then a new connection status
                    mBonded = true;
                    Reply(false, 5, 0, p[i], U16(0));
                    Reply(true, 3, 0, CONNECTION, (byte)0x0F, RightMac.Reverse().ToArray(), (byte)0, U16(6), U16(200), U16(0), (byte)0);
                    break;
                case (5, 1):    // set bondable mode
                    Reply(false, 5, 1);
                    break;
                case (5, 2):    // delete bonding
                    mBonded = false;
                    Reply(false, 5, 2, U16(0));
                    break;
                case (6, 2):    // discover: the two soles advertise; the program takes right soles only
                    Reply(false, 6, 2, U16(0));
                    Advertise(LeftMac, "S1L", -60);
                    Advertise(RightMac, "S1R", -50);
                    break;
                case (6, 3):    // connect direct to the right sole
                    Reply(false, 6, 3, U16(0), CONNECTION);
                    if (p.Skip(i).Take(6).SequenceEqual(RightMac.Reverse()))
                    {
                        mConnected = true;
                        Reply(true, 3, 0, CONNECTION, (byte)0x05, RightMac.Reverse().ToArray(), (byte)0, U16(6), U16(200), U16(0), (byte)0xFF);
                    }
                    break;
                case (6, 4):    // end procedure
                    Reply(false, 6, 4, U16(0));
                    break;
                case (6, 7):    // set scan parameters
                    Reply(false, 6, 7, U16(0));
                    break;
            }
        }

        /// <summary>
        /// The soles move out of range: the dongle reports the connection lost (supervision timeout).
        /// </summary>
        public void LoseConnection()
        {
            Drop(0x0208);
        }

        private void Drop(ushort reason)
        {
            mConnected = false;
            mBonded = false;
            StopLive();
            lock (mNotifying)
            {
                mNotifying.Clear();
            }
            Reply(true, 3, 4, CONNECTION, U16(reason));
        }

        private void Advertise(byte[] mac, string kind, sbyte rssi)
        {
            var name = System.Text.Encoding.ASCII.GetBytes(kind + BitConverter.ToString(mac, 3).Replace("-", ""));
            var data = new byte[] { 9, 0xFF, 0xE2, 0x05 }.Concat(mac).Concat(new[] { (byte)(name.Length + 1), (byte)0x09 }).Concat(name).ToArray();
            Reply(true, 6, 0, (byte)rssi, (byte)0, mac.Reverse().ToArray(), (byte)0, (byte)0xFF, Arr(data));
        }

        #region Soles

        /// <summary>Answers a request in the GarrovanInterface stand-in's format.</summary>
        private void Request(byte[] r)
        {
            int m = r[0] & 0x03;
            switch (r[0])
            {
                case 0x10: case 0x11: case 0x12: case 0x13:
                case 0x14: case 0x15: case 0x16: case 0x17:
                    bool start = r[0] < 0x14;
                    mRecording[m] = start;
                    if (m == 0 && start)
                    {
                        mRecordStart = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                        mRecordPeriod = Math.Max((ushort)1, (ushort)(r[1] | r[2] << 8));
                    }
                    else if (m == 0)
                    {
                        mRecordStop = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    }
                    ModuleStatus(m);
                    break;
                case 0x20: case 0x21:
                    int interval = Math.Max(10, r[1] | r[2] << 8);
                    mLive[m]?.Dispose();
                    mLive[m] = new Timer(_ => LiveSample(m), null, 0, interval);
                    break;
                case 0x24: case 0x25:
                    mLive[m]?.Dispose();
                    mLive[m] = null;
                    break;
                case 0x30:
                    EraseFlash();
                    break;
                case 0x32:
                    mSyncing = true;
                    Task.Run(SendRecording);
                    break;
                case 0x33:
                    mSyncing = false;
                    break;
                case 0x40: case 0x41: case 0x42: case 0x43:
                    ModuleStatus(m);
                    break;
                case 0x44:
                    Notify(RX_DATA, 0x85, 2, 1, 4, 7, 2, 1, 4, 7);
                    break;
                case 0x45:
                    if (AnswersSecondaryInfo)
                    {
                        Notify(RX_DATA, new byte[] { 0x86 }.Concat(LeftMac).ToArray());
                    }
                    break;
                case 0x46:
                    Notify(RX_DATA, 0x80, 1, BatteryRight, ChargingRight ? 1 : 0, BatteryLeft, ChargingLeft ? 1 : 0, SecondaryStatusCode);
                    break;
                case 0x47:
                    Notify(RX_DATA, 0x83, mSyncing ? 1 : 2);
                    break;
            }
        }

        private void ModuleStatus(int m)
        {
            Notify(RX_DATA, 0x81, m, 1, mRecording[m] ? 1 : 0);
            Notify(RX_DATA, 0x81, m, 2, mRecording[m] ? 1 : 0);
        }

        private void EraseFlash()
        {
            LeftErased = false;
            mRecordStart = mRecordStop = 0;
            Notify(RX_DATA, 0x82, 1, 0, 1);
            Notify(RX_DATA, 0x82, 2, 1, 0);
            Task.Delay(LeftEraseMs).ContinueWith(_ =>
            {
                LeftErased = true;
                Notify(RX_DATA, 0x82, 2, 0, 1);
            });
        }

        private void LiveSample(int m)
        {
            ulong now = (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            foreach (bool right in new[] { true, false })
            {
                if (m == 0)
                {
                    Notify(PRESSURE, PressurePacket(right, now, Pressure(right, now)));
                }
                else
                {
                    var x = (short)(right ? 10 : -10);
                    Notify(ACCEL, new byte[] { (byte)(right ? 1 : 2) }.Concat(BitConverter.GetBytes(now)).Concat(BitConverter.GetBytes(x))
                        .Concat(BitConverter.GetBytes((short)0)).Concat(BitConverter.GetBytes((short)1000)).ToArray());
                }
            }
        }

        /// <summary>Streams the recorded pressure of both soles, then reports the sync finished.</summary>
        private async Task SendRecording()
        {
            await Task.Delay(50);
            var packets = new List<byte>();
            long count = mRecordStop > mRecordStart ? Math.Min(2000, (mRecordStop - mRecordStart) / mRecordPeriod) : 0;
            for (long k = 0; k < count && mSyncing; k++)
            {
                ulong time = (ulong)(mRecordStart + k * mRecordPeriod);
                packets.AddRange(PressurePacket(true, time, Pressure(true, time)));
                packets.AddRange(PressurePacket(false, time, Pressure(false, time)));
                if (packets.Count >= 8 * 21 || k == count - 1)
                {
                    Notify(SYNC, packets.ToArray());
                    packets.Clear();
                    Notify(RX_DATA, 0x84, (int)((k + 1) * 255 / count));
                }
            }
            if (mSyncing)
            {
                mSyncing = false;
                Notify(RX_DATA, 0x83, 2);
            }
        }

        /// <summary>A simple walk: each sensor rises and falls once a second, the left foot half a step behind.</summary>
        private static int[] Pressure(bool right, ulong time)
        {
            double phase = (time % 1000) / 1000.0 + (right ? 0 : 0.5);
            return Enumerable.Range(0, 12).Select(k => (int)Math.Max(0, 900 * Math.Sin(2 * Math.PI * (phase + k / 24.0)))).ToArray();
        }

        /// <summary>The 21-byte pressure packet (see the GarrovanInterface stand-in).</summary>
        public static byte[] PressurePacket(bool right, ulong time, int[] values)
        {
            var packet = new byte[21];
            ulong scaled = (time - TIMESTAMP_OFFSET) >> 2;
            for (int j = 0; j < 5; j++)
            {
                packet[j] = (byte)(scaled >> (8 * (4 - j)));
            }
            packet[0] = (byte)((packet[0] & 0x3F) | (right ? 0xC0 : 0x80));
            for (int k = 0; k < 12; k++)
            {
                int bit = 40 + 10 * k;
                int shifted = (values[k] & 0x3FF) << (6 - bit % 8);
                packet[bit / 8] |= (byte)(shifted >> 8);
                packet[bit / 8 + 1] |= (byte)shifted;
            }
            return packet;
        }

        private void Notify(ushort handle, params int[] message)
        {
            Notify(handle, message.Select(v => (byte)v).ToArray());
        }

        private void Notify(ushort handle, byte[] value)
        {
            bool on;
            lock (mNotifying)
            {
                on = mConnected && mNotifying.Contains(handle);
            }
            if (on)
            {
                Reply(true, 4, 5, CONNECTION, U16(handle), (byte)1, Arr(value));
            }
        }

        private void StopLive()
        {
            for (int m = 0; m < mLive.Length; m++)
            {
                mLive[m]?.Dispose();
                mLive[m] = null;
            }
        }

        #endregion

        #region BGAPI packets

        private void Reply(bool isEvent, byte cls, byte id, params object[] fields)
        {
            var payload = fields.SelectMany(f => f is byte b ? new[] { b } : (byte[])f).ToArray();
            var packet = new byte[] { (byte)((isEvent ? 0x80 : 0) | payload.Length >> 8), (byte)payload.Length, cls, id }.Concat(payload).ToArray();
            lock (mLock)
            {
                if (!IsDisposed)
                {
                    DataReceived?.Invoke(this, new AdapterDataEventArgs(packet, DateTime.Now));
                }
            }
        }

        private static byte[] U16(int value) { return new[] { (byte)value, (byte)(value >> 8) }; }

        private static byte[] Arr(byte[] data) { return new[] { (byte)data.Length }.Concat(data).ToArray(); }

        #endregion

        public void ClosePort()
        {
            StopLive();
        }

        public void Dispose()
        {
            StopLive();
            lock (mLock)
            {
                IsDisposed = true;
            }
            IsReadyChanged?.Invoke(this, new AdapterIsReadyChangedEventArgs(false, DateTime.Now));
        }
    }
}
