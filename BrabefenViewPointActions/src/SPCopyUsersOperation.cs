/*
 * Extends the list-copy operation with two options, SQL use and overwriting existing users, and a
 * list of user login names. Configure stops with an error when the destination is an SPWeb whose
 * parent site reports its extension service not running. Otherwise it takes the options and
 * selected logins from a dialog, marks the operation configured and stores defaults. ToXml and
 * FromXml round-trip the full state, while ExportSettings and ImportSettings carry only the
 * overwrite flag.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;

using Brabefen.Explorer;
using Brabefen.ViewPoint.Controls;
using Brabefen.Licensing;
using Brabefen.SharePoint;
using Brabefen.ViewPoint.Widgets;
using Brabefen.SharePoint.History;
using Brabefen.SharePoint.Migration;
using Brabefen;

namespace Brabefen.ViewPoint.Actions
{
    public class SPCopyUsersOperation : SPCopyListOperation
    {
        private bool m_bAllowSql;
        private bool m_bOverwriteExisting;

        /// <summary>
        /// Initialised empty so the property is not null before Configure or FromXml run; Configure
        /// replaces the instance, while FromXml clears and refills it.
        /// </summary>
        private List<String> m_userLoginNames = new List<String>();

        /// <summary>
        /// Names shared by the XML read and write methods; User is only written, because FromXml
        /// reads every child of IncludedUsers whatever its name.
        /// </summary>
        private class XmlNames
        {
            public const string AllowSql = "AllowSql";
            public const string CopyAdminStatus = "CopyAdminStatus";
            public const string OverwriteExisting = "OverwriteExisting";
            public const string User = "User";
            public const string LoginName = "LoginName";
        }

        public bool AllowSql
        {
            get { return m_bAllowSql; }
        }

        public bool OverwriteExisting
        {
            get { return m_bOverwriteExisting; }
        }

        public List<string> UserLoginNames
        {
            get { return m_userLoginNames; }
        }

        public override bool Configure()
        {
            // Only an SPWeb destination is checked; other destination node types skip this test.
            if (DestinationContainer.Node is SPWeb && !((SPWeb)DestinationContainer.Node).ParentSite.SPExtensionsServiceRunning)
            {
                MessageBox.Show("The Brabefen SharePoint Extension Service is not running on the target. This operation cannot be preformed without it.", "Copy Users Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return false;
            }


            ShowNag();
            SPCopyUsersDialog dialog = new SPCopyUsersDialog(this);
            DialogResult eResult = dialog.ShowDialog();

            // Cancelling returns before any assignment, so earlier options, logins and the
            // configured flag stay as they were.
            if (eResult != DialogResult.OK)
                return false;

            m_bAllowSql = dialog.AllowSql;
            m_bOverwriteExisting = dialog.OverwriteExisting;

            m_userLoginNames = dialog.getSelectedLoginNames();

            m_bConfigured = true;
            this.FireChanged();
            // A failure while storing defaults is swallowed, so configuration still reports
            // success.
            try
            {
                OperationDefaults.SetDefaults(this);
            }
            catch
            {
            }
            return true;
        }

        public override void FromXml(System.Xml.XmlNode node)
        {
            base.FromXml(node);
            // Absent attributes keep the current values; present ones must parse as True or False
            // in any letter case, or Boolean.Parse throws.
            if (node.Attributes != null)
            {
                if (node.Attributes[XmlNames.AllowSql] != null)
                {
                    m_bAllowSql = Boolean.Parse(node.Attributes[XmlNames.AllowSql].Value);
                }

                if (node.Attributes[XmlNames.OverwriteExisting] != null)
                {
                    m_bOverwriteExisting = Boolean.Parse(node.Attributes[XmlNames.OverwriteExisting].Value);
                }
            }
            #region read the users to be copied
            // Cleared even when no IncludedUsers element exists, so such a node yields an empty
            // login list.
            m_userLoginNames.Clear();

            XmlNode usersList = node.SelectSingleNode(@"./IncludedUsers");
            if (usersList != null)
            {
                foreach (XmlNode userNode in usersList)
                {
                    // Every child of IncludedUsers must be an element carrying a LoginName
                    // attribute; anything else makes this line throw.
                    m_userLoginNames.Add(userNode.Attributes[XmlNames.LoginName].Value);
                }
            }
            #endregion
        }

        public override void ToXml(System.Xml.XmlWriter xmlWriter)
        {
            // Attributes are written before ToXmlList and the IncludedUsers child, because
            // XmlWriter rejects attributes after child content; two logins produce two User
            // children.
            xmlWriter.WriteStartElement("CopyOperation");
            xmlWriter.WriteAttributeString("Type", "CopyUsers");
            xmlWriter.WriteAttributeString(XmlNames.AllowSql, AllowSql.ToString());
            xmlWriter.WriteAttributeString(XmlNames.OverwriteExisting, OverwriteExisting.ToString());

            ToXmlList(xmlWriter);

            xmlWriter.WriteStartElement("IncludedUsers");
            foreach (string userString in UserLoginNames)
            {
                xmlWriter.WriteStartElement(XmlNames.User);
                xmlWriter.WriteAttributeString(XmlNames.LoginName, userString);
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        public override void ImportSettings(System.Xml.XmlNode node)
        {
            // Unlike FromXml, the attribute is required here: a missing OverwriteExisting throws,
            // and AllowSql and the login list are left unchanged.
            this.m_bOverwriteExisting = Boolean.Parse(node.Attributes[XmlNames.OverwriteExisting].Value);
        }

        public override void ExportSettings(System.Xml.XmlWriter xmlWriter)
        {
            // Writes only the overwrite flag, which is exactly what ImportSettings reads back;
            // AllowSql and the logins are not written.
            xmlWriter.WriteStartElement("CopyOperation");
            xmlWriter.WriteAttributeString("Type", "CopyUsers");
            xmlWriter.WriteAttributeString(XmlNames.OverwriteExisting, OverwriteExisting.ToString());
            xmlWriter.WriteEndElement();
        }

        public override string DefaultsKey
        {
            get { return "CopyUsersDefaults"; }
        }
    }
}
