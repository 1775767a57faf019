namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// One value mapping of a column conversion: the item whose ID is SourceID gets the target
    /// value TargetID;#MappingTo in place of MappingFrom.
    /// </summary>
    public class SPFieldChanges
    {
        private string m_sMappingFrom;
        private string m_sSourceID;
        private string m_sMappingTo;
        private string m_sTargetID;

        public string MappingFrom
        {
            get { return m_sMappingFrom; }
            set { m_sMappingFrom = value; }
        }

        public string SourceID
        {
            get { return m_sSourceID; }
            set { m_sSourceID = value; }
        }

        public string MappingTo
        {
            get { return m_sMappingTo; }
            set { m_sMappingTo = value; }
        }

        public string TargetID
        {
            get { return m_sTargetID; }
            set { m_sTargetID = value; }
        }
    }
}
