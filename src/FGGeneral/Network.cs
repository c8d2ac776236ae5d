using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FGGeneral
{
    /// <summary>
    /// DataContractSerializer matches members by name, so renaming a property breaks exchange with
    /// peers that hold the old contract.
    /// </summary>
    [DataContract]
    public class PingReplyStatus
    {
        [DataMember] public bool Status { get; set; }
        [DataMember] public string StatusText { get; set; }
        [DataMember] public string IPAddress { get; set; }
        [DataMember] public string MacAddress { get; set; }
        [DataMember] public long RTT { get; set; }
        [DataMember] public int TTL { get; set; }
        [DataMember] public byte[] Buffer { get; set; }
    }

    /// <summary>
    /// Serialized by member name, so renaming a member breaks data already written; reordering the
    /// members does not.
    /// </summary>
    public enum DeviceCredentialType
    {
        SNMP,
        LDAP,
        LDAPS
    }

    /// <summary>
    /// What the agent needs to reach a device: SNMP communities or an LDAP account, and the port.
    /// </summary>
    [DataContract]
    public class DeviceCredential
    {
        [DataMember] public DeviceCredentialType CredentialType { get; set; }
        [DataMember] public int ProtocolVersion { get; set; }
        [DataMember] public int Port { get; set; }
        [DataMember] public string CommunityRead { get; set; }
        [DataMember] public string CommunityWrite { get; set; }
        [DataMember] public string Username { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public string Domain { get; set; }
    }

    [DataContract]
    public class LDAPResults
    {
        [DataMember] public bool Status { get; set; }
        [DataMember] public string StatusText { get; set; }
        [DataMember] public int ResponseTime { get; set; }
        [DataMember] public List<LDAPResult> Results { get; set; }
    }

    [DataContract]
    public class LDAPResult
    {
        [DataMember] public string Path { get; set; }
        [DataMember] public List<LDAPProperty> LDAPProperties { get; set; }
    }

    [DataContract]
    public class LDAPProperty
    {
        [DataMember] public string PropertyName { get; set; }
        [DataMember] public List<LDAPPropertyValue> Values { get; set; }
    }

    [DataContract]
    public class LDAPPropertyValue
    {
        [DataMember] public string PropertyType { get; set; }
        /// <summary>
        /// Primitive values serialize directly. Any other runtime type must be a known type of the
        /// serializer, or serializing throws.
        /// </summary>
        [DataMember] public object Value { get; set; }
    }
}
