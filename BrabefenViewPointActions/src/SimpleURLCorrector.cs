using System;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// Turns links into a source site (absolute, or server-relative) into the same links into a
    /// target site. Other links are left as they are.
    /// </summary>
    public class SimpleURLCorrector
    {
        private string m_sSourceUrl;
        private string m_sSourcePath;
        private string m_sTargetUrl;
        private string m_sTargetPath;

        public SimpleURLCorrector(string sSourceUrl, string sTargetUrl)
        {
            m_sSourceUrl = sSourceUrl.TrimEnd('/');
            m_sTargetUrl = sTargetUrl.TrimEnd('/');
            m_sSourcePath = ServerRelative(m_sSourceUrl);
            m_sTargetPath = ServerRelative(m_sTargetUrl);
        }

        /// <summary>
        /// The link with the source site's part replaced by the target site's (case-insensitive; the
        /// rest of the link, query and fragment included, stays).
        /// </summary>
        public string Correct(string sUrl)
        {
            if (sUrl == null)
                return null;
            if (IsUnder(sUrl, m_sSourceUrl))
                return m_sTargetUrl + sUrl.Substring(m_sSourceUrl.Length);
            if (sUrl.StartsWith("/") && IsUnder(sUrl, m_sSourcePath))
                return m_sTargetPath + sUrl.Substring(m_sSourcePath.Length);
            return sUrl;
        }

        /// <summary>Whether the link is the prefix itself or lies below it.</summary>
        private static bool IsUnder(string sUrl, string sPrefix)
        {
            return sUrl.StartsWith(sPrefix, StringComparison.OrdinalIgnoreCase) && (sUrl.Length == sPrefix.Length || "/?#".IndexOf(sUrl[sPrefix.Length]) >= 0);
        }

        /// <summary>The path of an absolute URL ("" for a server's root).</summary>
        private static string ServerRelative(string sUrl)
        {
            int iHost = sUrl.IndexOf("://");
            int iPath = sUrl.IndexOf('/', iHost < 0 ? 0 : iHost + 3);
            return iPath < 0 ? "" : sUrl.Substring(iPath);
        }
    }
}
