using System.Collections.Generic;

using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// The conversion of one column of a list to a "Lookup" or "People" column, with the value
    /// mappings of its items. SourceColumn and TargetColumn read "Display (InternalName)".
    /// </summary>
    public class SPFieldChangesCollection : List<SPFieldChanges>
    {
        private SPList m_targetLookupList;
        private string m_sMappingType;
        private string m_sSourceColumn;
        private string m_sTargetColumn;
        private SPList m_sourceList;

        public SPFieldChangesCollection(SPList targetLookupList, string sMappingType, string sSourceColumn, SPList sourceList)
        {
            m_targetLookupList = targetLookupList;
            m_sMappingType = sMappingType;
            m_sSourceColumn = sSourceColumn;
            m_sourceList = sourceList;
        }

        /// <summary>
        /// The list a lookup column looks up in; null for a people column.
        /// </summary>
        public SPList TargetLookupList
        {
            get { return m_targetLookupList; }
        }

        public string MappingType
        {
            get { return m_sMappingType; }
        }

        public string SourceColumn
        {
            get { return m_sSourceColumn; }
        }

        /// <summary>
        /// The column of the lookup list that a lookup column shows.
        /// </summary>
        public string TargetColumn
        {
            get { return m_sTargetColumn; }
            set { m_sTargetColumn = value; }
        }

        public SPList SourceList
        {
            get { return m_sourceList; }
        }

        /// <summary>
        /// Removes the mapping at the index and gives it back.
        /// </summary>
        public new SPFieldChanges RemoveAt(int index)
        {
            SPFieldChanges change = this[index];
            base.RemoveAt(index);
            return change;
        }
    }
}
