using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Xml;
using Brabefen.SharePoint;
using Brabefen.Data;
using Brabefen.Licensing;

namespace Brabefen.ViewPoint.Actions
{
	/// <summary>
	///	This class defines an operation that copies a list
	///	from a source location to a destination container.
	/// </summary>
	public class SPCopyListOperation :IXmlable, IDefaultable
	{
		#region Enumerations

		/// <summary>
		///	This enumeration contains the different operation status values
		/// </summary>
		/// <remarks>	
		/// Operation status values can be used to indicate the status of the
		/// operation. These values can be used to check the status of the
		/// operation to prepare the report.
		/// </remarks>
		public enum OperationStatus {None, Running, Finished, Error, Warning};
		
		#endregion
		
		#region Properties

		/// <summary>This value determines the settings of the copy list operation</summary>
        public SPCopyListOptions CopyListSettings
        {
            get
            {
                return m_options;
            }
            set
            {
                // The setter copies each field into the existing m_options instead of keeping the
                // passed object, so callers holding the CopyListSettings reference still see the
                // current settings.
                m_options.Append = value.Append;
                m_options.CopyNewAndUpdated = value.CopyNewAndUpdated;
                m_options.CopyVersions = value.CopyVersions;
                m_options.ViewOptions.CopyViews = value.ViewOptions.CopyViews;
                m_options.AlertOptions.CopyAlerts = value.AlertOptions.CopyAlerts;
                m_options.HaltOnError = value.HaltOnError;
                m_options.IncludeItems = value.IncludeItems;
                m_options.OverWriteExisting = value.OverWriteExisting;
                m_options.PreserveIDs = value.PreserveIDs;
                m_options.ViewOptions.RemoveUnUsedViews = value.ViewOptions.RemoveUnUsedViews;
                m_options.ViewOptions.CopyViewWebParts = value.ViewOptions.CopyViewWebParts;
                m_options.ShowUI = value.ShowUI;
                m_options.ListTemplate = value.ListTemplate;
                m_options.CopyPermissions = value.CopyPermissions;
                m_options.DeleteExistingPermissions = value.DeleteExistingPermissions;
                m_options.CopyContentTypes = value.CopyContentTypes;
                m_options.PropertyMapper = value.PropertyMapper;
                m_options.RenameList = value.RenameList;
                m_options.CompareColumns = value.CompareColumns;
                m_options.NewListName = value.NewListName;
                m_options.PreserveDocLibIDs = value.PreserveDocLibIDs;
                m_options.Filters = value.Filters;
                m_options.FilterExcludes = value.FilterExcludes;
                m_options.FilterIgnoresCase = value.FilterIgnoresCase;
                // IgnoreColumnNames gets a new array sized to the source and is filled below, so
                // later changes to the caller's array do not reach this operation; a null array
                // throws here.
                m_options.IgnoreColumnNames = new string[value.IgnoreColumnNames.Length];
                m_options.CopyWebPartPageOperation = value.CopyWebPartPageOperation;
                m_options.CopyWebParts = value.CopyWebParts;
                value.IgnoreColumnNames.CopyTo(m_options.IgnoreColumnNames, 0);

                // The source list type limits the options: folders never copy views or alerts, web
                // page libraries never preserve IDs, and only document libraries copy versions.
                // Setting SourceNode after this setter does not apply these limits again.
                if (SourceNode != null && SourceNode.Node is SPList)
                {
                    SPList list = (SPList)SourceNode.Node;
                    m_options.ViewOptions.CopyViews = m_options.ViewOptions.CopyViews && !(list is IFolder);
                    m_options.AlertOptions.CopyAlerts = m_options.AlertOptions.CopyAlerts && !(list is IFolder);
                    m_options.PreserveIDs = m_options.PreserveIDs && !(list.BaseType == ListType.WebPageLibrary);
                    m_options.CopyVersions = m_options.CopyVersions && list.BaseType == ListType.DocLib;
                    m_options.CopyNewAndUpdated = m_options.CopyNewAndUpdated;
                    m_options.Append = m_options.Append && !(list.BaseType == ListType.WebPageLibrary);
                    // For a web page library, Append is always the inverse of OverWriteExisting,
                    // which overrides the Append value copied earlier.
                    if (list.BaseType == ListType.WebPageLibrary)
                    {
                        if (!value.OverWriteExisting)
                        {
                            m_options.Append = true;
                        }
                        else
                        {
                            m_options.Append = false;
                        }
                    }
                }
            }
        }
		/// <summary>This value determines the status of the operation</summary>
		public OperationStatus Status
		{
			get
			{return m_iStatus;}
			set
			{
				m_iStatus = value;
				//Fire Object Changed  for schedule
				FireChanged();
			}
		}

