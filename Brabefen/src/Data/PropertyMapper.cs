using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Xml;

namespace Brabefen.Data
{
	/// <summary>
	/// Maps the properties of a source object onto the properties of a destination object.
	/// </summary>
	public class PropertyMapper
	{
		protected object m_oSrc;
		protected object m_oDst;
		protected PropertyMappingList m_mappedProperties = new PropertyMappingList();

		public object Source
		{
			get { return m_oSrc; }
		}

		public object Destination
		{
			get { return m_oDst; }
		}

		public PropertyMappingList MappedProperties
		{
			get { return m_mappedProperties; }
		}

		public virtual void SetSource( object objSource )
		{
			m_oSrc = objSource;
		}

		public virtual void SetDestination( object objDest )
		{
			m_oDst = objDest;
		}

		public virtual PropertyDescriptorCollection SourceProperties
		{
			get { return GetProperties( m_oSrc ); }
		}

		public virtual PropertyDescriptorCollection DestinationProperties
		{
			get { return GetProperties( m_oDst ); }
		}

		/// <summary>
		/// The properties of an object: those of a typed list, the collection in its Fields property
		/// where it has one that is a property collection, else its own properties.
		/// </summary>
		protected static PropertyDescriptorCollection GetProperties( object obj )
		{
			if ( obj == null ) return null;
			ITypedList typedList = obj as ITypedList;
			if ( typedList != null ) return typedList.GetItemProperties( null );
			PropertyInfo fields = obj.GetType().GetProperty( "Fields" );
			if ( fields != null && typeof( PropertyDescriptorCollection ).IsAssignableFrom( fields.PropertyType ) )
			{
				return ( PropertyDescriptorCollection ) fields.GetValue( obj, null );
			}
			return TypeDescriptor.GetProperties( obj );
		}

		public void AutoMap()
		{
			AutoMap( false );
		}

		/// <summary>
		/// Maps each source property to the destination property of the same name; with bAllColumns
		/// the unmatched ones are kept too, with no destination.
		/// </summary>
		public virtual void AutoMap( bool bAllColumns )
		{
			m_mappedProperties.Clear();
			PropertyDescriptorCollection sources = SourceProperties;
			PropertyDescriptorCollection destinations = DestinationProperties;
			if ( sources == null || destinations == null ) return;
			foreach ( PropertyDescriptor src in sources )
			{
				PropertyMapping mapping = new PropertyMapping();
				mapping.SourceProperty = src;
				mapping.DestProperty = destinations.Find( src.Name, false );
				if ( mapping.DestProperty != null || bAllColumns )
				{
					m_mappedProperties.Add( mapping );
				}
			}
		}

		/// <summary>
		/// Maps every source property that has no mapping yet to a new destination property of
		/// the same name.
		/// </summary>
		public virtual void AddNewProperties()
		{
			PropertyDescriptorCollection sources = SourceProperties;
			if ( sources == null ) return;
			foreach ( PropertyDescriptor src in sources )
			{
				bool bMapped = false;
				foreach ( PropertyMapping mapping in m_mappedProperties )
				{
					if ( mapping.SourceProperty != null && mapping.SourceProperty.Name == src.Name ) bMapped = true;
				}
				if ( bMapped ) continue;
				PropertyMapping newMapping = new PropertyMapping();
				newMapping.SourceProperty = src;
				newMapping.CreateDestination = true;
				newMapping.NewDestName = src.Name;
				m_mappedProperties.Add( newMapping );
			}
		}

		/// <summary>
		/// Reads the mappings that ToXml wrote, against the properties of the source and destination.
		/// </summary>
		public virtual void FromXml( XmlNode node )
		{
			PropertyDescriptorCollection sources = SourceProperties;
			PropertyDescriptorCollection destinations = DestinationProperties;
			foreach ( XmlNode mn in node.SelectNodes( ".//Mapping" ) )
			{
				PropertyMapping mapping = new PropertyMapping();
				if ( mn.Attributes["Valid"] != null ) mapping.Valid = bool.Parse( mn.Attributes["Valid"].Value );
				if ( mn.Attributes["CreateDestination"] != null ) mapping.CreateDestination = bool.Parse( mn.Attributes["CreateDestination"].Value );
				if ( mn.Attributes["DestinationName"] != null ) mapping.NewDestName = mn.Attributes["DestinationName"].Value;
				XmlElement field = mn.SelectSingleNode( "Source/Field" ) as XmlElement;
				if ( field != null && sources != null ) mapping.SourceProperty = sources.Find( field.GetAttribute( "Name" ), false );
				field = mn.SelectSingleNode( "Destination/Field" ) as XmlElement;
				if ( field != null && destinations != null ) mapping.DestProperty = destinations.Find( field.GetAttribute( "Name" ), false );
				if ( mapping.SourceProperty != null ) m_mappedProperties.Add( mapping );
			}
		}

