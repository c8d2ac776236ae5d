// Stand-in for System.DirectoryServices.Protocols (SearchRequest, SearchScope, SearchResponse, SearchResultEntry,
// DirectoryAttribute), which Mono does not implement; filled from Mono's Novell.Directory.Ldap client.
// Only the members LDAP.cs calls.
using System;
using System.Collections.Generic;
using System.Text;
using Nov = Novell.Directory.Ldap;

namespace System.DirectoryServices.Protocols
{
	/// <summary>
	/// Only Subtree is defined here. The library's enum also has Base (0) and OneLevel (1).
	/// </summary>
	public enum SearchScope
	{
		Subtree = 2
	}

	public class SearchRequest
	{
		internal string DistinguishedName;
		internal string Filter;
		internal SearchScope Scope;
		internal string[] Attributes;

		public int SizeLimit { get; set; }

		public SearchRequest(string distinguishedName, string ldapFilter, SearchScope searchScope, params string[] attributeList)
		{
			DistinguishedName = distinguishedName;
			Filter = ldapFilter;
			Scope = searchScope;
			Attributes = attributeList;
		}
	}

	public class SearchResponse
	{
		public List<SearchResultEntry> Entries { get; } = new List<SearchResultEntry>();
	}

	public class SearchResultEntry
	{
		public string DistinguishedName { get; }
		public Dictionary<string, DirectoryAttribute> Attributes { get; } = new Dictionary<string, DirectoryAttribute>();

		internal SearchResultEntry(Nov.LdapEntry entry)
		{
			DistinguishedName = entry.DN;
			foreach (Nov.LdapAttribute attribute in entry.getAttributeSet())
			{
				Attributes[attribute.Name] = new DirectoryAttribute(attribute);
			}
		}
	}

	public class DirectoryAttribute
	{
		private static readonly Encoding Utf8 = new UTF8Encoding(false, true);
		private List<object> mValues = new List<object>();

		public string Name { get; }
		public int Count => mValues.Count;
		public object this[int index] => mValues[index];

		// Each value is a string when it is valid UTF-8 text, else the raw byte[].
		internal DirectoryAttribute(Nov.LdapAttribute attribute)
		{
			Name = attribute.Name;
			foreach (sbyte[] value in attribute.ByteValueArray)
			{
				var bytes = new byte[value.Length];
				Buffer.BlockCopy(value, 0, bytes, 0, value.Length);
				try
				{
					mValues.Add(Utf8.GetString(bytes));
				}
				catch (DecoderFallbackException)
				{
					mValues.Add(bytes);
				}
			}
		}
	}
}
