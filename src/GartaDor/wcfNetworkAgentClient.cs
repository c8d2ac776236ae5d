/*
 * Keeps a single duplex net.tcp WCF connection from the agent to the management server in static
 * fields. connectToServer aborts any previous factory, then rebuilds the endpoint, binding and
 * callback context and opens a channel. It either logs on with the stored NetworkAgentID or, when
 * there is none, announces the agent for first-time registration. AgentConnected is set by a
 * successful logon and cleared by the Closed and Faulted channel events; Startup.SyslogReceived
 * checks it before calling NetworkAgentSendSyslog. CloseAgentConnection closes the factory and
 * clears the same fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using NSWCF3.Evtelin.Agent.Contracts;
using NSWCF3.Evtelin.Agent.Data;
using FGGeneral;
using System.Diagnostics;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;
namespace GartaDor
{
    static class wcfNetworkAgentClient
    {
        /// <summary>
        /// True only after NetworkAgentLogon returned true; Closed and Faulted events on the
        /// factory or channel reset it.
        /// </summary>
        public static bool AgentConnected = false;
        public static EndpointAddress epAddress;
        public static ICallBackEvtelinNetworkAgent callback;
        public static DuplexChannelFactory<IEvtelinNetworkAgent> factory;
        public static IEvtelinNetworkAgent nsClient;
        public static InstanceContext context;
        /// <summary>
        /// One binding object is shared by every connect attempt, and its settings are overwritten
        /// each time connectToServer runs.
        /// </summary>
        public static NetTcpBinding newBinding = new NetTcpBinding();
        /// <summary>
        /// Set after a first-time connect, when the agent has no NetworkAgentID yet.
        /// </summary>
        public static bool WaitingForDeviceID;

        public static bool connectToServer(string Server, string ServerPort)
        {
            try
            {
                // Any previous factory is aborted rather than closed, whether or not it faulted,
                // so a reconnect never waits on the old connection.
                if (!Information.IsNothing(factory))
                {
                    if (factory.State == CommunicationState.Faulted)
                        factory.Abort();
                    else
                    {
                        factory.Abort();
                    }
                }
                epAddress = null;
                factory = null;
                nsClient = null;
                context = null;

                // The server name is stored in the configuration before connecting, so it is kept
                // even if the connection then fails.
                mddefaults.AgentConfiguration.ManagementServer = Server;

                epAddress = new EndpointAddress("net.tcp://" + Server + ":" + ServerPort + "/NetworkAgentService");
                context = new InstanceContext(new CallBackEvtelinNetworkAgent());
                {
                    // Mono's NetTcpBinding has no reliable sessions (ReliableSession is null there).
                    if (newBinding.ReliableSession != null)
                    {
                        newBinding.ReliableSession.Enabled = true;
                        newBinding.ReliableSession.Ordered = true;
                        newBinding.ReliableSession.InactivityTimeout = new TimeSpan(0, 10, 0);
                    }
                    newBinding.MaxBufferPoolSize = int.MaxValue;
                    newBinding.MaxReceivedMessageSize = int.MaxValue;
                    newBinding.MaxBufferSize = int.MaxValue;
                    // All four timeouts use ConnectionTimeout as seconds, so the default of 120
                    // gives two minutes each.
                    newBinding.OpenTimeout = new TimeSpan(0, 0, 0, mddefaults.AgentConfiguration.ConnectionTimeout, 0);
                    newBinding.SendTimeout = new TimeSpan(0, 0, 0, mddefaults.AgentConfiguration.ConnectionTimeout, 0);
                    newBinding.ReceiveTimeout = new TimeSpan(0, 0, 0, mddefaults.AgentConfiguration.ConnectionTimeout, 0);
                    newBinding.CloseTimeout = new TimeSpan(0, 0, 0, mddefaults.AgentConfiguration.ConnectionTimeout, 0);
                    newBinding.Security.Mode = SecurityMode.None;
                    newBinding.TransferMode = TransferMode.Buffered;
                }
                factory = new DuplexChannelFactory<IEvtelinNetworkAgent>(context, newBinding, epAddress);
                // Under Mono a callback behaviour on the client endpoint makes CreateChannel throw
                // NotImplementedException, so it is added only on .NET Framework.
                if (Type.GetType("Mono.Runtime") == null)
                {
                    CallbackBehaviorAttribute cba = new CallbackBehaviorAttribute();
                    cba.ConcurrencyMode = ConcurrencyMode.Multiple;
                    cba.UseSynchronizationContext = true;
                    // Removing any existing callback behaviour first keeps the endpoint from
                    // holding two of them.
                    factory.Endpoint.EndpointBehaviors.Remove(typeof(CallbackBehaviorAttribute));
                    factory.Endpoint.EndpointBehaviors.Add(cba);
                }
                factory.Faulted += new EventHandler(ClientChannelFaulted);
                factory.Closed += new EventHandler(ClientChannelClosed);
                factory.Opened += new EventHandler(ClientChannelOpened);
                factory.Closing += new EventHandler(ClientChannelClosing);
                factory.Opening += new EventHandler(ClientChannelOpening);

                // The channel gets its own Faulted, Closing and Closed handlers in addition to the
                // factory's, so either object failing clears AgentConnected.
                nsClient = factory.CreateChannel();
                {
                    ((ICommunicationObject)nsClient).Faulted += new EventHandler(ClientChannelFaulted);
                    ((ICommunicationObject)nsClient).Closing += new EventHandler(ClientChannelClosing);
                    ((ICommunicationObject)nsClient).Closed += new EventHandler(ClientChannelClosed);
                    if (!string.IsNullOrEmpty(mddefaults.AgentConfiguration.NetworkAgentID))
                    {
                        // Logon sends the stored agent ID together with the machine identifier
                        // from getUniqueID.
                        if (nsClient.NetworkAgentLogon(mddefaults.AgentConfiguration.NetworkAgentID, getUniqueID()) == true)
                        {
                            Debug.WriteLine(DateTime.Now.ToString() + " Connected to server " + mddefaults.AgentConfiguration.ManagementServer);
                            AgentConnected = true;
                        }
                    }
                    else
                    {
                        // Without an ID the agent registers with its FQDN, configured IP and
                        // unique ID, and AgentConnected stays false here.
                        nsClient.NetworkAgentConnectFirstTime(GetLocalFQDN(), mddefaults.AgentConfiguration.AgentIP, getUniqueID());
                        WaitingForDeviceID = true;
                        Debug.WriteLine(DateTime.Now.ToString() + " Connected to server AgentConnect First Time" + mddefaults.AgentConfiguration.ManagementServer);
                    }
                }

                return true;
            }
            catch (EndpointNotFoundException ex)
            {
                // Only this branch resets AgentConnected; the other failures leave it as it was.
                Debug.WriteLine(DateTime.Now.ToString() + " Error when connecting to server : Endpoint Failed " + ex.Message);
                AgentConnected = false;
                return false;
            }
            catch (FaultException ex)
            {
                Debug.WriteLine(DateTime.Now.ToString() + " Error when connecting to server : Fault " + ex.Message);
                return false;
            }
            catch (CommunicationException ex)
            {
                Debug.WriteLine(DateTime.Now.ToString() + " Error when connecting to server : Comm Failed " + ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(DateTime.Now.ToString() + " Error when connecting to server " + ex.Message);
                return false;
            }
        }




        /// <summary>
        /// Forwards one packet when an agent ID is present. Any exception, including a null
        /// nsClient after CloseAgentConnection, is swallowed and the packet is dropped.
        /// </summary>
        public static void NetworkAgentSendSyslog(string NetworkAgentID, SyslogPacket SyslogData)
        {
            try
            {
                if (!string.IsNullOrEmpty(NetworkAgentID))
                    nsClient.NetworkAgentSendSyslog(NetworkAgentID, SyslogData);
            }
            catch (Exception ex)
            {

            }
        }

       

        /// <summary>
        /// Builds "&lt;computer SID&gt;-&lt;machine name&gt;"; returns null if reading the SID
        /// throws.
        /// </summary>
        public static string getUniqueID()
        {

            try
            {
                var CompSID = WindowsRelated.getComputerSID();
                var DeviceName = Environment.MachineName;
                return CompSID + "-" + DeviceName;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        /// <summary>
        /// Appends the DNS domain unless the host name already contains it. For example, host "pc1"
        /// and domain "corp.local" give "pc1.corp.local". An empty domain is contained in any
        /// string, so the bare host name is returned. Errors give an empty string.
        /// </summary>
        public static string GetLocalFQDN()
        {
            try
            {
                var DomainName = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
                var HostName = System.Net.Dns.GetHostName();

                if (!HostName.Contains(DomainName))
                    return HostName + "." + DomainName;
                else
                    return HostName;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Closes the factory gracefully, unlike the abort in connectToServer. The fields are
        /// cleared only when Close does not throw; the Closed event resets AgentConnected.
        /// </summary>
        public static void CloseAgentConnection()
        {
            try
            {
                if (!Information.IsNothing(factory))
                {
                    {
                        factory.Close();
                    }
                    epAddress = null;
                    factory = null;
                    nsClient = null;
                    context = null;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("");
            }
        }
        #region WCFEvents
        /// <summary>
        /// The Opening, Opened and Closing handlers only write trace output; only the Closed and
        /// Faulted handlers change state.
        /// </summary>
        private static void ClientChannelOpening(object sender, EventArgs e)
        {
            Debug.WriteLine(DateTime.Now.ToString() + " WCF NetworkAgent ClientChannelOpening ");
        }
        private static void ClientChannelOpened(object sender, EventArgs e)
        {
            Debug.WriteLine(DateTime.Now.ToString() + " WCF NetworkAgent ClientChannelOpened ");
        }
        private static void ClientChannelClosed(object sender, EventArgs e)
        {
            Debug.WriteLine(DateTime.Now.ToString() + " WCF NetworkAgent ClientChannelClosed ");
            AgentConnected = false;
        }
        private static void ClientChannelClosing(object sender, EventArgs e)
        {
            Debug.WriteLine(DateTime.Now.ToString() + " WCF NetworkAgent ClientChannelClosing ");
        }
        private static void ClientChannelFaulted(object sender, EventArgs e)
        {
            Debug.WriteLine(DateTime.Now.ToString() + " WCF NetworkAgent ClientChannelFaulted " + e.ToString());
            AgentConnected = false;
        }
        #endregion
    }
}
