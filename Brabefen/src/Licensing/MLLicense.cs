using System.ComponentModel;

namespace Brabefen.Licensing
{
    /// <summary>
    /// The licence the licence server granted for the stored key. LicenseType names it
    /// ("Evaluation", "Partner", …); with no granted licence it is "Unlicensed".
    /// </summary>
    public class MLLicense : License
    {
        private readonly string m_sKey;
        private readonly string m_sLicenseType;

        internal MLLicense(string sKey, string sLicenseType)
        {
            m_sKey = sKey;
            m_sLicenseType = sLicenseType;
        }

        public override string LicenseKey { get { return m_sKey; } }

        public string LicenseType { get { return m_sLicenseType ?? "Unlicensed"; } }

        internal bool IsValid { get { return m_sLicenseType != null; } }

        public override void Dispose()
        {
        }
    }
}
