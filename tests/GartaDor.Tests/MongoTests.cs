using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using FGGeneral;
using MongoDB.Bson;
using Xunit;

namespace GartaDor.Tests
{
    /// <summary>
    /// The stand-in MongoServer on 127.0.0.1:27117 for the whole class (the driver in the test's
    /// application domain keeps its connections), with the lines it prints.
    /// </summary>
    public sealed class MongoServerFixture : IDisposable
    {
        public const int Port = 27117;
        public readonly List<string> Lines = new List<string>();
        private readonly Process _server;

        public MongoServerFixture()
        {
            _server = Process.Start(new ProcessStartInfo("mono", "MongoServer.exe " + Port) { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true });
            // Lines are added on the process's reader thread, hence the lock.
            _server.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Lines) Lines.Add(e.Data); };
            _server.BeginOutputReadLine();
            // The result is not checked; if the server never starts, the tests fail at their own
            // assertions.
            AgentProcess.WaitFor(() => { try { new TcpClient("127.0.0.1", Port).Close(); return true; } catch (SocketException) { return false; } }, 15000);
        }

        public void Dispose()
        {
            if (!_server.HasExited)
                _server.Kill();
            _server.WaitForExit(5000);
        }
    }

    /// <summary>
    /// Syslog into MongoDB: the agent's MongoDBConnectionString setting points at the stand-in, in
    /// GartaDor.exe.config as a user sets it.
    /// </summary>
    public class MongoTests : IClassFixture<MongoServerFixture>
    {
        /// <summary>
        /// Port and database must match Port and the prefix that Stored looks for.
        /// </summary>
        private const string Setting = "mongodb://127.0.0.1:27117/testdatabase";
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private static AppDomain _domain;
        private readonly List<string> _lines;

        public MongoTests(MongoServerFixture server)
        {
            _lines = server.Lines;
            // One fixture serves the whole class, so each test starts with the lines emptied.
            lock (_lines)
                _lines.Clear();
        }

        /// <summary>The documents the stand-in printed for one collection.</summary>
        private List<BsonDocument> Stored(string collection)
        {
            lock (_lines)
                return _lines.Where(l => l.StartsWith("testdatabase." + collection + " ")).Select(l => BsonDocument.Parse(l.Substring(l.IndexOf(' ') + 1))).ToList();
        }

        /// <summary>GartaDor.exe.config with the setting pointing at the stand-in.</summary>
        private static void WriteConfig(string path)
        {
            var config = XDocument.Load(Path.Combine(Bin, "GartaDor.exe.config"));
            // Single throws if the key is missing or appears twice in the config.
            config.Descendants("add").Single(a => (string)a.Attribute("key") == "MongoDBConnectionString").SetAttributeValue("value", Setting);
            config.Save(path);
        }

        /// <summary>
        /// Hands a packet built here to Startup.SyslogReceived in an application domain of its own
        /// whose configuration file carries the setting (Mono's ConfigurationManager.AppSettings is
        /// read-only and not reloaded after a change to the file). The domain lives as long as the
        /// test host: AppDomain.Unload crashes Mono's test host while the driver's threads run.
        /// </summary>
        private static void Receive(string address, string text)
        {
            // One static domain serves every test in this class, created on first use.
            if (_domain == null)
            {
                WriteConfig(Path.Combine(Bin, "MongoTests.config"));
                _domain = AppDomain.CreateDomain("mongo", null, new AppDomainSetup { ApplicationBase = Bin, ConfigurationFile = Path.Combine(Bin, "MongoTests.config") });
            }
            // Each call gets a new proxy, but Startup's static state in the domain persists
            // between calls.
            var agent = (AgentDomain)_domain.CreateInstanceAndUnwrap(typeof(AgentDomain).Assembly.FullName, typeof(AgentDomain).FullName);
            agent.Receive(address, text);
        }

        public sealed class AgentDomain : MarshalByRefObject
        {
            public void Receive(string address, string text)
            {
                // Created once per domain and reused by later calls.
                if (Startup.Mongo == null)
                    Startup.Mongo = new MongoDB_COntext("", "", "", "");
                Startup.SyslogReceived(new SyslogPacket(DateTime.Now, address, Encoding.UTF8.GetBytes(text), true));
            }
        }

        [Fact]
        public void AgentUnderMonoServiceStoresReceivedSyslogInMongo()
        {
            using (var agent = new AgentProcess())
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var conf = new NetworkAgentConfigurationClass { ManagementServer = "127.0.0.1", Port = 27101, ReconnectTime = 10, ConnectionTimeout = 120, NetworkAgentID = " ", EnableSyslogServer = true };
                conf.SyslogServerBinding.Add(new SyslogBinding { IPBinding = "127.0.0.1", PortBinding = 5140 });
                conf.LogConfigurations.Add(new SyslogLogConfiguration { IPAddress = "0.0.0.0" });
                using (var fs = new FileStream(agent.ConfPath, FileMode.Create))
                    new XmlSerializer(typeof(NetworkAgentConfigurationClass)).Serialize(fs, conf);
                WriteConfig(Path.Combine(agent.Folder, "GartaDor.exe.config"));
                agent.Start();

                // <134> gives facility 134 / 8 = 16 and severity 134 % 8 = 6.
                byte[] message = Encoding.ASCII.GetBytes("<134>mongotest: link up on port 7");
                // Resent on every poll until the agent's listener is bound and the document is
                // stored.
                Assert.True(AgentProcess.WaitFor(() => { udp.Send(message, message.Length, "127.0.0.1", 5140); return Stored("syslog").Count > 0; }, 40000));
                BsonDocument doc = Stored("syslog")[0];
                Assert.Equal("127.0.0.1", doc["Source"].AsString);
                Assert.Equal(6, doc["Severity"].AsInt32);
                Assert.Equal(16, doc["Facility"].AsInt32);
                Assert.Equal("mongotest: link up on port 7", doc["Event"].AsString);
                // Date lies within two minutes of now, and UTC within five seconds of Date.
                Assert.True(Math.Abs((DateTime.UtcNow - doc["Date"].ToUniversalTime()).TotalMinutes) < 2);
                Assert.True(Math.Abs((doc["UTC"].ToUniversalTime() - doc["Date"].ToUniversalTime()).TotalSeconds) < 5);
                // A message that is not a firewall event is not parsed into Firepower.
                Assert.Empty(Stored("Firepower"));
            }
        }

        [Fact]
        public void FirewallEventIsAlsoParsedIntoFirepower()
        {
            Receive("192.168.45.45", "<134>%FTD-6-430003: DeviceUUID: 1f2e, Protocol: TCP, SrcIP: 10.1.2.3, DstIP: 93.184.216.34, SrcPort: 51514, DstPort: 443, "
                + "Policy: Default Allow All, AccessControlRuleName: Web Out, UserAgent: Mozilla/5.0 (X11), URL: https://example.org/a b, Unknown: x");
            Assert.True(AgentProcess.WaitFor(() => Stored("Firepower").Count > 0, 10000));
            // The raw message is stored in syslog as well.
            Assert.Single(Stored("syslog"));
            BsonDocument doc = Stored("Firepower")[0];
            Assert.Equal("192.168.45.45", doc["Source"].AsString);
            Assert.Equal("TCP", doc["Protocol"].AsString);
            Assert.Equal("10.1.2.3", doc["SrcIP"].AsString);
            Assert.Equal("93.184.216.34", doc["DstIP"].AsString);
            Assert.Equal("51514", doc["SrcPort"].AsString);
            Assert.Equal("443", doc["DstPort"].AsString);
            Assert.Equal("Default Allow All", doc["Policy"].AsString);
            // The rule name ends at its first space, and the stored field is spelled
            // AccessControlRulename. The URL keeps its space.
            Assert.Equal("Web", doc["AccessControlRulename"].AsString);
            Assert.Equal("Mozilla/5.0 (X11)", doc["UserAgent"].AsString);
            Assert.Equal("https://example.org/a b", doc["URL"].AsString);
            // Keys outside the parsed set are dropped.
            Assert.False(doc.Contains("DeviceUUID") || doc.Contains("Unknown"));
        }

        [Fact]
        public void FirewallEventWithoutProtocolStoresRawDocumentOnly()
        {
            // <132> gives facility 16 and severity 4. The message has no "Protocol" key.
            Receive("192.168.45.45", "<132>%FTD-4-106023: Deny tcp src outside:10.1.2.3/51514 dst inside:10.0.0.1/22");
            // Another device's event with "Protocol" is not parsed either; once it is stored, the
            // first message's inserts are done.
            Receive("192.168.45.46", "<134>other device, Protocol: UDP");
            Assert.True(AgentProcess.WaitFor(() => Stored("syslog").Count == 2, 10000));
            Assert.Empty(Stored("Firepower"));
        }
    }
}
