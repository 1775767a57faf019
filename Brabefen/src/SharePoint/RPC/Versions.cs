using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Brabefen.SharePoint.BrabefenWebServiceWraps;

namespace Brabefen.SharePoint.RPC
{
	/// <summary>A document's versions, through Versions.asmx of its list's web.</summary>
	public static partial class Versions
	{
		/// <param name="sFileUrl">the file's server-relative (or web-relative) URL</param>
		public static SPVersionCollection GetVersions( SPList list, string sFileUrl )
		{
			XmlNode results = new VersionsService( list.ParentWeb.SiteContext ).GetVersions( sFileUrl );
			List<SPVersion> versions = new List<SPVersion>();
			foreach ( XmlNode result in results.SelectNodes( "*[local-name()='result']" ) ) versions.Add( new SPVersion( result ) );
			return new SPVersionCollection( versions );
		}
	}
}

namespace Brabefen.SharePoint
{
	/// <summary>One version of a document: its label, maker, time, content URL and comment.</summary>
	public partial class SPVersion : IComparable
	{
		internal SPVersion( XmlNode result )
		{
			string sLabel = result.Attributes["version"].Value;
			IsCurrent = sLabel.StartsWith( "@" );
			Version = sLabel.TrimStart( '@' );
			URL = result.Attributes["url"].Value;
			CreatedBy = result.Attributes["createdBy"].Value;
			Comments = result.Attributes["comments"] == null ? "" : result.Attributes["comments"].Value;
			DateCreated = DateTime.ParseExact( result.Attributes["created"].Value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture );
			Size = result.Attributes["size"] == null ? 0 : Int32.Parse( result.Attributes["size"].Value, CultureInfo.InvariantCulture );
		}

		/// <summary>The label ("1.0", "1.1" …).</summary>
		public string Version { get; private set; }

		/// <summary>The login of the version's maker.</summary>
		public string CreatedBy { get; private set; }

		public DateTime DateCreated { get; private set; }

		/// <summary>Absolute URL of the version's content.</summary>
		public string URL { get; private set; }

		public string Comments { get; private set; }

		public int Size { get; private set; }

		public bool IsCurrent { get; private set; }

		/// <summary>By label, numerically: 1.9 before 1.10 before 2.0.</summary>
		public int CompareTo( object other )
		{
			string[] a = Version.Split( '.' );
			string[] b = ( (SPVersion)other ).Version.Split( '.' );
			for ( int i = 0; i < Math.Min( a.Length, b.Length ); i++ )
			{
				int order = Int32.Parse( a[i], CultureInfo.InvariantCulture ).CompareTo( Int32.Parse( b[i], CultureInfo.InvariantCulture ) );
				if ( order != 0 ) return order;
			}
			return a.Length.CompareTo( b.Length );
		}
	}

	/// <summary>The versions of a document.</summary>
	public partial class SPVersionCollection : IEnumerable
	{
		private List<SPVersion> m_versions;

		internal SPVersionCollection( List<SPVersion> versions )
		{
			m_versions = versions;
		}

		public int Count
		{
			get { return m_versions.Count; }
		}

		public SPVersion this[int index]
		{
			get { return m_versions[index]; }
		}

		/// <summary>Puts the versions oldest first.</summary>
		public void Sort()
		{
			m_versions.Sort( ( a, b ) => a.CompareTo( b ) );
		}

		public IEnumerator GetEnumerator()
		{
			return m_versions.GetEnumerator();
		}
	}
}
