// Stand-in engine shared by the stand-ins for Lextm.SharpSnmpLib (SharpSnmpLib.cs) and Org.Snmp.Snmp_pp
// (Snmp_pp.cs): BER encoding of SNMP v1/v2c messages and one UDP request/response exchange with timeout,
// retries and request-id matching.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SnmpStandIn
{
    /// <summary>One BER value: its tag and content octets.</summary>
    public class BerValue
    {
        public readonly byte Tag;
        public readonly byte[] Content;

        public BerValue(int tag, byte[] content)
        {
            Tag = (byte)tag;
            Content = content;
        }

        public byte[] ToBytes()
        {
            return Ber.Tlv(Tag, Content);
        }

        // INTEGER is signed; Counter32, Gauge32, TimeTicks and Counter64 are unsigned.
        public long Number
        {
            get { return Ber.ToLong(Content, Tag == 2); }
        }

        public override string ToString()
        {
            switch (Tag)
            {
                case 4: return Encoding.UTF8.GetString(Content);
                case 5: return "Null";
                case 6: return Ber.OidString(Content);
                case 0x40: return new IPAddress(Content).ToString();
                case 0x80: return "NoSuchObject";
                case 0x81: return "NoSuchInstance";
                case 0x82: return "EndOfMibView";
                default: return Number.ToString();
            }
        }
    }

    public static class Ber
    {
        public static byte[] Tlv(int tag, params byte[][] parts)
        {
            var content = parts.SelectMany(p => p).ToList();
            var len = new List<byte>();
            for (int n = content.Count; n > 0; n >>= 8)
                len.Insert(0, (byte)n);
            if (content.Count >= 0x80)
                len.Insert(0, (byte)(0x80 | len.Count));
            else
                len = new List<byte> { (byte)content.Count };
            return new[] { (byte)tag }.Concat(len).Concat(content).ToArray();
        }

        /// <summary>Splits concatenated TLVs (the content of a SEQUENCE or PDU).</summary>
        public static List<BerValue> Split(byte[] b)
        {
            var list = new List<BerValue>();
            for (int p = 0; p < b.Length;)
            {
                int tag = b[p++], len = b[p++];
                if (len > 0x80)
                    for (int n = len & 0x7F, i = len = 0; i < n; i++)
                        len = len * 256 + b[p++];
                list.Add(new BerValue(tag, b.Skip(p).Take(len).ToArray()));
                p += len;
            }
            return list;
        }

        public static byte[] Int(long v)
        {
            var b = new List<byte>();
            do
            {
                b.Insert(0, (byte)v);
                v >>= 8;
            } while (!(v == 0 && b[0] < 0x80 || v == -1 && b[0] >= 0x80));
            return b.ToArray();
        }

        public static long ToLong(byte[] c, bool signed)
        {
            long v = signed && c.Length > 0 && c[0] >= 0x80 ? -1 : 0;
            foreach (byte x in c)
                v = (v << 8) | x;
            return v;
        }

        public static byte[] Oid(string s)
        {
            var a = s.Split('.').Select(ulong.Parse).ToArray();
            var b = new List<byte>();
            for (int i = 1; i < a.Length; i++)
            {
                ulong x = i == 1 ? a[0] * 40 + a[1] : a[i];
                var t = new List<byte> { (byte)(x & 0x7F) };
                while ((x >>= 7) > 0)
                    t.Insert(0, (byte)(x & 0x7F | 0x80));
                b.AddRange(t);
            }
            return b.ToArray();
        }

        public static string OidString(byte[] c)
        {
            var arcs = new List<ulong>();
            ulong x = 0;
            foreach (byte b in c)
            {
                x = (x << 7) | (uint)(b & 0x7F);
                if (b < 0x80)
                {
                    arcs.Add(x);
                    x = 0;
                }
            }
            if (arcs.Count == 0)
                return "";
            ulong first = Math.Min(arcs[0] / 40, 2);
            arcs[0] -= first * 40;
            arcs.Insert(0, first);
            return string.Join(".", arcs);
        }

        /// <summary>True when oid is root or lies below it.</summary>
        public static bool InTree(string oid, string root)
        {
            return oid == root || oid.StartsWith(root + ".");
        }
    }

    public class SnmpReply
    {
        static readonly string[] Names = { "noError", "tooBig", "noSuchName", "badValue", "readOnly", "genErr", "noAccess", "wrongType", "wrongLength", "wrongEncoding", "wrongValue", "noCreation", "inconsistentValue", "resourceUnavailable", "commitFailed", "undoFailed", "authorizationError", "notWritable", "inconsistentName" };
        public int ErrorStatus, ErrorIndex;
        public List<KeyValuePair<string, BerValue>> Vbs = new List<KeyValuePair<string, BerValue>>();

        public string ErrorText
        {
            get { return "SNMP agent error " + (ErrorStatus < Names.Length ? Names[ErrorStatus] : "") + " (" + ErrorStatus + ") at index " + ErrorIndex; }
        }
    }

    public static class SnmpEngine
    {
        static int lastId = new Random().Next(1, 1 << 30);

        /// <summary>
        /// Sends one request PDU (tag 0xA0 Get, 0xA1 GetNext, 0xA3 Set, 0xA5 GetBulk; field2/field3 are
        /// error-status/index, or non-repeaters/max-repetitions for GetBulk) and waits up to timeout ms
        /// for the response with the same request-id, resending it retries times. A null value is sent as Null.
        /// </summary>
        public static SnmpReply Request(IPEndPoint endPoint, int version, string community, int pduTag, IEnumerable<KeyValuePair<string, BerValue>> vbs, int timeout, int retries, int field2 = 0, int field3 = 0)
        {
            if (version != 0 && version != 1)
                throw new NotSupportedException("SNMP version " + (version == 3 ? "3 needs a user-based target, not a community target" : version + " is not supported"));
            int id = Interlocked.Increment(ref lastId);
            var list = vbs.Select(vb => Ber.Tlv(0x30, Ber.Tlv(6, Ber.Oid(vb.Key)), vb.Value == null ? new byte[] { 5, 0 } : vb.Value.ToBytes())).ToArray();
            byte[] msg = Ber.Tlv(0x30, Ber.Tlv(2, Ber.Int(version)), Ber.Tlv(4, Encoding.UTF8.GetBytes(community ?? "")),
                Ber.Tlv(pduTag, Ber.Tlv(2, Ber.Int(id)), Ber.Tlv(2, Ber.Int(field2)), Ber.Tlv(2, Ber.Int(field3)), Ber.Tlv(0x30, list)));
            using (var s = new Socket(endPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                var buf = new byte[65536];
                for (int attempt = 0; attempt <= retries; attempt++)
                {
                    s.SendTo(msg, endPoint);
                    var end = DateTime.UtcNow.AddMilliseconds(timeout);
                    int left;
                    while ((left = (int)(end - DateTime.UtcNow).TotalMilliseconds) > 0 && s.Poll(left * 1000, SelectMode.SelectRead))
                    {
                        EndPoint from = new IPEndPoint(endPoint.Address, 0);
                        int n = s.ReceiveFrom(buf, ref from);
                        var top = Ber.Split(Ber.Split(buf.Take(n).ToArray())[0].Content);
                        var pdu = Ber.Split(top[2].Content);
                        if (top[2].Tag != 0xA2 || pdu[0].Number != id)
                            continue;
                        var reply = new SnmpReply { ErrorStatus = (int)pdu[1].Number, ErrorIndex = (int)pdu[2].Number };
                        foreach (var vb in Ber.Split(pdu[3].Content))
                        {
                            var pair = Ber.Split(vb.Content);
                            reply.Vbs.Add(new KeyValuePair<string, BerValue>(Ber.OidString(pair[0].Content), pair[1]));
                        }
                        return reply;
                    }
                }
            }
            throw new TimeoutException("No SNMP response from " + endPoint + " within " + timeout + " ms (" + (retries + 1) + " attempts)");
        }
    }
}
