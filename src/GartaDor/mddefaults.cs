using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ServiceModel;
using FGGeneral;
using System.DirectoryServices.Protocols;
using System.DirectoryServices;
using System.ServiceModel.Description;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics;
using NSWCF3;
using NSSnmpInfo;
using System.Threading;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ComponentModel.Design;

namespace GartaDor
{
    public class MacClass
    {
        public MacClass()
        {
        }
    }
    /// <summary>
    /// All members are static, so the fields below are process-wide state shared by the timer
    /// callback, the WCF client and whatever starts the agent.
    /// </summary>
    [global::Microsoft.VisualBasic.CompilerServices.StandardModule]
    sealed class mddefaults
    {
        public static void StartAgentServices()
        {
        }



        /// <summary>
        /// Created with no source or log name. initDebugEventlog has to run first, because writing
        /// an entry while Source is empty throws.
        /// </summary>
        public static EventLog DebugEventlog = new EventLog();



        /// <summary>
        /// Creates the event log for debug info.
        /// </summary>
        public static void initDebugEventlog()
        {
            try
            {
                // Checking and creating an event source needs admin rights. If that fails, the
                // error is only written to debug output and the log stays without a source.
                if (!EventLog.SourceExists("GartaDor"))
                    EventLog.CreateEventSource("GartaDor", "Application");
                // Source and Log are set whether the source was just created or already existed.
                DebugEventlog.Source = "GartaDor";
                DebugEventlog.Log = "Application";
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error in initDebugEventLog " + ex.Message);
            }
        }

        #region "properties"

        public static bool isRunning;
        /// <summary>
        /// Reconnect period in milliseconds. It is derived from AgentConfiguration.ReconnectTime
        /// and reused each time StartReconnect re-arms the timer.
        /// </summary>
        public static int reconnectTimerInterval;
        /// <summary>
        /// Created by InitReconnectTimer. StartReconnect calls Change on it, so it must exist
        /// before StartReconnect first runs.
        /// </summary>
        public static System.Threading.Timer reconnectTimer;


        /// <summary>
        /// Must be assigned before InitReconnectTimer or StartReconnect runs, since both read it
        /// without a null check. StartReconnect and connectToServer write Port and ManagementServer
        /// back into it.
        /// </summary>
        public static NetworkAgentConfigurationClass AgentConfiguration;

        public static string LocalMacAddress;
        public static string LocalIP;


        #endregion


        #region "Management Server Communication"
        /// <summary>
        /// Creates the reconnect timer to Mangement Server
        /// </summary>
        public static void InitReconnectTimer()
        {
            // If the configuration is null or ReconnectTime is out of range, the error is only
            // logged and no timer is created, so later Change calls in StartReconnect would fail.
            try
            {
                // we'll check the connection all the time

                reconnectTimerInterval = (int)System.Math.Round(new TimeSpan(0, 0, AgentConfiguration.ReconnectTime).TotalMilliseconds);

                // The first check fires 10 seconds after start and then repeats every
                // ReconnectTime seconds, e.g. 30 gives 30000 ms. With an interval of 0 the timer
                // fires only once until StartReconnect re-arms it.
                reconnectTimer = new System.Threading.Timer(StartReconnect, null, 10000, reconnectTimerInterval);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error in InitServicetimer " + ex.Message);
            }



        }

