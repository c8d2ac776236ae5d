using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using FGGeneral;
using ManagementServer;
using Xunit;

namespace GartaDor.Tests
{
    /// <summary>
    /// The link to the management server: the stand-in (stubs/ManagementServer) runs in-process; the
    /// agent runs either in-process, its reconnect ticks driven by the test, or under mono-service.
    /// </summary>
    public class ManagementLinkTests : IDisposable
    {
        /// <summary>
        /// Tests under mono-service use Port + 1 to Port + 3, one port each.
        /// </summary>
        private const int Port = 39810;
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "gartador-" + Guid.NewGuid().ToString("N"));
        private string ConfPath => Path.Combine(Folder, "networkagent.conf");
        /// <summary>
        /// The unique ID the agent is expected to send: the machine ID and the machine name, joined
        /// by '-'.
        /// </summary>
        private static readonly string UniqueID = File.ReadAllText("/etc/machine-id").Trim() + "-" + Environment.MachineName;

        public ManagementLinkTests()
        {
            Directory.CreateDirectory(Folder);
            // Server state is static and carries over between tests, so it is reset here. Tests
            // that want no ID handed out turn AssignID off.
            Server.Log.Clear();
            Server.AssignID = true;
            // In-process agent: its configuration loaded from a file as at start; the timer that
            // StartReconnect re-arms does nothing, the test ticks.
            Write(ConfPath, Conf(Port, ""));
            Startup.AgentPath = Folder;
            Assert.True(Startup.LoadConfiguration());
            // This timer has no due time and an empty callback. When StartReconnect re-arms it
            // nothing runs, so only Tick drives the reconnect and the call counts are exact.
            mddefaults.reconnectTimer = new Timer(_ => { });
        }

        public void Dispose()
        {
            var ticksDone = new ManualResetEvent(false);
            // Dispose(WaitHandle) returns true and signals once running callbacks have finished. A
            // late tick therefore cannot touch the next test's static state.
            if (mddefaults.reconnectTimer.Dispose(ticksDone))
                ticksDone.WaitOne(10000);
            // The static client state goes back to disconnected with no factory, so the next test
            // starts from scratch.
            wcfNetworkAgentClient.factory?.Abort();
            wcfNetworkAgentClient.factory = null;
            wcfNetworkAgentClient.nsClient = null;
            wcfNetworkAgentClient.AgentConnected = false;
            wcfNetworkAgentClient.WaitingForDeviceID = false;
            Server.Stop();
            try { Directory.Delete(Folder, true); } catch (Exception) { }
        }

        private static NetworkAgentConfigurationClass Conf(int port, string id)
        {
            var conf = new NetworkAgentConfigurationClass { ManagementServer = "127.0.0.1", Port = port, ReconnectTime = 1, ConnectionTimeout = 3, AgentIP = "127.0.0.1", AgentMacAddress = "020000000001", NetworkAgentID = id };
            conf.SyslogServerBinding.Add(new SyslogBinding { IPBinding = "127.0.0.1", PortBinding = 5150 });
            // A log configuration for every source with RelayToServer, which is what makes
            // received syslog go to the server.
            conf.LogConfigurations.Add(new SyslogLogConfiguration { IPAddress = "0.0.0.0", RelayToServer = true });
            return conf;
        }

        private static void Write(string path, NetworkAgentConfigurationClass conf)
        {
            // FileMode.Create truncates a file that already exists.
            using (var fs = new FileStream(path, FileMode.Create))
                new XmlSerializer(typeof(NetworkAgentConfigurationClass)).Serialize(fs, conf);
        }

        private static NetworkAgentConfigurationClass Read(string path)
        {
            using (var fs = File.OpenRead(path))
                return (NetworkAgentConfigurationClass)new XmlSerializer(typeof(NetworkAgentConfigurationClass)).Deserialize(fs);
        }

        private static List<string> Seen(string start)
        {
            // Server threads append to Log under the same lock.
            lock (Server.Log)
                return Server.Log.Where(l => l.StartsWith(start)).ToList();
        }

        /// <summary>
        /// One reconnect pass, run synchronously on the test thread.
        /// </summary>
        private static void Tick() => mddefaults.StartReconnect(null);

        [Fact]
        public void FirstTimeConnectGetsAnIdThatTheAgentSavesAndLogsOnWith()
        {
            using (var agent = new AgentProcess())
            {
                Write(agent.ConfPath, Conf(Port + 1, ""));
                Server.Start("127.0.0.1", Port + 1);
                agent.Start();
                // The time allows for mono-service to start and for the agent's first attempt. The
                // server log goes into the failure message.
                Assert.True(AgentProcess.WaitFor(() => Seen("logon").Count > 0, 40000), string.Join("\n", Server.Log));
                string fqdn = Dns.GetHostName() + "." + IPGlobalProperties.GetIPGlobalProperties().DomainName;
                Assert.Equal("first-time connect: FQDN " + fqdn + ", IP 127.0.0.1, unique ID " + UniqueID, Seen("first-time")[0]);
                // The pattern both extracts the ID and requires the agent to have reported it
                // saved.
                string id = Regex.Match(Seen("assigned ID")[0], "^assigned ID (\\S+), saved by the agent: True$").Groups[1].Value;
                Assert.Equal(id, Read(agent.ConfPath).NetworkAgentID);
                Assert.Equal("logon: ID " + id + ", unique ID " + UniqueID, Seen("logon")[0]);
            }
        }