		/// <summary>This value determines the status message of the operation</summary>
		public string StatusMessage
		{
			get
			{return m_sStatusMessage;}
			set
			{
				m_sStatusMessage = value;
				//Fire Object Changed  for schedule
				FireChanged();
			}
		}

		/// <summary>This value determines the start time of the operation</summary>
		public DateTime TimeStarted
		{
			get
			{return m_dtStarted;}
			set
			{
				m_dtStarted = value;
				//Fire Object Changed  for schedule
				FireChanged();
			}
		}

		/// <summary>This value determines the log file of the operation</summary>
		public string LogFile
		{
			get
			{return m_sLogFile;}
			set
			{
				m_sLogFile = value;
				//Fire Object Changed  for schedule
				FireChanged();
			}
		}

		/// <summary>This value determines the finish time of the operation</summary>
		public DateTime TimeFinished
		{
			get
			{return m_dtFinished;}
			set
			{
				m_dtFinished = value;
				//Fire Object Changed  for schedule
				FireChanged();
			}
		}

		/// <summary>This value determines the destination node of the copy operation</summary>
		public SPLocation DestinationContainer
		{
			get
			{return m_spDestContainer;}
			set
			{
				m_spDestContainer = value;
				//Fire Object Changed  for schedule
				FireChanged();
			}
		}

		/// <summary>This value determines the Source node of the copy operation</summary>
		public SPLocation SourceNode
		{
			get
			{return m_spListSrc;}
			set
			{
				m_spListSrc = value;
				//Fire Object Changed  for schedule
				FireChanged();
			}
		}

        /// <summary>
        /// Determine if the operation has been configured
        /// </summary>
        public bool IsConfigured
        {
            get
            {
                return m_bConfigured;
            }
        }

        /// <summary>
        /// Forces a rename pre configure
        /// </summary>
        public bool RenameRequired
        {
            get
            {
                return m_bRenameRequired;
            }
            set
            {
                m_bRenameRequired = value;
            }
        }

        /// <summary>
        /// Force the rename off
        /// </summary>
        public bool AllowRename
        {
            get { return m_bAllowRename; }
            set { m_bAllowRename = value; }
        }

		#endregion

		#region Methods

		/// <summary>
		///	This is the constuctor for the CopyListOperation Class.
		/// </summary>
		public SPCopyListOperation()
		{
			m_options = new SPCopyListOptions();
		}      
        
		/// <summary>
		///	This method prevents object changed events from firing until End update is called.
		/// </summary>        
		protected void BeginUpdate()
		{
			m_bSuspendEvents = true;
        }
		
		/// <summary>
		///	This method allows object changed events to start firing.
		/// </summary>        
		protected void EndUpdate()
		{
			m_bSuspendEvents = false;
			// Fires once after events resume so listeners see the changes made while they were
			// suspended.
			FireChanged();
		}

		/// <summary>
		///	This method fires the ObjectChanged delegate.
		/// </summary>        
		protected void FireChanged()
		{
			// Skipped when there are no subscribers or while events are suspended between
			// BeginUpdate and EndUpdate.
			if (d != null && !m_bSuspendEvents)
				d();
		}

