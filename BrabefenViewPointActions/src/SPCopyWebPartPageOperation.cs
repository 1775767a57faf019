/*
 * Defines a copy operation for web part pages that adds one setting to the inherited list copy:
 * what to do with web parts already on the target page (Close, Delete or Preserve). Configure lets
 * the user pick that setting in a dialog and then stores it as the defaults. ToXml and FromXml
 * write and read the setting inside a CopyOperation element whose Type is CopyWebPart.
 * ExportSettings and ImportSettings do the same for settings. In every case the setting is stored
 * as the enum name in an ExistingWebPartsAction child element.
 */
using System;






using System.Windows.Forms;


using System.Xml;



namespace Brabefen.ViewPoint.Actions

{
    public class SPCopyWebPartPageOperation : SPCopyListOperation

    {

        /// <summary>
        /// Starts as Delete. There is no setter, so only Configure, FromXml, FromXml2 and
        /// ImportSettings change it.
        /// </summary>
        private ExistingWebPartActions m_ExistingWebPartsAction = ExistingWebPartActions.Delete;
        private bool m_copyWebParts = true;

        public ExistingWebPartActions ExistingWebPartsAction

        {

            get { return this.m_ExistingWebPartsAction; }

        }

        public bool CopyWebPart

        {

            get { return this.m_copyWebParts; }

            set { this.m_copyWebParts = value; }
        }



        public SPCopyWebPartPageOperation()

            : base()

        {

        }



        /// <summary>
        /// The dialog opens showing the current choice. Only OK stores the new action and returns
        /// true. Cancel or any other result returns false and leaves the action unchanged.
        /// </summary>
        public override bool Configure()

        {

            SPCopyWebPartPageOptionsDialog optionsDlg;

            DialogResult result;



            optionsDlg = new SPCopyWebPartPageOptionsDialog();

            optionsDlg.ExistingWebPartsAction = this.m_ExistingWebPartsAction;



            result = optionsDlg.ShowDialog();



            if (result == DialogResult.OK)
            {
                m_ExistingWebPartsAction = optionsDlg.ExistingWebPartsAction;



                // Any exception while saving the defaults is caught, so an accepted dialog still
                // reports success.
                try
                {
                    OperationDefaults.SetDefaults(this);
                }
                catch { }



                return true;
            }
            else if (result == DialogResult.Cancel)
                return false;



            return false;
        }



        public override void FromXml(XmlNode node)

        {

            base.FromXml(node);



            // The ExistingWebPartsAction child must be present, because the indexer returns null
            // when it is missing and reading InnerText would then throw. Matching is
            // case-sensitive, and any text other than the three names keeps the current value.
            switch (node["ExistingWebPartsAction"].InnerText)

            {

                case "Close":

                    this.m_ExistingWebPartsAction = ExistingWebPartActions.Close;

                    break;
                case "Delete":

                    this.m_ExistingWebPartsAction = ExistingWebPartActions.Delete;

                    break;
                case "Preserve":

                    this.m_ExistingWebPartsAction = ExistingWebPartActions.Preserve;

                    break;
            }
        }

        /// <summary>
        /// Unlike FromXml, this reads the text of the given node itself. The caller therefore
        /// passes the ExistingWebPartsAction element, not its parent.
        /// </summary>
        public void FromXml2(XmlNode node)
        {

            switch (node.InnerText)

            {

                case "Close":

                    this.m_ExistingWebPartsAction = ExistingWebPartActions.Close;

                    break;
                case "Delete":

                    this.m_ExistingWebPartsAction = ExistingWebPartActions.Delete;

                    break;
                case "Preserve":

                    this.m_ExistingWebPartsAction = ExistingWebPartActions.Preserve;

                    break;
            }
        }



        public override void ToXml(XmlWriter xmlWriter)

        {

            xmlWriter.WriteStartElement("CopyOperation");

            xmlWriter.WriteAttributeString("Type", "CopyWebPart");



            // The inherited list fields go inside this CopyOperation element, followed by the
            // action written as its enum name, such as Preserve, which FromXml maps back.
            this.ToXmlList(xmlWriter);



            xmlWriter.WriteStartElement("ExistingWebPartsAction");

            xmlWriter.WriteValue(this.ExistingWebPartsAction.ToString());

            xmlWriter.WriteEndElement();



            xmlWriter.WriteEndElement();

        }



        public override void ExportSettings(XmlWriter xmlWriter)
        {

            xmlWriter.WriteStartElement("CopyOperation");

            xmlWriter.WriteAttributeString("Type", "CopyWebPart");



            // Unlike ToXml, the list part here comes from CopyListSettings and is skipped when
            // that is null. The action element is written either way.
            if (CopyListSettings != null)

            {

                CopyListSettings.ExportSettings(xmlWriter);

            }



            xmlWriter.WriteStartElement("ExistingWebPartsAction");

            xmlWriter.WriteValue(this.ExistingWebPartsAction.ToString());

            xmlWriter.WriteEndElement();



            xmlWriter.WriteEndElement();

        }



        public override void ImportSettings(XmlNode node)

        {

            base.ImportSettings(node);



            // This uses the same mapping, and needs the same child element, as FromXml.
            switch (node["ExistingWebPartsAction"].InnerText)

            {

                case "Close":

                    this.m_ExistingWebPartsAction = ExistingWebPartActions.Close;

                    break;
                case "Delete":

                    this.m_ExistingWebPartsAction = ExistingWebPartActions.Delete;

                    break;
                case "Preserve":

                    this.m_ExistingWebPartsAction = ExistingWebPartActions.Preserve;

                    break;
            }
        }



        public override string DefaultsKey

        {

            // Returns a fixed key name for this operation type's defaults.
            get { return "CopyWebPartPageDefaults"; }

        }

    }
}
