/*
 * Serves the operations of a WCF callback contract that a network agent answers: SNMP get,
 * get-next, set and walk against devices, ping and DNS lookups, an LDAP query, agent version and
 * configuration, and management of syslog listeners and their log settings. Most methods pass the
 * work to NSSnmpInfo.SNMP_Info, NetworkFunctions, LDAP or Startup and only adapt arguments and
 * results. NetworkAgentSNMPget and SNMP_walk1 instead call Lextm.SharpSnmpLib's Messenger directly
 * and map each SnmpType to a type-name string. State shared across calls lives in
 * mddefaults.AgentConfiguration and in Startup's SysLogList and LogConfList, and the methods that
 * change it persist it with Startup.SaveConfiguration. Nearly every method catches its own
 * exceptions and turns them into a null, empty, false or failed-status result, so errors do not
 * reach the caller.
 */
using FGGeneral;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using NSSnmpInfo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;

namespace GartaDor
{
    /// <summary>
    /// Implements ICallBackEvtelinNetworkAgent. The class holds no fields, so each call works only
    /// from its arguments and from the static state in mddefaults and Startup.
    /// </summary>
    public class CallBackEvtelinNetworkAgent : NSWCF3.Evtelin.Agent.Contracts.ICallBackEvtelinNetworkAgent
    {
        public CallBackEvtelinNetworkAgent()
        {
        }