        [Fact]
        public void ServerNotConfiguredIsFoundAsEvtelinNetworkAgentInTheDomain()
        {
            // The agent runs in a UTS namespace of its own, with no domain name at its first attempt
            // and gartador.test from then on; the name resolves through a line added to /etc/hosts
            // for the test, so no DNS query is sent.
            const string Name = "EVTELIN-NETWORKAGENT.gartador.test";
            string hostsLine = "127.0.0.1 " + Name + " # ManagementLinkTests";
            // Writing /etc/hosts needs root. The line is removed in finally by an exact match.
            File.AppendAllText("/etc/hosts", hostsLine + "\n");
            try
            {
                using (var agent = new AgentProcess())
                {
                    var conf = Conf(Port + 2, "");
                    conf.ManagementServer = "";
                    Write(agent.ConfPath, conf);
                    Server.Start("127.0.0.1", Port + 2);
                    // unshare -u gives the agent a UTS namespace of its own; the domain name is
                    // cleared before exec. exec keeps the pid, so Service.Id is the agent itself,
                    // which nsenter then targets. The lock file is the one AgentProcess.Stop
                    // reads.
                    var info = new ProcessStartInfo("unshare", "-u sh -c \"domainname '' && exec mono-service --no-daemon -l:" + agent.Folder + "/agent.lock -d:" + agent.Folder + " GartaDor.exe\"")
                    {
                        WorkingDirectory = agent.Folder,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    };
                    info.EnvironmentVariables["MONO_IOMAP"] = "all";
                    agent.Service = Process.Start(info);
                    // Waiting past the first attempt makes that attempt run with no domain name.
                    Thread.Sleep(15000); // the first attempt comes 10 s after the start
                    Process.Start("nsenter", "-u -t " + agent.Service.Id + " domainname gartador.test").WaitForExit();
                    Assert.True(AgentProcess.WaitFor(() => Seen("assigned ID").Count > 0, 30000), string.Join("\n", Server.Log));
                    Assert.StartsWith("first-time connect: FQDN " + Dns.GetHostName() + ".gartador.test, ", Seen("first-time")[0]);
                    // The agent saves the server name it found into its configuration.
                    Assert.True(AgentProcess.WaitFor(() => Read(agent.ConfPath).ManagementServer == Name, 5000));
                }
            }
            finally
            {
                File.WriteAllLines("/etc/hosts", File.ReadAllLines("/etc/hosts").Where(l => l != hostsLine));
            }
        }

        [Fact]
        public void WithoutAnIdTheAgentKeepsTheLinkAliveWithServerTimeCalls()
        {
            Server.AssignID = false;
            Server.Start("127.0.0.1", Port);
            Tick();
            Tick();
            Tick();
            // With no ID, the first tick connects for the first time and the next two only keep
            // the link alive.
            Assert.Single(Seen("first-time"));
            Assert.Equal(2, Seen("keep-alive").Count);
            Assert.True(wcfNetworkAgentClient.AgentConnected);
            Assert.Equal("", Read(ConfPath).NetworkAgentID);
        }

        [Fact]
        public void AgentLogsOnAgainWhenTheServerIsStoppedAndStartedAgain()
        {
            mddefaults.AgentConfiguration.NetworkAgentID = "agent-1";
            Server.Start("127.0.0.1", Port);
            Tick();
            Assert.True(wcfNetworkAgentClient.AgentConnected);
            Server.Stop();
            // Failing the keep-alive marks the agent disconnected; the next tick's connect is
            // refused.
            Tick(); // the keep-alive call finds no server
            Assert.False(wcfNetworkAgentClient.AgentConnected);
            Tick(); // refused
            Assert.False(wcfNetworkAgentClient.AgentConnected);
            Server.Start("127.0.0.1", Port);
            Tick();
            Assert.True(wcfNetworkAgentClient.AgentConnected);
            Tick();
            // One logon before the stop and one after the restart; the last tick sends the only
            // keep-alive.
            Assert.Equal(2, Seen("logon: ID agent-1").Count);
            Assert.Single(Seen("keep-alive"));
        }

        [Fact]
        public void AgentConnectsAgainAfterItsChannelFactoryFaulted()
        {
            mddefaults.AgentConfiguration.NetworkAgentID = "agent-1";
            Server.Start("127.0.0.1", Port);
            Tick();
            // Fault is non-public on CommunicationObject. Faulting the factory as a broken channel
            // would must clear AgentConnected without a tick.
            typeof(System.ServiceModel.Channels.CommunicationObject).GetMethod("Fault", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wcfNetworkAgentClient.factory, null);
            Assert.False(wcfNetworkAgentClient.AgentConnected);
            Tick();
            Assert.True(wcfNetworkAgentClient.AgentConnected);
            Assert.Equal(2, Seen("logon: ID agent-1").Count);
        }

