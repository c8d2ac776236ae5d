using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using FGGeneral;
using NSSnmpInfo;
using Org.Snmp.Snmp_pp;
using Xunit;

namespace GartaDor.Tests
{
    /// <summary>
    /// Debian's snmpd on udp 127.0.0.1:161 with tests/snmp/snmpd.conf (read community public, write
    /// community private) and the pass script tests/snmp/cisco-pass.sh, in a temp dir of its own.
    /// </summary>
    public sealed class SnmpdFixture : IDisposable
    {
        /// <summary>
        /// Each fixture gets its own directory, so the config, log and persistent state are never
        /// shared with another run.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "gartador-snmp-" + Guid.NewGuid().ToString("N"));
        public string SetsLog => Path.Combine(Dir, "sets.log");
        private readonly Process snmpd;

        public SnmpdFixture()
        {
            Directory.CreateDirectory(Dir);
            string tests = AppDomain.CurrentDomain.BaseDirectory;
            // This walks up from the build output until a directory holds tests/snmp. TrimEnd
            // makes the first step go up a level instead of only dropping the trailing slash. If
            // no ancestor holds it, the loop ends in an exception.
            while (!Directory.Exists(Path.Combine(tests, "tests", "snmp")))
                tests = Path.GetDirectoryName(tests.TrimEnd('/'));
            tests = Path.Combine(tests, "tests", "snmp");
            string conf = Path.Combine(Dir, "snmpd.conf"), log = Path.Combine(Dir, "snmpd.log");
            // The placeholders @DIR@ and @TESTS@ let the checked-in config point at this run's
            // directory and at the pass script.
            File.WriteAllText(conf, File.ReadAllText(Path.Combine(tests, "snmpd.conf")).Replace("@DIR@", Dir).Replace("@TESTS@", tests));
            // -f keeps snmpd in the foreground, so the started process is snmpd itself and Kill
            // stops it. -C skips the default config files. -M /dev/null -m "" loads no MIBs, so
            // snmpd works with numeric OIDs only.
            var info = new ProcessStartInfo("/usr/sbin/snmpd", "-f -C -c " + conf + " -Lf " + log + " -M /dev/null -m \"\"") { UseShellExecute = false };
            // Persistent state, such as values written by a set, lands in the temp directory and
            // not in the system-wide store.
            info.EnvironmentVariables["SNMP_PERSISTENT_DIR"] = Dir;
            snmpd = Process.Start(info);
            // The version banner in the log marks snmpd as ready. Checking HasExited again catches
            // a process that printed the banner and then died.
            if (!AgentProcess.WaitFor(() => snmpd.HasExited || File.Exists(log) && File.ReadAllText(log).Contains("NET-SNMP version"), 15000) || snmpd.HasExited)
            {
                string text = File.Exists(log) ? File.ReadAllText(log) : "";
                Dispose();
                throw new InvalidOperationException("snmpd did not start: " + text);
            }
            global::GartaDor.mddefaults.initDebugEventlog();
        }

        /// <summary>OIDs (no leading dot) that net-snmp's own snmpwalk finds under root, as a second opinion.</summary>
        public List<string> CliWalk(string root)
        {
            // -On prints numeric OIDs and -Oq prints "oid value". For example,
            // ".1.3.6.1.2.1.2.2.1.2.1 lo" becomes "1.3.6.1.2.1.2.2.1.2.1". The " No " filter drops
            // lines such as "No Such Object".
            var info = new ProcessStartInfo("snmpwalk", "-v2c -c public -On -Oq -M /dev/null -m \"\" 127.0.0.1 " + root) { UseShellExecute = false, RedirectStandardOutput = true };
            info.EnvironmentVariables["SNMP_PERSISTENT_DIR"] = Dir;
            using (var p = Process.Start(info))
            {
                // Stdout is read to the end before waiting, so a full pipe cannot block snmpd's
                // walk and the wait together.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit(10000);
                return output.Split('\n').Where(l => l.StartsWith(".") && !l.Contains(" No ")).Select(l => l.Split(' ')[0].Substring(1)).ToList();
            }
        }

