using System.Collections;
using System.ComponentModel;
using System.Xml;
using Brabefen.Data;

namespace Brabefen.ViewPoint.Actions
{
	public class PropertyMapperSP: PropertyMapper
	{
		private bool m_bIncludeReadOnly;
		/// <summary>
		/// This determines if we want to include read only fields.
		/// Default is false.
		/// </summary>
		public bool IncludeReadOnly
		{
			get
			{
				return m_bIncludeReadOnly;
			}
			set
			{
				m_bIncludeReadOnly = value;
			}
		}

		/// <summary>
		/// This overrides PropertyMapper's SetSource.
		/// It only passes SharePoint lists on to PropertyMapper's SetSource.
		/// </summary>
		/// <param name="objSource">The SharePoint list to get the properties from.</param>
		public override void SetSource(object objSource)
		{
			if (objSource == null || !(objSource is SharePoint.SPList))
			{
				return;
			}
			base.SetSource(objSource);
		}

		/// <summary>
		/// This is the spot where we filter out the properties if user has not selected to include readonly fields.
		/// </summary>
        public override PropertyDescriptorCollection SourceProperties
		{
			get
			{
				// A null or non-list source gives null rather than an empty collection, so callers
				// must check for null.
				if (m_oSrc == null || !(m_oSrc is SharePoint.SPList))
				{
					return null;
				}
  
				// The base collection is cast directly, so a source list must yield an
				// SPPropertyDescriptorCollection; any other type would throw an
				// InvalidCastException here.
				SharePoint.SPPropertyDescriptorCollection props = ((SharePoint.SPPropertyDescriptorCollection)(base.SourceProperties));

				ArrayList alColl = new ArrayList( props.Count );

                foreach (PropertyDescriptor prop in props)
				{
					if (prop is SharePoint.SPPropertyDescriptor)
					{
						SharePoint.SPPropertyDescriptor spProp = (SharePoint.SPPropertyDescriptor)prop;

						if (!IncludeReadOnly)
						{
							if (!spProp.IsReadOnly)
							{
								alColl.Add(spProp);
							}
							else
							{
								// Read-only fields are normally hidden, but these four are kept so
								// created and modified dates and the author and editor can still
								// be mapped.
								if (spProp.Name == "Modified" 
									|| spProp.Name == "Created"
									|| spProp.Name == "Author"
									|| spProp.Name == "Editor")
								{
									alColl.Add(spProp);
								}
							}
						}
						else
						{
							alColl.Add(spProp);
						}

					}
				}

                // The filtered list is copied into a fresh collection, so the base collection is
                // left unchanged.
                PropertyDescriptor[] tmp = new PropertyDescriptor[alColl.Count];
				alColl.CopyTo(tmp);
                return new PropertyDescriptorCollection(tmp);
			}
		}

		/// <summary>
		/// This overrides PropertyMapper's SetDestination just to 
		/// check the list.
		/// </summary>
		/// <param name="objDest">The SharePoint list to get the properties from.</param>
		public override void SetDestination(object  objDest)
		{
			if (objDest == null || !(objDest is SharePoint.SPList))
			{
				return;
			}
			base.SetDestination(objDest);
		}

		/// <summary>
		/// This is the spot where we filter out the properties if user has not selected to include readonly fields.
		/// </summary>
        public override PropertyDescriptorCollection DestinationProperties
		{
			get
			{
				if (m_oDst == null || !(m_oDst is SharePoint.SPList))
				{
					return null;
				}
				// The same rules apply here as for the source: a direct cast, and the four audit
				// fields are kept even when read-only.
				SharePoint.SPPropertyDescriptorCollection props = ((SharePoint.SPPropertyDescriptorCollection)(base.DestinationProperties));

				ArrayList alColl = new ArrayList( props.Count );
                foreach (PropertyDescriptor prop in props)
				{
					if (prop is SharePoint.SPPropertyDescriptor)
					{
						SharePoint.SPPropertyDescriptor spProp = (SharePoint.SPPropertyDescriptor)prop;
						if (!IncludeReadOnly)
						{
							if (!spProp.IsReadOnly)
							{
								alColl.Add(spProp);
							}
							else
							{
								if (spProp.Name == "Modified" 
									|| spProp.Name == "Created"
									|| spProp.Name == "Author"
									|| spProp.Name == "Editor")
								{
									alColl.Add(spProp);
								}
							}
						}
						else
						{
							alColl.Add(spProp);
						}
					}
				}

                PropertyDescriptor[] tmp = new PropertyDescriptor[alColl.Count];
				alColl.CopyTo(tmp);
                return new PropertyDescriptorCollection(tmp);
			}
		}

