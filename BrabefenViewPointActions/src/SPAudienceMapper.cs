using System;
using System.Collections.Generic;
using System.Xml;
using Brabefen.SharePoint;
using Brabefen.SharePoint.Service;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// Maps the audiences of a source server to the audiences of the same name on a target server,
    /// both read through the extensions service.
    /// </summary>
    public class SPAudienceMapper
    {
        private Dictionary<string, string> m_sourceNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> m_targetIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private bool m_bTargetIs2007;

        /// <param name="bTargetIs2007">audience values are written in the 2007 form ("id,id;;dls;;groups")</param>
        public SPAudienceMapper(SPWeb source, SPWeb target, bool bTargetIs2007)
        {
            m_bTargetIs2007 = bTargetIs2007;
            foreach (XmlElement audience in ReadAudiences(source))
            {
                m_sourceNames[audience.GetAttribute("ID")] = audience.GetAttribute("Name");
                m_sourceNames[audience.GetAttribute("Name")] = audience.GetAttribute("Name");
            }
            foreach (XmlElement audience in ReadAudiences(target))
                m_targetIds[audience.GetAttribute("Name")] = audience.GetAttribute("ID");
        }

        private static XmlNodeList ReadAudiences(SPWeb web)
        {
            string sErrors;
            string sXml = MLSharePointServiceProxy.GetService(web.SiteContext.Machine).GetAudienceCollection(web.Address, web.ID, out sErrors);
            if (sErrors != null)
                throw new Exception(sErrors);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sXml);
            return doc.SelectNodes("/AudienceCollection/Audience");
        }

        /// <summary>
        /// An audience value with every source audience (by id or name) replaced by the id of the target's
        /// audience of the same name. Takes the 2007 form, whose other parts (distribution lists, groups)
        /// stay, and the 2003 form (ids or 'quoted' ids, comma or semicolon separated).
        /// </summary>
        public string Map(string sAudiences)
        {
            if (String.IsNullOrEmpty(sAudiences))
                return sAudiences;
            string[] parts = sAudiences.Split(new string[] { ";;" }, 2, StringSplitOptions.None);
            List<string> ids = new List<string>();
            foreach (string sAudience in parts[0].Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string sName;
                string sId;
                if (!m_sourceNames.TryGetValue(sAudience.Trim().Trim('\''), out sName) || !m_targetIds.TryGetValue(sName, out sId))
                    throw new Exception("The audience " + sAudience.Trim() + " does not exist on the target");
                ids.Add(sId);
            }
            string sIds = String.Join(",", ids.ToArray());
            if (parts.Length == 2)
                return sIds + ";;" + parts[1];
            return m_bTargetIs2007 ? sIds + ";;;;" : sIds;
        }
    }
}
