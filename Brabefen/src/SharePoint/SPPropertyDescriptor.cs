using System;
using System.ComponentModel;
using System.Xml;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// A field of a list as a column of its items: binds an item's value of the field to grids and
	/// mappings. The internal name lives in m_sfieldName, which callers may set by reflection; Name
	/// follows it.
	/// </summary>
	public partial class SPPropertyDescriptor : PropertyDescriptor
	{
		private string m_sfieldName;
		private SPField m_field;

		public SPPropertyDescriptor( SPField field ) : base( field.Name, null )
		{
			m_field = field;
			m_sfieldName = field.Name;
		}

		/// <summary>From a &lt;Field …/&gt; definition.</summary>
		public SPPropertyDescriptor( XmlNode definition ) : this( new SPField( definition ) )
		{
		}

		/// <summary>From the text of a &lt;Field …/&gt; definition.</summary>
		public SPPropertyDescriptor( string sDefinition ) : this( Parse( sDefinition ) )
		{
		}

		private static XmlNode Parse( string sDefinition )
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml( sDefinition );
			return doc.DocumentElement;
		}

		public override string Name
		{
			get { return m_sfieldName; }
		}

		public override string DisplayName
		{
			get { return m_field.DisplayName; }
		}

		/// <summary>The field type: link checks pick columns by it, mapping trees group by it.</summary>
		public override string Category
		{
			get { return m_field.SPType; }
		}

		public SPField SPField
		{
			get { return m_field; }
		}

		public string SPType
		{
			get { return m_field.SPType; }
		}

		public override bool IsReadOnly
		{
			get { return m_field.ReadOnly; }
		}

		public override Type ComponentType
		{
			get { return typeof( SPListItem ); }
		}

		public override Type PropertyType
		{
			get { return typeof( object ); }
		}

		/// <summary>The item's value of the field (see SPListItem's indexer).</summary>
		public override object GetValue( object component )
		{
			return ( (SPListItem)component )[m_sfieldName];
		}

		public override void SetValue( object component, object value )
		{
			( (SPListItem)component ).Properties[m_sfieldName].SetValue( value );
		}

		public override bool CanResetValue( object component )
		{
			return false;
		}

		public override void ResetValue( object component )
		{
		}

		public override bool ShouldSerializeValue( object component )
		{
			return false;
		}

		/// <summary>A copy with its own copy of the field.</summary>
		public SPPropertyDescriptor Clone()
		{
			SPPropertyDescriptor clone = new SPPropertyDescriptor( m_field.Clone() );
			clone.m_sfieldName = m_sfieldName;
			return clone;
		}

		/// <summary>Writes the &lt;Field …/&gt; definition.</summary>
		public void ToXml( XmlWriter writer )
		{
			m_field.ToXml( writer );
		}
	}

	/// <summary>The fields of a list.</summary>
	public partial class SPPropertyDescriptorCollection : PropertyDescriptorCollection
	{
		private SPList m_list;

		internal SPPropertyDescriptorCollection( SPList list, XmlNodeList definitions ) : base( null )
		{
			m_list = list;
			foreach ( XmlNode definition in definitions )
			{
				Add( new SPPropertyDescriptor( definition ) );
			}
		}

		/// <summary>The field with that internal name, or null.</summary>
		internal SPPropertyDescriptor ByName( string sName )
		{
			foreach ( SPPropertyDescriptor descriptor in this )
			{
				if ( descriptor.Name == sName ) return descriptor;
			}
			return null;
		}
	}
}
