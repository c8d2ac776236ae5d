using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.ServiceModel;
using System.Diagnostics;
using FGGeneral;
using Microsoft.VisualBasic;

using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Driver;
using System.Security.Cryptography;

using System.Data.Common;

namespace GartaDor
{
    static class Startup
    {
        public static string AgentPath;
        public static string AgentUniqueID;
        public static string LogPath;
        /// <summary>
        /// Created only during startup, and only when the log directory exists afterwards;
        /// SyslogReceived queues file writes through it.
        /// </summary>
        public static FGGeneral.LogfileLogging Logger;
        public static MongoDB_COntext Mongo;
        /// <summary>
        /// Every listener created by AddAsyncServerToSyslogList ends up here, including ones whose
        /// Start returned false; access is locked on the list itself.
        /// </summary>
        public static List<AsyncServer> SysLogList = new List<AsyncServer>();
        public static List<IPAddress> AllowedIP = new List<IPAddress>();
        /// <summary>
        /// Points at the same list object as the loaded configuration's LogConfigurations once
        /// syslog is enabled, so changes made here are also saved with the configuration.
        /// </summary>
        public static List<SyslogLogConfiguration> LogConfList = new List<SyslogLogConfiguration>();

        /// <summary>
        /// Meant to run on its own thread: when a configuration loads, it never returns and sleeps
        /// forever so the process stays alive while the listeners work. When no configuration file
        /// exists, it writes a default file and returns. Any exception, including a bad allowed-IP
        /// string, is logged with event id 103 and ends startup.
        /// </summary>
        public static void StartGartaDorWorkerThread()
        {


            try
            {
                AgentPath = AppDomain.CurrentDomain.BaseDirectory;
                mddefaults.initDebugEventlog();
                if (!string.IsNullOrEmpty(AgentPath))
                {
                    if (File.Exists(AgentPath + "\\networkagent.conf"))
                    {
                        // If the file exists but cannot be deserialized, LoadConfiguration returns
                        // false and the method falls through and returns without starting
                        // anything.
                        if (LoadConfiguration())
                        {
                            mddefaults.InitReconnectTimer();
                            if (mddefaults.AgentConfiguration.EnableSyslogServer == true)
                            {
                                LogConfList = mddefaults.AgentConfiguration.LogConfigurations;
                                // From here on the first log configuration has a non-empty filter
                                // list, so ValidateFilter only passes packets for it whose text
                                // contains this entry.
                                if (LogConfList.Count > 0) LogConfList[0].Filter.Add("106023");



                                if (!Information.IsNothing(mddefaults.AgentConfiguration))
                                {
                                    if (!Information.IsNothing(mddefaults.AgentConfiguration.AllowedIP))
                                    {
                                        // An empty list is filled with the catch-all entry, and
                                        // because the configuration is saved at the end, the entry
                                        // is also written back to the file.
                                        if (mddefaults.AgentConfiguration.AllowedIP.Count == 0)
                                            mddefaults.AgentConfiguration.AllowedIP.Add("0.0.0.0");
                                        foreach (var ip in mddefaults.AgentConfiguration.AllowedIP)
                                        {
                                            if (ip == "0.0.0.0")
                                                AllowedIP.Add(IPAddress.Any);
                                            else
                                            {
                                                // IPAddress.Parse throws FormatException on a
                                                // malformed entry, which jumps to the outer catch
                                                // and skips logger and listener setup.
                                                AllowedIP.Add(IPAddress.Parse(ip));
                                            }
                                        }
                                    }

                                    // With no log path configured, defaults to a Logs folder under
                                    // the program directory and stores that path in the
                                    // configuration so it gets saved.
                                    if (string.IsNullOrEmpty(mddefaults.AgentConfiguration.LogPath))
                                    {
                                        Directory.CreateDirectory(AgentPath + "\\Logs");
                                        mddefaults.AgentConfiguration.LogPath = AgentPath + "\\Logs";
                                    }
                                    LogPath = mddefaults.AgentConfiguration.LogPath;
                                    Directory.CreateDirectory(LogPath);
                                    // CreateDirectory throws rather than failing quietly, so this
                                    // check only matters if the directory disappears in between;
                                    // without it Logger stays null.
                                    if (Directory.Exists(LogPath))
                                        Logger = new FGGeneral.LogfileLogging(LogFileType.SYSLOG, "Syslog", 5000);
                                    Mongo = new MongoDB_COntext("", "", "", "");
                                    // One listener per binding; a binding that fails to start is
                                    // still kept in SysLogList, and the return value is ignored
                                    // here.
                                    foreach (var singleBinding in mddefaults.AgentConfiguration.SyslogServerBinding)
                                    {
                                        AddAsyncServerToSyslogList(singleBinding);
                                    }
                                }
                                // Persists defaults filled in above, such as the added catch-all
                                // IP and the log path, before idling.
                                SaveConfiguration();
                                while (true)
                                {
                                    Thread.Sleep(1000);
                                }
                            }
                            // Reached when the syslog server is disabled: the configuration is
                            // re-saved and the thread idles so the agent keeps running for its
                            // other work.
                            SaveConfiguration();
                            while (true)
                            {
                                Thread.Sleep(1000);
                            }
                        }
                    }
                    else
                    {

                        // The default configuration has EnableSyslogServer false, so the next
                        // start loads it but opens no listeners until the file is edited.
                        CreateNewAgentConfiguration();
                    }
                }
            }
            catch (Exception ex)
            {
                mddefaults.DebugEventlog.WriteEntry("Error in StartGartaDorWorkerThread " + ex.Message, EventLogEntryType.Error, 103);
                Debug.WriteLine("");
            }
        }

