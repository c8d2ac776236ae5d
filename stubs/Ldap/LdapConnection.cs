// Stand-in for System.DirectoryServices.Protocols (LdapConnection, DirectoryIdentifier, LdapDirectoryIdentifier,
// LdapSessionOptions, VerifyServerCertificateCallback, AuthType), which Mono does not implement; the work is done
// by Mono's Novell.Directory.Ldap client. Only the members LDAP.cs calls.
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Mono.Security.Interface;
using Nov = Novell.Directory.Ldap;

namespace System.DirectoryServices.Protocols
{
	/// <summary>
	/// Only Basic is defined here, with the value 0. The library's AuthType has Anonymous as 0 and
	/// Basic as 1, and a connection there defaults to Negotiate.
	/// </summary>
	public enum AuthType
	{
		Basic
	}

	public delegate bool VerifyServerCertificateCallback(LdapConnection connection, X509Certificate certificate);

	public abstract class DirectoryIdentifier
	{
	}

	public class LdapDirectoryIdentifier : DirectoryIdentifier
	{
		internal string Server;
		internal int Port;

		public string[] Servers => new[] { Server };

		public LdapDirectoryIdentifier(string server, int portNumber)
		{
			Server = server;
			Port = portNumber;
		}
	}

	public class LdapSessionOptions
	{
		public int ProtocolVersion { get; set; } = 3;
		public bool SecureSocketLayer { get; set; }
		public VerifyServerCertificateCallback VerifyServerCertificate { get; set; }
	}

	public class LdapConnection : IDisposable
	{
		private LdapDirectoryIdentifier mIdentifier;
		private NetworkCredential mCredential;
		private Nov.LdapConnection mConnection = new Nov.LdapConnection();
		private bool mGivenUp;
		private static readonly AsyncLocal<LdapConnection> Verifying = new AsyncLocal<LdapConnection>();

		public DirectoryIdentifier Directory => mIdentifier;
		public LdapSessionOptions SessionOptions { get; } = new LdapSessionOptions();
		public TimeSpan Timeout { get; set; }
		/// <summary>
		/// Bind ignores this property and always makes a simple bind, unlike the library's
		/// LdapConnection, which binds by the AuthType set.
		/// </summary>
		public AuthType AuthType { get; set; }

		public LdapConnection(LdapDirectoryIdentifier identifier, NetworkCredential credential)
		{
			mIdentifier = identifier;
			mCredential = credential;
		}

		// Novell makes its SslStream without a validation callback, so Mono's default TLS settings hand the server
		// certificate here; TLS streams not opened by an LDAPS Bind keep the default check.
		static LdapConnection()
		{
			MonoTlsSettings.DefaultSettings.RemoteCertificateValidationCallback = (host, cert, chain, errors) => Verifying.Value == null ? errors == MonoSslPolicyErrors.None : Verifying.Value.SessionOptions.VerifyServerCertificate(Verifying.Value, cert);
		}

		// Connects (LDAPS when asked), then makes a simple bind as Domain\User, or as the user name when there is no domain.
		public void Bind()
		{
			mConnection.SecureSocketLayer = SessionOptions.SecureSocketLayer;
			string user = string.IsNullOrEmpty(mCredential.Domain) ? mCredential.UserName : mCredential.Domain + "\\" + mCredential.UserName;
			Within(() =>
			{
				Verifying.Value = SessionOptions.VerifyServerCertificate == null ? null : this;
				mConnection.Connect(mIdentifier.Server, mIdentifier.Port);
				mConnection.Bind(SessionOptions.ProtocolVersion, user, mCredential.Password);
			});
		}

		public SearchResponse SendRequest(SearchRequest request)
		{
			SearchResponse response = null;
			Within(() => response = Search(request));
			return response;
		}

		// Runs a request and gives up after Timeout (none when zero). Novell's own TimeLimit can't keep it: its reply
		// timer counts the limit in ticks in 32 bits, and past 214,748 ms its thread throws. Dispose ends a request
		// given up on.
		private void Within(Action request)
		{
			var task = Task.Run(request);
			if (!task.Wait(Timeout == TimeSpan.Zero ? -1 : (int)Math.Min(Timeout.TotalMilliseconds, int.MaxValue)))
			{
				mGivenUp = true;
				throw new TimeoutException("LDAP server " + mIdentifier.Server + ":" + mIdentifier.Port + " did not answer in time");
			}
		}

		private SearchResponse Search(SearchRequest request)
		{
			var cons = new Nov.LdapSearchConstraints();
			cons.MaxResults = request.SizeLimit;
			var results = mConnection.Search(request.DistinguishedName, (int)request.Scope, request.Filter, request.Attributes, false, cons);
			var response = new SearchResponse();
			while (results.hasMore())
			{
				try
				{
					response.Entries.Add(new SearchResultEntry(results.next()));
				}
				catch (Nov.LdapReferralException)
				{
					// A search reference (a part of the tree held elsewhere) is no entry.
				}
			}
			return response;
		}

		// Ends with an unbind a connection whose requests came to an end: the server then closes it, and Novell's
		// reader thread shuts it itself. Novell's Disconnect closes the stream under that reader, whose next read
		// throws where nothing catches it; it is kept for a request given up on, which no server reply would end.
		public void Dispose()
		{
			if (mConnection.Connected && !mGivenUp)
			{
				mConnection.SendRequest(new Nov.LdapUnbindRequest(null), null);
			}
			else if (mConnection.Connected)
			{
				try
				{
					mConnection.Disconnect();
				}
				catch (NullReferenceException)
				{
					// Novell's shutdown reads its reader thread's field twice, and a reader that stops in between (the
					// server closing after the unbind) leaves it null; that reader has shut the connection itself.
				}
			}
		}
	}
}
