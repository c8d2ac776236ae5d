// Stand-in for Lextm.SharpSnmpLib (SNMP client library, no registry here serves it): only the members
// that src/GartaDor/CallBackEvtelinNetworkAgent.cs calls, speaking SNMP v1/v2c through SnmpEngine.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using SnmpStandIn;

namespace Lextm.SharpSnmpLib
{
    public enum VersionCode { V1 = 0, V2 = 1, V3 = 3 }

    // Values are the BER tags of the types.
    public enum SnmpType { Integer32 = 2, OctetString = 4, ObjectIdentifier = 6, IPAddress = 0x40, Counter32 = 0x41, Gauge32 = 0x42, TimeTicks = 0x43, NetAddress = 0x45, Counter64 = 0x46, NoSuchObject = 0x80, NoSuchInstance = 0x81, EndOfMibView = 0x82, Unknown = 0xFFFF }

    public interface ISnmpData
    {
        SnmpType TypeCode { get; }
        byte[] ToBytes();
    }

    /// <summary>Any SNMP value; the types the agent code names have their own classes below.</summary>
    public class SnmpData : BerValue, ISnmpData
    {
        internal SnmpData(int tag, byte[] content) : base(tag, content) { }

        public SnmpType TypeCode
        {
            get { return (SnmpType)Tag; }
        }

        internal static ISnmpData From(BerValue v)
        {
            switch (v.Tag)
            {
                case 4: return new OctetString(v.Content);
                case 6: return new ObjectIdentifier(Ber.OidString(v.Content));
                case 0x43: return new TimeTicks(v.Content);
                // Other types come back here as plain SnmpData, not as the typed classes
                // SharpSnmpLib returns (Integer32, Counter32, Gauge32, Null and the exception
                // values).
                default: return new SnmpData(v.Tag, v.Content);
            }
        }
    }

    public class OctetString : SnmpData
    {
        public OctetString(string s) : base(4, Encoding.UTF8.GetBytes(s ?? "")) { }
        internal OctetString(byte[] raw) : base(4, raw) { }

        public byte[] GetRaw()
        {
            return Content;
        }
    }

    public class ObjectIdentifier : SnmpData
    {
        public ObjectIdentifier(string oid) : base(6, Ber.Oid(oid)) { }
    }

    public class TimeTicks : SnmpData
    {
        internal TimeTicks(byte[] content) : base(0x43, content) { }

        public uint ToUInt32()
        {
            return (uint)Number;
        }
    }

    public class Variable
    {
        public Variable(ObjectIdentifier id) : this(id, null) { }

        internal Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id;
            Data = data;
        }

        public ObjectIdentifier Id { get; private set; }
        public ISnmpData Data { get; private set; }
    }
}

namespace Lextm.SharpSnmpLib.Messaging
{
    public enum WalkMode { Default, WithinSubtree }

    public static class Messenger
    {
        /// <summary>One Get (no retries); an agent error-status or no answer within timeout ms throws.</summary>
        public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
        {
            return Send(version, endpoint, community, 0xA0, variables.Select(v => v.Id.ToString()), timeout, 0).Vbs.Select(ToVariable).ToList();
        }

        /// <summary>GetNext walk; Default goes to the end of the agent's view, WithinSubtree stops at the first OID outside table.</summary>
        public static int Walk(VersionCode version, IPEndPoint endpoint, OctetString community, ObjectIdentifier table, IList<Variable> list, int timeout, WalkMode mode)
        {
            return BulkWalk(version, endpoint, community, table, list, timeout, 0, mode, null, null);
        }

        /// <summary>As Walk with GetBulk requests of maxRepetitions (0 = GetNext); privacy and report are for version 3 only.</summary>
        public static int BulkWalk(VersionCode version, IPEndPoint endpoint, OctetString community, ObjectIdentifier table, IList<Variable> list, int timeout, int maxRepetitions, WalkMode mode, object privacy, object report)
        {
            string root = table.ToString(), next = root;
            int count = 0;
            while (true)
            {
                // privacy and report are ignored here.
                var reply = Send(version, endpoint, community, maxRepetitions > 0 ? 0xA5 : 0xA1, new[] { next }, timeout, maxRepetitions);
                if (reply == null)
                    return count;
                foreach (var vb in reply.Vbs)
                {
                    if (vb.Value.Tag == 0x82 || mode == WalkMode.WithinSubtree && !Ber.InTree(vb.Key, root))
                        return count;
                    list.Add(ToVariable(vb));
                    count++;
                    next = vb.Key;
                }
            }
        }

        // Returns null for a version 1 noSuchName on GetNext (the end of the agent's view).
        static SnmpReply Send(VersionCode version, IPEndPoint endpoint, OctetString community, int pduTag, IEnumerable<string> oids, int timeout, int maxRepetitions)
        {
            var reply = SnmpEngine.Request(endpoint, (int)version, community.ToString(), pduTag, oids.Select(o => new KeyValuePair<string, BerValue>(o, null)), timeout, 0, 0, maxRepetitions);
            if (reply.ErrorStatus == 2 && pduTag == 0xA1 && version == VersionCode.V1)
                return null;
            if (reply.ErrorStatus != 0)
                throw new InvalidOperationException(reply.ErrorText);
            return reply;
        }

        static Variable ToVariable(KeyValuePair<string, BerValue> vb)
        {
            return new Variable(new ObjectIdentifier(vb.Key), SnmpData.From(vb.Value));
        }
    }
}