        /// <summary>
        /// Starts the reconnect loop to Management Server
        /// </summary>
        public static void StartReconnect(object State)
        {
            // Runs on a thread-pool thread for every timer tick. Only the disconnected branch
            // stops the timer while it works. In the connected branch the timer keeps its period,
            // so a keep-alive call slower than the period can overlap the next tick.
            try
            {
                Debug.WriteLine(System.DateTime.Now.ToString() + " StartReconnect Called");

                // A port of zero or less falls back to 3898, and that value is written back into
                // the configuration.
                if (AgentConfiguration.Port <= 0)
                    AgentConfiguration.Port = 3898;

                // check if already connected
                if (wcfNetworkAgentClient.AgentConnected == false)
                {
                    Debug.WriteLine(System.DateTime.Now.ToString() + " Trying Reconnect to server : " + AgentConfiguration.ManagementServer);
                    // change timer so that no new callback will be called while creating the connection
                    reconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    //if no mangementserver is configured, try to resolve it from the domain

                    if (string.IsNullOrWhiteSpace(AgentConfiguration.ManagementServer))
                    {
                        // DomainName is empty on a machine that is not in a domain, which takes
                        // the else branch below.
                        var properties = IPGlobalProperties.GetIPGlobalProperties();
                        if (!string.IsNullOrEmpty(properties.DomainName))
                        {
                            // try to resolve ip
                            string dnsaddress = NetworkFunctions.GetIPaddressFromDNS("EVTELIN-NETWORKAGENT." + properties.DomainName);
                            // A single space is stored when the lookup fails; it counts as no
                            // server, so the next attempt looks the name up again.
                            if (string.IsNullOrEmpty(dnsaddress))
                                AgentConfiguration.ManagementServer = " ";
                            else
                            {
                                // The server is stored by its DNS name, not the resolved address,
                                // so later connects resolve the name again.
                                AgentConfiguration.ManagementServer = "EVTELIN-NETWORKAGENT." + properties.DomainName;
                            }
                        }
                        else
                        {
                            AgentConfiguration.ManagementServer = " ";
                        }
                    }

                    // A true result means the channel was built and the logon or first-time call
                    // returned without an exception. It does not depend on what the logon call
                    // returned.
                    if (wcfNetworkAgentClient.connectToServer(AgentConfiguration.ManagementServer, AgentConfiguration.Port.ToString()) == false)
                    {
                        wcfNetworkAgentClient.AgentConnected = false;
                        // set callback for later
                        reconnectTimer.Change(10000, reconnectTimerInterval);
                    }
                    else
                    {
                        // A successful connect with no client object still counts as disconnected,
                        // and the next attempt comes on the timer.
                        if ((wcfNetworkAgentClient.nsClient == null))
                        {
                            wcfNetworkAgentClient.AgentConnected = false;
                            // set callback for later
                            reconnectTimer.Change(10000, reconnectTimerInterval);
                            return;
                        }

                        wcfNetworkAgentClient.AgentConnected = true;
                        // set callback for later health check
                        reconnectTimer.Change(10000, reconnectTimerInterval);
                    }

                }
                else
                {
                    // When connected but no agent ID has been assigned yet, a server-time call
                    // serves as a keep-alive.
                    if (string.IsNullOrEmpty(AgentConfiguration.NetworkAgentID))
                        wcfNetworkAgentClient.nsClient.NetworkAgentGetServerTime();
                    else
                    {
                        // With an ID present and a device ID still awaited, the connection is
                        // dropped and marked disconnected, so the next tick reconnects from
                        // scratch.
                        if ((wcfNetworkAgentClient.WaitingForDeviceID))
                        {
                            // clear connection....
                            wcfNetworkAgentClient.CloseAgentConnection();
                            wcfNetworkAgentClient.WaitingForDeviceID = false;
                            wcfNetworkAgentClient.AgentConnected = false;
                        }
                        // Mono has no reliable sessions, whose keep-alives fault the channel when
                        // the server goes away, so the server time is asked there as well.
                        else if (wcfNetworkAgentClient.newBinding.ReliableSession == null)
                            wcfNetworkAgentClient.nsClient.NetworkAgentGetServerTime();
                    }

                }

            }
            catch (EndpointNotFoundException ex)
            {
                // EndpointNotFoundException and FaultException derive from CommunicationException,
                // so these catches must stay in this order. Every catch only logs and marks the
                // agent disconnected.
                Debug.WriteLine(System.DateTime.Now.ToString() + " Error in StartReconnect " + ex.Message);
                wcfNetworkAgentClient.AgentConnected = false;
            }
            catch (FaultException ex)
            {
                Debug.WriteLine(System.DateTime.Now.ToString() + " Error in StartReconnect : Fault " + ex.Message);
                wcfNetworkAgentClient.AgentConnected = false;
            }
            catch (CommunicationException ex)
            {
                Debug.WriteLine(System.DateTime.Now.ToString() + " Error in StartReconnect " + ex.Message);
                wcfNetworkAgentClient.AgentConnected = false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(System.DateTime.Now.ToString() + " Error in StartReconnect " + ex.Message);
                // Under Mono a lost server shows here (a timeout or an IOException), not as a fault.
                wcfNetworkAgentClient.AgentConnected = false;
            }
        }

        #endregion "Management Server Communication"


        #region "Local Network Discovery"


        /// <summary>
        /// Gets the Default Network Interface
        /// </summary>
        public static NetworkInterface GetDefaultNetworkInterface()
        {
            // Returns the first interface, in the order the system lists them, that is up and not
            // loopback. With several active adapters the choice follows that order. Returns null
            // when none qualifies or enumeration throws.
            try
            {
                NetworkInterface[] AllInterfaces;
                AllInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                if (!((AllInterfaces == null)))
                {
                    foreach (var IntInterface in AllInterfaces)
                    {
                        if ((IntInterface.OperationalStatus == OperationalStatus.Up) && IntInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        {
                            return IntInterface;
                        }
                    }
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Gets the IP Address from the Network Interface
        /// </summary>
        public static string GetIPAddressFromDefaultNetworkInterface(NetworkInterface NetInterface)
        {
            // Returns the first IPv4 unicast address of the interface. A null interface, an
            // interface with only IPv6 addresses, or any exception gives an empty string, never
            // null.
            try
            {
                if ((NetInterface == null))
                    return "";
                IPInterfaceProperties IpProperties;
                IpProperties = NetInterface.GetIPProperties();
                if ((IpProperties != null))
                {
                    if ((IpProperties.UnicastAddresses != null))
                    {
                        foreach (var Address in IpProperties.UnicastAddresses)
                        {
                            if (Address.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                return Address.Address.ToString();
                            }
                        }
                    }
                }

                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Gets the Mac Address from the network interface
        /// </summary>
        public static string GetMacAddressFromDefaultNetworkInterface(NetworkInterface NetInterface)
        {
            // Returns an empty string, never null, when the interface is null or reading its
            // address throws.
            try
            {
                if ((NetInterface == null))
                    return "";
                PhysicalAddress MacAddr;
                MacAddr = NetInterface.GetPhysicalAddress();
                // PhysicalAddress.ToString gives uppercase hex with no separators, e.g.
                // 001A2B3C4D5E, or an empty string for an interface without a hardware address.
                return MacAddr.ToString();

            }
            catch (Exception)
            {
                return "";
            }
        }
        #endregion

    }
}