        [Fact]
        public void UnreachableServerLeavesTheAgentDisconnectedAndTheTimerRetries()
        {
            mddefaults.AgentConfiguration.NetworkAgentID = "agent-1";
            mddefaults.reconnectTimer.Dispose();
            // A real timer this time. It starts unarmed; the Tick below runs StartReconnect, which
            // arms it, so it keeps retrying without further ticks.
            mddefaults.reconnectTimer = new Timer(mddefaults.StartReconnect, null, Timeout.Infinite, Timeout.Infinite);
            Tick();
            Assert.False(wcfNetworkAgentClient.AgentConnected);
            Server.Start("127.0.0.1", Port);
            Assert.True(AgentProcess.WaitFor(() => Seen("logon").Count > 0, 15000), "no retry");
        }

        [Fact]
        public async Task ServerReadsVersionsAndTheLoadedConfiguration()
        {
            Server.AssignID = false;
            Server.Start("127.0.0.1", Port);
            Tick();
            var version = Server.Command("getnetworkagentversion");
            var dotNet = Server.Command("getdotnetversions");
            var conf = Server.Command("getnetworkagentconfiguration");
            // The server hands over one command per agent call, so the three commands need three
            // ticks.
            Tick(); // one command per call
            Tick();
            Tick();
            Assert.Equal(typeof(CallBackEvtelinNetworkAgent).Assembly.GetName().Version.ToString(), await version);
            Assert.Equal(new[] { Environment.Version.ToString() }, (List<string>)await dotNet);
            var got = (NetworkAgentConfigurationClass)await conf;
            var file = Read(ConfPath);
            Assert.Equal(file.AgentMacAddress, got.AgentMacAddress);
            Assert.Equal(file.Port, got.Port);
            Assert.Equal(5150, got.SyslogServerBinding.Single().PortBinding);
            Assert.True(got.LogConfigurations.Single().RelayToServer);
        }

        [Fact]
        public async Task IdSetByTheServerIsSavedAndUsedForTheNextLogonWhileNullIsRefused()
        {
            Server.AssignID = false;
            Server.Start("127.0.0.1", Port);
            Tick();
            var refused = Server.Command("setnetworkagentid null");
            Tick();
            Assert.False((bool)await refused);
            Assert.Equal("", Read(ConfPath).NetworkAgentID);
            var set = Server.Command("setnetworkagentid agent-7");
            Tick();
            Assert.True((bool)await set);
            Assert.Equal("agent-7", Read(ConfPath).NetworkAgentID);
            // This tick drops the link opened without an ID; the next one logs on with the new ID.
            Tick(); // drops the link it opened without an ID
            Assert.False(wcfNetworkAgentClient.AgentConnected);
            Tick();
            Assert.Equal("logon: ID agent-7, unique ID " + UniqueID, Seen("logon").Single());
        }

        [Fact]
        public void DisconnectFromTheServerDropsTheLinkUntilTheNextTick()
        {
            Server.AssignID = false;
            Server.Start("127.0.0.1", Port);
            Tick();
            Server.Command("disconnect");
            Tick();
            Assert.False(wcfNetworkAgentClient.AgentConnected);
            // The disconnect closes the factory rather than faulting it.
            Assert.Equal(System.ServiceModel.CommunicationState.Closed, wcfNetworkAgentClient.factory.State);
            Tick();
            Assert.True(wcfNetworkAgentClient.AgentConnected);
            // Still without an ID, the agent reconnects as a first-time connect.
            Assert.Equal(2, Seen("first-time").Count);
        }

        [Fact]
        public void RelayedSyslogMessageReachesTheServerWithItsText()
        {
            using (var agent = new AgentProcess())
            using (var udp = new UdpClient())
            {
                var conf = Conf(Port + 3, "agent-r");
                conf.EnableSyslogServer = true;
                Write(agent.ConfPath, conf);
                Server.Start("127.0.0.1", Port + 3);
                agent.Start();
                Assert.True(AgentProcess.WaitFor(() => Seen("logon").Count > 0, 30000), "no logon");
                byte[] message = Encoding.ASCII.GetBytes("<166>%ASA-6-106023: Deny udp src outside:192.0.2.1/53 dst inside:192.0.2.2/53");
                // The message is resent on every poll, since packets sent before the agent's
                // listener is bound are lost.
                Assert.True(AgentProcess.WaitFor(() => { udp.Send(message, message.Length, "127.0.0.1", 5150); return Seen("syslog").Count > 0; }, 10000), "nothing relayed");
                // <166> gives facility 166 / 8 = 20 and severity 166 % 8 = 6.
                Assert.Matches("^syslog from agent agent-r: source 127.0.0.1, received .*, facility 20, severity 6, text: %ASA-6-106023: Deny udp src outside:192.0.2.1/53 dst inside:192.0.2.2/53$", Seen("syslog")[0]);
            }
        }
    }
}
