/*
 * Copies selected SharePoint list items into a destination list as an import action. Configure
 * builds property mappings from the first selected item's parent list to DestinationList and, when
 * CopyMetaData is set, auto-maps them and lets the user confirm them in a dialog. Initialize then
 * adds destination columns for source properties with no match before the base initialization
 * runs. RunAction is called once per item index; it adds a new destination item and copies each
 * mapped value. The shared PropertyMapper carries the mappings through all three steps.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Brabefen;
using Brabefen.Data;
using Brabefen.SharePoint;
using Brabefen.Widgets;

namespace Brabefen.ViewPoint.Actions
{
	public class SPCopyListItem : Action
	{
		#region Member Variables

		private SPList m_destinationList;
		private PropertyMapper m_propertyMapper = new PropertyMapperSP();
		private bool m_bCopyMetaData = true;

		#endregion


		#region Constructor
		public SPCopyListItem() : base() { }
		#endregion


		#region Properties

		public override ActionType Type
		{
			get { return Brabefen.Action.ActionType.Import; }
		}

		public override ActionCategory ActionCategory
		{
			get { return null; }
		}

		public override ActionSettings Settings
		{
			get { return null; }
			set { }
		}

		public PropertyMapper PropertyMapper
		{
			get { return m_propertyMapper; }
		}

		public SPList DestinationList
		{
			get { return m_destinationList; }
			set { m_destinationList = value; }
		}

		public bool CopyMetaData
		{
			get { return m_bCopyMetaData; }
			set { m_bCopyMetaData = value; }
		}
		#endregion

		#region Methods
		public override bool SupportsItemType(Type ItemType)
		{
			if (ItemType.Equals(typeof(SPListItem)))
				return true;
            return false;
		}

		public override bool ShowStatusDialog { get { return true; } }

        public override string MenuText
        {
            get { return "Microsoft SharePoint"; }
        }

        public override Icon ActionIcon
        {
            get { return null; }
        }

        public override string Name
        {
            get { return "SharePoint List Item Copy"; }
        }

		public override bool Configure()
		{
			if (Items == null || Items.Length == 0)
				throw new Exception("No items were selected.");



			Cursor.Current = Cursors.WaitCursor;
			object sourceItem = Items[0];
			// The mapping source is taken from the first selected item only, and RunAction later
			// reads every item through these same mappings; a first item that is not an SPListItem
			// makes this cast throw.
			PropertyMapper.SetSource(((SPListItem)sourceItem).ParentList);
			PropertyMapper.SetDestination(DestinationList);
			Cursor.Current = Cursors.Default;

			//Now show the mappings between properties.
			if (CopyMetaData)
			{
				PropertyMapper.AutoMap();
				PropertyMappingsDialog pDialog = new PropertyMappingsDialog();
				pDialog.PropertyMapper = PropertyMapper;
				DialogResult dr = pDialog.ShowDialog();
				if (dr != DialogResult.OK)
					return false;
			}

			return true;
		}

		private bool AddNewColumns()
		{
			if (DestinationList == null)
				return true;

			for (int i = 0; i < PropertyMapper.MappedProperties.Count; i++)
			{
				PropertyMapping map = PropertyMapper.MappedProperties[i];
				// A source property with no destination gets a new field built from its
				// descriptor. The field is then looked up by the source name and linked only if it
				// comes back as an SPPropertyDescriptor; otherwise the mapping stays unlinked and
				// RunAction skips it.
				if (map.DestProperty == null)
				{
					SPPropertyDescriptor spPropertyDescriptor = (SPPropertyDescriptor)map.SourceProperty;
					DestinationList.Fields.Add(spPropertyDescriptor);

					PropertyDescriptor destPropertyDescriptor = ((PropertyDescriptorCollection)DestinationList.Fields)[spPropertyDescriptor.Name];
					if (destPropertyDescriptor is SPPropertyDescriptor)
						map.DestProperty = destPropertyDescriptor;
				}
			}
			// Field additions are committed once after the loop, so the new columns exist before
			// any item is copied.
			DestinationList.Fields.CommitChanges();

		    return true;
        }

        public override bool Initialize()
        {
            if (!AddNewColumns())
                return false;

            return base.Initialize();
        }

		/// <summary>
		/// Adds a new item to DestinationList with the item's values of the mapped properties.
		/// </summary>
		public override void RunAction(int iCurrent)
		{
			object currentItem = Items[iCurrent];
			// The description uses the zero-based index, so the first item reports "Exporting: 0".
			string descr = "Exporting: " + iCurrent;
			FireActionStarted(currentItem, descr, iCurrent, Items.Length);
			SPListItem copy = (SPListItem)DestinationList.ListItems.AddNew();
			foreach (PropertyMapping map in PropertyMapper.MappedProperties)
			{
				// Values pass directly from source descriptor to destination descriptor, and the
				// new item is committed once after all its mapped values are set.
				if (map.DestProperty != null)
					map.DestProperty.SetValue(copy, map.SourceProperty.GetValue(currentItem));
			}
			copy.CommitChanges();
			FireActionFinished(currentItem, descr, iCurrent, Items.Length);
		}
		#endregion
	}
}