        public string NetworkAgentGetNetworkAgentVersion()
        {
            try
            {
                // Reports the agent assembly version.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }

            catch (Exception ex)
            {
                // SetProjectError followed at once by ClearProjectError records the exception in
                // the Visual Basic Err object and then clears it, so the exception is dropped. The
                // same pair recurs in every catch below.
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return "No Information";
            }
        }

        public List<string> NetworkAgentgetDotNetVersions()
        {
            try
            {
                // The list has exactly one entry: the version of the running common language
                // runtime from Environment.Version. An exception gives null, not an empty list.
                List<string> NetVersions = new List<string>();
                NetVersions.Add(Environment.Version.ToString());
                return NetVersions;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return null;
            }
        }

        /// <summary>
        /// Copies the typed list into an ArrayList because SNMPGetArrayToWalkData takes one, and
        /// makes up to 3 attempts. On an exception it returns null, so callers can tell "no values"
        /// from "failed".
        /// </summary>
        public List<SNMP_Walk_Data> NetworkAgentSNMPgetArray(string IPAddress, List<SNMP_Data_Value> SNMPValues, DeviceCredential Cred, int Timeout)
        {
            var Snmp = new NSSnmpInfo.SNMP_Info();
            var Variables = new ArrayList();
            var W = new List<SNMP_Walk_Data>();
            try
            {
                foreach (var NextValue in SNMPValues)
                    Variables.Add(NextValue);

                // The credential's ProtocolVersion number (1, 2 or 3) goes through as it stands.
                // NetworkAgentSNMPget, by contrast, maps it to a VersionCode first.
                W = Snmp.SNMPGetArrayToWalkData(IPAddress, Cred.CommunityRead, Cred.ProtocolVersion, Variables, Timeout, 3);
                return W;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return null;
            }

            finally
            {
                Snmp = null;
            }
        }

        /// <summary>
        /// Like the Get variant above, this returns null on an exception, not an empty list.
        /// </summary>
        public List<SNMP_Walk_Data> NetworkAgentSNMPgetnextArray(string IPAddress, List<SNMP_Data_Value> SNMPValues, DeviceCredential Cred, int Timeout)
        {
            var Snmp = new NSSnmpInfo.SNMP_Info();
            var Variables = new ArrayList();
            var W = new List<SNMP_Walk_Data>();
            try
            {
                foreach (var NextValue in SNMPValues)
                    Variables.Add(NextValue);

                // Takes the same arguments as NetworkAgentSNMPgetArray, including the three
                // attempts, but calls SNMPGetNextArrayToWalkData instead.
                W = Snmp.SNMPGetNextArrayToWalkData(IPAddress, Cred.CommunityRead, Cred.ProtocolVersion, Variables, Timeout, 3);
                return W;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }

            finally
            {
                Snmp = null;
            }

            // Reached only from the catch, since the try returns on success.
            return null;
        }

        /// <summary>
        /// Reads one OID through Messenger.Get and fills an SNMP_Data with its type name, value,
        /// status and response time. Failures come back as Status false with StatusText set, never
        /// as null.
        /// </summary>
        public SNMP_Data NetworkAgentSNMPget(string IPAddress, string OID, DeviceCredential Cred, int Timeout)
        {
            // Created before the try so the catch can fill this same object with the failure.
            var NewSNMPValue = new SNMP_Data();
            try
            {
                IList<Variable> Reply;
                var ObjectId = new List<Variable>();
                var SW = new Stopwatch();
                // A ProtocolVersion other than 1, 2 or 3 matches no case and leaves Version at
                // default(VersionCode), the zero member, which the note in the walk methods gives
                // as V1.
                VersionCode Version = default;
                switch (Cred.ProtocolVersion)
                {
                    case 1:
                        {
                            Version = VersionCode.V1;
                            break;
                        }

                    case 2:
                        {
                            Version = VersionCode.V2;
                            break;
                        }

                    case 3:
                        {
                            Version = VersionCode.V3;
                            break;
                        }
                }

                // Port 0 means no port was configured and falls back to 161, the standard SNMP
                // port. For example, Port 0 sends to 161, while Port 1161 sends to 1161.
                int port;
                if (Cred.Port == 0)
                    port = 161;
                else
                    port = Cred.Port;

                // The stopwatch covers building the request and the Get round trip, so
                // ResponseTime is the wait for the device's reply in milliseconds.
                SW.Start();
                ObjectId.Add(new Variable(new ObjectIdentifier(OID)));
                // A malformed IPAddress string (IPAddress.Parse) or OID string (ObjectIdentifier)
                // throws here and ends in the catch, whose StatusText is the exception message.
                Reply = Messenger.Get(Version, new IPEndPoint(System.Net.IPAddress.Parse(IPAddress), port), new OctetString(Cred.CommunityRead), ObjectId, Timeout);

                SW.Stop();

                if (!Information.IsNothing(Reply))
                {
                    {
                        // Only the first bound variable is read; the request carries a single OID,
                        // so the reply is expected to hold one.
                        var ReplyVariable = Reply[0];
                        switch (ReplyVariable.Data.TypeCode)
                        {
                            case SnmpType.Counter32:
                                {
                                    NewSNMPValue.DataType = "Counter32";
                                    break;
                                }

                            case SnmpType.Counter64:
                                {
                                    NewSNMPValue.DataType = "Counter64";
                                    break;
                                }

                            case SnmpType.OctetString:
                                {
                                    NewSNMPValue.DataType = "OctetString";
                                    break;
                                }

                            case SnmpType.Gauge32:
                                {
                                    NewSNMPValue.DataType = "Gauge32";
                                    break;
                                }

                            case SnmpType.Integer32:
                                {
                                    // Integer32, and INTEGER are same type in SNMP terms. Case statements do not allow the same
                                    // Value twice so here intger is ignored on purpose
                                    NewSNMPValue.DataType = "Integer";
                                    break;
                                }

                            case SnmpType.IPAddress:
                                {
                                    NewSNMPValue.DataType = "IPAddress";
                                    break;
                                }

                            case SnmpType.TimeTicks:
                                {
                                    NewSNMPValue.DataType = "TimeTicks";
                                    break;
                                }

                            case SnmpType.NetAddress:
                                {
                                    NewSNMPValue.DataType = "NetAddress";
                                    break;
                                }

                            case SnmpType.ObjectIdentifier:
                                {
                                    NewSNMPValue.DataType = "ObjectIdentifier";
                                    break;
                                }

                            case SnmpType.Unknown:
                                {
                                    NewSNMPValue.DataType = "Unknown";
                                    break;
                                }

                            case SnmpType.NoSuchInstance:
                                {
                                    NewSNMPValue.DataType = "NoSuchInstance";
                                    break;
                                }

                            case SnmpType.NoSuchObject:
                                {
                                    NewSNMPValue.DataType = "NoSuchObject";
                                    break;
                                }

                            // A type not listed above leaves DataType as the new SNMP_Data had it,
                            // and is noted only in the debug output.
                            default:
                                {
                                    Debug.WriteLine("Unknown");
                                    break;
                                }
                        }

                        // TimeTicks keep the bare tick count, in hundredths of a second, as a
                        // UInt32; every other type stores the library's ToString text. For
                        // example, an uptime of 12345 ticks stores the number 12345.
                        if (ReplyVariable.Data.TypeCode == SnmpType.TimeTicks)
                        {
                            var Ticks = (TimeTicks)ReplyVariable.Data;
                            NewSNMPValue.Value = Ticks.ToUInt32();
                        }

                        else
                        {
                            NewSNMPValue.Value = ReplyVariable.Data.ToString();
                        }
                    }

                    // Status is true whenever a reply arrives, even one whose type is NoSuchObject
                    // or NoSuchInstance, so callers must check DataType to tell those apart.
                    NewSNMPValue.Status = true;
                    NewSNMPValue.OID = OID;
                    NewSNMPValue.StatusText = "OK";
                    NewSNMPValue.ResponseTime = (int)SW.ElapsedMilliseconds;
                    return NewSNMPValue;
                }

                else
                {
                    // A null reply gives Status false with StatusText "No data returned" and
                    // leaves ResponseTime unset.
                    Debug.WriteLine("");
                    NewSNMPValue.Status = false;
                    NewSNMPValue.OID = OID;
                    NewSNMPValue.StatusText = "No data returned";
                    return NewSNMPValue;
                }
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("");
                NewSNMPValue.Status = false;
                NewSNMPValue.OID = OID;
                NewSNMPValue.StatusText = ex.Message;
                ProjectData.ClearProjectError();
                return NewSNMPValue;
            }
        }

        /// <summary>
        /// Walks an OID through SNMP_Info and returns the rows as SNMP_Walk_Data. Method decides
        /// between Walk2 and WalkSubTree2.
        /// </summary>
        public List<SNMP_Walk_Data> NetworkAgentSNMPWalk(string IPAddress, string OID, DeviceCredential Cred, int Timeout, SNMPWalkMethod Method)
        {
            // Created before the try so the catch has a list to return.
            var W = new List<SNMP_Walk_Data>();
            try
            {
                Debug.WriteLine(Conversions.ToString(DateTime.Now) + "SNMP_Walk Started");

                VersionCode Version = default(VersionCode);

                // Based onthe Agent supplied Protocol version 1 is 0 in the snmp code so we match here
                switch (Cred.ProtocolVersion)
                {
                    case 1:
                        {
                            Version = VersionCode.V1;
                            break;
                        }

                    case 2:
                        {
                            Version = VersionCode.V2;
                            break;
                        }

                    case 3:
                        {
                            Version = VersionCode.V3;
                            break;
                        }
                }

                // Any SNMPWalkMethod value other than Subtree keeps WalkMode.Default and so takes
                // the Walk2 branch below.
                var WalkMethod = WalkMode.Default;
                switch (Method)
                {
                    case SNMPWalkMethod.Default:
                        {
                            WalkMethod = WalkMode.Default;
                            break;
                        }

                    case SNMPWalkMethod.Subtree:
                        {
                            WalkMethod = WalkMode.WithinSubtree;
                            break;
                        }
                }

                // Same rule as in NetworkAgentSNMPget: Port 0 falls back to 161.
                int port;
                if (Cred.Port == 0)
                    port = 161;
                else
                    port = Cred.Port;

                // Building the identifier throws on a malformed OID string, which sends control to
                // the catch before any request goes out.
                var objWalkIdentifier = new ObjectIdentifier(OID);
                // The V1 branch attaches no CatchError handler, writes nothing to the event log
                // and saves no file. It returns whatever SNMP_Info gives back, including null.
                if (Version == VersionCode.V1)
                {
                    {
                        var Snmp = new NSSnmpInfo.SNMP_Info();
                        if (WalkMethod == WalkMode.Default)
                            W = Snmp.Walk2(IPAddress, Cred.CommunityRead, OID, Cred.ProtocolVersion, Timeout, 161);

                        else
                        {
                            W = Snmp.WalkSubTree2(IPAddress, Cred.CommunityRead, Cred.ProtocolVersion, OID, Timeout, 161);
                        }
                    }

                    return W;
                }

                else
                {
                    {
                        var Snmp = new NSSnmpInfo.SNMP_Info();
                        // Subscribing before the walk lets CatchError write to the event log any
                        // error that SNMP_Info raises on its ReturnError event during the walk.
                        Snmp.ReturnError += CatchError;
                        if (WalkMethod == WalkMode.Default)
                        {
                            mddefaults.DebugEventlog.WriteEntry("SNMP_Walk V2 Starting WalkMode.Default", EventLogEntryType.Information, 503);
                            W = Snmp.Walk2(IPAddress, Cred.CommunityRead, OID, Cred.ProtocolVersion, Timeout, port);
                            mddefaults.DebugEventlog.WriteEntry("SNMP_Walk V2 Ended WalkMode.Default", EventLogEntryType.Information, 503);
                        }

                        else
                        {
                            mddefaults.DebugEventlog.WriteEntry("SNMP_Walk V2 Starting WalkMode.Subtree", EventLogEntryType.Information, 503);
                            W = Snmp.WalkSubTree2(IPAddress, Cred.CommunityRead, Cred.ProtocolVersion, OID, Timeout, port);
                        }
                    }

                    Debug.WriteLine("");
                    // A non-null result, even an empty list, is saved to a file under
                    // Startup.AgentPath named SNMPWalk_ followed by the current time as an OLE
                    // Automation date number, and its count is logged. A null result is logged as
                    // an error and still returned.
                    if (!Information.IsNothing(W))
                    {
                        Startup.SaveSNMPWalk((Startup.AgentPath + ("\\SNMPWalk_" + DateTime.Now.ToOADate().ToString())), W);
                        mddefaults.DebugEventlog.WriteEntry("SNMP_Walk ended Successfully, returned variables " + Conversions.ToString(W.Count), EventLogEntryType.Information, 503);
                    }

                    else
                        mddefaults.DebugEventlog.WriteEntry("SNMP_Walk ended but with no variables", EventLogEntryType.Error, 501);

                    return W;
                }
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("");
                mddefaults.DebugEventlog.WriteEntry("SNMP_Walk ended with error" + ex.Message, EventLogEntryType.Error, 501);
                Debug.WriteLine(Conversions.ToString(DateTime.Now) + "SNMP_Walk ended with error");
                ProjectData.ClearProjectError();
                // W is either the empty list from the start or the list a walk call already
                // returned, for instance when saving the file fails. Either way the caller gets a
                // list, not null.
                return W;
            }
        }

        /// <summary>
        /// Handles SNMP_Info.ReturnError by writing the reporting routine's name and message as one
        /// Error entry. If that write itself fails, it tries once more with the failure's message.
        /// </summary>
        private void CatchError(string SubRoutine, string Message)
        {
            try
            {
                mddefaults.DebugEventlog.WriteEntry(SubRoutine + " " + Message, EventLogEntryType.Error, 501);
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                mddefaults.DebugEventlog.WriteEntry("Error in CatchError " + ex.Message, EventLogEntryType.Error, 501);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Walks with Messenger directly instead of SNMP_Info: V1 uses Walk, while V2 and V3 use
        /// BulkWalk. Requests always go to port 161 with ReadCommunity, and the method returns
        /// every converted row.
        /// </summary>
        public List<SNMP_Walk_Data> SNMP_walk1(string IPAddress, string OID, string ReadCommunity, int Version, int Timeout, SNMPWalkMethod Method)
        {
            // Created before the try, so the catch returns whatever rows were added before the
            // failure.
            var W = new List<SNMP_Walk_Data>();
            try
            {
                Debug.WriteLine(Conversions.ToString(DateTime.Now) + "SNMP_Walk Started");

                var Result = new List<Variable>();
                VersionCode snmpVersion = default(VersionCode);

                // Based onthe Agent supplied Protocol version 1 is 0 in the snmp code so we match here
                switch (Version)
                {
                    case 1:
                        {
                            snmpVersion = VersionCode.V1;
                            break;
                        }

                    case 2:
                        {
                            snmpVersion = VersionCode.V2;
                            break;
                        }

                    case 3:
                        {
                            snmpVersion = VersionCode.V3;
                            break;
                        }
                }

                var SnmpWalkMethod = WalkMode.Default;
                switch (Method)
                {
                    case SNMPWalkMethod.Default:
                        {
                            SnmpWalkMethod = WalkMode.Default;
                            break;
                        }

                    case SNMPWalkMethod.Subtree:
                        {
                            SnmpWalkMethod = WalkMode.WithinSubtree;
                            break;
                        }
                }

                int Total;
                // Construction throws on a malformed OID, which goes to the catch and yields an
                // empty list.
                var objWalkIdentifier = new ObjectIdentifier(OID);
                // The Messenger call fills Result in place; rows are read from Result, not from
                // the count the call returns.
                if (snmpVersion == VersionCode.V1)
                    Total = Messenger.Walk(snmpVersion, new IPEndPoint(System.Net.IPAddress.Parse(IPAddress), 161), new OctetString(ReadCommunity), objWalkIdentifier, Result, Timeout, SnmpWalkMethod);

                else
                {
                    // The 10 is BulkWalk's max-repetitions argument, the number of rows asked for
                    // in each GetBulk request.
                    Total = Messenger.BulkWalk(snmpVersion, new IPEndPoint(System.Net.IPAddress.Parse(IPAddress), 161), new OctetString(ReadCommunity), objWalkIdentifier, Result, Timeout, 10, SnmpWalkMethod, null, null);
                }

                if (!Information.IsNothing(Result))
                {
                    foreach (var NextData in Result)
                    {
                        var SNMPData = new SNMP_Walk_Data();
                        {
                            switch (NextData.Data.TypeCode)
                            {
                                case SnmpType.Counter32:
                                    {
                                        SNMPData.DataType = "Counter32";
                                        break;
                                    }

                                case SnmpType.Counter64:
                                    {
                                        SNMPData.DataType = "Counter64";
                                        break;
                                    }

                                case SnmpType.OctetString:
                                    {
                                        SNMPData.DataType = "OctetString";
                                        break;
                                    }

                                case SnmpType.Gauge32:
                                    {
                                        SNMPData.DataType = "Gauge32";
                                        break;
                                    }

                                case SnmpType.Integer32:
                                    {
                                        // Integer32, and INTEGER are same type in SNMP terms. Case statements do not allow the same
                                        // Value twice so here intger is ignored on purpose
                                        SNMPData.DataType = "Integer";
                                        break;
                                    }

                                case SnmpType.IPAddress:
                                    {
                                        SNMPData.DataType = "IPAddress";
                                        break;
                                    }

                                case SnmpType.TimeTicks:
                                    {
                                        SNMPData.DataType = "TimeTicks";
                                        break;
                                    }

                                case SnmpType.NetAddress:
                                    {
                                        SNMPData.DataType = "NetAddress";
                                        break;
                                    }

                                case SnmpType.ObjectIdentifier:
                                    {
                                        SNMPData.DataType = "ObjectIdentifier";
                                        break;
                                    }

                                case SnmpType.Unknown:
                                    {
                                        SNMPData.DataType = "Unknown";
                                        break;
                                    }

                                case SnmpType.NoSuchInstance:
                                    {
                                        SNMPData.DataType = "NoSuchInstance";
                                        break;
                                    }

                                case SnmpType.NoSuchObject:
                                    {
                                        SNMPData.DataType = "NoSuchObject";
                                        break;
                                    }

                                default:
                                    {
                                        Debug.WriteLine("");
                                        break;
                                    }
                            }

                            // Value first takes ToString for every type. An OctetString also keeps
                            // its undecoded bytes in Raw, and a TimeTicks then replaces Value with
                            // the tick count as text, for example "12345".
                            SNMPData.OID = NextData.Id.ToString();
                            SNMPData.Value = NextData.Data.ToString();
                            if (NextData.Data.TypeCode == SnmpType.OctetString)
                            {
                                var OS = (Lextm.SharpSnmpLib.OctetString)NextData.Data;
                                SNMPData.Raw = OS.GetRaw();
                            }

                            if (NextData.Data.TypeCode == SnmpType.TimeTicks)
                            {
                                var Ticks = (TimeTicks)NextData.Data;
                                SNMPData.Value = Ticks.ToUInt32().ToString();
                            }
                        }

                        W.Add(SNMPData);
                    }
                }

                Debug.WriteLine(Conversions.ToString(DateTime.Now) + "SNMP_Walk ended");

                return W;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("");
                Debug.WriteLine(Conversions.ToString(DateTime.Now) + "SNMP_Walk ended with error");
                ProjectData.ClearProjectError();
                // A walk that failed partway returns its rows so far, so it looks the same to the
                // caller as a shorter walk that succeeded.
                return W;
            }
        }

        /// <summary>
        /// Sets each value in order with its own request and returns the result of the first that
        /// fails, or else of the last one. An empty list returns an empty SNMP_Data.
        /// </summary>
        public SNMP_Data NetworkAgentSNMPset(string IPAddress, List<SNMP_Data_Value> SNMPValues, DeviceCredential Cred, int Timeout)
        {
            var S = new SNMP_Data();
            try
            {
                var OurSNMP = new NSSnmpInfo.SNMP_Info();
                foreach (var NextValue in SNMPValues)
                {
                    // Each value goes out in its own set request, using CommunityWrite rather than
                    // CommunityRead and the value's own Datatype string.
                    S = OurSNMP.SNMPSet(IPAddress, Cred.CommunityWrite, Cred.ProtocolVersion, NextValue.OID, NextValue.Value, NextValue.Datatype);
                    if (!S.Status)
                        break;
                }
                return S;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("Error in SNMPSet " + ex.Message);
                // Turns the S from the last completed set, or the empty one if none ran, into a
                // failure carrying the exception message.
                S.Status = false;
                S.StatusText = ex.Message;
                ProjectData.ClearProjectError();
                return S;
            }
        }

        public NetworkAgentConfigurationClass NetworkAgentGetNetworkAgentConfiguration()
        {
            try
            {
                // Returns the shared configuration object itself, the same one
                // NetworkAgentSetNetworkAgentID and the syslog binding methods change.
                return mddefaults.AgentConfiguration;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return null;
            }
        }

        public bool NetworkAgentSetNetworkAgentID(string NetworkAgentID)
        {
            try
            {
                // A null ID changes nothing and gives false. Otherwise the ID is set in memory
                // first, so if SaveConfiguration returns false the new ID stays in use even though
                // the call reports false.
                if (!Information.IsNothing(NetworkAgentID))
                {
                    mddefaults.AgentConfiguration.NetworkAgentID = NetworkAgentID;
                    if (Startup.SaveConfiguration())
                    {
                        return true;
                    }
                }

                return false;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return false;
            }

            finally
            {
            }
        }

        public SNMP_Data NetworkAgentAvailabilityPing(string IPAddress, int Timeout, int Retries)
        {
            try
            {
                // Timeout is passed through unchanged, and a failed echo is sent again up to Retries
                // times. The value 128 goes in the TTL parameter.
                var Reply = NetworkFunctions.PingReachability(IPAddress, Timeout, 128);
                // For example, with Retries 2 where the first two attempts fail and the third
                // succeeds, the third reply is returned. At most Retries + 1 pings are sent, and
                // the last reply, good or not, is returned.
                for (int i = 0; i < Retries && (Reply == null || !Reply.Status); i++)
                    Reply = NetworkFunctions.PingReachability(IPAddress, Timeout, 128);
                return Reply;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return null;
            }
        }

        public PingReplyStatus NetworkAgentPingWithOptions(string IPAddress, int Timeout, int TTL = 128, bool DontFragment = false, int MTUSize = 0)
        {
            try
            {
                // Options pass straight through; with the defaults, a call sends TTL 128, allows
                // fragmentation and passes MTUSize 0.
                return NetworkFunctions.PingWithOptions(IPAddress, Timeout, TTL, DontFragment, MTUSize);
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return null;
            }
        }

        public string NetworkAgentGetDNSName(string IPAddress)
        {
            try
            {
                // Unlike the ping methods, an exception here gives an empty string rather than
                // null.
                return NetworkFunctions.GetDNSName(IPAddress);
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return "";
            }
        }

        public string NetworkAgentGetIPaddressFromDNS(string DNSName)
        {
            try
            {
                // Also gives an empty string rather than null on an exception.
                return NetworkFunctions.GetIPaddressFromDNS(DNSName);
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return "";
            }
        }

        public PingReplyStatus NetworkAgentPingArp(string IPAddress)
        {
            try
            {
                return NetworkFunctions.PingArp(IPAddress);
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return null;
            }
        }

        public PingReplyStatus NetworkAgentPing(string IPAddress, int Timeout)
        {
            try
            {
                return NetworkFunctions.PingDevice(IPAddress, Timeout);
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return null;
            }
        }

        public LDAPResults NetworkAgentLdapQuery(string Hostname, int Timeout, DeviceCredential Cred, string Query = "", string BaseDN = "", List<string> PropertiesToLoad = null)
        {
            try
            {
                // LDAPQuery takes its arguments in a different order from this method: Cred before
                // Timeout, and BaseDN before Query. Keep that in mind when adding parameters.
                return LDAP.LDAPQuery(Hostname, Cred, Timeout, BaseDN, Query, PropertiesToLoad, 500);
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return null;
            }
        }

        public void NetworkAgentDisconnect()
        {
            try
            {
                // Only an opened factory is closed; in any other state the call does nothing.
                if (wcfNetworkAgentClient.factory.State == CommunicationState.Opened)
                {
                    Debug.WriteLine("NetworkAgentDisconnect");
                    try
                    {
                        // If a graceful Close throws, Abort tears the factory down at once so it
                        // is not left half closed.
                        wcfNetworkAgentClient.factory.Close();
                    }

                    catch (Exception ex)
                    {
                        ProjectData.SetProjectError(ex);
                        wcfNetworkAgentClient.factory.Abort();
                        ProjectData.ClearProjectError();
                    }
                }
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("");
                // The outer catch also aborts, which covers a failure while reading the factory's
                // State.
                wcfNetworkAgentClient.factory.Abort();
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Converts one SharpSnmpLib Variable into SNMP_Walk_Data with the same type-name mapping
        /// as NetworkAgentSNMPget. A null Variable gives null, and so does an exception, which is
        /// also written to the event log.
        /// </summary>
        public SNMP_Walk_Data ConvertVariableToSNMPWalkData(Variable Var)
        {
            var SNMPData = new SNMP_Walk_Data();
            try
            {
                if (!Information.IsNothing(Var))
                {
                    {
                        switch (Var.Data.TypeCode)
                        {
                            case SnmpType.Counter32:
                                {
                                    SNMPData.DataType = "Counter32";
                                    break;
                                }

                            case SnmpType.Counter64:
                                {
                                    SNMPData.DataType = "Counter64";
                                    break;
                                }

                            case SnmpType.OctetString:
                                {
                                    SNMPData.DataType = "OctetString";
                                    break;
                                }

                            case SnmpType.Gauge32:
                                {
                                    SNMPData.DataType = "Gauge32";
                                    break;
                                }

                            case SnmpType.Integer32:
                                {
                                    // Integer32, and INTEGER are same type in SNMP terms. Case statements do not allow the same
                                    // Value twice so here intger is ignored on purpose
                                    SNMPData.DataType = "Integer";
                                    break;
                                }

                            case SnmpType.IPAddress:
                                {
                                    SNMPData.DataType = "IPAddress";
                                    break;
                                }

                            case SnmpType.TimeTicks:
                                {
                                    SNMPData.DataType = "TimeTicks";
                                    break;
                                }

                            case SnmpType.NetAddress:
                                {
                                    SNMPData.DataType = "NetAddress";
                                    break;
                                }

                            case SnmpType.ObjectIdentifier:
                                {
                                    SNMPData.DataType = "ObjectIdentifier";
                                    break;
                                }

                            case SnmpType.Unknown:
                                {
                                    SNMPData.DataType = "Unknown";
                                    break;
                                }

                            case SnmpType.NoSuchInstance:
                                {
                                    SNMPData.DataType = "NoSuchInstance";
                                    break;
                                }

                            case SnmpType.NoSuchObject:
                                {
                                    SNMPData.DataType = "NoSuchObject";
                                    break;
                                }

                            default:
                                {
                                    Debug.WriteLine("Unknown");
                                    break;
                                }
                        }

                        // As in NetworkAgentSNMPget, TimeTicks keep the UInt32 tick count in
                        // Value; SNMP_walk1 stores it as a string instead.
                        if (Var.Data.TypeCode == SnmpType.TimeTicks)
                        {
                            var Ticks = (TimeTicks)Var.Data;
                            SNMPData.Value = Ticks.ToUInt32();
                        }

                        else
                        {
                            SNMPData.Value = Var.Data.ToString();
                        }

                        // ToBytes gives the BER encoding of the value, tag and length included,
                        // and SNMPDataToRaw strips those to leave the content bytes in Raw.
                        SNMPData.OID = Var.Id.ToString();
                        // always ignore the first two bytes
                        SNMPData.Raw = SNMPDataToRaw(Var.Data.ToBytes());
                    }

                    return SNMPData;
                }
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                mddefaults.DebugEventlog.WriteEntry("ConvertVariableToSNMPWalkData error" + ex.Message, EventLogEntryType.Error, 601);
                ProjectData.ClearProjectError();
                return null;
            }

            // Reached only when Var is null.
            return null;
        }

        /// <summary>
        /// Returns the input without its tag and length bytes: two bytes for a one-byte length
        /// field, more when the encoded length takes more than one byte.
        /// </summary>
        public byte[] SNMPDataToRaw(byte[] SNMPRawData)
        {
            try
            {
                var Temp = new List<byte>();
                // Null input, or input of two bytes or fewer, gives null. So an encoding with
                // empty content, a tag byte followed by a zero length, yields null rather than an
                // empty array.
                if (!Information.IsNothing(SNMPRawData))
                {
                    if (SNMPRawData.Length > 2)
                    {
                        // Copies from after the length field to the end, dropping the tag and the
                        // length bytes. Example: 6 input bytes with a single length byte give 4
                        // output bytes, input[2] through input[5].
                        for (int i = (SNMPRawData[1] & 0x80) == 0 ? 2 : 2 + (SNMPRawData[1] & 0x7F); i < SNMPRawData.Length; i++)
                            Temp.Add(SNMPRawData[i]);
                        // Example of the long length form: bytes 04 81 C8 followed by 200 content
                        // bytes. 0x81 has its high bit set and 0x81 & 0x7F is 1, so copying starts
                        // at index 3 and the returned array holds the 200 content bytes.
                        return Temp.ToArray();
                    }

                    else
                        return null;
                }

                else
                    return null;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return null;
            }
        }

        public List<SyslogBindingInfo> NetworkAgentGetSyslogServerBindingsAsList()
        {
            // Created before the try so the catch can return the entries built so far.
            var L = new List<SyslogBindingInfo>();
            try
            {
                // Builds a new SyslogBindingInfo for each entry in Startup.SysLogList, with its
                // port, its binding address as text, its UUID and its current status.
                foreach (var NextServer in Startup.SysLogList)
                {
                    var B = new SyslogBindingInfo();
                    B.PortBinding = NextServer.SyslogPort;
                    B.IPBinding = NextServer.BindingAddress.ToString();
                    B.UUID = NextServer.UUID;
                    B.State = NextServer.SyslogStatus();
                    L.Add(B);
                }

                return L;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return L;
            }
        }

        public bool NetworkAgentAddSyslogServerBinding(SyslogBinding Binding)
        {
            try
            {
                // A binding counts as a duplicate when both its IP text, compared by exact ordinal
                // match because TextCompare is false, and its port equal those of an existing
                // entry.
                var Bindings = from b in mddefaults.AgentConfiguration.SyslogServerBinding
                               where Operators.CompareString(b.IPBinding, Binding.IPBinding, false) == 0 && b.PortBinding == Binding.PortBinding
                               select b;
                var Result = Bindings.FirstOrDefault();
                if (Information.IsNothing(Result))
                {
                    // The binding enters the configuration before the listener starts, so it stays
                    // in the configuration even if AddAsyncServerToSyslogList returns false. That
                    // method's result becomes the return value.
                    mddefaults.AgentConfiguration.SyslogServerBinding.Add(Binding);
                    return Startup.AddAsyncServerToSyslogList(Binding);
                }

                else
                    return false;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return false;
            }

            finally
            {
                // Runs on every path, so the configuration is also saved when a duplicate returns
                // false.
                Startup.SaveConfiguration();
            }
        }

        public bool NetworkAgentRemoveSyslogServerBinding(string BindingUUID)
        {
            var SysLogServerBinding = new SyslogBinding();
            try
            {
                // Finds the listener by UUID, then uses its address and port to find the matching
                // configuration entries, which are keyed by IP text and port rather than by UUID.
                var FoundSyslogServers = from s in Startup.SysLogList
                                         where Operators.CompareString(s.UUID, BindingUUID, false) == 0
                                         select s;
                var FoundSyslogServer = FoundSyslogServers.FirstOrDefault();
                SysLogServerBinding.IPBinding = FoundSyslogServer.BindingAddress.ToString();
                SysLogServerBinding.PortBinding = FoundSyslogServer.SyslogPort;
                // The lock on the configuration's binding list covers the RemoveAll, which removes
                // every entry with that IP and port, duplicates included.
                lock (mddefaults.AgentConfiguration.SyslogServerBinding)
                {
                    mddefaults.AgentConfiguration.SyslogServerBinding.RemoveAll(b => Operators.CompareString(b.IPBinding, SysLogServerBinding.IPBinding, false) == 0 && b.PortBinding == SysLogServerBinding.PortBinding);
                }

                if (!Information.IsNothing(FoundSyslogServer))
                {
                    // The listener leaves SysLogList only if StopSyslogServer reports success;
                    // otherwise it stays in the list. The method returns true either way.
                    if (FoundSyslogServer.StopSyslogServer())
                        Startup.SysLogList.RemoveAll(s => Operators.CompareString(s.UUID, BindingUUID, false) == 0);
                }

                return true;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return false;
            }

            finally
            {
                Startup.SaveConfiguration();
            }
        }

        public bool NetworkAgentStopSyslogServerBinding(string SyslogUUID)
        {
            try
            {
                var FoundSyslogServers = from s in Startup.SysLogList
                                         where Operators.CompareString(s.UUID, SyslogUUID, false) == 0
                                         select s;
                var FoundSyslogServer = FoundSyslogServers.FirstOrDefault();
                if (!Information.IsNothing(FoundSyslogServer))
                {
                    // Stops the listener but keeps it in SysLogList and its binding in the
                    // configuration, so NetworkAgentStartSyslogServerBinding can start it again.
                    // An unknown UUID gives false.
                    return FoundSyslogServer.StopSyslogServer();
                }

                else
                    return false;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return false;
            }
        }

        public bool NetworkAgentStartSyslogServerBinding(string SyslogUUID)
        {
            try
            {
                var FoundSyslogServers = from s in Startup.SysLogList
                                         where Operators.CompareString(s.UUID, SyslogUUID, false) == 0
                                         select s;
                var FoundSyslogServer = FoundSyslogServers.FirstOrDefault();
                if (!Information.IsNothing(FoundSyslogServer))
                {
                    // Starts a listener already in SysLogList, matched by exact UUID, and returns
                    // Start's own result. An unknown UUID gives false.
                    return FoundSyslogServer.Start();
                }

                else
                    return false;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return false;
            }
        }

        public bool NetworkAgentAddSyslogLogConfiguration(SyslogLogConfiguration Logconf)
        {
            try
            {
                // Holding the lock across the duplicate check and the Add means two calls with the
                // same IP cannot both add. Entries are unique by IPAddress alone.
                lock (Startup.LogConfList)
                {
                    var LogConf = from l in Startup.LogConfList
                                  where Operators.CompareString(l.IPAddress, Logconf.IPAddress, false) == 0
                                  select l;
                    var Result = LogConf.FirstOrDefault();
                    if (Information.IsNothing(Result))
                    {
                        Startup.LogConfList.Add(Logconf);
                        return true;
                    }

                    else
                        return false;
                }
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return false;
            }

            finally
            {
                // Saves even when a duplicate made the call return false.
                Startup.SaveConfiguration();
            }
        }

        public bool NetworkAgentRemoveSyslogLogConfiguration(SyslogLogConfiguration Logconf)
        {
            try
            {
                // A null argument returns false, and the finally still saves.
                if (!Information.IsNothing(Logconf))
                {
                    lock (Startup.LogConfList)
                    {
                        // Removes every entry whose IPAddress matches exactly, and the method
                        // returns true even when none matched.
                        Startup.LogConfList.RemoveAll(l => Operators.CompareString(l.IPAddress, Logconf.IPAddress, false) == 0);
                        return true;
                    }
                }

                return false;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return false;
            }

            finally
            {
                Startup.SaveConfiguration();
            }
        }

        public List<SyslogLogConfiguration> NetworkAgentGetSyslogLogConfigurationsAsList()
        {
            try
            {
                // Returns Startup.LogConfList itself, the list the add and remove methods change
                // under a lock; no lock is taken here.
                return Startup.LogConfList;
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return null;
            }
        }
    }
}
