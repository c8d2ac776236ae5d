using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Xml.Serialization;
using FGGeneral;
using Xunit;

namespace GartaDor.Tests
{
    public class StartupTests
    {
        private static NetworkAgentConfigurationClass Read(string path)
        {
            using (var fs = File.OpenRead(path))
                return (NetworkAgentConfigurationClass)new XmlSerializer(typeof(NetworkAgentConfigurationClass)).Deserialize(fs);
        }

        [Fact]
        public void FirstStartWritesConfigurationAndSecondStartRunsWithIt()
        {
            using (var agent = new AgentProcess())
            {
                agent.Start();
                // The file may exist before its content is written, so the wait is for a non-empty
                // file.
                Assert.True(AgentProcess.WaitFor(() => File.Exists(agent.ConfPath) && new FileInfo(agent.ConfPath).Length > 0, 30000));
                Assert.True(agent.Stop());

                var conf = Read(agent.ConfPath);
                // The agent is expected to choose the first up, non-loopback interface in .NET's
                // order.
                var nif = NetworkInterface.GetAllNetworkInterfaces().First(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                Assert.Equal(nif.GetPhysicalAddress().ToString(), conf.AgentMacAddress);
                // This is "" when that interface has no IPv4 address.
                string ip = nif.GetIPProperties().UnicastAddresses.Select(a => a.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? "";
                Assert.Equal(ip, conf.AgentIP);
                // These are the defaults a first start writes.
                Assert.Equal(3898, conf.Port);
                Assert.Equal(10, conf.ReconnectTime);
                Assert.Equal(120, conf.ConnectionTimeout);
                Assert.False(conf.EnableSyslogServer);
                Assert.Equal("Any", conf.SyslogServerBinding.Single().IPBinding);
                Assert.Equal(514, conf.SyslogServerBinding.Single().PortBinding);

                // Second start: the file is loaded and the reconnect timer tries the server it names.
                var server = new TcpListener(IPAddress.Loopback, 0);
                // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint.
                server.Start();
                conf.ManagementServer = "127.0.0.1";
                conf.Port = ((IPEndPoint)server.LocalEndpoint).Port;
                // FileMode.Create truncates the file, so no tail of the longer old file is left
                // behind.
                using (var fs = new FileStream(agent.ConfPath, FileMode.Create))
                    new XmlSerializer(typeof(NetworkAgentConfigurationClass)).Serialize(fs, conf);
                agent.Start();
                // The listener queues connections from Start on, so connecting before this accept
                // is called loses nothing.
                var accept = server.AcceptTcpClientAsync();
                Assert.True(accept.Wait(30000), "the agent never tried the management server");
                accept.Result.Close();
                server.Stop();
                // The agent must still be running after the server closes the connection.
                Assert.False(agent.Service.HasExited);
                Assert.True(agent.Stop());
            }
        }
    }
}
