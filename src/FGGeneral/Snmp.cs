using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FGGeneral
{
    /// <summary>
    /// The result of one SNMP, ping or monitor request.
    /// </summary>
    [DataContract]
    public class SNMP_Data
    {
        [DataMember] public string OID { get; set; }
        [DataMember] public object Value { get; set; }
        [DataMember] public string DataType { get; set; }
        [DataMember] public bool Status { get; set; }
        [DataMember] public string StatusText { get; set; }
        [DataMember] public int ResponseTime { get; set; }
        [DataMember] public bool MonitorStatus { get; set; }
        [DataMember] public int DataLoss { get; set; }
    }

    /// <summary>
    /// An OID to get or set, with the type and value to send.
    /// </summary>
    [DataContract]
    public class SNMP_Data_Value
    {
        [DataMember] public string OID { get; set; }
        [DataMember] public SNMP_DataType Datatype { get; set; }
        [DataMember] public object Value { get; set; }

        /// <summary>
        /// No parameterless constructor is declared. DataContractSerializer does not run
        /// constructors when reading, so deserialized objects still get their members set.
        /// </summary>
        public SNMP_Data_Value(string OID, SNMP_DataType Datatype, object Value)
        {
            this.OID = OID;
            this.Datatype = Datatype;
            this.Value = Value;
        }
    }

    /// <summary>
    /// One variable of a walk or get; also written to the SNMPWalk_ files (XmlSerializer).
    /// </summary>
    [DataContract]
    public class SNMP_Walk_Data
    {
        [DataMember] public string OID { get; set; }
        [DataMember] public string DataType { get; set; }
        /// <summary>
        /// As an object member, Value is written only for types the serializer can name; an unknown
        /// type makes writing throw.
        /// </summary>
        [DataMember] public object Value { get; set; }
        /// <summary>
        /// Written as base64 text in XML.
        /// </summary>
        [DataMember] public byte[] Raw { get; set; }
    }

    /// <summary>
    /// A named list of walk rows; it adds no members, so it serializes as a plain collection of its
    /// items.
    /// </summary>
    public class SNMPWalkCollection : List<SNMP_Walk_Data>
    {
    }

    /// <summary>
    /// The encoding of a value to send; names that stand for the same encoding share a value.
    /// </summary>
    public enum SNMP_DataType
    {
        /// <summary>
        /// Aliases share a number, so a switch can list only one name per value, and ToString may
        /// return any alias of it.
        /// </summary>
        asn_int = 0,
        dtInt = 0,
        asn_str = 1,
        dtStr = 1,
        /// <summary>
        /// Three names map to 2; once stored, the value cannot show which name the caller used.
        /// </summary>
        asn_ticks = 2,
        dtUint = 2,
        Counter32 = 2,
        asn_ip = 3,
        dtOID = 3,
        asn_ipaddress = 4,
        sNMPNull = 5
    }

    public enum SNMPWalkMethod
    {
        Default,
        Subtree
    }

    public class SNMP_IPSLAData
    {
        public bool Status { get; set; }
        public string StatusText { get; set; }
        public int IPSLAIndex { get; set; }
    }

    /// <summary>
    /// An IP SLA (rttMon) monitor row; the members carry the MIB column names.
    /// </summary>
    public class SNMP_rttMonitor
    {
        public int rttMonCtrlAdminIndex { get; set; }
        public string rttMonCtrlAdminTag { get; set; }
        public int rttMonCtrlAdminRttType { get; set; }
        public int rttMonCtrlAdminFrequency { get; set; }
        /// <summary>
        /// A C# enum property holds any int, so a protocol number outside the three listed passes
        /// through unchanged.
        /// </summary>
        public IPSLA_RTT_Monitor_Protocols rttMonEchoAdminProtocol { get; set; }
        public string rttMonEchoAdminTartgetAddress { get; set; }
        public string rttMonEchoAdminTartgetAddressString { get; set; }
        public string rttMonEchoAdminSourceAddress { get; set; }
        public int rttMonEchoAdminPktDataRequestSize { get; set; }
        public int rttMonEchoAdminTargetPort { get; set; }
        public int rttMonEchoAdminControlEnable { get; set; }
        public long rttMonScheduleAdminRttStartTime { get; set; }
        public int rttMonScheduleAdminRttLife { get; set; }
    }

    /// <summary>
    /// rttMonEchoAdminProtocol values.
    /// </summary>
    public enum IPSLA_RTT_Monitor_Protocols
    {
        /// <summary>
        /// The numbers carry the meaning, not the names, so they must not be renumbered.
        /// </summary>
        ipIcmpEcho = 2,
        udpEcho = 3,
        udpJitter = 27
    }

    /// <summary>
    /// Marks a VB module, so VB callers reach its members without the class name.
    /// </summary>
    [global::Microsoft.VisualBasic.CompilerServices.StandardModule]
    public sealed class Modul_SNMP
    {
        /// <summary>
        /// Timeout in milliseconds and retries for the SNMP_Info readers that build their own target.
        /// </summary>
        public static int _GlobalTimeout = 5000;
        /// <summary>
        /// Static and writable, so a change affects every later reader in the process.
        /// </summary>
        public static int _GlobalRetries = 2;
    }

    [global::Microsoft.VisualBasic.CompilerServices.StandardModule]
    public sealed class Modul_Utils
    {
    }
}
