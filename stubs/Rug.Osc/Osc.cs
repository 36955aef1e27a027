/*
 * Stand-in for Rug.Osc (the package is not served here): the members the app's OSCController calls.
 * OscSender sends each message as one UDP datagram in the OSC 1.0 binary encoding: the address and
 * the type tag string, NUL-padded to 4 bytes, then the arguments big-endian (i int32, h int64,
 * f float32, d float64, s string, t time tag).
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Rug.Osc
{
    /// <summary>
    /// Something that can be sent over OSC.
    /// </summary>
    public abstract class OscPacket
    {
        public abstract byte[] ToByteArray();
    }

    /// <summary>
    /// An OSC time tag: seconds since 1900-01-01 UTC in the upper 32 bits, the fraction in the lower.
    /// </summary>
    public struct OscTimeTag
    {
        private static readonly DateTime NTP_EPOCH = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public OscTimeTag(ulong value)
        {
            Value = value;
        }

        public ulong Value { get; }

        public static OscTimeTag FromDataTime(DateTime dateTime)
        {
            TimeSpan sinceEpoch = dateTime.ToUniversalTime() - NTP_EPOCH;
            ulong seconds = (ulong)Math.Floor(sinceEpoch.TotalSeconds);
            ulong fraction = (ulong)((sinceEpoch.Ticks % TimeSpan.TicksPerSecond) * (double)(1UL << 32) / TimeSpan.TicksPerSecond);
            return new OscTimeTag((seconds << 32) | fraction);
        }
    }

    /// <summary>
    /// An OSC message: an address and its arguments.
    /// </summary>
    public class OscMessage : OscPacket
    {
        public OscMessage(string address, params object[] args)
        {
            Address = address;
            Arguments = args;
        }

        public string Address { get; }

        public object[] Arguments { get; }

        public override byte[] ToByteArray()
        {
            var typeTags = new StringBuilder(",");
            var data = new List<byte>();
            foreach (object arg in Arguments)
            {
                switch (arg)
                {
                    case int i:
                        typeTags.Append('i');
                        data.AddRange(BigEndian(BitConverter.GetBytes(i)));
                        break;
                    case long l:
                        typeTags.Append('h');
                        data.AddRange(BigEndian(BitConverter.GetBytes(l)));
                        break;
                    case float f:
                        typeTags.Append('f');
                        data.AddRange(BigEndian(BitConverter.GetBytes(f)));
                        break;
                    case double d:
                        typeTags.Append('d');
                        data.AddRange(BigEndian(BitConverter.GetBytes(d)));
                        break;
                    case string s:
                        typeTags.Append('s');
                        data.AddRange(PaddedString(s));
                        break;
                    case OscTimeTag t:
                        typeTags.Append('t');
                        data.AddRange(BigEndian(BitConverter.GetBytes(t.Value)));
                        break;
                    default:
                        throw new ArgumentException($"OSC argument type {arg?.GetType().Name ?? "null"} is not supported");
                }
            }

            var packet = new List<byte>(PaddedString(Address));
            packet.AddRange(PaddedString(typeTags.ToString()));
            packet.AddRange(data);
            return packet.ToArray();
        }

        private static byte[] BigEndian(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        /// <summary>
        /// ASCII with at least one NUL, padded to a multiple of 4 bytes.
        /// </summary>
        private static byte[] PaddedString(string s)
        {
            byte[] text = Encoding.ASCII.GetBytes(s);
            var padded = new byte[(text.Length / 4 + 1) * 4];
            text.CopyTo(padded, 0);
            return padded;
        }
    }

    /// <summary>
    /// Sends OSC packets to one UDP endpoint.
    /// </summary>
    public class OscSender : IDisposable
    {
        private readonly IPEndPoint mRemote;
        private UdpClient mClient;

        public OscSender(IPAddress remoteAddress, int remotePort)
        {
            mRemote = new IPEndPoint(remoteAddress, remotePort);
        }

        public void Connect()
        {
            mClient = new UdpClient(mRemote.AddressFamily);
            mClient.Connect(mRemote);
        }

        public void Send(OscPacket packet)
        {
            byte[] bytes = packet.ToByteArray();
            mClient.Send(bytes, bytes.Length);
        }

        public void Dispose()
        {
            mClient?.Dispose();
            mClient = null;
        }
    }
}