        /// <summary>
        /// Wires the listener's error and packet events to ShowError and SyslogReceived before
        /// Start, so nothing raised during or after start is missed. Returns Start's result, or
        /// false if construction or start throws, in which case the server is not added to the
        /// list.
        /// </summary>
        public static bool AddAsyncServerToSyslogList(SyslogBinding ServerBinding)
        {
            try
            {
                var asyncServ = new AsyncServer(ServerBinding.IPBinding, ServerBinding.PortBinding);
                asyncServ.AsyncServerError += ShowError;
                asyncServ.SyslogReceived += SyslogReceived;
                bool started = asyncServ.Start();
                lock (SysLogList)
                {
                    SysLogList.Add(asyncServ);
                }
                return started;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a default configuration: reconnect time 10, connection timeout 120, which
        /// connectToServer uses as seconds, port 3898, and one syslog binding on "Any" port 514.
        /// Errors are logged with event id 104.
        /// </summary>
        public static void CreateNewAgentConfiguration()
        {
            try
            {

                // If no default interface is found, LocalIP and LocalMacAddress keep whatever
                // values they had and those are written as AgentIP and AgentMacAddress.
                System.Net.NetworkInformation.NetworkInterface nif = mddefaults.GetDefaultNetworkInterface();
                if (!Information.IsNothing(nif))
                {
                    mddefaults.LocalIP = mddefaults.GetIPAddressFromDefaultNetworkInterface(nif);
                    mddefaults.LocalMacAddress = mddefaults.GetMacAddressFromDefaultNetworkInterface(nif);
                }

                {

                    mddefaults.AgentConfiguration = new FGGeneral.NetworkAgentConfigurationClass();

                    mddefaults.AgentConfiguration.ReconnectTime = 10;
                    mddefaults.AgentConfiguration.ConnectionTimeout = 120;
                    mddefaults.AgentConfiguration.ManagementServer = " ";
                    mddefaults.AgentConfiguration.Port = 3898;
                    mddefaults.AgentConfiguration.AgentIP = mddefaults.LocalIP;
                    mddefaults.AgentConfiguration.AgentMacAddress = mddefaults.LocalMacAddress;
                    mddefaults.AgentConfiguration.NetworkAgentID = " ";
                    mddefaults.AgentConfiguration.EnableSyslogServer = false;
                    SyslogBinding sb = new SyslogBinding();
                    sb.IPBinding = "Any";
                    sb.PortBinding = 514;
                    mddefaults.AgentConfiguration.SyslogServerBinding.Add(sb);



                    SaveConfiguration();
                }
            }
            catch (Exception ex)
            {
                mddefaults.DebugEventlog.WriteEntry("Error in CreateNewAgentConfiguration " + ex.Message, EventLogEntryType.Error, 104);
                Debug.WriteLine("");
            }
        }


        /// <summary>
        /// Handler for each AsyncServer's AsyncServerError event; it writes to the debug output and
        /// the event log with id 505, and swallows any failure while doing so.
        /// </summary>
        public static void ShowError(string SubRoutine, string Message)
        {
            try
            {
                Debug.WriteLine("Error in " + SubRoutine + " : " + Message);
                mddefaults.DebugEventlog.WriteEntry("Error in " + SubRoutine + " : " + Message, EventLogEntryType.Error, 505);
            }
            catch (Exception ex)
            {
            }
        }

        public static void DataReceived(DateTime inDatetime, string IPaddress, string Data, int Bytes)
        {
            try
            {
            }
            catch (Exception ex)
            {

            }
        }

        public static void SyslogReceived(FGGeneral.SyslogPacket SyslogData)
        {
            try
            {



                if (!Information.IsNothing(SyslogData))
                {
                    Mongo?.InsertSyslog(SyslogData);
                    // Only the first configuration with a matching IP is used; later duplicates
                    // for the same address are ignored.
                    var firstConf = (from f in LogConfList where f.IPAddress == SyslogData.IPAddress select f).FirstOrDefault();


                    if (Information.IsNothing(firstConf))
                        firstConf = (from f in LogConfList where f.IPAddress == "0.0.0.0" select f).FirstOrDefault();
                    {
                        if (!Information.IsNothing(firstConf))
                            if (ValidateFilter(SyslogData.ToString(), firstConf) == true)
                            {
                                Debug.WriteLine("Received " + SyslogData.Data.Length.ToString() + " " + SyslogData.Date.ToShortDateString() + " " + SyslogData.IPAddress + " " + SyslogData.ToString());


                                if (firstConf.LogToFile)
                                {
                                    {
                                        // Each sending device gets its own subfolder under the log
                                        // path, named after its IP address.
                                        if (!Directory.Exists(mddefaults.AgentConfiguration.LogPath + "\\" + SyslogData.IPAddress)) Directory.CreateDirectory(mddefaults.AgentConfiguration.LogPath + "\\" + SyslogData.IPAddress);

                                        LogFileQueueData queueData = new LogFileQueueData();
                                        queueData.LogFilePath = mddefaults.AgentConfiguration.LogPath + "\\" + SyslogData.IPAddress;
                                        // Names the file from the packet's short date, which
                                        // depends on the current culture, with "-" and "/"
                                        // removed, so one file per device per day.
                                        queueData.LogfileName = SyslogData.Date.ToShortDateString().Replace("-", "").Replace("/", "") + ".log";
                                        queueData.LogDate = DateAndTime.Now.ToString();
                                        queueData.EventData = Strings.Trim(SyslogData.ToString());
                                        queueData.FileType = LogFileType.SYSLOG;
                                        queueData.Device = SyslogData.IPAddress;
                                        // Writing is queued to the logger rather than done here,
                                        // so this handler returns without waiting on file I/O.
                                        Logger.PutToLogQueue(queueData);
                                    }
                                }

                                // Relaying is skipped silently while the WCF agent is not
                                // connected; the packet is not buffered for later.
                                if (firstConf.RelayToServer)
                                    if (wcfNetworkAgentClient.AgentConnected == true)
                                        wcfNetworkAgentClient.NetworkAgentSendSyslog(mddefaults.AgentConfiguration.NetworkAgentID, SyslogData);
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                mddefaults.DebugEventlog.WriteEntry("Error in SyslogReceived " + ex.Message, EventLogEntryType.Error, 504);
                Debug.WriteLine("");
            }
        }

        /// <summary>
        /// Returns true when the filter list is empty or when any filter string occurs in the data
        /// as a case-sensitive substring. For example, filters ["abc", "xyz"] on text "...xyz..."
        /// pass on the second entry. An exception, for example from a null list, counts as not
        /// passing.
        /// </summary>
        public static bool ValidateFilter(string SyslogData, SyslogLogConfiguration SyslogLogFilter)
        {
            try
            {
                if (SyslogLogFilter.Filter.Count == 0)
                    return true;

                foreach (var sf in SyslogLogFilter.Filter)
                {
                    if (SyslogData.Contains(sf))
                        return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only after the file was found and deserialized into
        /// mddefaults.AgentConfiguration; a missing file gives false, and a parse error gives false
        /// plus event id 101.
        /// </summary>
        public static bool LoadConfiguration()
        {
            var xs = new System.Xml.Serialization.XmlSerializer(typeof(FGGeneral.NetworkAgentConfigurationClass));
            try
            {

                if (File.Exists(AgentPath + "/networkagent.conf"))
                {
                    // The file is opened with read-write sharing so another process holding it
                    // open does not block loading.
                    using (FileStream fs = new FileStream(AgentPath + "\\networkagent.conf", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        mddefaults.AgentConfiguration = (FGGeneral.NetworkAgentConfigurationClass)xs.Deserialize(fs);
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error in LoadConfiguration " + ex.Message);
                mddefaults.DebugEventlog.WriteEntry("Error in LoadConfiguration " + ex.Message, EventLogEntryType.Error, 101);
                return false;
            }
        }

        /// <summary>
        /// Serializes mddefaults.AgentConfiguration back to networkagent.conf in the program
        /// directory. It returns false when there is no configuration or when writing fails, which
        /// is logged with event id 105.
        /// </summary>
        public static bool SaveConfiguration()
        {
            try
            {
                if (!Information.IsNothing(mddefaults.AgentConfiguration))
                {
                    {
                        // A null ManagementServer is replaced by an empty string before
                        // serializing.
                        if (Information.IsNothing(mddefaults.AgentConfiguration.ManagementServer))
                            mddefaults.AgentConfiguration.ManagementServer = "";
                        var xs = new System.Xml.Serialization.XmlSerializer(typeof(FGGeneral.NetworkAgentConfigurationClass));
                        // FileMode.Create truncates an existing file, so the whole configuration
                        // is rewritten each time.
                        using (FileStream fs = new FileStream(AgentPath + "/networkagent.conf", FileMode.Create))
                        {
                            xs.Serialize(fs, mddefaults.AgentConfiguration);
                            fs.Close();
                            xs = null;
                        }
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                mddefaults.DebugEventlog.WriteEntry("Error in SaveConfiguration " + ex.Message, EventLogEntryType.Error, 105);
                return false;
            }
        }
        /// <summary>
        /// Serializes the given SNMP walk list as XML to the given path, overwriting any existing
        /// file. It returns false for a null list or on error, which is logged with event id 503.
        /// </summary>
        public static bool SaveSNMPWalk(string Path, List<FGGeneral.SNMP_Walk_Data> SNMPWalkData)
        {
            try
            {
                if (!Information.IsNothing(SNMPWalkData))
                {
                    {
                        var xs = new System.Xml.Serialization.XmlSerializer(typeof(List<FGGeneral.SNMP_Walk_Data>));
                        using (FileStream fs = new FileStream(Path, FileMode.Create))
                        {
                            xs.Serialize(fs, SNMPWalkData);
                            fs.Close();
                            xs = null;
                        }
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                mddefaults.DebugEventlog.WriteEntry("Error in SaveSNMPWalk " + ex.Message, EventLogEntryType.Error, 503);
                return false;
            }
        }
    }
}
