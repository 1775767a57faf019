/*
 * Holds a destination list and three copy flags, and turns the flags into a small CopyOperation
 * XML element and back again. IDefaultable ties it to the key "CopyFileDefaults", and the XML
 * overloads are its only serialized form. Only the three flags take part in that form. The
 * destination list is set through the constructor or the property and is never exported or
 * imported.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;

using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
    public class SPCopyFileOptions : Brabefen.Data.IDefaultable
    {
        private SPList m_spListDest;

        private bool m_bPreserveFolders;

        private bool m_bAddDirectoryMetadata;

        private bool m_bAttachments;

        public SPCopyFileOptions() { }

        public SPCopyFileOptions(SPList spListDest) 
        {
            this.m_spListDest = spListDest;
        }

        public SPList DestinationList
        {
            get { return this.m_spListDest; }
            set { this.m_spListDest = value; }
        }

        #region Settings

        /// <summary>
        /// Gets or Sets a boolean indicating if folders from the directory structure
        /// should be preserved as folders in the Document Library.
        /// </summary>
        public bool PreserveFolders
        {
            get { return this.m_bPreserveFolders; }
            set { m_bPreserveFolders = value; }
        }

        /// <summary>
        /// Gets or Sets a boolean indicating if folder properties should be added to
        /// files on upload
        /// </summary>
        public bool AddDirectoryMetadata
        {
            get { return this.m_bAddDirectoryMetadata; }
            set { this.m_bAddDirectoryMetadata = value; }
        }

        public bool IncludeAttachements
        {
            get { return this.m_bAttachments; }
            set { this.m_bAttachments = value; }
        }

        #endregion

        /// <summary>
        /// Writes a CopyOperation element with Type="CopyList" and one child per flag, each as
        /// "True" or "False" from bool.ToString(), which ImportSettings reads back by the same
        /// child names.
        /// </summary>
        public void ExportSettings(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("CopyOperation");
            xmlWriter.WriteAttributeString("Type", "CopyList");
            xmlWriter.WriteElementString("PreserveFolders", this.PreserveFolders.ToString());
            xmlWriter.WriteElementString("AddDirectoryMetadata", this.AddDirectoryMetadata.ToString());
            xmlWriter.WriteElementString("IncludeAttachements", this.IncludeAttachements.ToString());
            xmlWriter.WriteEndElement();
        }

        public string ExportSettings()
        {
            // The XmlTextWriter has default formatting and no start-document call, so the returned
            // string is the bare CopyOperation element with no XML declaration and no indentation.
            StringBuilder sb = new StringBuilder(100);
            StringWriter stringWriter = new StringWriter(sb);
            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            this.ExportSettings(writer);

            return sb.ToString();
        }

        /// <summary>
        /// Only direct children of the given node are queried, so it must be the CopyOperation
        /// element itself, and its Type attribute is not checked. A missing child leaves that flag
        /// unchanged. Boolean.Parse accepts "True"/"False" in any case, so exported text
        /// round-trips, but other text throws FormatException after earlier flags are already set.
        /// </summary>
        public void ImportSettings(XmlNode node)
        {
            XmlNode xNode;

            xNode = node.SelectSingleNode("./PreserveFolders");
            if (xNode != null)
                this.PreserveFolders = Boolean.Parse(xNode.InnerText);

            xNode = node.SelectSingleNode("./AddDirectoryMetadata");
            if (xNode != null)
                this.AddDirectoryMetadata = Boolean.Parse(xNode.InnerText);

            xNode = node.SelectSingleNode("./IncludeAttachements");
            if (xNode != null)
                this.IncludeAttachements = Boolean.Parse(xNode.InnerText);
        }

        public void ImportSettings(string sDefaultXml)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver keeps LoadXml from fetching any external DTD or entity. Malformed
            // text throws XmlException before any flag changes.
            doc.XmlResolver = null;
            doc.LoadXml(sDefaultXml);
            // The document's root is handed on, so the string's root element must be
            // CopyOperation.
            this.ImportSettings(doc.DocumentElement);
        }

        public string DefaultsKey
        {
            get { return "CopyFileDefaults"; }
        }
    }
}
