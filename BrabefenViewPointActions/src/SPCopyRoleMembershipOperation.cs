/*
 * Copies role membership from a source location to a destination using an
 * SPPartyMappingCollection, in which each party has role mappings that pair a source role with a
 * target role. Configure reuses a supplied mapping or builds one from the source. It shows the
 * mapping in a dialog and, on OK, keeps the mapping and DeleteExisting and saves them as defaults.
 * ToXml writes status, locations, list settings, DeleteExisting and one Map element per party and
 * role pair, and FromXml rebuilds the mapping from those elements. ExportSettings and
 * ImportSettings carry only list settings and DeleteExisting, never the mapping.
 */
using System;
using System.Xml;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;

using Brabefen.SharePoint;
using Brabefen.ViewPoint;
using Brabefen.Data;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// Allows the user to copy a SharePoint role membership
    /// </summary>
    public class SPCopyRoleMembershipOperation : SPCopyListOperation
    {

        /// <summary>
        /// Stays null until the mapping constructor runs, Configure returns OK, or FromXml runs.
        /// PartyMap returns it as is, so it can be null.
        /// </summary>
        private SPPartyMappingCollection m_mappingDictionary = null;
        /// <summary>
        /// Defaults to true unless the dialog, FromXml or ImportSettings changes it.
        /// </summary>
        private bool m_bDeleteExisting = true;

        /// <summary>
        /// General Constructor
        /// </summary>
        public SPCopyRoleMembershipOperation() { }

        /// <summary>
        /// Takes the source and destination from the mapping's own locations so that they match it,
        /// and Configure then reuses this mapping instead of building one.
        /// </summary>
        public SPCopyRoleMembershipOperation(SPPartyMappingCollection mapping)
        {
            this.SourceNode = mapping.Source.Location;
            this.DestinationContainer = mapping.Target.Location;
            m_mappingDictionary = mapping;
        }

        #region accessors

        public bool DeleteExisting
        {
            get { return this.m_bDeleteExisting; }
            set
            {
                m_bDeleteExisting = value;
            }
        }

        /// <summary>
        /// Gets the RoleMapCollection
        /// </summary>
        public SPPartyMappingCollection PartyMap
        {
            get { return m_mappingDictionary; }
        }

        #endregion

        #region SPCopyListOperation Overrides

        /// <summary>
        /// This Method should set all of the values that are required for a valid 
        /// CopyEventArgs, but does not run the operation.  use operation.Run() to execute.
        /// </summary>
        public override bool Configure()
        {
            // When no mapping exists yet, SourceNode and DestinationContainer must already be set,
            // because one is built from their nodes. A mapping built here is kept only if the
            // dialog returns OK. Any exception from saving defaults is ignored, so OK still
            // returns true.
            SPPartyMappingCollection mapping;
            if (m_mappingDictionary == null)
            {
                mapping = new SPPartyMappingCollection(this.SourceNode.Node, this.DestinationContainer.Node);
                mapping.BuildMappingFromSource();
            }
            else
            {
                mapping = m_mappingDictionary;
            }

            SPCopyRoleMembershipDialog dialog = new SPCopyRoleMembershipDialog();
            dialog.DataSource = mapping;
            dialog.DeleteExisting = DeleteExisting;

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.m_mappingDictionary = mapping;
                this.DeleteExisting = dialog.DeleteExisting;
                try
                {
                    OperationDefaults.SetDefaults(this);
                }
                catch { }
                return true;
            }
            return false;
        }

        public override void ToXml(System.Xml.XmlWriter xmlWriter)
        {

            // Writes the base fields directly rather than calling a base serializer. A start or
            // finish time of DateTime.MinValue is written as an empty string.
            xmlWriter.WriteStartElement("CopyOperation");
            xmlWriter.WriteAttributeString("Type", "CopyPermissions");
            xmlWriter.WriteAttributeString("Status", this.Status.ToString());
            xmlWriter.WriteAttributeString("StatusMessage", this.StatusMessage);
            xmlWriter.WriteAttributeString("TimeStarted", this.TimeStarted == DateTime.MinValue ? "" : this.TimeStarted.ToString());
            xmlWriter.WriteAttributeString("TimeFinished", this.TimeFinished == DateTime.MinValue ? "" : this.TimeFinished.ToString());
            xmlWriter.WriteAttributeString("LogFile", this.LogFile);
            if (this.SourceNode != null)
            {
                xmlWriter.WriteStartElement("SourceList");
                this.SourceNode.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }
            if (this.DestinationContainer != null)
            {
                xmlWriter.WriteStartElement("DestinationContainer");
                this.DestinationContainer.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }
            if (this.CopyListSettings != null)
            {
                this.CopyListSettings.ToXml(xmlWriter);
            }

            xmlWriter.WriteElementString("DeleteExisting", this.DeleteExisting.ToString());

            if (m_mappingDictionary != null)
            {
                // Each Map element holds "party:sourceRole:targetRole". For example, a group named
                // Members whose Read role maps to Contribute gives "Members:Read:Contribute". For
                // an SPUser, the login name replaces the display name.
                xmlWriter.WriteStartElement("Mapping");

                // write out pairs
                IEnumerator partyEnum = this.PartyMap.GetEnumerator();
                SPPartyMapping partyMap;
                string name;
                try
                {
                    while (partyEnum.MoveNext())
                    {
                        partyMap = (SPPartyMapping)partyEnum.Current;

                        foreach (SPRoleMapping roleMap in partyMap.RoleMappingCollection)
                        {
                            name = partyMap.Party.Name;
                            if (partyMap.Party is SPUser)
                            {
                                name = ((SPUser)partyMap.Party).LoginName;
                            }
                            xmlWriter.WriteElementString("Map", name + ":" + roleMap.Source.Name + ":" + roleMap.Target.Name);
                        }
                    }
                }
                finally
                {
                    IDisposable disposable = partyEnum as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        public override void FromXml(System.Xml.XmlNode node)
        {
            // The base call reads the source and destination. The mapping below is built on their
            // nodes, so both must be present in the XML.
            base.FromXml(node); //will pull out the source and destination nodes

            //get additional properties
            XmlNode deleteExisting = node.SelectSingleNode("./DeleteExisting");
            bool blnDelete;
            if (deleteExisting != null && bool.TryParse(deleteExisting.InnerText, out blnDelete))
            {
                this.DeleteExisting = blnDelete;
            }

            // now for the map nodes.
            XmlNodeList mapList = node.SelectNodes("./Mapping/Map");

            // Any earlier mapping is replaced with a new collection tied to the loaded nodes. Only
            // the Map elements fill it; nothing is built from the source.
            this.m_mappingDictionary = new SPPartyMappingCollection(this.SourceNode.Node, this.DestinationContainer.Node);

            if (mapList != null)
            {
                foreach (XmlNode map in mapList)
                {
                    // Takes the element's first child text and splits it on ':'. Piece 0 is the
                    // party key (name or login, as ToXml wrote it), and pieces 1 and 2 are the
                    // source and target role names.
                    string[] roleMapping = map.FirstChild.Value.Split(':');
                    // there should always be three entries
                    //roleMapping[0] will always be either a name or a login name, but can never be both

                    PartyMap[roleMapping[0]].Add(roleMapping[1], roleMapping[2]);
                }
            }
        }

        public override void ExportSettings(System.Xml.XmlWriter xmlWriter)
        {
            // Writes the same Type as ToXml, but only the exported list settings and
            // DeleteExisting, so no status, locations or mapping are carried.
            xmlWriter.WriteStartElement("CopyOperation");
            xmlWriter.WriteAttributeString("Type", "CopyPermissions");
            if (this.CopyListSettings != null)
            {
                this.CopyListSettings.ExportSettings(xmlWriter);
            }
            xmlWriter.WriteElementString("DeleteExisting", this.DeleteExisting.ToString());
            xmlWriter.WriteEndElement();
        }

        public override void ImportSettings(System.Xml.XmlNode node)
        {
            // Runs the base import first. A missing or unparsable DeleteExisting value leaves the
            // current setting unchanged.
            base.ImportSettings(node);

            //get additional properties
            XmlNode deleteExisting = node.SelectSingleNode("./DeleteExisting");
            bool blnDelete;
            if (deleteExisting != null && bool.TryParse(deleteExisting.InnerText, out blnDelete))
                this.DeleteExisting = blnDelete;
        }
        
        public override string DefaultsKey
        {
            get { return "CopyRoleMembershipDefaults";}
        }
        #endregion
    }

}
