/*
 * Stand-in for the BGLib library (Bluegiga BGAPI codec of the BLED112 USB dongle), which is not available.
 * Written from its callers (ConnectionController): it builds the BGAPI command packets the program sends and
 * parses the response and event packets the dongle returns into the events the program subscribes to.
 * A BGAPI packet is a 4-byte header [type (0x00 command/response, 0x80 event) | length high bits, length low,
 * class, id] followed by the payload; numbers are little-endian, byte arrays carry a length byte in front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dorviVo.SoleConnector.Adapter;

namespace dorviVo.SoleConnector.Bluegiga
{
    public class BGLib
    {
        public event BLE.Events.GAP.ScanResponseEventHandler BLEEventGAPScanResponse;
        public event BLE.Events.Connection.StatusEventHandler BLEEventConnectionStatus;
        public event BLE.Events.ATTClient.GroupFoundEventHandler BLEEventATTClientGroupFound;
        public event BLE.Events.ATTClient.FindInformationFoundEventHandler BLEEventATTClientFindInformationFound;
        public event BLE.Events.ATTClient.ProcedureCompletedEventHandler BLEEventATTClientProcedureCompleted;
        public event BLE.Events.ATTClient.AttributeValueEventHandler BLEEventATTClientAttributeValue;
        public event BLE.Events.SM.BondStatusEventHandler BLEEventSMBondStatus;
        public event BLE.Events.SM.BondingFailEventHandler BLEEventSMBondingFail;
        public event BLE.Events.Connection.DisconnectedEventHandler BLEEventConnectionDisconnected;
        public event BLE.Responses.ATTClient.WriteCommandEventHandler BLEResponseATTClientWriteCommand;
        public event BLE.Responses.SM.GetBondsEventHandler BLEResponseSMGetBonds;
        public event BLE.Responses.SM.EncryptStartEventHandler BLEResponseSMEncryptStart;
        public event BLE.Responses.GAP.EndProcedureEventHandler BLEResponseGAPEndProcedure;
        public event BLE.Responses.Connection.DisconnectEventHandler BLEResponseConnectionDisconnect;
        public event BLE.Responses.SM.SetBondableModeEventHandler BLEResponseSMSetBondableMode;
        public event BLE.Responses.SM.DeleteBondingEventHandler BLEResponseSMDeleteBonding;
        public event BLE.Responses.GAP.SetScanParametersEventHandler BLEResponseGAPSetScanParameters;
        public event BLE.Responses.GAP.DiscoverEventHandler BLEResponseGAPDiscover;

        private readonly List<byte> mPacket = new List<byte>();

        #region Commands

        public byte[] BLECommandSystemReset(byte boot_in_dfu) { return Command(0, 0, boot_in_dfu); }
        public byte[] BLECommandConnectionDisconnect(byte connection) { return Command(3, 0, connection); }
        public byte[] BLECommandATTClientReadByGroupType(byte connection, ushort start, ushort end, byte[] uuid) { return Command(4, 1, connection, U16(start), U16(end), Array(uuid)); }
        public byte[] BLECommandATTClientFindInformation(byte connection, ushort start, ushort end) { return Command(4, 3, connection, U16(start), U16(end)); }
        public byte[] BLECommandATTClientReadByHandle(byte connection, ushort chrhandle) { return Command(4, 4, connection, U16(chrhandle)); }
        public byte[] BLECommandATTClientAttributeWrite(byte connection, ushort atthandle, byte[] data) { return Command(4, 5, connection, U16(atthandle), Array(data)); }
        public byte[] BLECommandSMEncryptStart(byte handle, byte bonding) { return Command(5, 0, handle, bonding); }
        public byte[] BLECommandSMSetBondableMode(byte bondable) { return Command(5, 1, bondable); }
        public byte[] BLECommandSMDeleteBonding(byte handle) { return Command(5, 2, handle); }
        public byte[] BLECommandGAPDiscover(byte mode) { return Command(6, 2, mode); }
        public byte[] BLECommandGAPConnectDirect(byte[] address, byte addr_type, ushort conn_interval_min, ushort conn_interval_max, ushort timeout, ushort latency)
        {
            return Command(6, 3, address, addr_type, U16(conn_interval_min), U16(conn_interval_max), U16(timeout), U16(latency));
        }
        public byte[] BLECommandGAPEndProcedure() { return Command(6, 4); }
        public byte[] BLECommandGAPSetScanParameters(ushort scan_interval, ushort scan_window, byte active) { return Command(6, 7, U16(scan_interval), U16(scan_window), active); }

        /// <summary>
        /// Writes a command packet to the dongle. The answer arrives through <see cref="Parse"/>; the wait flag
        /// is kept for the callers, who wait on their own completion sources.
        /// </summary>
        public void SendCommand(IAdapter adapter, byte[] cmd, bool waitForResponse)
        {
            adapter.Send(cmd);
        }

        private static byte[] Command(byte cls, byte id, params object[] fields)
        {
            var payload = fields.SelectMany(f => f is byte b ? new[] { b } : (byte[])f).ToArray();
            return new byte[] { (byte)(payload.Length >> 8 & 0x07), (byte)payload.Length, cls, id }.Concat(payload).ToArray();
        }

        private static byte[] U16(ushort value) { return new[] { (byte)value, (byte)(value >> 8) }; }

        private static byte[] Array(byte[] data) { return new[] { (byte)data.Length }.Concat(data).ToArray(); }

        #endregion

        #region Parsing

        /// <summary>
        /// Takes one received byte; when a packet is complete, raises its event. Returns 1 on a complete packet.
        /// </summary>
        public int Parse(byte ch)
        {
            if (mPacket.Count == 0 && (ch & 0x78) != 0)
            {
                return 0;   // not a Bluetooth LE packet start, skip
            }
            mPacket.Add(ch);
            if (mPacket.Count < 4 || mPacket.Count < 4 + ((mPacket[0] & 0x07) << 8 | mPacket[1]))
            {
                return 0;
            }
            var packet = mPacket.ToArray();
            mPacket.Clear();
            Dispatch((packet[0] & 0x80) != 0, packet[2], packet[3], new Reader(packet));
            return 1;
        }

        private void Dispatch(bool isEvent, byte cls, byte id, Reader r)
        {
            switch ((isEvent, cls, id))
            {
                case (true, 6, 0):
                    BLEEventGAPScanResponse?.Invoke(this, new BLE.Events.GAP.ScanResponseEventArgs((sbyte)r.U8(), r.U8(), r.Bytes(6), r.U8(), r.U8(), r.Array()));
                    break;
                case (true, 3, 0):
                    BLEEventConnectionStatus?.Invoke(this, new BLE.Events.Connection.StatusEventArgs(r.U8(), r.U8(), r.Bytes(6), r.U8(), r.U16(), r.U16(), r.U16(), r.U8()));
                    break;
                case (true, 3, 4):
                    BLEEventConnectionDisconnected?.Invoke(this, new BLE.Events.Connection.DisconnectedEventArgs(r.U8(), r.U16()));
                    break;
                case (true, 4, 1):
                    BLEEventATTClientProcedureCompleted?.Invoke(this, new BLE.Events.ATTClient.ProcedureCompletedEventArgs(r.U8(), r.U16(), r.U16()));
                    break;
                case (true, 4, 2):
                    BLEEventATTClientGroupFound?.Invoke(this, new BLE.Events.ATTClient.GroupFoundEventArgs(r.U8(), r.U16(), r.U16(), r.Array()));
                    break;
                case (true, 4, 4):
                    BLEEventATTClientFindInformationFound?.Invoke(this, new BLE.Events.ATTClient.FindInformationFoundEventArgs(r.U8(), r.U16(), r.Array()));
                    break;
                case (true, 4, 5):
                    BLEEventATTClientAttributeValue?.Invoke(this, new BLE.Events.ATTClient.AttributeValueEventArgs(r.U8(), r.U16(), r.U8(), r.Array()));
                    break;
                case (true, 5, 1):
                    BLEEventSMBondingFail?.Invoke(this, new BLE.Events.SM.BondingFailEventArgs(r.U8(), r.U16()));
                    break;
                case (true, 5, 4):
                    BLEEventSMBondStatus?.Invoke(this, new BLE.Events.SM.BondStatusEventArgs(r.U8(), r.U8(), r.U8(), r.U8()));
                    break;
                case (false, 3, 0):
                    BLEResponseConnectionDisconnect?.Invoke(this, new BLE.Responses.Connection.DisconnectEventArgs(r.U8(), r.U16()));
                    break;
                case (false, 4, 6):
                    BLEResponseATTClientWriteCommand?.Invoke(this, new BLE.Responses.ATTClient.WriteCommandEventArgs(r.U8(), r.U16()));
                    break;
                case (false, 5, 0):
                    BLEResponseSMEncryptStart?.Invoke(this, new BLE.Responses.SM.EncryptStartEventArgs(r.U8(), r.U16()));
                    break;
                case (false, 5, 1):
                    BLEResponseSMSetBondableMode?.Invoke(this, new BLE.Responses.SM.SetBondableModeEventArgs());
                    break;
                case (false, 5, 2):
                    BLEResponseSMDeleteBonding?.Invoke(this, new BLE.Responses.SM.DeleteBondingEventArgs(r.U16()));
                    break;
                case (false, 5, 5):
                    BLEResponseSMGetBonds?.Invoke(this, new BLE.Responses.SM.GetBondsEventArgs(r.U8()));
                    break;
                case (false, 6, 2):
                    BLEResponseGAPDiscover?.Invoke(this, new BLE.Responses.GAP.DiscoverEventArgs(r.U16()));
                    break;
                case (false, 6, 4):
                    BLEResponseGAPEndProcedure?.Invoke(this, new BLE.Responses.GAP.EndProcedureEventArgs(r.U16()));
                    break;
                case (false, 6, 7):
                    BLEResponseGAPSetScanParameters?.Invoke(this, new BLE.Responses.GAP.SetScanParametersEventArgs(r.U16()));
                    break;
            }
        }

        /// <summary>Reads the payload fields of a packet in order.</summary>
        private class Reader
        {
            private readonly byte[] mData;
            private int mPos = 4;

            public Reader(byte[] data) { mData = data; }

            public byte U8() { return mData[mPos++]; }

            public ushort U16() { mPos += 2; return (ushort)(mData[mPos - 2] | mData[mPos - 1] << 8); }

            public byte[] Bytes(int n) { mPos += n; return mData.Skip(mPos - n).Take(n).ToArray(); }

            public byte[] Array() { return Bytes(U8()); }
        }

        #endregion
    }
}
