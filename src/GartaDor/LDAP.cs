/*
 * Runs LDAP subtree searches against a directory server and flattens each returned entry into an
 * FGGeneral.LDAPResults: a path, plus each attribute's name and values with their runtime type
 * names. LDAPQuery uses System.DirectoryServices.Protocols with a basic bind. For LDAPS it hands
 * the certificate check to VerifyCertificate, which builds a chain and then calls
 * MatchesServerName to compare the certificate's names with the host. LDAPQueryOld1 and
 * LDAPQueryOld run the same kind of search through DirectoryEntry and DirectorySearcher, and
 * differ in how they take credentials and port. Each query method times itself with a Stopwatch
 * and turns exceptions inside its try block into a result with Status false.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace GartaDor
{
	internal static class LDAP
	{
		/// <summary>
		/// Binds to Hostname on the credential's port and searches the whole subtree under BaseDN
		/// with the filter Query, returning only the attributes in PropertiesToLoad. Timeout is in
		/// seconds, and Limit caps the entries requested from the server. A null Cred gives null.
		/// Any exception during bind or search gives a result with Status false and no Results. On
		/// success, StatusText reports the entry count and ResponseTime holds the elapsed
		/// milliseconds.
		/// </summary>
		public static FGGeneral.LDAPResults LDAPQuery(string Hostname, FGGeneral.DeviceCredential Cred, int Timeout, string BaseDN, string Query, List<string> PropertiesToLoad, int Limit = 500)
		{
			LdapConnection ldConnection = null;
			LdapDirectoryIdentifier LdapIdentifier = null;
			NetworkCredential Credentials = null;
			var Stopwatch = new Stopwatch();
			TimeSpan ts = new TimeSpan();
			var LDAPResults = new List<FGGeneral.LDAPResult>();
			var LDAPResponse = new FGGeneral.LDAPResults();

			// These defaults last only until Cred is read, since a non-null Cred overwrites all
			// five.
			int Port = 389;
			string Username = "";
			string Password = "";
			string Domain = "";
			int ProtocolVersion = 0;

			try
			{
				if ((Cred == null))
				{
					return null;
				}
                else
                {
					Port = Cred.Port;
					Username = Cred.Username;
					Password = Cred.Password;
					Domain = Cred.Domain;
					ProtocolVersion = Cred.ProtocolVersion;
				}

				Stopwatch.Reset();
				Stopwatch.Start();

				// Create a new LDAPConnection object and connect to the Active Directory using the DC Ip or name and LDAP port number
				LdapIdentifier = new LdapDirectoryIdentifier(Hostname, Port);
				Credentials = new NetworkCredential(Username, Password, Domain);
				ldConnection = new LdapConnection(LdapIdentifier, Credentials);

				// Only versions above 1 are applied to the session, so 0 or 1 leaves the library's
				// default protocol version in place.
				if(ProtocolVersion > 1)
                {
					ldConnection.SessionOptions.ProtocolVersion = ProtocolVersion;
                }
                else
                {
					ProtocolVersion = 2;
                }

				// Timeout is whole seconds, so a value of 30 gives each request on this connection
				// 30 seconds.
				ldConnection.Timeout = new TimeSpan(0, 0, Timeout);

				if (Cred.CredentialType == FGGeneral.DeviceCredentialType.LDAPS)
				{
					ldConnection.SessionOptions.SecureSocketLayer = true;
					// For LDAPS, the server certificate is accepted only when an X509Chain can be
					// built for it and it is issued for Hostname. Any exception during that check
					// counts as rejection.
					ldConnection.SessionOptions.VerifyServerCertificate = (LdapConnection Connection, X509Certificate Certificate) => Conversions.ToBoolean(VerifyCertificate(Connection, Certificate));
				}

				// Set before Bind, like the SSL options above, because Bind opens the connection
				// with whatever session settings exist at that moment.
				ldConnection.AuthType = AuthType.Basic;

				ldConnection.Bind();

				// Create the search request. Set the Base DN, search filter and what attributes we want returned.
				// Set the SearchScope to Subtree

				System.Diagnostics.Debug.WriteLine("");

				// PropertiesToLoad must not be null: ToArray would throw, and the catch would turn
				// that into Status false.
				SearchRequest SearchRequest = new SearchRequest(BaseDN, Query, System.DirectoryServices.Protocols.SearchScope.Subtree, PropertiesToLoad.ToArray());
				SearchRequest.SizeLimit = Limit;

				// The cast is needed because SendRequest returns the base DirectoryResponse type.
				SearchResponse ADObject = ldConnection.SendRequest(SearchRequest) as SearchResponse;

				// Review the results

				var SearchResults = ADObject.Entries;

				// Each entry becomes one LDAPResult whose Path is the entry's distinguished name.
				foreach (SearchResultEntry ADResult in SearchResults)
				{
					// Create an empty variable to store result
					var ADEntry = new FGGeneral.LDAPResult();
					ADEntry.Path = ADResult.DistinguishedName;
					ADEntry.LDAPProperties = new List<FGGeneral.LDAPProperty>();

					foreach (DirectoryAttribute attribute in ADResult.Attributes.Values)
					{
						// Create new object to store the Properties of the AD Object       

						var ADProperty = new FGGeneral.LDAPProperty();
						ADProperty.PropertyName = attribute.Name;
						ADProperty.Values = new List<FGGeneral.LDAPPropertyValue>();

						// Count - 1 is the last index, so an attribute with no values gives -1,
						// the loop adds nothing, and Values stays empty.
						int valuesCount = checked(attribute.Count - 1);

						for (int i = 0; i <= valuesCount; i = checked(i + 1))
						{

							var PropertyValue = new FGGeneral.LDAPPropertyValue();
							// The indexer yields a string when the value decodes as text and a
							// byte array otherwise, so PropertyType records which one arrived,
							// e.g. System.String or System.Byte[].
							PropertyValue.Value = attribute[i];
							PropertyValue.PropertyType = attribute[i].GetType().ToString();

							ADProperty.Values.Add(PropertyValue);
						}

						ADEntry.LDAPProperties.Add(ADProperty);
					}

					LDAPResults.Add(ADEntry);
				}

				Stopwatch.Stop();
				ts = Stopwatch.Elapsed;
				// Rounds to whole milliseconds, so 12.6 ms becomes 13. The checked casts throw on
				// overflow, and the catch reports that as Status false.
				long ResponseTime = checked((long)Math.Round(ts.TotalMilliseconds));

				LDAPResponse.Status = true;
				LDAPResponse.Results = LDAPResults;
				LDAPResponse.StatusText = "Returned " + Conversions.ToString(LDAPResults.Count) + " records";
				LDAPResponse.ResponseTime = checked((int)ResponseTime);

				return LDAPResponse;
			}
			catch (Exception ex)
			{
				// The exception message is not kept here, so callers see only Status false with no
				// StatusText.
				ProjectData.SetProjectError(ex);
				System.Diagnostics.Debug.WriteLine("");

				LDAPResponse.Status = false;

				ProjectData.ClearProjectError();

				return LDAPResponse;
			}
			finally
			{
				// This runs after the return value has been taken, so setting LDAPResponse to null
				// does not change what the caller receives. ldConnection is disposed on both the
				// success and failure paths.
				LdapIdentifier = null;
				if (ldConnection != null)
				{
					ldConnection.Dispose();
				}
				Credentials = null;
				LDAPResponse = null;
			}
		}

		/// <summary>
		/// Returns the bool boxed as object, which the lambda in LDAPQuery converts back. Because
		/// of &amp;&amp;, MatchesServerName runs only after X509Chain.Build succeeds under the
		/// chain's default policy.
		/// </summary>
		public static object VerifyCertificate(LdapConnection Connection, X509Certificate certificate)
		{
			bool VerifyCertificateRet = default;
			try
			{
				using (var Chain = new X509Chain())
				{
					VerifyCertificateRet = Chain.Build(new X509Certificate2(certificate)) && MatchesServerName(Connection, certificate);
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				VerifyCertificateRet = false;
				ProjectData.ClearProjectError();
			}

			return VerifyCertificateRet;
		}

		// As the default validation does, the certificate must be issued for the server connected to:
		// one of the DNS names or IP addresses among its subject alternative names or, when it has
		// none, its common name. A leading "*." stands for exactly one label.
		private static bool MatchesServerName(LdapConnection Connection, X509Certificate certificate)
		{
			// The identifier was created from Hostname alone, so the first server is the name or
			// address passed to LDAPQuery.
			string ServerName = ((LdapDirectoryIdentifier)Connection.Directory).Servers[0];
			var Certificate2 = new X509Certificate2(certificate);
			var Names = new List<string>();
			// Names are collected from every extension carrying this OID, and all other extensions
			// are skipped.
			foreach (X509Extension Extension in Certificate2.Extensions)
			{
				if (Extension.Oid.Value != "2.5.29.17")
					continue;
				// A DER SEQUENCE of GeneralName: dNSName is tagged [2], iPAddress [7].
				byte[] Der = Extension.RawData;
				// Position 1 skips the outer SEQUENCE tag byte. The ReadLength call below then
				// steps past the outer length, so Position lands on the first GeneralName.
				int Position = 1;
				// Reads a DER length at Position and advances past it. A single byte below 0x80 is
				// the length itself. Otherwise its low seven bits count the big-endian length
				// bytes that follow, e.g. 0x81 0xC8 gives 200 and advances Position by 2.
				int ReadLength()
				{
					int Length = Der[Position++];
					if (Length > 0x7F)
					{
						int Count = Length & 0x7F;
						for (Length = 0; Count > 0; Count--)
							Length = (Length << 8) | Der[Position++];
					}
					return Length;
				}
				// The outer length is discarded, and the loop runs to the end of the byte array
				// instead.
				ReadLength();
				while (Position < Der.Length)
				{
					// 0x82 and 0x87 are the context-specific primitive forms of tags [2] and [7].
					// Any other GeneralName is stepped over by its length without being read.
					byte Tag = Der[Position++];
					int Length = ReadLength();
					if (Tag == 0x82)
						Names.Add(System.Text.Encoding.ASCII.GetString(Der, Position, Length));
					// The bytes are 4 for IPv4 or 16 for IPv6. IPAddress formats them as text so
					// they can match a server given as an address.
					if (Tag == 0x87)
						Names.Add(new IPAddress(Der.Skip(Position).Take(Length).ToArray()).ToString());
					Position += Length;
				}
			}
			if (Names.Count == 0)
				Names.Add(Certificate2.GetNameInfo(X509NameType.DnsName, false));
			int Dot = ServerName.IndexOf('.');
			// Exact comparisons ignore case. A wildcard matches only when the text after the
			// server's first dot equals the name without its asterisk. For dc01.corp.local, Dot is
			// 4 and Substring(4) is .corp.local, which matches *.corp.local, while
			// a.dc01.corp.local does not. A server name with no dot, or one starting with a dot,
			// never matches a wildcard.
			return Names.Any(Name => string.Equals(Name, ServerName, StringComparison.OrdinalIgnoreCase) || (Name.StartsWith("*.") && Dot > 0 && string.Equals(Name.Substring(1), ServerName.Substring(Dot), StringComparison.OrdinalIgnoreCase)));
		}

		public static FGGeneral.LDAPResults LDAPQueryOld1(string Hostname, int Timeout, FGGeneral.DeviceCredential Cred, string Query = "", string BaseDN = "", List<string> PropertiesToLoad = null)
		{
			var Stopwatch = new Stopwatch();
			TimeSpan ts = new TimeSpan();

			DirectoryEntry directoryEntry = null;
			int ResultsCount = 0;
			DirectorySearcher directorySearcher = null;
			SearchResultCollection searchResults = null;
			FGGeneral.LDAPResults LDAPResponse = new FGGeneral.LDAPResults();
			List<FGGeneral.LDAPResult> LDAPResults = new List<FGGeneral.LDAPResult>();

			string Username = "";
			string Password = "";
			int Port = 389;

			try
			{

				Stopwatch.Reset();
				Stopwatch.Start();


				if (string.IsNullOrEmpty(Cred.Domain))
				{
					Username = Cred.Username;
					Password = Cred.Password;
				}
				else
				{
					// With a Domain set, the user name is sent as Domain\Username.
					Username = Cred.Domain + "\\" + Cred.Username;
					Password = Cred.Password;
				}

				Port = Cred.Port;


				// If either the user name or the password is empty, the entry is built without
				// explicit credentials.
				if (string.IsNullOrEmpty(Username) | string.IsNullOrEmpty(Password))
				{
					directoryEntry = new DirectoryEntry("LDAP://" + Hostname + ":" + Conversions.ToString(Port) + (string.IsNullOrEmpty(BaseDN) ? "" : "/" + BaseDN));
				}
				else
				{
					directoryEntry = new DirectoryEntry("LDAP://" + Hostname + ":" + Conversions.ToString(Port) + (string.IsNullOrEmpty(BaseDN) ? "" : "/" + BaseDN), Username, Password, AuthenticationTypes.Secure);
				}

				// This overrides the authentication type set by the constructor: LDAP gets None
				// and LDAPS gets Secure with SSL. Any other credential type keeps the
				// constructor's value.
				switch (Cred.CredentialType)
				{
					case FGGeneral.DeviceCredentialType.LDAP:
						{
							directoryEntry.AuthenticationType = AuthenticationTypes.None;
							break;
						}

					case FGGeneral.DeviceCredentialType.LDAPS:
						{
							directoryEntry.AuthenticationType = AuthenticationTypes.Secure | AuthenticationTypes.SecureSocketsLayer;
							break;
						}
				}

				directorySearcher = new DirectorySearcher(directoryEntry, Query);
				directorySearcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;
				// Both limits use Timeout seconds. ServerTimeLimit goes to the server, and
				// ClientTimeout bounds the wait on this side.
				directorySearcher.ServerTimeLimit = new TimeSpan(0, 0, Timeout);
				directorySearcher.ClientTimeout = new TimeSpan(0, 0, Timeout);


				// When the list is null, PropertiesToLoad stays empty and the searcher returns all
				// attributes.
				if (!(PropertiesToLoad is null))
				{
					foreach (var property in PropertiesToLoad)
						directorySearcher.PropertiesToLoad.Add(property);
				}

				// A non-zero PageSize makes FindAll use paged searching, pulling 1000 results per
				// page so the total is not limited to a single page.
				directorySearcher.PageSize = 1000;
				searchResults = directorySearcher.FindAll();


				ResultsCount = searchResults.Count;

				foreach (SearchResult sr in searchResults)
				{
					var LR = new FGGeneral.LDAPResult();
					// Path here is the entry's ADsPath URL, not the bare distinguished name that
					// LDAPQuery stores.
					LR.Path = sr.Path;
					LR.LDAPProperties = new List<FGGeneral.LDAPProperty>();
					foreach (var _pn in sr.Properties.PropertyNames)
					{
						string propName = Conversions.ToString(_pn);
						var propValue = sr.Properties[propName];

						var Property = new FGGeneral.LDAPProperty();
						Property.PropertyName = propName;
						Property.Values = new List<FGGeneral.LDAPPropertyValue>();

						// A multi-valued attribute gives one LDAPPropertyValue per value, each
						// tagged with its runtime type name.
						foreach (var pv in propValue)
						{
							var l = new FGGeneral.LDAPPropertyValue();
							l.PropertyType = pv.GetType().ToString();
							l.Value = pv;
							Property.Values.Add(l);
						}

						LR.LDAPProperties.Add(Property);
					}

					LDAPResults.Add(LR);

				}

				Stopwatch.Stop();
				// The SearchResultCollection holds unmanaged resources and is released explicitly
				// here. On the exception path the finally block releases it.
				searchResults.Dispose();
				directorySearcher.Dispose();
				directoryEntry.Close();
				directoryEntry.Dispose();
				ts = Stopwatch.Elapsed;
				long ResponseTime = checked((long)Math.Round(ts.TotalMilliseconds));
				Console.WriteLine(DateTime.Now.ToString() + " Returned " + Conversions.ToString(ResultsCount) + " records");

				LDAPResponse.Status = true;
				LDAPResponse.Results = LDAPResults;
				LDAPResponse.StatusText = "Returned " + Conversions.ToString(LDAPResults.Count) + " records";
				// This is the same checked conversion as in LDAPQuery, so overflow throws into the
				// catch.
				LDAPResponse.ResponseTime = checked((int)ResponseTime);

				return LDAPResponse;

			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Console.WriteLine("Error in LDAPTest " + ex.Message);
				Console.WriteLine("Failed to connect to " + Hostname);

				LDAPResponse.Status = false;
				LDAPResponse.StatusText = ex.Message;

				ProjectData.ClearProjectError();

				return LDAPResponse;
			}
			finally
			{
				// These locals do not reach the caller. The list was already handed to
				// LDAPResponse.Results, so nulling LDAPResults does not empty it.
				ts = default;
				Stopwatch = null;
				searchResults?.Dispose();
				directorySearcher?.Dispose();
				directoryEntry?.Dispose();
				directoryEntry = null;
				directorySearcher = null;
				searchResults = null;
				LDAPResults = null;
			}
		}


		/// <summary>
		/// Oldest query path. It always uses the default port, and without credentials it sets
		/// authentication to None after the entry is built.
		/// </summary>
		public static FGGeneral.LDAPResults LDAPQueryOld(string Hostname, int Timeout, string username = "", string password = "", string Query = "", string BaseDN = "", List<string> PropertiesToLoad = null)
		{
			// Takes a bare username and password instead of a DeviceCredential. Any domain prefix
			// must already be in username, since none is added here.
			var Stopwatch = new Stopwatch();
			TimeSpan ts = new TimeSpan();

			DirectoryEntry directoryEntry = null;
			int ResultsCount = 0;
			DirectorySearcher directorySearcher = null;
			SearchResultCollection searchResults = null;
			FGGeneral.LDAPResults LDAPResponse = new FGGeneral.LDAPResults();
			List<FGGeneral.LDAPResult> LDAPResults = new List<FGGeneral.LDAPResult>();

			try
			{

				Stopwatch.Reset();
				Stopwatch.Start();


				// Credentials are used only when both username and password are non-empty.
				if (string.IsNullOrEmpty(username) | string.IsNullOrEmpty(password))
				{
					directoryEntry = new DirectoryEntry("LDAP://" + Hostname + (string.IsNullOrEmpty(BaseDN) ? "" : "/" + BaseDN));
				}
				else
				{
					directoryEntry = new DirectoryEntry("LDAP://" + Hostname + (string.IsNullOrEmpty(BaseDN) ? "" : "/" + BaseDN), username, password, AuthenticationTypes.Secure);
				}

				// Without credentials this replaces the Secure type passed to the constructor. With
				// them Secure stays, so the password is not sent by simple bind in cleartext.
				if (string.IsNullOrEmpty(username) | string.IsNullOrEmpty(password))
					directoryEntry.AuthenticationType = AuthenticationTypes.None;
				// From here on, search setup and result flattening match LDAPQueryOld1.
				directorySearcher = new DirectorySearcher(directoryEntry, Query);
				directorySearcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;
				directorySearcher.ServerTimeLimit = new TimeSpan(0, 0, Timeout);
				directorySearcher.ClientTimeout = new TimeSpan(0, 0, Timeout);

				if (!(PropertiesToLoad is null))
				{
					foreach (var property in PropertiesToLoad)
						directorySearcher.PropertiesToLoad.Add(property);
				}

				directorySearcher.PageSize = 1000;
				searchResults = directorySearcher.FindAll();


				ResultsCount = searchResults.Count;

				foreach (SearchResult sr in searchResults)
				{
					var LR = new FGGeneral.LDAPResult();
					LR.Path = sr.Path;
					LR.LDAPProperties = new List<FGGeneral.LDAPProperty>();
					foreach (var _pn in sr.Properties.PropertyNames)
					{
						string propName = Conversions.ToString(_pn);
						var propValue = sr.Properties[propName];

						var Property = new FGGeneral.LDAPProperty();
						Property.PropertyName = propName;
						Property.Values = new List<FGGeneral.LDAPPropertyValue>();

						foreach (var pv in propValue)
						{
							var l = new FGGeneral.LDAPPropertyValue();
							l.PropertyType = pv.GetType().ToString();
							l.Value = pv;
							Property.Values.Add(l);
						}

						LR.LDAPProperties.Add(Property);
					}

					LDAPResults.Add(LR);

				}

				Stopwatch.Stop();
				// Released on the success path before the timing is read. The finally block
				// releases these objects when an exception skips this point.
				searchResults.Dispose();
				directorySearcher.Dispose();
				directoryEntry.Close();
				directoryEntry.Dispose();
				ts = Stopwatch.Elapsed;
				long ResponseTime = checked((long)Math.Round(ts.TotalMilliseconds));
				Console.WriteLine(DateTime.Now.ToString() + " Returned " + Conversions.ToString(ResultsCount) + " records");

				LDAPResponse.Status = true;
				LDAPResponse.Results = LDAPResults;
				LDAPResponse.StatusText = "Returned " + Conversions.ToString(LDAPResults.Count) + " records";
				LDAPResponse.ResponseTime = checked((int)ResponseTime);

				return LDAPResponse;

			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Console.WriteLine("Error in LDAPTest " + ex.Message);
				Console.WriteLine("Failed to connect to " + Hostname);

				LDAPResponse.Status = false;
				// As in LDAPQueryOld1, StatusText carries the exception message, which LDAPQuery
				// does not report.
				LDAPResponse.StatusText = ex.Message;

				ProjectData.ClearProjectError();

				return LDAPResponse;
			}
			finally
			{
				ts = default;
				Stopwatch = null;
				searchResults?.Dispose();
				directorySearcher?.Dispose();
				directoryEntry?.Dispose();
				directoryEntry = null;
				directorySearcher = null;
				searchResults = null;
				LDAPResults = null;
			}
		}
	}
}
