using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;
using FGGeneral;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace GartaDor.Tests
{
    /// <summary>
    /// The syslog server: receiving and logging (the agent under mono-service), managing bindings and
    /// log configurations from the server (CallBackEvtelinNetworkAgent in this process), archiving.
    /// Ports: UDP 5160-5162 on 127.0.0.1.
    /// </summary>
    public class SyslogTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "gartador-syslog-" + Guid.NewGuid().ToString("N"));
        private string Logs => Path.Combine(Folder, "Logs");
        private readonly CallBackEvtelinNetworkAgent Agent = new CallBackEvtelinNetworkAgent();

        public SyslogTests()
        {
            // The configuration lives in statics, so each test sets it again for its own folder.
            Directory.CreateDirectory(Logs);
            Startup.AgentPath = Folder;
            mddefaults.AgentConfiguration = new NetworkAgentConfigurationClass { LogPath = Logs };
            Startup.LogConfList = mddefaults.AgentConfiguration.LogConfigurations;
            // Any allows every sender for the tests that call into this process.
            Startup.AllowedIP = new List<IPAddress> { IPAddress.Any };
            Startup.Logger = new LogfileLogging(LogFileType.SYSLOG, "Syslog", 100);
        }

        public void Dispose()
        {
            // Stops every server so the next test can bind the same ports.
            foreach (var server in Startup.SysLogList)
                server.StopSyslogServer();
            Startup.SysLogList.Clear();
            try { Directory.Delete(Folder, true); } catch (Exception) { }
        }

        /// <summary>
        /// Separators are stripped from the short date so the name is a single file, not nested
        /// directories.
        /// </summary>
        private static string DayFile(string logs, string device) =>
            Path.Combine(logs, device, DateTime.Now.ToShortDateString().Replace("-", "").Replace("/", "") + ".log");

        private static string[] Lines(string path)
        {
            if (!File.Exists(path))
                return new string[0];
            // The logger keeps the file open for writing, so the read has to share ReadWrite
            // access.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(fs).ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static void Send(string from, int port, string text)
        {
            // Binding to the given source address with port 0 makes the agent see that sender; any
            // 127.x address works because the whole block is loopback on Linux.
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Parse(from), 0)))
                client.Send(Encoding.ASCII.GetBytes(text), text.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        /// <summary>Sends text from 127.0.0.1 and waits until its line is in 127.0.0.1's daily file.</summary>
        private bool Logged(int port, string text)
        {
            Send("127.0.0.1", port, "<13>" + text);
            // The priority prefix is not written, so the line ends with the sender's address and
            // the text.
            return AgentProcess.WaitFor(() => Lines(DayFile(Logs, "127.0.0.1")).Any(l => l.EndsWith(" " + text)), 5000);
        }

        /// <summary>Whether a socket is bound to 127.0.0.1:port (Mono binds with SO_REUSEADDR, so a test bind proves nothing).</summary>
        private static bool Bound(int port) => new StreamReader("/proc/net/udp").ReadToEnd().Contains(" 0100007F:" + port.ToString("X4") + " ");

        private NetworkAgentConfigurationClass SavedConfiguration()
        {
            using (var fs = File.OpenRead(Path.Combine(Folder, "networkagent.conf")))
                return (NetworkAgentConfigurationClass)new XmlSerializer(typeof(NetworkAgentConfigurationClass)).Deserialize(fs);
        }

        [Fact]
        public void DevicesAreLoggedToTheirOwnDailyFilesFilteredAndAllowedOnly()
        {
            using (var agent = new AgentProcess())
            {
                // LogPath does not exist yet: the agent makes it.
                string logs = Path.Combine(agent.Folder, "Logs");
                var conf = new NetworkAgentConfigurationClass { ManagementServer = "127.0.0.1", Port = 5160, ReconnectTime = 600, EnableSyslogServer = true, LogPath = logs };
                conf.SyslogServerBinding.Add(new SyslogBinding { IPBinding = "127.0.0.1", PortBinding = 5160 });
                conf.AllowedIP.AddRange(new[] { "127.0.0.1", "127.0.0.2" });
                // 127.0.0.1 has its own configuration (Startup adds "106023" to this first one);
                // 127.0.0.2 falls back to 0.0.0.0, which has no filter.
                conf.LogConfigurations.Add(new SyslogLogConfiguration { IPAddress = "127.0.0.1", Filter = { "keep" }, LogToFile = true });
                conf.LogConfigurations.Add(new SyslogLogConfiguration { IPAddress = "0.0.0.0", LogToFile = true });
                using (var fs = new FileStream(agent.ConfPath, FileMode.Create))
                    new XmlSerializer(typeof(NetworkAgentConfigurationClass)).Serialize(fs, conf);
                agent.Start();
                Assert.True(AgentProcess.WaitFor(() => Bound(5160), 30000), "the agent never bound 127.0.0.1:5160");

                Send("127.0.0.3", 5160, "<13>keep from a sender not allowed");
                Send("127.0.0.1", 5160, "<134>keep one");
                Send("127.0.0.2", 5160, "<13>other one");
                Send("127.0.0.1", 5160, "<134>drop this");
                Send("127.0.0.1", 5160, "<134>keep two");
                Send("127.0.0.2", 5160, "<13>other two");
                string first = DayFile(logs, "127.0.0.1"), second = DayFile(logs, "127.0.0.2");
                Assert.True(AgentProcess.WaitFor(() => Lines(first).Length >= 2 && Lines(second).Length >= 2, 20000));

                foreach (var (file, device, texts) in new[] { (first, "127.0.0.1", new[] { "keep one", "keep two" }), (second, "127.0.0.2", new[] { "other one", "other two" }) })
                {
                    // Exactly one file per device: everything of the day goes into the same daily
                    // file.
                    Assert.Equal(new[] { file }, Directory.GetFiles(Path.Combine(logs, device)));
                    string[] lines = Lines(file);
                    // A line is the date, the sender's address and the text with the priority
                    // removed, in arrival order.
                    Assert.Equal(texts.Select(t => " " + device + " " + t), lines.Select(l => l.Substring(l.IndexOf(" " + device + " "))));
                    foreach (string line in lines)
                        Assert.InRange(DateTime.Parse(line.Substring(0, line.IndexOf(" " + device + " "))), DateTime.Now.AddMinutes(-2), DateTime.Now);
                }
                Assert.False(Directory.Exists(Path.Combine(logs, "127.0.0.3")));
                // A stop ends the LogfileLogging threads without a fatal error.
                Assert.True(agent.Stop());
                Assert.Equal(0, agent.Service.ExitCode);
            }
        }

        [Fact]
        public void AgentListensWithoutLogConfigurationsAndRecordsAnErrorThatEndsItsStart()
        {
            using (var agent = new AgentProcess())
            {
                var conf = new NetworkAgentConfigurationClass { ManagementServer = "127.0.0.1", Port = 5162, ReconnectTime = 600, EnableSyslogServer = true };
                conf.SyslogServerBinding.Add(new SyslogBinding { IPBinding = "127.0.0.1", PortBinding = 5162 });
                void Start()
                {
                    using (var fs = new FileStream(agent.ConfPath, FileMode.Create))
                        new XmlSerializer(typeof(NetworkAgentConfigurationClass)).Serialize(fs, conf);
                    agent.Start();
                }
                Start();
                Assert.True(AgentProcess.WaitFor(() => Bound(5162), 30000), "the agent never bound 127.0.0.1:5162");
                Assert.True(agent.Stop());

                // An unparseable allowed address makes the start fail, and the error goes to the
                // agent's event log.
                conf.AllowedIP.Add("no address");
                Start();
                string log = Path.Combine(agent.Folder, "eventlog");
                Assert.True(AgentProcess.WaitFor(() => Directory.Exists(log) && Directory.GetFiles(log, "*.log", SearchOption.AllDirectories)
                    .Any(f => File.ReadAllText(f).Contains("Error in StartGartaDorWorkerThread")), 30000));
            }
        }

        [Fact]
        public void BindingsAreListedAddedStoppedStartedAndRemoved()
        {
            // The fallback configuration lets the lines sent after the restart be written.
            Startup.LogConfList.Add(new SyslogLogConfiguration { IPAddress = "0.0.0.0", LogToFile = true });
            Assert.True(Agent.NetworkAgentAddSyslogServerBinding(new SyslogBinding { IPBinding = "127.0.0.1", PortBinding = 5161 }));
            // A binding to the same address and port is refused.
            Assert.False(Agent.NetworkAgentAddSyslogServerBinding(new SyslogBinding { IPBinding = "127.0.0.1", PortBinding = 5161 }));
            var info = Agent.NetworkAgentGetSyslogServerBindingsAsList().Single();
            Assert.Equal(("127.0.0.1", 5161, true), (info.IPBinding, info.PortBinding, info.State));
            // The UUID is in the canonical Guid string form.
            Assert.Equal(Guid.Parse(info.UUID).ToString(), info.UUID);
            Assert.Equal(5161, SavedConfiguration().SyslogServerBinding.Single(b => b.IPBinding == "127.0.0.1").PortBinding);
            Assert.True(Bound(5161));

            // Stopped before any traffic: Mono refuses Shutdown on a UDP socket that never received.
            Assert.True(Agent.NetworkAgentStopSyslogServerBinding(info.UUID));
            Assert.False(Agent.NetworkAgentGetSyslogServerBindingsAsList().Single().State);
            Assert.True(AgentProcess.WaitFor(() => !Bound(5161), 3000));
            Assert.True(Agent.NetworkAgentStartSyslogServerBinding(info.UUID));
            Assert.True(Agent.NetworkAgentGetSyslogServerBindingsAsList().Single().State);
            Assert.True(Logged(5161, "after restart"));
            // The byte count goes past Int16 without an overflow.
            for (int i = 0; i < 9; i++)
                Send("127.0.0.1", 5161, "<13>" + new string('x', 4000));
            // Nine datagrams of 4004 bytes each ("<13>" plus 4000) total 36036 bytes, past Int16's
            // 32767, so a 16-bit counter would have wrapped before reaching 36000.
            Assert.True(AgentProcess.WaitFor(() => Startup.SysLogList.Single().TotalByteCounts > 36000, 5000));

            // An unknown UUID is refused.
            Assert.False(Agent.NetworkAgentRemoveSyslogServerBinding(Guid.NewGuid().ToString()));
            Assert.True(Agent.NetworkAgentRemoveSyslogServerBinding(info.UUID));
            Assert.Empty(Agent.NetworkAgentGetSyslogServerBindingsAsList());
            Assert.Empty(SavedConfiguration().SyslogServerBinding);
            Assert.True(AgentProcess.WaitFor(() => !Bound(5161), 3000));

            // An address this machine does not have can't be bound: the add says so.
            Assert.False(Agent.NetworkAgentAddSyslogServerBinding(new SyslogBinding { IPBinding = "203.0.113.7", PortBinding = 5161 }));
            // The binding that failed to bind is still listed, with State false.
            Assert.False(Agent.NetworkAgentGetSyslogServerBindingsAsList().Single().State);
        }

        [Fact]
        public void LogConfigurationsAreListedAddedAndRemoved()
        {
            Assert.True(Agent.NetworkAgentAddSyslogLogConfiguration(new SyslogLogConfiguration { IPAddress = "10.0.0.1", Filter = { "link" }, LogToFile = true }));
            Assert.True(Agent.NetworkAgentAddSyslogLogConfiguration(new SyslogLogConfiguration { IPAddress = "0.0.0.0" }));
            // A second configuration for the same address is refused even with different settings.
            Assert.False(Agent.NetworkAgentAddSyslogLogConfiguration(new SyslogLogConfiguration { IPAddress = "10.0.0.1", RelayToServer = true }));
            Assert.Equal(new[] { "10.0.0.1", "0.0.0.0" }, Agent.NetworkAgentGetSyslogLogConfigurationsAsList().Select(c => c.IPAddress));
            var saved = SavedConfiguration().LogConfigurations;
            Assert.Equal(new[] { "10.0.0.1", "0.0.0.0" }, saved.Select(c => c.IPAddress));
            Assert.Equal(("link", true, false), (saved[0].Filter.Single(), saved[0].LogToFile, saved[0].RelayToServer));

            // Removal matches on the address only.
            Assert.True(Agent.NetworkAgentRemoveSyslogLogConfiguration(new SyslogLogConfiguration { IPAddress = "10.0.0.1" }));
            Assert.Equal("0.0.0.0", Agent.NetworkAgentGetSyslogLogConfigurationsAsList().Single().IPAddress);
            Assert.Equal("0.0.0.0", SavedConfiguration().LogConfigurations.Single().IPAddress);
        }

        [Fact]
        public void RolledOverFileIsHashedZippedAndDeleted()
        {
            var logger = new LogfileLogging(LogFileType.SYSLOG, "Syslog", 100);
            var events = new List<string>();
            string md5 = null;
            logger.LogFileCreated += p => events.Add("created " + p.Filename);
            logger.StartArchive += (d, f, t) => events.Add("start " + d + " " + f);
            logger.UpdateLogfile += (d, f, m, p, a, s) => { md5 = m; events.Add("hashed " + f + " " + s); };
            logger.UpdateArchiveStatusOnLogfile += (d, f, a, s) => events.Add("archived " + f + " " + a + " " + s);
            logger.StopArchive += (d, f, t) => events.Add("stop " + d + " " + f);
            string device = Path.Combine(Logs, "10.0.0.9"), archive = Path.Combine(Folder, "Archive");
            Directory.CreateDirectory(device);
            Directory.CreateDirectory(archive);
            LogFileQueueData Line(string file, string text) => new LogFileQueueData { Device = "10.0.0.9", LogFilePath = device, LogfileName = file, LogDate = "d", EventData = text, FileType = LogFileType.SYSLOG, PutToArchive = true, ArchiveFolder = archive };

            logger.PutToLogQueue(Line("a.log", "one"));
            logger.PutToLogQueue(Line("a.log", "two"));
            string old = Path.Combine(device, "a.log");
            Assert.True(AgentProcess.WaitFor(() => Lines(old).Length == 2, 5000));
            var props = logger["10.0.0.9"];
            // FileSize is the length before the last line was written (read before the flush).
            Assert.Equal(("a.log", 2L, (long)"d 10.0.0.9 one".Length + Environment.NewLine.Length), (props.Filename, props.EventCount, props.FileSize));
            Assert.InRange(props.LastWrite, DateTime.Now.AddMinutes(-1), DateTime.Now);
            string content = File.ReadAllText(old);

            // A different file name for the same device rolls a.log over: it is hashed, zipped
            // into the archive folder and deleted.
            logger.PutToLogQueue(Line("b.log", "three"));
            string zip = Path.Combine(archive, "a.log.zip");
            Assert.True(AgentProcess.WaitFor(() => !File.Exists(old) && events.Count == 5, 20000), string.Join("; ", events));
            // The new file is created before the old one is archived, and the stop event comes
            // last.
            Assert.Equal(new[] { "created b.log", "start 10.0.0.9 a.log", "hashed a.log 1", "archived a.log True 3", "stop 10.0.0.9 a.log" }, events);
            // The reported hash is the lowercase hex MD5 of the rolled-over file as it was before
            // archiving.
            Assert.Equal(string.Concat(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(content)).Select(b => b.ToString("x2"))), md5);
            using (var zf = new ZipFile(zip))
                Assert.Equal(content, new StreamReader(zf.GetInputStream(zf.GetEntry("a.log"))).ReadToEnd());
            // The counters restart with the new file.
            Assert.Equal(("b.log", 1L), (logger["10.0.0.9"].Filename, logger["10.0.0.9"].EventCount));
            Assert.Equal(new[] { "d 10.0.0.9 three" }, Lines(Path.Combine(device, "b.log")));
        }

        [Fact]
        public void WriterGoesOnAfterALineThatFailsAndWritesExchangeLines()
        {
            var logger = new LogfileLogging(LogFileType.SYSLOG, "Syslog", 100);
            string device = Path.Combine(Logs, "10.0.0.8"), file = Path.Combine(device, "a.log");
            Directory.CreateDirectory(device);
            LogFileQueueData Line(string name, LogFileType type, string text) => new LogFileQueueData { Device = "10.0.0.8", LogFilePath = device, LogfileName = name, LogDate = "d", LogSeverityText = "Error", EventData = text, FileType = type };

            logger.PutToLogQueue(Line("a.log", LogFileType.SYSLOG, "one"));
            Assert.True(AgentProcess.WaitFor(() => Lines(file).Length == 1, 5000));
            logger.PutToLogQueue(Line(null, LogFileType.SYSLOG, "no file name"));
            // Gives the writer time to take the line without a file name before the next one is
            // queued, so the following wait shows that the writer survived it and that it wrote
            // nothing.
            System.Threading.Thread.Sleep(1000);
            logger.PutToLogQueue(Line("a.log", LogFileType.ExchangeLogFile, "two"));
            Assert.True(AgentProcess.WaitFor(() => Lines(file).Length == 2, 5000));
            // Exchange lines are tab-separated: date, severity text, device, event text.
            Assert.Equal("d\tError\t10.0.0.8\ttwo", Lines(file)[1]);
        }

        [Fact]
        public void PriorityGivesFacilityAndSeverityAndTheTextFollowsIt()
        {
            var packet = new SyslogPacket(DateTime.Now, "10.0.0.1", Encoding.ASCII.GetBytes("<134>link up\0"), true);
            // 134 = 16 * 8 + 6, so facility is priority / 8 and severity is priority % 8. The
            // trailing NUL is not part of the text.
            Assert.Equal((16, 6, "link up"), (packet.Facility, packet.Severity, packet.ToString()));
            packet = new SyslogPacket(DateTime.Now, "10.0.0.1", Encoding.ASCII.GetBytes("<7>x\0"), true);
            Assert.Equal((0, 7, "x"), (packet.Facility, packet.Severity, packet.ToString()));
            packet = new SyslogPacket(DateTime.Now, "10.0.0.1", Encoding.ASCII.GetBytes("no priority <1>\0"), true);
            // Without a leading priority both values are 0, and the whole text is kept, including
            // a "<1>" that is not at the start.
            Assert.Equal((0, 0, "no priority <1>"), (packet.Facility, packet.Severity, packet.ToString()));
        }

        [Fact]
        public void OwnConfigurationComesBeforeTheFallBackWhichFiltersBySubstring()
        {
            Startup.LogConfList.Add(new SyslogLogConfiguration { IPAddress = "10.0.0.1", LogToFile = false });
            Startup.LogConfList.Add(new SyslogLogConfiguration { IPAddress = "0.0.0.0", Filter = { "up", "down" }, LogToFile = true });
            void Receive(string from, string text) => Startup.SyslogReceived(new SyslogPacket(DateTime.Now, from, Encoding.ASCII.GetBytes("<13>" + text + "\0"), true));

            Receive("10.0.0.1", "link up");
            // The filter is a case-sensitive substring match: "link UP" does not contain "up", so
            // only "link went down" and the later "link up" reach the file.
            Receive("10.0.0.2", "link UP");
            Receive("10.0.0.2", "link went down");
            Receive("10.0.0.2", "link up");
            Assert.True(AgentProcess.WaitFor(() => Lines(DayFile(Logs, "10.0.0.2")).Length == 2, 5000));
            Assert.EndsWith(" 10.0.0.2 link went down", Lines(DayFile(Logs, "10.0.0.2"))[0]);
            Assert.False(Directory.Exists(Path.Combine(Logs, "10.0.0.1")));

            // With the fallback removed, a sender without its own configuration is not logged at
            // all.
            Startup.LogConfList.RemoveAt(1);
            Receive("10.0.0.3", "link up");
            Assert.False(Directory.Exists(Path.Combine(Logs, "10.0.0.3")));
        }
    }
}
