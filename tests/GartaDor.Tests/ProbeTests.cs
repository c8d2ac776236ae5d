using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace GartaDor.Tests
{
    /// <summary>
    /// Network namespace gdprobe0 joined to this one by the veth pair gdp0 (10.213.0.1) / gdp1
    /// (10.213.0.2, MAC aa:bb:cc:dd:ee:01). 10.213.0.2 answers ARP but ignores echo requests;
    /// nobody holds 10.213.0.3.
    /// </summary>
    public sealed class ProbeNamespace : IDisposable
    {
        public ProbeNamespace()
        {
            // Deleting first clears a gdprobe0 left over from a run that never reached Dispose. On
            // a clean host this command fails, and its error text goes to a redirected stream that
            // is never read.
            Ip("netns del gdprobe0");
            // Order matters: the namespace must exist before the veth peer can be moved into it,
            // and every "-n gdprobe0" or "netns exec" step runs inside it.
            Ip("netns add gdprobe0", "link add gdp0 type veth peer name gdp1 netns gdprobe0", "addr add 10.213.0.1/24 dev gdp0", "link set gdp0 up",
                "-n gdprobe0 link set gdp1 address aa:bb:cc:dd:ee:01", "-n gdprobe0 addr add 10.213.0.2/24 dev gdp1", "-n gdprobe0 link set gdp1 up",
                "netns exec gdprobe0 sysctl -qw net.ipv4.icmp_echo_ignore_all=1");
        }

        /// <summary>
        /// Commands run one at a time in the given order, with up to 10 s each. Exit codes are not
        /// looked at, so a failing command does not stop the ones after it.
        /// </summary>
        private static void Ip(params string[] commands)
        {
            foreach (string args in commands)
                using (var p = Process.Start(new ProcessStartInfo("ip", args) { UseShellExecute = false, RedirectStandardError = true }))
                    p.WaitForExit(10000);
        }

        // Removing the namespace removes the veth pair with it.
        public void Dispose() => Ip("netns del gdprobe0");
    }

    /// <summary>
    /// The fixture builds the namespace once for the whole class and removes it afterwards. The ip
    /// netns commands need root.
    /// </summary>
    public class ProbeTests : IClassFixture<ProbeNamespace>
    {
        private readonly CallBackEvtelinNetworkAgent agent = new CallBackEvtelinNetworkAgent();

        [Fact]
        public void AvailabilityPing()
        {
            var reply = agent.NetworkAgentAvailabilityPing("127.0.0.1", 1000, 1);
            Assert.True(reply.Status);
            Assert.True(reply.ResponseTime >= 0);
            Assert.StartsWith("Success Address : 127.0.0.1 Rtt : ", reply.StatusText);
            Assert.Contains(" Ttl : 128", reply.StatusText);

            var silent = agent.NetworkAgentAvailabilityPing("10.213.0.2", 500, 1);
            Assert.False(silent.Status);
            Assert.StartsWith("TimedOut Rtt : ", silent.StatusText);
        }

        [Fact]
        public void PingWithOptions()
        {
            // A 1472-byte payload plus the 20-byte IP header and the 8-byte ICMP header makes a
            // 1500-byte packet.
            var reply = agent.NetworkAgentPingWithOptions("127.0.0.1", 1000, 64, true, 1472);
            Assert.True(reply.Status);
            Assert.Equal("Success", reply.StatusText);
            Assert.Equal("127.0.0.1", reply.IPAddress);
            Assert.Equal(64, reply.TTL);
            // Mono hands back at most the first 72 bytes of the echoed payload.
            Assert.True(reply.Buffer.Length > 0 && reply.Buffer.All(b => b == (byte)'f'));
        }

        [Fact]
        public void PingWithOptionsUnansweredGivesSentTtlAndStar()
        {
            var reply = agent.NetworkAgentPingWithOptions("10.213.0.2", 500, 7, true, 100);
            Assert.False(reply.Status);
            Assert.True(reply.StatusText == "TimedOut" || reply.StatusText == "TtlExpired");
            // With no reply, TTL reports the value that was sent (7) and IPAddress holds "*".
            Assert.Equal(7, reply.TTL);
            Assert.Equal("*", reply.IPAddress);
            // The 500 ms timeout with a 400 ms floor leaves room for the wait ending a little
            // early.
            Assert.True(reply.RTT >= 400);
        }

        [Fact]
        public void Ping()
        {
            var reply = agent.NetworkAgentPing("127.0.0.1", 1000);
            Assert.True(reply.Status);
            Assert.Equal("127.0.0.1", reply.IPAddress);

            var silent = agent.NetworkAgentPing("10.213.0.2", 500);
            Assert.False(silent.Status);
            Assert.Equal("10.213.0.2", silent.IPAddress);
        }

        [Fact]
        public void DnsNameAndAddress()
        {
            Assert.Equal("localhost", agent.NetworkAgentGetDNSName("127.0.0.1"));
            Assert.Equal("127.0.0.1", agent.NetworkAgentGetIPaddressFromDNS("localhost"));
            // An unknown name gives two different empty results: "" from GetDNSName but null from
            // GetIPaddressFromDNS. Names under .invalid never resolve.
            Assert.Equal("", agent.NetworkAgentGetDNSName("gdprobe-unknown.invalid"));
            Assert.Null(agent.NetworkAgentGetIPaddressFromDNS("gdprobe-unknown.invalid"));
        }

        [Fact]
        public void PingArp()
        {
            var reply = agent.NetworkAgentPingArp("10.213.0.2");
            Assert.True(reply.Status);
            // The MAC was set in lower case, but the reply gives it in upper case with colons.
            Assert.Equal("AA:BB:CC:DD:EE:01", reply.MacAddress);

            var nobody = agent.NetworkAgentPingArp("10.213.0.3");
            Assert.False(nobody.Status);
            Assert.Null(nobody.MacAddress);
        }
    }
}