		private void OnActionStatus(object sender, int iCurr, int iCount, string sMessage)
		{
			StatusMessage = sMessage;
		}

		/// <summary>
		///	This method should be overridden by modules to proivde configuration options
		///	for the operation. The method typically displays a dialog box with options,
		///	then checks if the OK button was pressed. If the operation is configured
		///	successfully the method should return true.
		/// </summary>
		public virtual bool Configure()
		{
            // The licence notice appears before the dialog and even when the user then cancels.
            ShowNag();
			// Expects SourceNode and DestinationContainer to be set and the source node to be an
			// SPList; otherwise this cast or the member access throws.
			SPCopyListOptionsDialog dlg = new SPCopyListOptionsDialog((SPList)SourceNode.Node, DestinationContainer.Node);
			// The dialog gets the live options object, so anything it changes on that object stays
			// even when the user cancels.
			dlg.Options = this.CopyListSettings;
            if (this.RenameRequired)
            {
                dlg.RequireRename = this.RenameRequired;
                // When a rename is required it must also be allowed, so AllowRename is forced on
                // regardless of the stored value.
                dlg.AllowRename = true;
            }
            else
            {
                dlg.RequireRename = false;
                dlg.AllowRename = this.AllowRename;
            }
			DialogResult result = dlg.ShowDialog();
			if (result != DialogResult.OK)
				return false;
			FireChanged();
            // Marked configured only after OK; cancelling leaves IsConfigured unchanged and
            // returns false.
            m_bConfigured = true;
            try
            {
                // Any failure while saving defaults is ignored so that a completed configuration
                // still returns true.
                OperationDefaults.SetDefaults(this);
            }
            catch { }
			return true;
		}
        /// <summary>
        /// This method shows a nag window when using an evaluation/partner license.
        /// </summary>
        protected void ShowNag()
        {
            if (MLLicenseProvider.LicenseType == "Evaluation")
            {
                MessageBox.Show("You are using an evaluation license. Only 50% of list items may be copied at one time using an evaluation license.", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (MLLicenseProvider.LicenseType == "Partner")
            {
                MessageBox.Show(@"This version of Migration Manager is for demo building and presales purposes only. Migrated content cannot be used in a production system and no billable work may be performed with this license.  To obtain a commercial use license contact Northwind Software at licensing@northwind.example.", "Partner License Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
		#endregion
		
        #region Xml Persistance Methods

		/// <summary>
		///	This method is used to check whether the objects
		///	are equal or not.
		/// </summary>
		public bool IsEqual(IXmlable xmlable)
		{
			// Always returns false, so two operations never compare as equal.
			return false;
		}

		/// <summary>
		///	This method is used to get data to this object from an
		///	XML file.
		/// </summary>
		public virtual void FromXml(XmlNode node)
		{			
			XmlNode srcList = node.SelectSingleNode("./SourceList/SPLocation");
			if (srcList != null)
			{
				SPLocation spSrcLoc = new SPLocation();
				spSrcLoc.FromXml(srcList);
				SourceNode = spSrcLoc;
			}

			XmlNode destList = node.SelectSingleNode("./DestinationContainer/SPLocation");
			if (destList != null)
			{
				SPLocation spDestLoc = new SPLocation();
				spDestLoc.FromXml(destList);
				DestinationContainer = spDestLoc;
			}

			XmlNode copyListSettings = node.SelectSingleNode("./SPCopyListOptions");
			if (copyListSettings != null)
			{
                SPCopyListOptions copyOptions = new SPCopyListOptions();
				copyOptions.FromXml(copyListSettings);
				// Goes through the CopyListSettings setter, so the source list limits apply;
				// SourceNode is read first above so they can be applied.
				CopyListSettings = copyOptions;
			}

			XmlNode timeStarted = node.Attributes["TimeStarted"];
			if (timeStarted != null)
			{
				// An empty attribute stands for an unset time, matching the empty string ToXmlList
				// writes for DateTime.MinValue.
				if (timeStarted.InnerText!="")
				{
					// DateTime.Parse uses the current culture, the same culture ToString used when
					// writing the value.
					TimeStarted = DateTime.Parse(timeStarted.InnerText);
				}
			}
			XmlNode timeFinished = node.Attributes["TimeFinished"];
			if (timeFinished != null)
			{
				if (timeFinished.InnerText!="")
				{
					TimeFinished = DateTime.Parse(timeFinished.InnerText);
				}
			}
			XmlNode status = node.Attributes["Status"];
			if (status != null)
			{
				// Parsed case-insensitively; a name that is not an OperationStatus member throws
				// ArgumentException.
				Status = (OperationStatus) Enum.Parse(typeof(OperationStatus), status.InnerText, true);
			}
			XmlNode statusMessage = node.Attributes["StatusMessage"];
			if (statusMessage != null)
			{
				StatusMessage = statusMessage.InnerText;
			}
			XmlNode logFile = node.Attributes["LogFile"];
			if (logFile != null)
			{
				LogFile = logFile.InnerText;
			}
            XmlNode renameRequired = node.Attributes["RenameRequired"];
            if (renameRequired != null)
            {
                RenameRequired = bool.Parse(renameRequired.Value);
            }
            XmlNode allowRename = node.Attributes["AllowRename"];
            if (allowRename != null)
            {
                AllowRename = bool.Parse(allowRename.Value);
            }
		}

		/// <summary>
		///	This method is used to get data by passing in a xml string.
		/// </summary>
		public void FromXml(string sXml)
		{
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.LoadXml(sXml);
			FromXml(xmldoc.DocumentElement);
		}

		/// <summary>
		///	This method is used to get data from this object to an
		///	XML file.
		/// </summary>
		protected void ToXmlList(XmlWriter xmlWriter)
		{
			xmlWriter.WriteAttributeString("Status", Status.ToString());
			xmlWriter.WriteAttributeString("StatusMessage", StatusMessage);
			// DateTime.MinValue means never started or finished and is written as an empty string.
			xmlWriter.WriteAttributeString("TimeStarted", (TimeStarted == DateTime.MinValue)? "" : TimeStarted.ToString());
			xmlWriter.WriteAttributeString("TimeFinished", (TimeFinished == DateTime.MinValue)? "" : TimeFinished.ToString());
			xmlWriter.WriteAttributeString("LogFile", LogFile);
            xmlWriter.WriteAttributeString("RenameRequired", RenameRequired.ToString());
            xmlWriter.WriteAttributeString("AllowRename", AllowRename.ToString());
            if (this.SourceNode != null)
			{
				xmlWriter.WriteStartElement("SourceList");			
				this.SourceNode.ToXml(xmlWriter);
				xmlWriter.WriteEndElement(); //SourceList
			}

			if (this.DestinationContainer != null)
			{
				xmlWriter.WriteStartElement("DestinationContainer");
				this.DestinationContainer.ToXml(xmlWriter);
				xmlWriter.WriteEndElement(); //DestinationContainer
			}

			if (CopyListSettings != null)
				CopyListSettings.ToXml(xmlWriter);
		}

		/// <summary>
		///	This method is used to write data from this object to an
		///	xml writer.
		/// </summary>
		public virtual void ToXml(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("CopyOperation");
			xmlWriter.WriteAttributeString("Type", "CopyList");
			ToXmlList(xmlWriter);
			xmlWriter.WriteEndElement(); //CopyOperation
		}

		/// <summary>
		///	This method is used to get data frm this object in the form
		///	of a xml string.
		/// </summary>
		public string ToXml()
		{
			// Wraps ToXml(XmlWriter) to return one indented CopyOperation element as a string,
			// with no XML declaration.
			StringBuilder sb = new StringBuilder(100);
			StringWriter sw = new StringWriter(sb);
			XmlTextWriter xmlTW = new XmlTextWriter(sw);
			xmlTW.Formatting = Formatting.Indented;
			ToXml(xmlTW);
			return sb.ToString();
		}

		/// <summary>
		///	This method is used to export the settings of this object to an
		///	xml writer.
		/// </summary>
		public virtual void ExportSettings(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("CopyOperation");
			xmlWriter.WriteAttributeString("Type", "CopyList");

			if (CopyListSettings != null)
				CopyListSettings.ExportSettings(xmlWriter);

			xmlWriter.WriteEndElement(); //CopyOperation
		}

		/// <summary>
		///	This method is used to get the exported settings as a xml string.
		/// </summary>
		public string ExportSettings()
		{
			StringBuilder sb = new StringBuilder(100);
			StringWriter sw = new StringWriter(sb);
			XmlTextWriter xmlTW = new XmlTextWriter(sw);
			// Unlike ToXml(), the export writer is not indented.
			ExportSettings(xmlTW);
			return sb.ToString();
		}

		/// <summary>
		///	This method is used to import settings to this object from an
		///	xml node.
		/// </summary>
		public virtual void ImportSettings(XmlNode node)
		{
            //CopyList Settings
			XmlNode copyListSettings = node.SelectSingleNode("./SPCopyListOptions");
			if (copyListSettings != null)
			{
                SPCopyListOptions copyOptions = new SPCopyListOptions();
				copyOptions.ImportSettings(copyListSettings);
				CopyListSettings = copyOptions;
			}
		}

		/// <summary>
		///	This method is used to get data when an xml file has been saved up to file system.
		/// </summary>
		public void ImportSettings(string sDefaultXml)
		{
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.LoadXml(sDefaultXml);
			// Passes the document element so that the relative "./SPCopyListOptions" query looks
			// among its children.
			ImportSettings(xmldoc.DocumentElement);
		}
        /// <summary>
        /// Returns the default section name
        /// </summary>
        public virtual string DefaultsKey
        {
            get
            {                
                // Document library sources use their own defaults section; every other list and a
                // missing source use CopyListDefaults.
                if (SourceNode != null && SourceNode.Node is SPList && ((SPList)SourceNode.Node).BaseType == ListType.DocLib)
                    return "CopyDocLibDefaults";
                else
                    return "CopyListDefaults";
            }
        }

        #endregion 
        #region Event handlers

		/// <summary>
		///	This is the delegate called when an object is changed.
		/// </summary>
		public delegate void ObjectChangedHandler();
		/// <summary>
		///	This is the event called when an object is changed.
		/// </summary>
		public event ObjectChangedHandler ObjectChanged
		{
			add { d += value; }
			remove { d -= value; }
		}

		#endregion //Event Handlers

		#region Members
        /// <summary>
        /// Operation object changed handler
        /// </summary>
        private ObjectChangedHandler d;
		/// <summary>
		/// True between BeginUpdate and EndUpdate; while set, FireChanged does nothing.
		/// </summary>
		private bool m_bSuspendEvents;
		private SPCopyListOptions m_options;
		private string m_sStatusMessage = "";
		private OperationStatus m_iStatus;
		private DateTime m_dtStarted;
		private string m_sLogFile = "";
		private DateTime m_dtFinished;
		private SPLocation m_spDestContainer;
		private SPLocation m_spListSrc;
        /// <summary>
        /// Determines if the operation has been configured
        /// </summary>
        protected bool m_bConfigured;
		private bool m_bRenameRequired;
        /// <summary>
        /// Renaming is allowed by default; RenameRequired, when set, makes Configure allow it
        /// anyway.
        /// </summary>
        private bool m_bAllowRename = true;
		#endregion //members
	}
}
