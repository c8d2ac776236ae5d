using System;
using System.Collections.Generic;
using System.ServiceModel;
using FGGeneral;

namespace NSWCF3.Evtelin.Agent.Contracts
{
    /// <summary>
    /// The management server's service, called by the agent over a net.tcp duplex channel.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ICallBackEvtelinNetworkAgent))]
    public interface IEvtelinNetworkAgent
    {
        /// <summary>
        /// SessionMode.Required is needed because of the callback contract. A duplex channel keeps
        /// one session per agent, and WCF refuses to open a host on a binding without sessions.
        /// Operation and parameter names become message actions and element names, so renaming one
        /// breaks peers built with the old name.
        /// </summary>
        [OperationContract]
        bool NetworkAgentLogon(string NetworkAgentID, string UniqueID);

        /// <summary>
        /// This is not one-way. The agent waits for the reply even though nothing is returned, and
        /// a failure on the server comes back to it as a fault.
        /// </summary>
        [OperationContract]
        void NetworkAgentConnectFirstTime(string FQDN, string IPAddress, string UniqueID);

        [OperationContract]
        DateTime NetworkAgentGetServerTime();

        /// <summary>
        /// This is request-reply like the others, so each syslog packet holds the agent's call
        /// until the server answers.
        /// </summary>
        [OperationContract]
        void NetworkAgentSendSyslog(string NetworkAgentID, SyslogPacket SyslogData);
    }

    /// <summary>
    /// The requests the management server sends back to the agent.
    /// </summary>
    [ServiceContract]
    public interface ICallBackEvtelinNetworkAgent
    {
        /// <summary>
        /// The server calls these on the channel the agent opened. None is one-way, so each holds
        /// the server until the agent answers or the binding's send timeout runs out.
        /// </summary>
        [OperationContract] string NetworkAgentGetNetworkAgentVersion();
        [OperationContract] List<string> NetworkAgentgetDotNetVersions();
        [OperationContract] NetworkAgentConfigurationClass NetworkAgentGetNetworkAgentConfiguration();
        [OperationContract] bool NetworkAgentSetNetworkAgentID(string NetworkAgentID);
        /// <summary>
        /// This is request-reply as well, so the server waits for an answer to the disconnect
        /// request.
        /// </summary>
        [OperationContract] void NetworkAgentDisconnect();
        [OperationContract] SNMP_Data NetworkAgentSNMPget(string IPAddress, string OID, DeviceCredential Cred, int Timeout);
        [OperationContract] List<SNMP_Walk_Data> NetworkAgentSNMPgetArray(string IPAddress, List<SNMP_Data_Value> SNMPValues, DeviceCredential Cred, int Timeout);
        [OperationContract] List<SNMP_Walk_Data> NetworkAgentSNMPgetnextArray(string IPAddress, List<SNMP_Data_Value> SNMPValues, DeviceCredential Cred, int Timeout);
        [OperationContract] List<SNMP_Walk_Data> NetworkAgentSNMPWalk(string IPAddress, string OID, DeviceCredential Cred, int Timeout, SNMPWalkMethod Method);
        [OperationContract] SNMP_Data NetworkAgentSNMPset(string IPAddress, List<SNMP_Data_Value> SNMPValues, DeviceCredential Cred, int Timeout);
        [OperationContract] SNMP_Data NetworkAgentAvailabilityPing(string IPAddress, int Timeout, int Retries);
        [OperationContract] PingReplyStatus NetworkAgentPingWithOptions(string IPAddress, int Timeout, int TTL, bool DontFragment, int MTUSize);
        [OperationContract] PingReplyStatus NetworkAgentPing(string IPAddress, int Timeout);
        [OperationContract] PingReplyStatus NetworkAgentPingArp(string IPAddress);
        [OperationContract] string NetworkAgentGetDNSName(string IPAddress);
        [OperationContract] string NetworkAgentGetIPaddressFromDNS(string DNSName);
        [OperationContract] LDAPResults NetworkAgentLdapQuery(string Hostname, int Timeout, DeviceCredential Cred, string Query, string BaseDN, List<string> PropertiesToLoad);
        [OperationContract] List<SyslogBindingInfo> NetworkAgentGetSyslogServerBindingsAsList();
        [OperationContract] bool NetworkAgentAddSyslogServerBinding(SyslogBinding Binding);
        [OperationContract] bool NetworkAgentRemoveSyslogServerBinding(string BindingUUID);
        [OperationContract] bool NetworkAgentStopSyslogServerBinding(string SyslogUUID);
        [OperationContract] bool NetworkAgentStartSyslogServerBinding(string SyslogUUID);
        [OperationContract] List<SyslogLogConfiguration> NetworkAgentGetSyslogLogConfigurationsAsList();
        [OperationContract] bool NetworkAgentAddSyslogLogConfiguration(SyslogLogConfiguration Logconf);
        [OperationContract] bool NetworkAgentRemoveSyslogLogConfiguration(SyslogLogConfiguration Logconf);
    }
}
