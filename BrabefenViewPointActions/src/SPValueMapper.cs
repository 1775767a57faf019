/*
 * Collects the distinct values that one property mapping's source field and target field can take,
 * in the serialized form the SharePoint layer uses. Callers set SourceList, TargetList and
 * PropertyMapping, then call GetSourceValues or GetTargetValues. Source values are read from the
 * items of the list and its subfolders. For a lookup target field, the looked-up list is found by
 * GUID through the parent web, its site and their subwebs, and that list's items become ID;#value
 * strings. For a user target field, the parent site's users are listed as ID;#login strings.
 */
using System.Collections.Generic;

namespace Brabefen.ViewPoint.Actions
{
    public class SPValueMapper
    {
        #region Variables

        private SharePoint.SPList m_source;
        private SharePoint.SPList m_target;
        private Data.PropertyMapping m_propertyMapping;

        #endregion

        #region Class Construction

        public SPValueMapper() { }   

        #endregion

        #region Public Properties

        public SharePoint.SPList SourceList
        {
            get
            {
                return m_source;
            }
            set
            {
                m_source = value;
            }
        }

        public SharePoint.SPList TargetList
        {
            get
            {
                return m_target;
            }
            set
            {
                m_target = value;
            }
        }

        public Data.PropertyMapping PropertyMapping
        {
            get
            {
                return m_propertyMapping;
            }
            set
            {
                m_propertyMapping = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// PropertyMapping must be set first. A null SourceList, or a source property that is not
        /// an SPPropertyDescriptor, gives an empty list.
        /// </summary>
        public List<string> GetSourceValues()
        {
            List<string> values = new List<string>();
            GetValues(ref values, SourceList, PropertyMapping.SourceProperty as SharePoint.SPPropertyDescriptor, false, false);
            return values;
        }

        public List<string> GetTargetValues()
        {
            List<string> values = new List<string>();
            // Passes isTarget as true, so lookup and user fields return the values a user can
            // choose from rather than the values stored in the target list's items.
            GetValues(ref values, TargetList, PropertyMapping.DestProperty as SharePoint.SPPropertyDescriptor, true, false);
            return values;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds distinct strings to values. The same list is passed through every recursive call,
        /// so a value found again in another folder or site is not added twice. isLookupTarget
        /// marks a call that is already reading the looked-up list; it prevents a second lookup
        /// expansion and puts each item's ID in front of its value.
        /// </summary>
        private void GetValues(ref List<string> values, SharePoint.SPList list, SharePoint.SPPropertyDescriptor property, bool isTarget, bool isLookupTarget)
        {
            if (list == null || list.ListItems == null || property == null)
                return;

            // For a lookup target, the field definition is taken from the list's own item
            // properties, and its List and ShowField drive a search that starts at the parent web.
            // If the property is not found there, control goes straight to the subfolder loop
            // without reading any items.
            if (isTarget && !isLookupTarget && 
                property.SPType.ToLower()== "lookup")
            {
                if (list.ListItems.Properties[property.Name] != null)
                {
                    SharePoint.SPPropertyDescriptor spProperty = list.ListItems.Properties[property.Name] as SharePoint.SPPropertyDescriptor;
                    this.GetValues(ref values, list.ParentWeb as SharePoint.SPWeb, spProperty.SPField.List, spProperty.SPField.ShowField, true);
                    return;
                }
            }
            else if (isTarget && property.SPType.ToLower() == "user")
            {
                // For a user target, the values come from the users of the list's parent site, not
                // from item contents, and subfolders are not visited.
                GetUsers(ref values, list, property.SPField.UserSelectionScope);
                return;
            }
            else
                foreach (SharePoint.SPListItem item in list.ListItems)
                {
                    // An item whose property is missing or null adds nothing; any other value is
                    // serialized with SPValueType.Serialization.
                    string value = "";
                    if (item.Properties[property.Name] != null &&
                        item.Properties[property.Name].Value != null)
                    {
                        value = item.Properties[property.Name].GetValue(SharePoint.SPValueType.Serialization).ToString();

                        // This is reached only for source fields, because target user fields
                        // return earlier. In a serialized value such as "7;#Name", the part before
                        // ";#" is the ID. When that ID matches a user of the parent web, the value
                        // becomes "7;#" followed by that user's login name; otherwise it stays as
                        // it was read.
                        if (property.SPType.ToLower() == "user")
                        {
                            int index = value.IndexOf(";#");
                            if (index >= 0)
                            {
                                string id = value.Substring(0, index);
                                SharePoint.SPUser user = null;
                                foreach (SharePoint.SPUser user2 in (list.ParentWeb as SharePoint.SPWeb).Users)
                                {
                                    if (user2.ID == id)
                                    {
                                        user = user2;
                                        break;
                                    }
                                }

                                if (user != null)
                                {
                                    value = user.ID + ";#" + user.LoginName;
                                }
                            }
                        }

                        if (isLookupTarget)
                        {
                            // Semicolons in the value are doubled before the item ID is put in
                            // front, so item 3 with the value "a;b" becomes "3;#a;;b".
                            value = item.ID + ";#" +  value.Replace(";", ";;");
                        }

                        if (!values.Contains(value))
                        {
                            values.Add(value);
                        }
                    }
                }

            // Subfolders are searched with the same arguments. Each subfolder is cast to SPList;
            // one that is not an SPList becomes null, which the check at the top returns on.
            foreach(SharePoint.IFolder subfolder in list.SubFolders)
            {
                GetValues(ref values, subfolder as SharePoint.SPList, property, isTarget, isLookupTarget);
            }
        }

        private void GetValues(ref List<string> values, SharePoint.SPWeb web, string lookupListId, string fieldName)
        {
            GetValues(ref values, web, lookupListId, fieldName, false);
        }

        /// <summary>
        /// The looked-up list is found by checking whether its lower-cased GUID appears in
        /// lookupListId. That list is then read with a placeholder field of type "temp", so neither
        /// the lookup branch nor the user branch applies, and isLookupTarget adds the ID prefixes.
        /// </summary>
        private void GetValues(ref List<string> values, SharePoint.SPWeb web, string lookupListId, string fieldName, bool searchSite)
        {
            // An empty list ID or an empty field name ends the search without adding anything.
            if (web == null || lookupListId == string.Empty || fieldName == string.Empty)
                return;

            if (web.Lists != null)
            {
                foreach(SharePoint.SPList list in web.Lists)
                {
                    if (lookupListId.ToLower().Contains(list.GUID.ToLower()))
                    {
                        SharePoint.SPField field = new SharePoint.SPField(fieldName);
                        field.SPType = "temp";
                        this.GetValues(ref values, list, new SharePoint.SPPropertyDescriptor(field), true, true);
                        return;
                    }
                }
            }

            // The first call from a lookup searches the parent site. Site and web searches follow
            // each subweb in turn until values have been found.
            if (searchSite)
                GetValues(ref values, web.ParentSite as SharePoint.SPSite, lookupListId, fieldName);
            else if (web.SubWebs != null)
            {
                foreach (SharePoint.SPWeb web2 in web.SubWebs)
                {
                    GetValues(ref values, web2, lookupListId, fieldName);
                    if (values.Count > 0)
                        return;
                }
            }
        }

        /// <summary>
        /// Runs the same GUID search over the site's own lists, then over its subwebs, and stops at
        /// the first subweb after which values holds any entry.
        /// </summary>
        private void GetValues(ref List<string> values, SharePoint.SPSite site, string lookupListId, string fieldName)
        {
            if (site == null || lookupListId == string.Empty || fieldName == string.Empty)
                return;

            if (site.Lists != null)
            {
                foreach (SharePoint.SPList list in site.Lists)
                {
                    if (lookupListId.ToLower().Contains(list.GUID.ToLower()))
                    {
                        SharePoint.SPField field = new SharePoint.SPField(fieldName);
                        field.SPType = "temp";
                        this.GetValues(ref values, list, new SharePoint.SPPropertyDescriptor(field), true, true);
                        return;
                    }
                }
            }

            if (site.SubWebs != null)
            {
                foreach (SharePoint.SPWeb web in site.SubWebs)
                {
                    GetValues(ref values, web, lookupListId, fieldName);
                    if (values.Count > 0)
                        return;
                }
            }
        }

        /// <summary>
        /// Lists every user of the target's ParentSite, read as a web, as "ID;#LoginName", skipping
        /// any value already in the list.
        /// </summary>
        private void GetUsers(ref List<string> values, SharePoint.SPNode target, int userSelectionScope)
        {
            if (target == null)
                return;

            foreach (SharePoint.SPUser user in (target.ParentSite as SharePoint.SPWeb).Users)
            {
                string value = user.ID + ";#" + user.LoginName;
                if (!values.Contains(value))
                    values.Add(value);
            }
        }
        #endregion
    }
}
