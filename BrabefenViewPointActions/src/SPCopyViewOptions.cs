using System.Xml;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>Represents the options for performing view settings in a copy operation.</summary>
    public class SPCopyViewOptions
    {
        private bool m_bCopyViews;
        /// <summary>
        /// Removing unused views and copying view web parts default to on, while copying views
        /// defaults to off; FromXml keeps these defaults for any element that is absent.
        /// </summary>
        private bool m_bRemoveUnUsedViews = true;
        private bool m_bCopyViewWebParts = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public SPCopyViewOptions() { }

        /// <summary>Controls whether source views are copied or not </summary>
        public bool CopyViews
        {
            get { return m_bCopyViews; }
            set { m_bCopyViews = value; }
        }

        /// <summary>Controls whether unused views are removed from the destination list</summary>
        public bool RemoveUnUsedViews
        {
            get { return m_bRemoveUnUsedViews; }
            set { m_bRemoveUnUsedViews = value; }
        }

        /// <summary>Controls whether source view web parts are copied or not </summary>
        public bool CopyViewWebParts
        {
            get { return m_bCopyViewWebParts; }
            set { m_bCopyViewWebParts = value; }
        }

        /// <summary>
        /// Writes the xml output
        /// </summary>
        /// <param name="writer"></param>
        public void ToXml(XmlWriter writer)
        {
            if (writer == null)
                return;
            // Writes ViewSettings with CopyViews, RemoveUnUsedViews and CopyViewWebParts children,
            // each holding "True" or "False" from bool.ToString, which bool.Parse in FromXml reads
            // back.
            writer.WriteStartElement("ViewSettings");
            writer.WriteStartElement("CopyViews");
            writer.WriteString(this.CopyViews.ToString());
            writer.WriteEndElement(); //CopyViews

            writer.WriteStartElement("RemoveUnUsedViews");
            writer.WriteString(this.RemoveUnUsedViews.ToString());
            writer.WriteEndElement(); //RemoveUnUsedViews

            writer.WriteStartElement("CopyViewWebParts");
            writer.WriteString(this.CopyViewWebParts.ToString());
            writer.WriteEndElement(); //CopyViewWebParts
            writer.WriteEndElement(); //ViewSettings
        }

        /// <summary>
        /// Reads the xml input
        /// </summary>
        /// <param name="node"></param>
        public void FromXml(XmlNode node)
        {
            // The ".//" search matches a ViewSettings element at any depth under node, not only a
            // direct child, and the first match wins.
            XmlNode viewSettings = node.SelectSingleNode(".//ViewSettings");
            if (viewSettings == null)
                return;
            XmlNode copyViews = viewSettings.SelectSingleNode(".//CopyViews");
            if (copyViews != null)
                m_bCopyViews = bool.Parse(copyViews.InnerText);

            XmlNode removeUnUsedViews = viewSettings.SelectSingleNode(".//RemoveUnUsedViews");
            if (removeUnUsedViews != null)
                m_bRemoveUnUsedViews = bool.Parse(removeUnUsedViews.InnerText);

            XmlNode copyViewWebParts = viewSettings.SelectSingleNode(".//CopyViewWebParts");
            if (copyViewWebParts != null)
                m_bCopyViewWebParts = bool.Parse(copyViewWebParts.InnerText);
        }
    }
}
