using System;
using System.IO;

namespace Brabefen
{
    /// <summary>
    /// The folder of the user's settings, logs and licence key: the application-data folder plus
    /// the product's folder, created on first use.
    /// </summary>
    public static class ApplicationData
    {
        private static string s_sPath;

        /// <summary>The folder, ending in a separator.</summary>
        public static string Path
        {
            get
            {
                if (s_sPath == null)
                {
                    string sPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Brabefen");
                    Directory.CreateDirectory(sPath);
                    s_sPath = sPath + System.IO.Path.DirectorySeparatorChar;
                }
                return s_sPath;
            }
        }
    }
}
