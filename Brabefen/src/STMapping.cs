using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

namespace Brabefen
{
	/// <summary>
	/// One connection between a source value and a target value of an iSourceTargetSettings.
	/// </summary>
	public class STMapping
	{
		private string m_sourceName;
		private object m_sourceTag;
		private string m_targetName;
		private object m_targetTag;

		public STMapping( string sourceName, object sourceTag, string targetName, object targetTag )
		{
			m_sourceName = sourceName;
			m_sourceTag = sourceTag;
			m_targetName = targetName;
			m_targetTag = targetTag;
		}

		public string SourceName
		{
			get { return m_sourceName; }
		}

		public object SourceTag
		{
			get { return m_sourceTag; }
		}

		public string TargetName
		{
			get { return m_targetName; }
		}

		public object TargetTag
		{
			get { return m_targetTag; }
		}

		/// <summary>
		/// Points the mapping at another target.
		/// </summary>
		public void ChangeTarget( string targetName, object targetTag )
		{
			m_targetName = targetName;
			m_targetTag = targetTag;
		}

		public virtual void ToXml( XmlWriter writer )
		{
			writer.WriteStartElement( "Mapping" );
			writer.WriteAttributeString( "SourceName", m_sourceName );
			writer.WriteAttributeString( "TargetName", m_targetName );
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// The mappings of an iSourceTargetSettings, keyed by source name.
	/// </summary>
	public class STMappingCollection : CollectionBase
	{
		public void Add( STMapping mapping )
		{
			List.Add( mapping );
		}

		/// <summary>
		/// The mapping of a source name, or null.
		/// </summary>
		public STMapping this[string sourceName]
		{
			get
			{
				foreach ( STMapping mapping in List )
				{
					if ( mapping.SourceName == sourceName ) return mapping;
				}
				return null;
			}
		}

		public STMapping this[int index]
		{
			get { return ( STMapping ) List[index]; }
		}

		public void ToXml( XmlWriter writer )
		{
			writer.WriteStartElement( "MappingCollection" );
			foreach ( STMapping mapping in List )
			{
				mapping.ToXml( writer );
			}
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// The control that configures the mappings of an iSourceTargetSettings.
	/// </summary>
	public class STMapperControl : UserControl
	{
		private iSourceTargetSettings m_settings;

		public STMapperControl( iSourceTargetSettings settings )
		{
			m_settings = settings;
		}
	}
}