        public void Dispose()
        {
            // Kill runs only on a live process, since Dispose is also called from the constructor
            // after snmpd has already exited.
            if (!snmpd.HasExited)
                snmpd.Kill();
            snmpd.WaitForExit(5000);
            // Deletion errors are ignored so that cleanup never fails a test.
            try { Directory.Delete(Dir, true); } catch (Exception) { }
        }
    }

    public class SnmpTests : IClassFixture<SnmpdFixture>, IDisposable
    {
        private const string Ip = "127.0.0.1";
        private const string SysDescr = "1.3.6.1.2.1.1.1.0", SysUpTime = "1.3.6.1.2.1.1.3.0", SysContact = "1.3.6.1.2.1.1.4.0", SysName = "1.3.6.1.2.1.1.5.0", SysLocation = "1.3.6.1.2.1.1.6.0";
        private const string IfDescr = "1.3.6.1.2.1.2.2.1.2", RttMon = "1.3.6.1.4.1.9.9.42";
        private readonly SnmpdFixture snmpd;
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test has its own directory and
        /// WalkFile can expect exactly one file.
        /// </summary>
        private readonly string agentPath = Path.Combine(Path.GetTempPath(), "gartador-snmpwalk-" + Guid.NewGuid().ToString("N"));
        private readonly global::GartaDor.CallBackEvtelinNetworkAgent agent = new global::GartaDor.CallBackEvtelinNetworkAgent();
        private readonly SNMP_Info info = new SNMP_Info();

        public SnmpTests(SnmpdFixture snmpd)
        {
            this.snmpd = snmpd;
            Directory.CreateDirectory(agentPath);
            // A static setting: it decides where the agent writes its SNMPWalk_ files.
            global::GartaDor.Startup.AgentPath = agentPath;
            // what the walks leave behind in the library's static defaults
            SnmpTarget.DefaultTimeout = 5000;
            SnmpTarget.DefaultRetries = 2;
        }

        public void Dispose()
        {
            try { Directory.Delete(agentPath, true); } catch (Exception) { }
        }

        /// <summary>
        /// Port 0 is what most tests pass, and such requests still reach snmpd on 161.
        /// </summary>
        private static DeviceCredential Cred(int version, int port = 0, string read = "public", string write = "private")
        {
            return new DeviceCredential { CredentialType = default(DeviceCredentialType), ProtocolVersion = version, Port = port, CommunityRead = read, CommunityWrite = write };
        }

        private static string Uname()
        {
            // sysDescr is expected to equal this uname output exactly.
            var p = Process.Start(new ProcessStartInfo("uname", "-snrvm") { UseShellExecute = false, RedirectStandardOutput = true });
            string s = p.StandardOutput.ReadToEnd().Trim();
            p.WaitForExit();
            return s;
        }

