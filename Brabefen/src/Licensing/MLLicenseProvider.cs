using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Brabefen.Licensing
{
    /// <summary>
    /// The licence check. The key the user enters (Update) is kept in the settings folder; every
    /// check sends it to the licence server named by the appSettings entry "LicenseServerUrl" and
    /// holds as valid only a reply "ACCEPTED &lt;licence type&gt;". No key, no server or any other
    /// reply is no licence.
    /// </summary>
    public class MLLicenseProvider : LicenseProvider
    {
        private static MLLicense s_license;

        /// <summary>Raised after Update stored a new key.</summary>
        public static event EventHandler LicenseUpdated;

        private static string KeyFilePath { get { return ApplicationData.Path + "License.key"; } }

        /// <summary>Asks the licence server about the stored key; true when it grants a licence.</summary>
        public static bool Validate()
        {
            s_license = Check();
            return s_license.IsValid;
        }

        /// <summary>The type of the current licence, e.g. "Evaluation" or "Partner".</summary>
        public static string LicenseType { get { return GetLicense().LicenseType; } }

        public static MLLicense GetLicense()
        {
            if (s_license == null)
                s_license = Check();
            return s_license;
        }

        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            MLLicense license = GetLicense();
            if (license.IsValid)
                return license;
            if (allowExceptions)
                throw new LicenseException(type, instance, "No valid license is installed.");
            return null;
        }

        /// <summary>Lets the user enter a licence key, stores it and raises LicenseUpdated.</summary>
        public static void Update()
        {
            using (Form form = new Form())
            using (TextBox txtKey = new TextBox())
            using (Button btnOK = new Button())
            using (Button btnCancel = new Button())
            {
                form.Text = "Update License";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = form.MaximizeBox = false;
                form.ClientSize = new System.Drawing.Size(360, 70);
                txtKey.SetBounds(8, 8, 344, 20);
                btnOK.Text = "OK";
                btnOK.DialogResult = DialogResult.OK;
                btnOK.SetBounds(196, 38, 75, 23);
                btnCancel.Text = "Cancel";
                btnCancel.DialogResult = DialogResult.Cancel;
                btnCancel.SetBounds(277, 38, 75, 23);
                form.Controls.AddRange(new Control[] { txtKey, btnOK, btnCancel });
                form.AcceptButton = btnOK;
                form.CancelButton = btnCancel;

                if (form.ShowDialog() != DialogResult.OK || txtKey.Text.Trim().Length == 0)
                    return;
                File.WriteAllText(KeyFilePath, txtKey.Text.Trim());
            }
            s_license = Check();
            EventHandler handler = LicenseUpdated;
            if (handler != null)
                handler(null, EventArgs.Empty);
        }

        private static MLLicense Check()
        {
            string sKey = File.Exists(KeyFilePath) ? File.ReadAllText(KeyFilePath).Trim() : "";
            string sUrl = ConfigurationManager.AppSettings["LicenseServerUrl"];
            if (sKey.Length == 0 || string.IsNullOrEmpty(sUrl))
                return new MLLicense(sKey, null);
            try
            {
                using (WebClient client = new WebClient())
                {
                    string sReply = client.UploadString(sUrl, sKey).Trim();
                    if (sReply.StartsWith("ACCEPTED "))
                        return new MLLicense(sKey, sReply.Substring("ACCEPTED ".Length).Trim());
                }
            }
            catch (WebException)
            {
            }
            return new MLLicense(sKey, null);
        }
    }
}
