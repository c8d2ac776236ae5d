using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FGGeneral
{
    /// <summary>
    /// The agent's settings, kept in networkagent.conf (XmlSerializer) and sent to the management
    /// server on request (DataContractSerializer).
    /// </summary>
    [DataContract]
    public class NetworkAgentConfigurationClass
    {
        /// <summary>
        /// DataMember without a Name puts the property name on the wire, and DataContract without a
        /// Namespace takes one from the CLR namespace, so renaming a member or moving a class
        /// changes what the management server receives.
        /// </summary>
        [DataMember] public string ManagementServer { get; set; }
        [DataMember] public int Port { get; set; }
        [DataMember] public int ReconnectTime { get; set; }
        [DataMember] public int ConnectionTimeout { get; set; }
        [DataMember] public string AgentIP { get; set; }
        [DataMember] public string AgentMacAddress { get; set; }
        [DataMember] public string NetworkAgentID { get; set; }
        [DataMember] public bool EnableSyslogServer { get; set; }
        [DataMember] public string LogPath { get; set; }
        /// <summary>
        /// The initialisers give objects built with new an empty list. DataContractSerializer does
        /// not run constructors or initialisers, so a list absent from a received message stays
        /// null.
        /// </summary>
        [DataMember] public List<SyslogBinding> SyslogServerBinding { get; set; } = new List<SyslogBinding>();
        [DataMember] public List<SyslogLogConfiguration> LogConfigurations { get; set; } = new List<SyslogLogConfiguration>();
        [DataMember] public List<string> AllowedIP { get; set; } = new List<string>();
    }

    /// <summary>
    /// An address and UDP port the syslog server listens on.
    /// </summary>
    [DataContract]
    public class SyslogBinding
    {
        [DataMember] public string IPBinding { get; set; }
        [DataMember] public int PortBinding { get; set; }
    }

    /// <summary>
    /// A running syslog listener as reported to the management server.
    /// </summary>
    [DataContract]
    public class SyslogBindingInfo
    {
        [DataMember] public string UUID { get; set; }
        [DataMember] public string IPBinding { get; set; }
        [DataMember] public int PortBinding { get; set; }
        [DataMember] public bool State { get; set; }
    }

    /// <summary>
    /// What is done with the messages of one sending device; IPAddress 0.0.0.0 serves every device
    /// without a configuration of its own.
    /// </summary>
    [DataContract]
    public class SyslogLogConfiguration
    {
        [DataMember] public string IPAddress { get; set; }
        [DataMember] public List<string> Filter { get; set; } = new List<string>();
        [DataMember] public bool LogToFile { get; set; }
        [DataMember] public bool RelayToServer { get; set; }
    }
}
