// Stand-in for Org.Snmp.Snmp_pp (SNMP client library, no registry here serves it): only the members that
// src/NSSnmpInfo/*.cs calls, speaking SNMP v1/v2c with community targets through SnmpEngine.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using SnmpStandIn;

namespace Org.Snmp.Snmp_pp
{
    public enum SnmpVersion { Ver1 = 0, SNMPv1 = 0, Ver2 = 1, Ver3 = 3 }

    public enum PduType { Get = 0xA0, GetNext = 0xA1, SetRequest = 0xA3 }

    // Values are the BER tags of the types (BITS travels as an octet string and never comes back as such).
    public enum SmiSyntax
    {
        SNMP_SYNTAX_INT32 = 2, SNMP_SYNTAX_BITS = 3, SNMP_SYNTAX_OCTETS = 4, SNMP_SYNTAX_NULL = 5, SNMP_SYNTAX_OID = 6,
        SNMP_SYNTAX_IPADDR = 0x40, SNMP_SYNTAX_CNTR32 = 0x41, SNMP_SYNTAX_GAUGE32 = 0x42, SNMP_SYNTAX_TICKS = 0x43,
        SNMP_SYNTAX_OPAQUE = 0x44, SNMP_SYNTAX_NSAPADDR = 0x45, SNMP_SYNTAX_CNTR64 = 0x46,
        SNMP_SYNTAX_NOSUCHOBJECT = 0x80, SNMP_SYNTAX_NOSUCHINSTANCE = 0x81, SNMP_SYNTAX_ENDOFMIBVIEW = 0x82
    }

    public class SnmpSyntax : BerValue
    {
        internal SnmpSyntax(int tag, byte[] content) : base(tag, content) { }

        public SmiSyntax SmiSyntax
        {
            get { return (SmiSyntax)Tag; }
        }

        internal static SnmpSyntax From(BerValue v)
        {
            switch (v.Tag)
            {
                case 2: return new SnmpInt32((int)v.Number);
                case 4: return new OctetStr(v.Content);
                case 6: return new Oid(Ber.OidString(v.Content));
                case 0x40: return new IpAddress(new IPAddress(v.Content).ToString());
                case 0x41: return new Counter32(v.Content);
                case 0x42: return new Gauge32(v.Content);
                case 0x43: return new TimeTicks(v.Number);
                case 0x46: return new Counter64(v.Content);
                default: return new SnmpSyntax(v.Tag, v.Content);
            }
        }
    }

    public class OctetStr : SnmpSyntax
    {
        public OctetStr(string s) : base(4, Encoding.UTF8.GetBytes(s ?? "")) { }
        public OctetStr(byte[] bytes) : base(4, bytes) { }

        public byte[] Bytes
        {
            get { return Content; }
        }
    }

    public class SnmpInt32 : SnmpSyntax
    {
        public SnmpInt32(int value) : base(2, Ber.Int(value)) { }

        public int Value
        {
            get { return (int)Number; }
        }
    }

    public class Gauge32 : SnmpSyntax
    {
        internal Gauge32(byte[] content) : base(0x42, content) { }

        public long ValueAsInt64
        {
            get { return Number; }
        }
    }

    public class Counter32 : SnmpSyntax
    {
        internal Counter32(byte[] content) : base(0x41, content) { }

        public long ValueAsInt64
        {
            get { return Number; }
        }
    }

    public class Counter64 : SnmpSyntax
    {
        internal Counter64(byte[] content) : base(0x46, content) { }

        public long ValueAsInt64
        {
            get { return Number; }
        }
    }

    /// <summary>Hundredths of a second; ToString gives the uptime as "d days, h:mm:ss.cc".</summary>
    public class TimeTicks : SnmpSyntax
    {
        public TimeTicks(long value) : base(0x43, Ber.Int(value)) { }

        public long ValueAsInt64
        {
            get { return Number; }
        }

        public override string ToString()
        {
            var t = TimeSpan.FromMilliseconds(Number * 10);
            return string.Format("{0} days, {1}:{2:00}:{3:00}.{4:00}", t.Days, t.Hours, t.Minutes, t.Seconds, t.Milliseconds / 10);
        }
    }

    public class IpAddress : SnmpSyntax
    {
        public IpAddress(string address) : base(0x40, IPAddress.Parse(address).GetAddressBytes()) { }
    }

