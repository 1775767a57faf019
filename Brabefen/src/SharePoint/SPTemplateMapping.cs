using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Brabefen.SharePoint
{
	/// <summary>Which template of the target a web made from a source template is made from.</summary>
	public partial class SPTemplateMapping
	{
		public SPTemplateMapping( SPTemplate source, SPTemplate target )
		{
			Source = source;
			Target = target;
		}

		public SPTemplate Source { get; private set; }

		public SPTemplate Target { get; set; }
	}

	/// <summary>
	/// The template mappings of a site copy: each template of the source site to a template of the target
	/// site (the one of the same name when it has one, else none), in the target language LCID. Kept in batch
	/// files as &lt;TemplateMappingCollection LCID&gt;&lt;TemplateMapping Source Target/&gt;….
	/// </summary>
	public partial class SPTemplateMappingCollection : IEnumerable
	{
		private List<SPTemplateMapping> m_mappings = new List<SPTemplateMapping>();
		private SPSite m_target;
		private string m_sLCID;

		public SPTemplateMappingCollection( SPSite source, SPSite target )
		{
			m_target = target;
			m_sLCID = target.RegionalCulture.ToString( CultureInfo.InvariantCulture );
			foreach ( SPTemplate template in source.Templates ) m_mappings.Add( new SPTemplateMapping( template, null ) );
			MapByName();
		}

		/// <param name="xml">a &lt;TemplateMappingCollection&gt; element</param>
		public SPTemplateMappingCollection( XmlNode xml )
		{
			m_sLCID = xml.Attributes["LCID"] == null ? null : xml.Attributes["LCID"].Value;
			foreach ( XmlNode mapping in xml.SelectNodes( "TemplateMapping" ) )
			{
				XmlAttribute target = mapping.Attributes["Target"];
				m_mappings.Add( new SPTemplateMapping( new SPTemplate( mapping.Attributes["Source"].Value ), target == null ? null : new SPTemplate( target.Value ) ) );
			}
		}

		private SPTemplateMappingCollection()
		{
		}

		/// <summary>The target language; setting it maps each source template again to the target's template of that language.</summary>
		public string LCID
		{
			get { return m_sLCID; }
			set
			{
				m_sLCID = value;
				MapByName();
			}
		}

		public int Count
		{
			get { return m_mappings.Count; }
		}

		/// <summary>The target site's templates in the target language.</summary>
		internal SPTemplate[] TargetTemplates
		{
			get
			{
				if ( m_target == null ) return null;
				int iLCID;
				if ( !Int32.TryParse( m_sLCID, NumberStyles.Integer, CultureInfo.InvariantCulture, out iLCID ) ) return m_target.Templates;
				return SPTemplate.Read( m_target.SiteContext, iLCID );
			}
		}

		private void MapByName()
		{
			SPTemplate[] targets = TargetTemplates;
			if ( targets == null ) return;
			foreach ( SPTemplateMapping mapping in m_mappings )
			{
				mapping.Target = Array.Find( targets, t => String.Equals( t.Name, mapping.Source.Name, StringComparison.OrdinalIgnoreCase ) );
			}
		}

		/// <summary>The mapping of a source template (by name, or the template itself), or null.</summary>
		public SPTemplateMapping this[object key]
		{
			get
			{
				string sName = key is SPTemplate ? ( (SPTemplate)key ).Name : Convert.ToString( key, CultureInfo.InvariantCulture );
				return m_mappings.Find( mapping => String.Equals( mapping.Source.Name, sName, StringComparison.OrdinalIgnoreCase ) );
			}
		}

		/// <summary>Takes the mappings of a &lt;TemplateMappingCollection&gt; element: targets are the target site's templates of those names.</summary>
		public void MapFromXml( XmlNode xml )
		{
			if ( xml.Attributes["LCID"] != null ) m_sLCID = xml.Attributes["LCID"].Value;
			SPTemplate[] targets = TargetTemplates;
			foreach ( XmlNode node in xml.SelectNodes( "TemplateMapping" ) )
			{
				string sSource = node.Attributes["Source"].Value;
				string sTarget = node.Attributes["Target"] == null ? null : node.Attributes["Target"].Value;
				SPTemplate target = sTarget == null ? null
					: ( targets == null ? null : Array.Find( targets, t => String.Equals( t.Name, sTarget, StringComparison.OrdinalIgnoreCase ) ) ) ?? new SPTemplate( sTarget );
				SPTemplateMapping mapping = this[sSource];
				if ( mapping == null ) m_mappings.Add( new SPTemplateMapping( new SPTemplate( sSource ), target ) );
				else mapping.Target = target;
			}
		}

		public void ToXml( XmlWriter writer )
		{
			writer.WriteStartElement( "TemplateMappingCollection" );
			if ( m_sLCID != null ) writer.WriteAttributeString( "LCID", m_sLCID );
			foreach ( SPTemplateMapping mapping in m_mappings )
			{
				writer.WriteStartElement( "TemplateMapping" );
				writer.WriteAttributeString( "Source", mapping.Source.Name );
				if ( mapping.Target != null ) writer.WriteAttributeString( "Target", mapping.Target.Name );
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		/// <summary>A copy whose mappings can be changed without changing these.</summary>
		public SPTemplateMappingCollection Clone()
		{
			SPTemplateMappingCollection clone = new SPTemplateMappingCollection();
			clone.m_target = m_target;
			clone.m_sLCID = m_sLCID;
			foreach ( SPTemplateMapping mapping in m_mappings ) clone.m_mappings.Add( new SPTemplateMapping( mapping.Source, mapping.Target ) );
			return clone;
		}

		public IEnumerator GetEnumerator()
		{
			return m_mappings.GetEnumerator();
		}
	}

	/// <summary>
	/// What a new site collection is made with (through the extensions service's CreateSiteCollection): its
	/// web application, managed path and URL name, title, description, language, template and owners. Kept
	/// in batch files as &lt;SiteCollectionCreationSettings …/&gt;.
	/// </summary>
	public partial class SPCreateSiteCollectionSettings
	{
		public SPCreateSiteCollectionSettings()
		{
		}

		/// <summary>From the element ToXml writes; the server, web application and language are found again
		/// only through TargetServer, so they are given back when it is set.</summary>
		public SPCreateSiteCollectionSettings( XmlNode xml )
		{
			// The operations hand over their own element, which holds the one ToXml wrote.
			xml = xml.SelectSingleNode( "descendant-or-self::SiteCollectionCreationSettings" ) ?? xml;
			Func<string, string> value = name => xml.Attributes[name] == null ? null : xml.Attributes[name].Value;
			Path = value( "Path" );
			URL = value( "URL" );
			Title = value( "Title" );
			Description = value( "Description" );
			OwnerLogin = value( "OwnerLogin" );
			SecondaryOwnerLogin = value( "SecondaryOwnerLogin" );
			if ( value( "Template" ) != null ) Template = new SPTemplate( value( "Template" ) );
			m_sWebApplicationUrl = value( "WebApplication" );
			m_sLCID = value( "LCID" );
		}

		private SPServer m_server;
		private string m_sWebApplicationUrl;
		private string m_sLCID;

		/// <summary>The server the site collection is made on; setting it finds the stored web application and language on it.</summary>
		public SPServer TargetServer
		{
			get { return m_server; }
			set
			{
				m_server = value;
				if ( value == null ) return;
				if ( WebApplication == null && m_sWebApplicationUrl != null ) WebApplication = value.WebApplications.Find( w => SPNode.SameUrl( w.URL, m_sWebApplicationUrl ) );
				if ( Language == null && m_sLCID != null ) Language = value.Languages[m_sLCID];
			}
		}

		public SPWebApplication WebApplication { get; set; }

		/// <summary>The managed path, with the separators it needs ("sites/").</summary>
		public string Path { get; set; }

		/// <summary>The URL name below the path.</summary>
		public string URL { get; set; }

		public string Title { get; set; }

		public string Description { get; set; }

		public SPLanguage Language { get; set; }

		public SPTemplate Template { get; set; }

		public string OwnerLogin { get; set; }

		public string SecondaryOwnerLogin { get; set; }

		/// <summary>The owners as CreateSiteCollection takes them: &lt;Users&gt;&lt;User Type="Primary|Secondary" Domain LoginName/&gt;….</summary>
		public string OwnersXml
		{
			get
			{
				XmlDocument doc = new XmlDocument();
				XmlElement users = doc.CreateElement( "Users" );
				doc.AppendChild( users );
				AddOwner( users, "Primary", OwnerLogin );
				AddOwner( users, "Secondary", SecondaryOwnerLogin );
				return doc.OuterXml;
			}
		}

		private static void AddOwner( XmlElement users, string sType, string sLogin )
		{
			if ( String.IsNullOrEmpty( sLogin ) ) return;
			int iSlash = sLogin.IndexOf( '\\' );
			XmlElement user = users.OwnerDocument.CreateElement( "User" );
			user.SetAttribute( "Type", sType );
			user.SetAttribute( "Domain", iSlash < 0 ? "" : sLogin.Substring( 0, iSlash ) );
			user.SetAttribute( "LoginName", sLogin.Substring( iSlash + 1 ) );
			users.AppendChild( user );
		}

		public void ToXml( XmlWriter writer )
		{
			writer.WriteStartElement( "SiteCollectionCreationSettings" );
			WriteAttribute( writer, "WebApplication", WebApplication == null ? m_sWebApplicationUrl : WebApplication.URL );
			WriteAttribute( writer, "Path", Path );
			WriteAttribute( writer, "URL", URL );
			WriteAttribute( writer, "Title", Title );
			WriteAttribute( writer, "Description", Description );
			WriteAttribute( writer, "LCID", Language == null ? m_sLCID : Language.LCID.ToString( CultureInfo.InvariantCulture ) );
			WriteAttribute( writer, "Template", Template == null ? null : Template.Name );
			WriteAttribute( writer, "OwnerLogin", OwnerLogin );
			WriteAttribute( writer, "SecondaryOwnerLogin", SecondaryOwnerLogin );
			writer.WriteEndElement();
		}

		private static void WriteAttribute( XmlWriter writer, string sName, string sValue )
		{
			if ( sValue != null ) writer.WriteAttributeString( sName, sValue );
		}
	}
}
