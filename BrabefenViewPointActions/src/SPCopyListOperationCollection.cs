using System;
using System.ComponentModel;
using System.Text;
using System.Xml;

namespace Brabefen.ViewPoint.Actions
{
	/// <summary>
	///	The operations of a batch copy, in run order. A batch is kept as a .bcp file: a CopyOperations
	///	element holding each operation's own ToXml, nodes by their location. Any change to the list or
	///	to one of its operations marks the batch dirty until it is saved or opened.
	/// </summary>
	public class SPCopyListOperationCollection : BindingList<SPCopyListOperation>
	{
		#region Properties

		/// <summary>The batch file, null while the batch has never been saved.</summary>
		public string FileName
		{
			get
			{return m_sFileName;}
		}

		public bool Dirty
		{
			get
			{return m_bDirty;}
		}

		#endregion

		#region Methods

		/// <summary>
		///	Holds back ListChanged until EndUpdate, which raises one Reset.
		/// </summary>
		public void BeginUpdate()
		{
			RaiseListChangedEvents = false;
		}

		public void EndUpdate()
		{
			RaiseListChangedEvents = true;
			ResetBindings();
		}

		public void Save()
		{
			SaveAs(m_sFileName);
		}

		public void SaveAs(string sFileName)
		{
			XmlTextWriter xmlWriter = new XmlTextWriter(sFileName, Encoding.UTF8);
			try
			{
				xmlWriter.Formatting = Formatting.Indented;
				xmlWriter.WriteStartDocument();
				xmlWriter.WriteStartElement("CopyOperations");
				foreach (SPCopyListOperation operation in this)
					operation.ToXml(xmlWriter);
				xmlWriter.WriteEndElement(); //CopyOperations
			}
			finally
			{
				xmlWriter.Close();
			}
			m_sFileName = sFileName;
			SetDirty(false);
		}

		/// <summary>
		///	Adds the operations of a batch file. Each node is found again from its URL when an
		///	operation first reads it.
		/// </summary>
		public void Open(string sFileName)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(sFileName);
			BeginUpdate();
			try
			{
				foreach (XmlNode node in xmlDoc.SelectNodes("/CopyOperations/CopyOperation"))
				{
					SPCopyListOperation operation = CreateOperation(node.Attributes["Type"].Value);
					operation.FromXml(node);
					// The server finds the stored web application and language again (the dialog sets it otherwise).
					SPCopySiteCollectionOperation siteCollection = operation as SPCopySiteCollectionOperation;
					if (siteCollection != null)
						siteCollection.SiteCollectionCreationSettings.TargetServer = siteCollection.DestinationContainer.Node as Brabefen.SharePoint.SPServer;
					Add(operation);
				}
			}
			finally
			{
				EndUpdate();
			}
			m_sFileName = sFileName;
			SetDirty(false);
		}

		/// <summary>
		///	The operation class for the Type its ToXml writes; "CopyList" is the base class.
		/// </summary>
		private static SPCopyListOperation CreateOperation(string sType)
		{
			switch (sType)
			{
				case "CopySelected": return new SPCopySelectedOperation();
				case "CopyViews": return new SPCopyViewsOperation();
				case "CopyAlerts": return new SPCopyAlertsOperation();
				case "CopyPermissions": return new SPCopyRoleMembershipOperation();
				case "CopySite": return new SPCopySiteOperation();
				case "CopySiteCollection": return new SPCopySiteCollectionOperation();
				case "CopyMySites": return new SPCopyMySitesOperation();
				case "CopyNavigation": return new SPCopyNavigationOperation();
				case "CopyUsers": return new SPCopyUsersOperation();
				case "CopyAudiences": return new SPCopyAudiencesOperation();
				case "CopyWebPart": return new SPCopyWebPartPageOperation();
				case "CopyPortalListing": return new SPCopyPortalListingsOperation();
				case "CopyPagesGallery": return new SPCopyPagesGalleryOperation();
				default: return new SPCopyListOperation();
			}
		}

		protected override void InsertItem(int index, SPCopyListOperation item)
		{
			base.InsertItem(index, item);
			item.ObjectChanged += OnOperationChanged;
		}

		protected override void RemoveItem(int index)
		{
			this[index].ObjectChanged -= OnOperationChanged;
			base.RemoveItem(index);
		}

		protected override void OnListChanged(ListChangedEventArgs e)
		{
			base.OnListChanged(e);
			SetDirty(true);
		}

		private void OnOperationChanged()
		{
			SetDirty(true);
		}

		private void SetDirty(bool bDirty)
		{
			if (m_bDirty == bDirty)
				return;
			m_bDirty = bDirty;
			if (DirtyChanged != null)
				DirtyChanged(this, EventArgs.Empty);
		}

		#endregion

		#region Events

		/// <summary>Raised when Dirty turns on or off.</summary>
		public event EventHandler DirtyChanged;

		#endregion

		#region Members
		private string m_sFileName;
		private bool m_bDirty;
		#endregion
	}
}