		/// <summary>
		/// Writes one Mapping element per mapping: its flags, its source and destination fields and
		/// its value mappings.
		/// </summary>
		public virtual void ToXml( XmlWriter writer )
		{
			foreach ( PropertyMapping mapping in m_mappedProperties )
			{
				writer.WriteStartElement( "Mapping" );
				writer.WriteAttributeString( "Valid", mapping.Valid.ToString() );
				writer.WriteAttributeString( "CreateDestination", mapping.CreateDestination.ToString() );
				if ( mapping.NewDestName != null ) writer.WriteAttributeString( "DestinationName", mapping.NewDestName );
				WriteField( writer, "Source", mapping.SourceProperty );
				WriteField( writer, "Destination", mapping.DestProperty );
				if ( mapping.ValueMappings != null )
				{
					foreach ( ValueMapping value in mapping.ValueMappings )
					{
						WriteValue( writer, "ValueMapping", value );
					}
					WriteValue( writer, "DefaultMapping", mapping.ValueMappings.DefaultMapping );
					WriteValue( writer, "EmptyMapping", mapping.ValueMappings.EmptyMapping );
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// A property that knows its own XML (IXmlable) writes it; any other is written as a Field
		/// element with its name, display name and type.
		/// </summary>
		private static void WriteField( XmlWriter writer, string element, PropertyDescriptor property )
		{
			if ( property == null ) return;
			writer.WriteStartElement( element );
			IXmlable xmlable = property as IXmlable;
			if ( xmlable != null )
			{
				xmlable.ToXml( writer );
			}
			else
			{
				writer.WriteStartElement( "Field" );
				writer.WriteAttributeString( "Name", property.Name );
				writer.WriteAttributeString( "DisplayName", property.DisplayName );
				writer.WriteAttributeString( "Type", property.PropertyType.Name );
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		private static void WriteValue( XmlWriter writer, string element, ValueMapping value )
		{
			if ( value == null ) return;
			writer.WriteStartElement( element );
			writer.WriteAttributeString( "SourceValue", value.SourceValue );
			writer.WriteAttributeString( "TargetValue", value.TargetValue );
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// One source property mapped to a destination property, or to one that is to be created.
	/// </summary>
	public class PropertyMapping
	{
		private PropertyDescriptor m_sourceProperty;
		private PropertyDescriptor m_destProperty;
		private bool m_bCreateDestination;
		private string m_newDestName;
		private bool m_bValid = true;
		private ValueMappingList m_valueMappings;

		public PropertyDescriptor SourceProperty
		{
			get { return m_sourceProperty; }
			set { m_sourceProperty = value; }
		}

		public PropertyDescriptor DestProperty
		{
			get { return m_destProperty; }
			set { m_destProperty = value; }
		}

		public bool CreateDestination
		{
			get { return m_bCreateDestination; }
			set { m_bCreateDestination = value; }
		}

		public string NewDestName
		{
			get { return m_newDestName; }
			set { m_newDestName = value; }
		}

		public bool Valid
		{
			get { return m_bValid; }
			set { m_bValid = value; }
		}

		public ValueMappingList ValueMappings
		{
			get { return m_valueMappings; }
			set { m_valueMappings = value; }
		}

		/// <summary>
		/// The destination's name; a destination still to be created is marked by a trailing "*".
		/// </summary>
		public string DestString
		{
			get { return m_destProperty != null ? m_destProperty.Name : m_newDestName + "*"; }
		}
	}

	public class PropertyMappingList : CollectionBase
	{
		public int Add( PropertyMapping mapping )
		{
			return List.Add( mapping );
		}

		public void Remove( PropertyMapping mapping )
		{
			List.Remove( mapping );
		}

		public PropertyMapping this[int index]
		{
			get { return ( PropertyMapping ) List[index]; }
		}
	}

	/// <summary>
	/// A source value and the value that replaces it on the destination.
	/// </summary>
	public class ValueMapping
	{
		private string m_sourceValue;
		private string m_targetValue;

		public ValueMapping( string sourceValue, string targetValue )
		{
			m_sourceValue = sourceValue;
			m_targetValue = targetValue;
		}

		public string SourceValue
		{
			get { return m_sourceValue; }
		}

		public string TargetValue
		{
			get { return m_targetValue; }
		}
	}

	public class ValueMappingList : CollectionBase
	{
		private ValueMapping m_defaultMapping;
		private ValueMapping m_emptyMapping;

		public int Add( ValueMapping mapping )
		{
			return List.Add( mapping );
		}

		/// <summary>
		/// The value written for a source value that no mapping names.
		/// </summary>
		public ValueMapping DefaultMapping
		{
			get { return m_defaultMapping; }
			set { m_defaultMapping = value; }
		}

		/// <summary>
		/// The value written for an empty source value.
		/// </summary>
		public ValueMapping EmptyMapping
		{
			get { return m_emptyMapping; }
			set { m_emptyMapping = value; }
		}
	}
}
