using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Brabefen.SharePoint.BrabefenWebServiceWraps;

namespace Brabefen.SharePoint
{
	/// <summary>A site template ("STS#0"), from a &lt;Template …/&gt; element of Sites.asmx GetSiteTemplates.</summary>
	public partial class SPTemplate
	{
		public SPTemplate( string sName )
		{
			Name = sName;
			Title = sName;
		}

		internal SPTemplate( XmlNode xml ) : this( xml.Attributes["Name"].Value )
		{
			Title = xml.Attributes["Title"] == null ? Name : xml.Attributes["Title"].Value;
			IsHidden = IsTrue( xml, "IsHidden" );
			IsRootWebOnly = IsTrue( xml, "IsRootWebOnly" );
		}

		private static bool IsTrue( XmlNode xml, string sName )
		{
			return xml.Attributes[sName] != null && String.Equals( xml.Attributes[sName].Value, "True", StringComparison.OrdinalIgnoreCase );
		}

		public string Name { get; private set; }

		public string Title { get; private set; }

		public bool IsHidden { get; private set; }

		public bool IsRootWebOnly { get; private set; }

		public override string ToString()
		{
			return Title;
		}

		/// <summary>The site templates of a language, asked of the web of the context.</summary>
		internal static SPTemplate[] Read( SiteContext context, int LCID )
		{
			List<SPTemplate> templates = new List<SPTemplate>();
			foreach ( XmlNode template in new SitesService( context ).GetSiteTemplates( LCID ).SelectNodes( "*[local-name()='Template']" ) )
			{
				templates.Add( new SPTemplate( template ) );
			}
			return templates.ToArray();
		}
	}

	/// <summary>Site templates by name.</summary>
	public partial class SPTemplateCollection : IEnumerable
	{
		private SPTemplate[] m_templates;

		public SPTemplateCollection( SPTemplate[] templates )
		{
			m_templates = templates;
		}

		/// <summary>The template with that name, or null.</summary>
		public SPTemplate this[string sName]
		{
			get { return Array.Find( m_templates, template => String.Equals( template.Name, sName, StringComparison.OrdinalIgnoreCase ) ); }
		}

		public IEnumerator GetEnumerator()
		{
			return m_templates.GetEnumerator();
		}
	}

	/// <summary>
	/// A list template, from a &lt;ListTemplate Name DisplayName Type BaseType Hidden/&gt; element (as
	/// Webs.asmx GetListTemplates gives it and as ToXml writes it).
	/// </summary>
	public partial class SPListTemplate
	{
		public SPListTemplate( XmlNode xml )
		{
			Name = xml.Attributes["Name"].Value;
			DisplayName = xml.Attributes["DisplayName"] == null ? Name : xml.Attributes["DisplayName"].Value;
			ServerTemplate = (ServerTemplate)Int32.Parse( xml.Attributes["Type"].Value, CultureInfo.InvariantCulture );
			BaseType = (ListType)Int32.Parse( xml.Attributes["BaseType"].Value, CultureInfo.InvariantCulture );
			Hidden = xml.Attributes["Hidden"] != null && String.Equals( xml.Attributes["Hidden"].Value, "TRUE", StringComparison.OrdinalIgnoreCase );
		}

		/// <param name="oUnused">no part of the template (callers pass null)</param>
		public SPListTemplate( string sName, ListType baseType, ServerTemplate serverTemplate, object oUnused )
		{
			Name = sName;
			DisplayName = sName;
			BaseType = baseType;
			ServerTemplate = serverTemplate;
		}

		public string Name { get; private set; }

		public string DisplayName { get; private set; }

		public ServerTemplate ServerTemplate { get; private set; }

		public ListType BaseType { get; private set; }

		public bool Hidden { get; private set; }

		/// <summary>Writes the template as attributes of the element its caller has opened (&lt;ListTemplate&gt;),
		/// which is the node the XML constructor is given back.</summary>
		public void ToXml( XmlWriter writer )
		{
			writer.WriteAttributeString( "Name", Name );
			writer.WriteAttributeString( "DisplayName", DisplayName );
			writer.WriteAttributeString( "Type", ( (int)ServerTemplate ).ToString( CultureInfo.InvariantCulture ) );
			writer.WriteAttributeString( "BaseType", ( (int)BaseType ).ToString( CultureInfo.InvariantCulture ) );
			writer.WriteAttributeString( "Hidden", Hidden ? "TRUE" : "FALSE" );
		}

		public override string ToString()
		{
			return DisplayName;
		}
	}

	/// <summary>A language installed on the server, with its site templates.</summary>
	public partial class SPLanguage
	{
		private SiteContext m_context;
		private SPTemplate[] m_templates;

		internal SPLanguage( SiteContext context, int LCID )
		{
			m_context = context;
			this.LCID = LCID;
		}

		public int LCID { get; private set; }

		public SPTemplate[] TemplateArray
		{
			get
			{
				if ( m_templates == null ) m_templates = SPTemplate.Read( m_context, LCID );
				return m_templates;
			}
		}

		public SPTemplateCollection Templates
		{
			get { return new SPTemplateCollection( TemplateArray ); }
		}

		public override string ToString()
		{
			return new CultureInfo( LCID ).DisplayName;
		}
	}

	/// <summary>The languages of a server, by position or by LCID.</summary>
	public partial class SPLanguageCollection : IEnumerable
	{
		private List<SPLanguage> m_languages = new List<SPLanguage>();

		/// <param name="languages">the &lt;Languages&gt; element of Admin.asmx GetLanguages</param>
		internal SPLanguageCollection( SiteContext context, XmlNode languages )
		{
			foreach ( XmlNode lcid in languages.SelectNodes( "*[local-name()='LCID']" ) )
			{
				m_languages.Add( new SPLanguage( context, Int32.Parse( lcid.InnerText, CultureInfo.InvariantCulture ) ) );
			}
		}

		public int Count
		{
			get { return m_languages.Count; }
		}

		public SPLanguage this[int index]
		{
			get { return m_languages[index]; }
		}

		/// <summary>The language with that LCID ("1033"), or null.</summary>
		public SPLanguage this[string sLCID]
		{
			get { return m_languages.Find( language => language.LCID.ToString( CultureInfo.InvariantCulture ) == sLCID ); }
		}

		public IEnumerator GetEnumerator()
		{
			return m_languages.GetEnumerator();
		}
	}
}