    public class Oid : SnmpSyntax
    {
        public Oid(string oid) : base(6, Ber.Oid(oid)) { }

        public bool StartsWith(Oid root)
        {
            return Ber.InTree(ToString(), root.ToString());
        }
    }

    public class Vb
    {
        public Vb(Oid oid) : this(oid, null) { }

        public Vb(Oid oid, SnmpSyntax value)
        {
            Oid = oid;
            Value = value;
        }

        public Oid Oid { get; private set; }
        public SnmpSyntax Value { get; private set; }
    }

    public class Pdu
    {
        public Pdu(PduType type, Oid oid) : this(type, new Vb(oid)) { }

        public Pdu(PduType type, params Vb[] vbs)
        {
            Type = type;
            Vbs = vbs;
        }

        public PduType Type { get; private set; }
        public Vb[] Vbs { get; private set; }

        public int Count
        {
            get { return Vbs.Length; }
        }

        public Vb this[int index]
        {
            get { return Vbs[index]; }
        }

        /// <summary>A request of the same type for vb (how a GetNext walk moves on).</summary>
        public Pdu Clone(Vb vb)
        {
            return new Pdu(Type, vb);
        }
    }

    /// <summary>"address" (port 161) or "address/port".</summary>
    public class UdpAddress
    {
        internal readonly IPEndPoint EndPoint;

        public UdpAddress(string address) : this(address.Split('/')[0], address.Contains("/") ? int.Parse(address.Split('/')[1]) : 161) { }

        public UdpAddress(string address, int port)
        {
            EndPoint = new IPEndPoint(IPAddress.Parse(address), port);
        }
    }

    public class SnmpTarget
    {
        // Milliseconds per attempt, and extra attempts; read when a target is made.
        public static int DefaultTimeout = 1000;
        public static int DefaultRetries = 1;
    }

    /// <summary>Community target: Set requests use the write community, the others the read community.</summary>
    public class CTarget : SnmpTarget
    {
        internal readonly UdpAddress Address;
        internal readonly SnmpVersion Version;
        internal readonly string ReadCommunity, WriteCommunity;
        internal readonly int Retries, Timeout;

        public CTarget(UdpAddress address, SnmpVersion version, string readCommunity, string writeCommunity) : this(address, version, readCommunity, writeCommunity, DefaultRetries, DefaultTimeout) { }

        public CTarget(UdpAddress address, SnmpVersion version, string readCommunity, string writeCommunity, int retries, int timeout)
        {
            Address = address;
            Version = version;
            ReadCommunity = readCommunity;
            WriteCommunity = writeCommunity;
            Retries = retries;
            Timeout = timeout;
        }
    }

    public class SnmpException : Exception
    {
        public SnmpException(string message, int errorStatus, int errorIndex) : base(message)
        {
            ErrorStatus = errorStatus;
            ErrorIndex = errorIndex;
        }

        // The agent's error-status, or -5 when no response came.
        public int ErrorStatus { get; private set; }
        public int ErrorIndex { get; private set; }
    }

    public class Snmp : IDisposable
    {
        // Each Invoke uses its own socket, so the session holds nothing; the flag is not used.
        public Snmp(bool flag) { }

        /// <summary>Sends pdu and returns the response; an agent error-status or no response throws SnmpException.</summary>
        public Pdu Invoke(Pdu pdu, CTarget target)
        {
            SnmpReply reply;
            try
            {
                reply = SnmpEngine.Request(target.Address.EndPoint, (int)target.Version, pdu.Type == PduType.SetRequest ? target.WriteCommunity : target.ReadCommunity, (int)pdu.Type,
                    pdu.Vbs.Select(vb => new KeyValuePair<string, BerValue>(vb.Oid.ToString(), vb.Value)).ToList(), target.Timeout, target.Retries);
            }
            catch (TimeoutException ex)
            {
                throw new SnmpException(ex.Message, -5, 0);
            }
            if (reply.ErrorStatus != 0)
                throw new SnmpException(reply.ErrorText, reply.ErrorStatus, reply.ErrorIndex);
            return new Pdu(pdu.Type, reply.Vbs.Select(vb => new Vb(new Oid(vb.Key), SnmpSyntax.From(vb.Value))).ToArray());
        }

        public void Dispose() { }
    }
}