		/// <summary>
		/// This sets up the mappings based on the xml file.
		/// </summary>
		/// <param name="node">The Mapping.</param>
		public override void FromXml(XmlNode node)
		{
			// Load mappings
			XmlNodeList mappingNodes = node.SelectNodes(".//Mapping");
			foreach (XmlNode mn in mappingNodes)
			{
				PropertyMapping pm = new PropertyMapping();
				if (mn.Attributes["Valid"] != null)
				{
					// bool.Parse throws on anything other than "True" or "False", ignoring case,
					// so a bad attribute stops the whole load.
					pm.Valid = bool.Parse(mn.Attributes["Valid"].Value);
				}
				if (mn.Attributes["CreateDestination"] != null)
				{
					pm.CreateDestination = bool.Parse(mn.Attributes["CreateDestination"].Value);
				}
				// A destination name is read only when CreateDestination is true, so it must come
				// after that attribute in this order.
				if (pm.CreateDestination && mn.Attributes["DestinationName"] != null)
				{
					pm.NewDestName = (mn.Attributes["DestinationName"].Value);
				}

				XmlNode fieldNode;
				fieldNode = mn.SelectSingleNode(".//Source/Field");
				if (fieldNode != null)
				{
					System.ComponentModel.PropertyDescriptor srcProperty = new SharePoint.SPPropertyDescriptor(fieldNode);
					pm.SourceProperty = srcProperty;
				}	

		
				fieldNode = mn.SelectSingleNode(".//Destination/Field");
				if (fieldNode != null)
				{
                    System.ComponentModel.PropertyDescriptor dstProperty = new SharePoint.SPPropertyDescriptor(fieldNode);
					pm.DestProperty = dstProperty;
				}	

				
				ValueMappingList values = new ValueMappingList();
				XmlNodeList valueNodes = mn.SelectNodes(".//ValueMapping");
				if (valueNodes != null)
				{
					foreach (XmlNode valueNode in valueNodes)
					{
						// Both SourceValue and TargetValue must be present; a missing attribute
						// throws a NullReferenceException.
						values.Add(new ValueMapping(valueNode.Attributes["SourceValue"].Value, valueNode.Attributes["TargetValue"].Value));
					}
				}
				XmlNode defaultValueMapping = mn.SelectSingleNode(".//DefaultMapping");
				if (defaultValueMapping != null)
				{
					values.DefaultMapping = new ValueMapping(defaultValueMapping.Attributes["SourceValue"].Value, defaultValueMapping.Attributes["TargetValue"].Value);
				}
				XmlNode emptyValueMapping = mn.SelectSingleNode(".//EmptyMapping");
				if (emptyValueMapping != null)
				{
					values.EmptyMapping = new ValueMapping(emptyValueMapping.Attributes["SourceValue"].Value, emptyValueMapping.Attributes["TargetValue"].Value);
				}
				pm.ValueMappings = values;


				// Mappings are appended without clearing, so loading twice gives duplicate
				// entries.
				MappedProperties.Add(pm);
			}
		}

		/// <summary>
		/// Not used with sharepoint's property mapper.
		/// </summary>
		public override void AddNewProperties()
		{
		}

		/// <summary>
		/// This is used to Automatically Map fields on request. 
		/// It takes into account allowing read only fields, matching by name or display name.
		/// </summary>
		/// <param name="bAllColumns">Determines if we should add mappings for columns that did not match automatically.</param>
		public override void AutoMap(bool bAllColumns)
		{
			// Old mappings are cleared before the source is checked, so a null source still leaves
			// the list empty.
			m_mappedProperties.Clear();
			if ( SourceProperties == null)
			{
				return;
			}
			foreach (System.ComponentModel.PropertyDescriptor src in SourceProperties)
			{
				Brabefen.Data.PropertyMapping pm = new Brabefen.Data.PropertyMapping();
				pm.SourceProperty = src;
				bool bMapped = false;

				// A null destination ends the method, not just this pass, so no later source
				// column is added even when bAllColumns is true.
				if (DestinationProperties == null)
				{
					return;
				}
				// this looks for a matching property
				foreach (System.ComponentModel.PropertyDescriptor dst in DestinationProperties)
				{
					// match display name if we are including readonly fields
					if (IncludeReadOnly && src.DisplayName == dst.DisplayName)
					{
						pm.DestProperty = dst;
						bMapped = true;
						break;
					}
					//match name
					if (src.Name == dst.Name)
					{
						pm.DestProperty = dst;
						bMapped = true;
						break;
					}
				}
				// With bAllColumns true, an unmatched column is still added with no destination,
				// so the user can pick one by hand.
				if (bMapped || bAllColumns)
				{
					m_mappedProperties.Add(pm);
				}
			}
		}
	}
}
