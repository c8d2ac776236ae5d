using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using FGGeneral;
using Xunit;

namespace GartaDor.Tests
{
    /// <summary>
    /// LDAP queries as the management server's request reaches the agent, against a slapd of the
    /// test's own on 127.0.0.1 loaded with tests/ldap/people.ldif.
    /// </summary>
    public sealed class LdapTests : IDisposable
    {
        /// <summary>
        /// Port + 1 is expected to have no listener, and Port + 2 is taken by the silent listener.
        /// </summary>
        private const int Port = 38910;
        private const string People = "ou=people,dc=example,dc=org";
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "gartador-ldap-" + Guid.NewGuid().ToString("N"));
        private readonly Process Slapd;

        public LdapTests()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "db"));
            string conf = Path.Combine(Folder, "slapd.conf");
            // These schemas define the person attributes searched for, among them mail and
            // jpegPhoto; the data lives in the mdb backend under Folder/db.
            File.WriteAllLines(conf, new[] {
                "include /etc/ldap/schema/core.schema", "include /etc/ldap/schema/cosine.schema",
                "include /etc/ldap/schema/inetorgperson.schema", "modulepath /usr/lib/ldap", "moduleload back_mdb",
                "pidfile " + Folder + "/slapd.pid", "database mdb", "suffix \"dc=example,dc=org\"", "directory " + Folder + "/db" });
            // This relies on the test output folder being four levels below tests/.
            string ldif = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../ldap/people.ldif");
            // The entries are loaded offline into the database directory before slapd opens it.
            var add = Process.Start(new ProcessStartInfo("slapadd", "-f " + conf + " -l " + ldif) { UseShellExecute = false });
            Assert.True(add.WaitForExit(10000) && add.ExitCode == 0, "slapadd failed");
            // With -d 0 slapd stays in the foreground, so Slapd is the server itself and Kill
            // stops it.
            Slapd = Process.Start(new ProcessStartInfo("slapd", "-f " + conf + " -h ldap://127.0.0.1:" + Port + "/ -d 0") { UseShellExecute = false });
            // Queries are sent only once the port accepts TCP connections.
            Assert.True(AgentProcess.WaitFor(() => { try { using (new TcpClient("127.0.0.1", Port)) return true; } catch (SocketException) { return false; } }, 10000), "slapd did not start");
        }

        public void Dispose()
        {
            if (!Slapd.HasExited)
                Slapd.Kill();
            Slapd.WaitForExit(5000);
            Directory.Delete(Folder, true);
        }

        private static DeviceCredential Cred(int port, string password) =>
            new DeviceCredential { CredentialType = DeviceCredentialType.LDAP, Port = port, Username = "cn=agent,dc=example,dc=org", Password = password, ProtocolVersion = 3 };

        /// <summary>
        /// Only cn, mail and jpegPhoto are asked for. An entry without one of them lists just what
        /// it has, as bmueller's single property below shows.
        /// </summary>
        private static LDAPResults Query(DeviceCredential cred, int timeout = 5) =>
            new CallBackEvtelinNetworkAgent().NetworkAgentLdapQuery("127.0.0.1", timeout, cred, "(objectClass=person)", People, new List<string> { "cn", "mail", "jpegPhoto" });

        [Fact]
        public void QueryForPeopleReturnsEachEntryWithItsAttributes()
        {
            var r = Query(Cred(Port, "agentpw"));

            Assert.True(r.Status);
            // The referral below ou=people is no entry and does not fail the search.
            Assert.Equal("Returned 3 records", r.StatusText);
            Assert.Equal(new[] { "uid=asmith," + People, "uid=bmueller," + People, "uid=jdoe," + People }, r.Results.Select(e => e.Path).OrderBy(p => p));
            var jdoe = r.Results.Single(e => e.Path == "uid=jdoe," + People).LDAPProperties;
            Assert.Equal(new[] { "cn", "jpegPhoto", "mail" }, jdoe.Select(p => p.PropertyName).OrderBy(n => n));
            // Both values of the multi-valued mail attribute come back in the order given.
            Assert.Equal(new object[] { "jdoe@example.org", "john.doe@example.org" }, jdoe.Single(p => p.PropertyName == "mail").Values.Select(v => v.Value));
            var photo = jdoe.Single(p => p.PropertyName == "jpegPhoto").Values.Single();
            // Binary attributes come back as byte arrays and text ones as strings, non-ASCII
            // characters included.
            Assert.Equal("System.Byte[]", photo.PropertyType);
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0x4A, 0x46, 0x49, 0x46 }, (byte[])photo.Value);
            var cn = r.Results.Single(e => e.Path == "uid=bmueller," + People).LDAPProperties.Single().Values.Single();
            Assert.Equal("System.String", cn.PropertyType);
            Assert.Equal("Bernd Müller", cn.Value);

            // Whole seconds past 214 are more milliseconds than Novell's reply timer can count: the exception of its
            // thread would end the agent, which the test host outlives.
            var thrown = new List<object>();
            // These exceptions are raised on background threads, so they surface only through this
            // event.
            UnhandledExceptionEventHandler onThrown = (sender, e) => thrown.Add(e.ExceptionObject);
            AppDomain.CurrentDomain.UnhandledException += onThrown;
            var longTimeout = Query(Cred(Port, "agentpw"), 300);
            // Queries in a row: closing each connection must not race Novell's reader thread, whose read of a closed
            // stream would end the agent too.
            var inARow = Enumerable.Range(0, 3000).Select(i => Query(Cred(Port, "agentpw")).StatusText).ToList();
            AppDomain.CurrentDomain.UnhandledException -= onThrown;
            Assert.Equal("Returned 3 records", longTimeout.StatusText);
            Assert.All(inARow, text => Assert.Equal("Returned 3 records", text));
            Assert.DoesNotContain(thrown, e => e is ArgumentOutOfRangeException || e is ObjectDisposedException);
        }

        [Fact]
        public void WrongPasswordWrongPortOrSilentServerGiveStatusFalse()
        {
            // A wrong password fails the bind; on Port + 1 the connection is refused.
            Assert.False(Query(Cred(Port, "wrong")).Status);
            Assert.False(Query(Cred(Port + 1, "agentpw")).Status);

            // A server that takes the connection and never answers: the whole-second timeout ends the bind.
            var silent = new TcpListener(IPAddress.Loopback, Port + 2);
            silent.Start();
            try
            {
                var watch = Stopwatch.StartNew();
                // The query runs on another task so that a hang fails the Wait instead of blocking
                // the test.
                var query = Task.Run(() => Query(Cred(Port + 2, "agentpw"), 1));
                Assert.True(query.Wait(10000), "the query did not time out");
                Assert.False(query.Result.Status);
                // The lower bound shows the one-second timeout was really waited for, and the
                // upper bound shows it ended the bind.
                Assert.InRange(watch.ElapsedMilliseconds, 900, 5000);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void NoCredentialGivesNull()
        {
            // Without a credential the result is null, not a failed status.
            Assert.Null(Query(null));
        }

        [Fact]
        public void OlderQuerySearchesUnderBaseDN()
        {
            var r = LDAP.LDAPQueryOld1("127.0.0.1", 5, Cred(Port, "agentpw"), "(objectClass=person)", People, new List<string> { "cn" });

            Assert.True(r.Status, r.StatusText);
            Assert.Equal("Returned 3 records", r.StatusText);
        }

        [Fact]
        public void LdapsRefusesATrustedCertificateForAnotherHost()
        {
            var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            var certificate = store.Certificates.Find(X509FindType.FindBySubjectName, "ISRG Root X1", false)[0];
            var connection = new LdapConnection(new LdapDirectoryIdentifier("127.0.0.1", Port), new NetworkCredential());

            Assert.False((bool)LDAP.VerifyCertificate(connection, certificate));
        }
    }
}
