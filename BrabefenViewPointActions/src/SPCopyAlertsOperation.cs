/*
 * Defines a copy operation for alerts that reuses the list-copy machinery and stores its choices
 * in the alert options of its copy-list settings. Configure checks the licence type first. When
 * the source node is a web, it asks the user for the alert options; for any other source it sets
 * fixed values. It then marks the operation configured and notifies listeners. ToXml writes the
 * full operation state, while ExportSettings writes only the type and the options. Reading and
 * importing are left entirely to the base class.
 */
using System;
using System.Xml;
using System.Windows;
using System.Windows.Forms;
using Brabefen.Data;
using Brabefen.SharePoint;
using Brabefen.Licensing;

namespace Brabefen.ViewPoint.Actions
{
    public class SPCopyAlertsOperation : SPCopyListOperation
    {
        public SPCopyAlertsOperation()
        {
            // The settings object is created here because Configure and ExportSettings dereference
            // CopyListSettings without a null check.
            this.CopyListSettings = new SPCopyListOptions();
        }

        public override void ToXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("CopyOperation");
            xmlWriter.WriteAttributeString("Type", "CopyAlerts");
            xmlWriter.WriteAttributeString("Status", this.Status.ToString());
            xmlWriter.WriteAttributeString("StatusMessage", this.StatusMessage);
            // DateTime.MinValue stands for "not set" and is written as an empty attribute; other
            // times use DateTime.ToString, so their text follows the current culture.
            xmlWriter.WriteAttributeString("TimeStarted", this.TimeStarted == DateTime.MinValue ? "" : this.TimeStarted.ToString());
            xmlWriter.WriteAttributeString("TimeFinished", this.TimeFinished == DateTime.MinValue ? "" : this.TimeFinished.ToString());
            xmlWriter.WriteAttributeString("LogFile", this.LogFile);

            // The source and destination child elements are optional and are omitted when their
            // node is null.
            if (SourceNode != null)
            {
                xmlWriter.WriteStartElement("SourceList");
                SourceNode.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }

            if (DestinationContainer != null)
            {
                xmlWriter.WriteStartElement("DestinationContainer");
                DestinationContainer.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }

            if (this.CopyListSettings != null)
            {
                this.CopyListSettings.ToXml(xmlWriter);
            }

            xmlWriter.WriteEndElement();
        }


        public override void FromXml(XmlNode node)
        {
            // Nothing alert-specific is read here, so the Type attribute written as "CopyAlerts"
            // is not checked on load.
            base.FromXml(node);
        }


        public override bool Configure()
        {
            // An evaluation licence refuses configuration and returns false before any settings
            // are touched.
            if (MLLicenseProvider.LicenseType == "Evaluation")
            {
                System.Windows.Forms.MessageBox.Show("Item level copying is not available in evaluation version", "Sorry", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            // A partner licence only shows a notice, and configuration then continues normally.
            if (MLLicenseProvider.LicenseType == "Partner")
                System.Windows.Forms.MessageBox.Show("This version of Migration Manager is for demo building and presales purposes only. Migrated content cannot be used in a production system and no billable work may be performed with this license.  To obtain a commercial use license contact Brabefen Software at licensing@softwarevendor.example.", "Partner License Info", MessageBoxButtons.OK, MessageBoxIcon.Information);

            // For a web source, the dialog always opens with CopyAlerts and MatchViews checked,
            // whatever was stored before, while Recursive is seeded from the stored value; any
            // other source gets copy on, match on and recursive off.
            if (this.SourceNode.Node is SPWeb)
            {
                SPCopyAlertsOptionsDialog dlg = new SPCopyAlertsOptionsDialog();
                dlg.CopyAlerts = true;
                dlg.MatchViews = true;
                dlg.Recursive = this.CopyListSettings.AlertOptions.Recursive;
                DialogResult result = dlg.ShowDialog();

                // Cancelling leaves the stored options and the configured flag unchanged.
                if (result != DialogResult.OK)
                    return false;

                this.CopyListSettings.AlertOptions.CopyAlerts = dlg.CopyAlerts;
                this.CopyListSettings.AlertOptions.MatchViews = dlg.MatchViews;
                this.CopyListSettings.AlertOptions.Recursive = dlg.Recursive;

            }
            else
            {
                CopyListSettings.AlertOptions.CopyAlerts = true;
                CopyListSettings.AlertOptions.MatchViews = true;
                CopyListSettings.AlertOptions.Recursive = false;
            }
            // The configured flag and the change notification come before the defaults step, so
            // they still happen if that step throws.
            this.m_bConfigured = true;
            this.FireChanged();

            try
            {
                // Any exception from applying defaults is swallowed, so configuration still
                // reports success.
                OperationDefaults.SetDefaults(this);
            }
            catch { }

            return true;
        }


        public override void ExportSettings(XmlWriter xmlWriter)
        {
            // Unlike ToXml, the export carries no status, times, log file or nodes, only the type
            // and the copy settings.
            xmlWriter.WriteStartElement("CopyOperation");
            xmlWriter.WriteAttributeString("Type", "CopyAlerts");
            this.CopyListSettings.ExportSettings(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        public override void ImportSettings(XmlNode node)
        {
            base.ImportSettings(node);
        }

        public override string DefaultsKey
        {
            get
            {
                return "CopyAlertsDefaults";
            }
        }

    }
}