        private static long MemTotalKb()
        {
            // The MemTotal line reads like "MemTotal:  16318820 kB", so field 1 is the size in kB.
            return long.Parse(File.ReadAllLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
        }

        private List<SNMP_Walk_Data> WalkFile()
        {
            string file = Directory.GetFiles(agentPath, "SNMPWalk_*").Single();
            using (var fs = File.OpenRead(file))
                return (List<SNMP_Walk_Data>)new XmlSerializer(typeof(List<SNMP_Walk_Data>)).Deserialize(fs);
        }

        private string[] NewSets(Action action)
        {
            // Only the lines added while the action runs are returned, so earlier sets do not leak
            // into the comparison.
            int before = File.Exists(snmpd.SetsLog) ? File.ReadAllLines(snmpd.SetsLog).Length : 0;
            action();
            return File.Exists(snmpd.SetsLog) ? File.ReadAllLines(snmpd.SetsLog).Skip(before).ToArray() : new string[0];
        }

        // ---- requests from the management server (CallBackEvtelinNetworkAgent) ----

        [Fact]
        public void ServerGetReadsOneOidWithItsTypeAndTimeTicksAsCount()
        {
            var ticks = agent.NetworkAgentSNMPget(Ip, SysUpTime, Cred(2, 161), 2000);
            Assert.True(ticks.Status, ticks.StatusText);
            Assert.Equal("OK", ticks.StatusText);
            Assert.Equal("TimeTicks", ticks.DataType);
            Assert.IsType<uint>(ticks.Value);
            // TimeTicks arrive as a uint count of hundredths of a second.
            Assert.True((uint)ticks.Value > 0);

            var descr = agent.NetworkAgentSNMPget(Ip, SysDescr, Cred(1), 2000);
            Assert.Equal("OctetString", descr.DataType);
            Assert.Equal(Uname(), descr.Value);
        }

        [Fact]
        public void ServerGetArrayReadsAllOidsInOneRequest()
        {
            var values = new List<SNMP_Data_Value> { new SNMP_Data_Value(SysDescr, SNMP_DataType.asn_str, null), new SNMP_Data_Value(SysUpTime, SNMP_DataType.asn_ticks, null) };
            var rows = agent.NetworkAgentSNMPgetArray(Ip, values, Cred(2), 2000);
            Assert.Equal(new[] { SysDescr, SysUpTime }, rows.Select(r => r.OID));
            Assert.Equal(Uname(), rows[0].Value);
            Assert.Equal(Uname(), System.Text.Encoding.UTF8.GetString(rows[0].Raw));
            // getArray names types in a different form from get ("SNMP_SYNTAX_TICKS" against
            // "TimeTicks") and returns the tick count as a string.
            Assert.Equal("SNMP_SYNTAX_TICKS", rows[1].DataType);
            Assert.True(long.Parse((string)rows[1].Value) > 0);
        }

        [Fact]
        public void ServerGetArrayTakesAnIpAddressEntry()
        {
            // ipAdEntAddr of the loopback address
            var values = new List<SNMP_Data_Value> { new SNMP_Data_Value("1.3.6.1.2.1.4.20.1.1.127.0.0.1", SNMP_DataType.asn_ipaddress, null) };
            var rows = agent.NetworkAgentSNMPgetArray(Ip, values, Cred(2), 2000);
            Assert.Equal("127.0.0.1", rows.Single().Value);
        }

        [Fact]
        public void ServerGetNextArrayAnswersTheFollowingOids()
        {
            var values = new List<SNMP_Data_Value> { new SNMP_Data_Value("1.3.6.1.2.1.1.1", SNMP_DataType.asn_str, null), new SNMP_Data_Value(SysUpTime, SNMP_DataType.asn_str, null) };
            var rows = agent.NetworkAgentSNMPgetnextArray(Ip, values, Cred(1), 2000);
            // getnext of 1.3.6.1.2.1.1.1 gives sysDescr.0. getnext of sysUpTime.0 (.1.3.0) gives
            // sysContact.0 (.1.4.0). So each row is the OID after the one asked for.
            Assert.Equal(new[] { SysDescr, SysContact }, rows.Select(r => r.OID));
            Assert.Equal(Uname(), rows[0].Value);
        }

        [Fact]
        public void ServerSubtreeWalkVersion2StaysInTheSubtreeAndWritesTheWalkFile()
        {
            var rows = agent.NetworkAgentSNMPWalk(Ip, IfDescr, Cred(2), 2000, SNMPWalkMethod.Subtree);
            var expected = snmpd.CliWalk(IfDescr);
            Assert.NotEmpty(expected);
            // net-snmp's own snmpwalk serves as the reference for both the row order and the stop
            // point.
            Assert.Equal(expected, rows.Select(r => r.OID));
            Assert.Contains("lo", rows.Select(r => r.Value));

            var file = WalkFile();
            Assert.Equal(expected, file.Select(r => r.OID));
            Assert.Equal(rows.Select(r => r.Value), file.Select(r => r.Value));
        }

        [Fact]
        public void ServerDefaultWalkVersion2GoesToTheEndOfTheView()
        {
            var rows = agent.NetworkAgentSNMPWalk(Ip, RttMon, Cred(2), 2000, SNMPWalkMethod.Default);
            // past the rttMon rows into the rest of the Cisco objects and on to the last object of the view
            Assert.Equal(snmpd.CliWalk("1.3.6.1.4.1.9.9.42").Concat(snmpd.CliWalk("1.3.6.1.4.1.9.9.48")).Concat(snmpd.CliWalk("1.3.6.1.4.1.9.9.109")).Concat(snmpd.CliWalk("1.3.6.1.4.1.14179")), rows.Select(r => r.OID));
            Assert.Equal("200000", rows.Last().Value);
            // The walk file holds every row, not just the rttMon ones.
            Assert.Equal(rows.Count, WalkFile().Count);
        }

        [Fact]
        public void ServerWalksVersion1AlwaysUsePort161()
        {
            // Cred.Port points at a port nobody listens on: the version-1 walks still reach snmpd on 161.
            var all = agent.NetworkAgentSNMPWalk(Ip, RttMon, Cred(1, 16101), 1000, SNMPWalkMethod.Default);
            Assert.Equal("1.3.6.1.4.1.14179.1.1.5.3", all.Last().OID);
            // Nine rows run from the start of rttMon to the last object of the view.
            Assert.Equal(9, all.Count);

            var sub = agent.NetworkAgentSNMPWalk(Ip, IfDescr, Cred(1, 16101), 1000, SNMPWalkMethod.Subtree);
            Assert.Equal(snmpd.CliWalk(IfDescr), sub.Select(r => r.OID));
        }

        [Fact]
        public void ServerSetWritesLocationAndContact()
        {
            string stamp = Guid.NewGuid().ToString("N").Substring(0, 8);
            var values = new List<SNMP_Data_Value> { new SNMP_Data_Value(SysLocation, SNMP_DataType.asn_str, "Rack " + stamp), new SNMP_Data_Value(SysContact, SNMP_DataType.asn_str, "noc-" + stamp) };
            var result = agent.NetworkAgentSNMPset(Ip, values, Cred(2), 2000);
            Assert.True(result.Status, result.StatusText);
            Assert.Equal("Rack " + stamp, agent.NetworkAgentSNMPget(Ip, SysLocation, Cred(2), 2000).Value);
            Assert.Equal("noc-" + stamp, agent.NetworkAgentSNMPget(Ip, SysContact, Cred(2), 2000).Value);
        }

        [Fact]
        public void WrongCommunityGivesNoAnswerAndReadCommunityCannotSet()
        {
            // With a wrong community snmpd drops the request without a reply, so this ends as a
            // timeout and not as an SNMP error.
            var get = agent.NetworkAgentSNMPget(Ip, SysUpTime, Cred(2, 0, "wrong"), 500);
            Assert.False(get.Status);
            Assert.Contains("No SNMP response", get.StatusText);

            // The read community is given as the write community here, and snmpd answers noAccess.
            var set = agent.NetworkAgentSNMPset(Ip, new List<SNMP_Data_Value> { new SNMP_Data_Value(SysLocation, SNMP_DataType.asn_str, "nowhere") }, Cred(2, 0, "public", "public"), 500);
            Assert.False(set.Status);
            Assert.Contains("noAccess", set.StatusText);
            Assert.NotEqual("nowhere", agent.NetworkAgentSNMPget(Ip, SysLocation, Cred(2), 2000).Value);

            // Version 3 is refused with a status text that says so, and no request is made.
            var v3 = agent.NetworkAgentSNMPget(Ip, SysUpTime, Cred(3), 500);
            Assert.False(v3.Status);
            Assert.Contains("version 3", v3.StatusText);
        }

        [Fact]
        public void DeadPortEndsGetInErrorAndVersion2WalkWithoutRowsOrFile()
        {
            var get = agent.NetworkAgentSNMPget(Ip, SysUpTime, Cred(2, 16101), 500);
            Assert.False(get.Status);
            // The status text names the target as address:port.
            Assert.Contains("127.0.0.1:16101", get.StatusText);

            // A version-2 walk that gets no answer returns null rather than an empty list, and it
            // writes no file.
            Assert.Null(agent.NetworkAgentSNMPWalk(Ip, IfDescr, Cred(2, 16101), 300, SNMPWalkMethod.Subtree));
            Assert.Null(agent.NetworkAgentSNMPWalk(Ip, IfDescr, Cred(2, 16101), 300, SNMPWalkMethod.Default));
            Assert.Empty(Directory.GetFiles(agentPath));
        }

        // ---- SNMP_Info's own calls ----

        [Fact]
        public void CpuAndMemoryReaders()
        {
            // These fixed values come from the pass script.
            Assert.Equal(17, info.getSNMPCiscoCPU5Min(Ip, "public", "private", null));
            Assert.Equal(23, info.getSNMPCiscoOldCPU5Min(Ip, "public", "private", null));
            Assert.Equal(1000000, info.getSNMPCiscoMemUsed(Ip, "public", "private", null));
            Assert.Equal(3000000, info.getSNMPCiscoMemFree(Ip, "public", "private", null));
            Assert.Equal(3000000, info.getSNMPCiscoOldMemFree(Ip, "public", "private", null));
            Assert.Equal(8000000, info.getSNMPCiscoOldMemTotal(Ip, "public", "private", null));
            Assert.Equal(12, info.getSNMPCiscoWLC_CPU(Ip, "public", 2));
            Assert.Equal(500000, info.getSNMPCiscoWLC_TotalMem(Ip, "public", 2));
            Assert.Equal(200000, info.getSNMPCiscoWLC_FreeMem(Ip, "public", 2));

            // hrProcessorLoad 25, 26, 27 (from the pass script) average to 26
            Assert.Equal(26, info.getSNMPWindowsCPU1Min(Ip, "public", "private", 2));
            // The total is reported in bytes, kB × 1024.
            Assert.Equal(MemTotalKb() * 1024, info.getSNMPWindowsMemTotal(Ip, "public", "private", 2));
            long used = info.getSNMPWindowsMemUsed(Ip, "public", "private", 2);
            Assert.True(used > 0 && used % 1024 == 0, used.ToString());
        }

        [Fact]
        public void CiscoReaderGivesZeroAndReportsWhenTheDeviceDoesNotAnswer()
        {
            // no answer ("address/port" of a dead port) ends in 0 and one ReturnError call, not in an exception
            var errors = new List<string>();
            info.ReturnError += (sub, msg) => errors.Add(sub);
            // _GlobalTimeout is static and shared by every test, so it is lowered only for the
            // dead port and put back in finally.
            Modul_SNMP._GlobalTimeout = 300;
            try
            {
                Assert.Equal(0, info.getSNMPCiscoCPU5Min("127.0.0.1/16101", "public", "private", null));
                Assert.Equal(new[] { "getSNMPCiscoCPU5Min - SNMP 127.0.0.1/16101" }, errors);
            }
            finally
            {
                Modul_SNMP._GlobalTimeout = 5000;
            }
        }

        [Fact]
        public void StorageUsedReadsUnitsSizeAndUsedOfOneStorage()
        {
            // hrStorage row 1 of net-snmp is the physical memory, in 1024-byte units
            var result = info.getHostRessourcesStorageUsed(Ip, "public", "2", 1);
            Assert.True(result.Status, result.StatusText);
            var values = (ArrayList)result.Value;
            // The values are units, size and used, all as strings. With units of 1024, size equals
            // MemTotal in kB.
            Assert.Equal("1024", values[0]);
            Assert.Equal(MemTotalKb().ToString(), values[1]);
            Assert.True(long.Parse((string)values[2]) > 0);
        }

        [Fact]
        public void RouteAndArpTablesAreWalked()
        {
            // Version 2 is used for the route table and version 1 for the ARP table, and each must
            // match the CLI walk.
            Assert.Equal(snmpd.CliWalk("1.3.6.1.2.1.4.21"), info.getSNMPipRoute(Ip, "public", 2).Select(r => r.OID));
            Assert.Equal(snmpd.CliWalk("1.3.6.1.2.1.4.22"), info.getSNMPipNetToMediaTable(Ip, "public", 1).Select(r => r.OID));
        }

        [Fact]
        public void LocationContactAndNameWrites()
        {
            string stamp = Guid.NewGuid().ToString("N").Substring(0, 8);
            Assert.True(info.WriteSNMPLocation(Ip, "public", "private", "Hall " + stamp).Status);
            Assert.True(info.WriteSNMPContact(Ip, "public", "private", "ops-" + stamp).Status);
            Assert.True(info.WriteSNMPSysName(Ip, "public", "private", "host-" + stamp).Status);
            Assert.Equal("Hall " + stamp, info.SNMPGet(Ip, "public", 1, SysLocation));
            Assert.Equal("ops-" + stamp, info.SNMPGet(Ip, "public", 1, SysContact));
            Assert.Equal("host-" + stamp, info.SNMPGet(Ip, "public", 2, SysName));

            var refused = info.WriteSNMPLocation(Ip, "public", "public", "nowhere");
            Assert.False(refused.Status);
            Assert.StartsWith("SNMP Failed to set value on device ", refused.StatusText);
        }

        [Fact]
        public void SetArrayIsOneRequestThatTheAgentTakesWholeOrNotAtAll()
        {
            string stamp = Guid.NewGuid().ToString("N").Substring(0, 8);
            var ok = info.SNMPSetArray(Ip, "private", 2, new ArrayList { new SNMP_Data_Value(SysLocation, SNMP_DataType.asn_str, "Row " + stamp), new SNMP_Data_Value(SysContact, SNMP_DataType.asn_str, "team-" + stamp) });
            Assert.True(ok.Status, ok.StatusText);
            Assert.Equal("Row " + stamp, info.SNMPGet(Ip, "public", 2, SysLocation));
            Assert.Equal("team-" + stamp, info.SNMPGet(Ip, "public", 2, SysContact));

            // sysDescr is read-only, so the location in the same request must not change either
            var bad = info.SNMPSetArray(Ip, "private", 2, new ArrayList { new SNMP_Data_Value(SysLocation, SNMP_DataType.asn_str, "changed"), new SNMP_Data_Value(SysDescr, SNMP_DataType.asn_str, "x") });
            // One read-only OID makes snmpd reject the whole request.
            Assert.False(bad.Status);
            Assert.Contains("notWritable", bad.StatusText);
            Assert.Equal("Row " + stamp, info.SNMPGet(Ip, "public", 2, SysLocation));
        }

        [Fact]
        public void IpSlaMonitorTakesTheFirstFreeIndexAndItsSetsReachTheDevice()
        {
            // rows 1, 2 and 4 exist on the device
            Assert.Equal(3, info.getNextIPSLAIndex(Ip, "public", 2));

            var monitor = new SNMP_rttMonitor
            {
                rttMonCtrlAdminTag = "gw-check", rttMonCtrlAdminRttType = 1, rttMonCtrlAdminFrequency = 60,
                rttMonEchoAdminProtocol = IPSLA_RTT_Monitor_Protocols.ipIcmpEcho, rttMonEchoAdminTartgetAddress = "10.0.0.9",
                rttMonEchoAdminPktDataRequestSize = 28, rttMonScheduleAdminRttStartTime = 1, rttMonScheduleAdminRttLife = 2147483647
            };
            SNMP_IPSLAData created = null;
            var sets = NewSets(() => created = info.setSNMP_IPSLA_Monitor(Ip, "public", "private", 2, monitor));
            Assert.True(created.Status, created.StatusText);
            Assert.Equal(3, created.IPSLAIndex);
            Assert.Equal(new[]
            {
                ".1.3.6.1.4.1.9.9.42.1.2.1.1.9.3 integer 5",
                ".1.3.6.1.4.1.9.9.42.1.2.1.1.4.3 integer 1",
                ".1.3.6.1.4.1.9.9.42.1.2.2.1.1.3 integer 2",
                ".1.3.6.1.4.1.9.9.42.1.2.1.1.3.3 string gw-check",
                ".1.3.6.1.4.1.9.9.42.1.2.2.1.2.3 octet 0a 00 00 09",
                ".1.3.6.1.4.1.9.9.42.1.2.1.1.6.3 integer 60",
                ".1.3.6.1.4.1.9.9.42.1.2.2.1.3.3 integer 28",
                ".1.3.6.1.4.1.9.9.42.1.2.5.1.2.3 timeticks 1",
                ".1.3.6.1.4.1.9.9.42.1.2.5.1.1.3 integer 2147483647",
                ".1.3.6.1.4.1.9.9.42.1.2.1.1.10.3 integer 1",
                ".1.3.6.1.4.1.9.9.42.1.2.1.1.9.3 integer 1",
                ".1.3.6.1.4.1.9.2.1.54.0 integer 1"
            }, sets);

            bool cleared = false;
            sets = NewSets(() => cleared = info.clearSNMP_IPSLA_Monitor(Ip, "public", "private", 2, 3));
            Assert.True(cleared);
            Assert.Equal(new[]
            {
                ".1.3.6.1.4.1.9.9.42.1.2.9.1.10.3 integer 3",
                ".1.3.6.1.4.1.9.9.42.1.2.1.1.9.3 integer 2",
                ".1.3.6.1.4.1.9.9.42.1.2.1.1.9.3 integer 6",
                ".1.3.6.1.4.1.9.2.1.54.0 integer 1"
            }, sets);

            // a UDP echo monitor's tag goes to the same tag column
            monitor.rttMonEchoAdminProtocol = IPSLA_RTT_Monitor_Protocols.udpEcho;
            // For udpEcho the target is taken from the string property.
            monitor.rttMonEchoAdminTartgetAddressString = "10.0.0.9";
            sets = NewSets(() => created = info.setSNMP_IPSLA_Monitor(Ip, "public", "private", 2, monitor));
            Assert.True(created.Status, created.StatusText);
            Assert.Contains(".1.3.6.1.4.1.9.9.42.1.2.1.1.3.3 string gw-check", sets);

            // monitor 3 has no latest result on the device: one read, returned as a lost sample
            var read = System.Threading.Tasks.Task.Run(() => info.readLatestIPSLA_MonitorValue(Ip, "public", 2, 3));
            // The read runs on a task with a 20 s limit, so a hang fails the test instead of
            // stalling the run.
            Assert.True(read.Wait(20000), "readLatestIPSLA_MonitorValue did not return");
            Assert.False(read.Result.Status);
            Assert.Equal(100, read.Result.DataLoss);
        }

        [Fact]
        public void CiscoTableQueriesAskGetNextForEachColumn()
        {
            var reply = info.getCiscoCDPCache(Ip, "public", 2);
            // The reply holds a single Vb[] with one varbind per column.
            var vbs = (Vb[])reply.Cast<object>().Single();
            Assert.Equal(new[] { "1.3.6.1.4.1.9.9.23.1.2.1.1.3.1.1", "1.3.6.1.4.1.9.9.23.1.2.1.1.4.1.1" }, vbs.Select(v => v.Oid.ToString()));
            Assert.Equal(1, ((SnmpInt32)vbs[0].Value).Value);
            // The address column comes back as raw bytes, 10.0.0.1.
            Assert.Equal(new byte[] { 10, 0, 0, 1 }, ((OctetStr)vbs[1].Value).Bytes);
        }

        [Fact]
        public void UptimeText()
        {
            // 2 days, 3 hours, 4 minutes, 5.06 seconds in hundredths of a second
            Assert.Equal("2 days, 3:04:05.06", info.convertSysuptimeToStr(2 * 8640000L + 3 * 360000 + 4 * 6000 + 506));
        }
    }
}
