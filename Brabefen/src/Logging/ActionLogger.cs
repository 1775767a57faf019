using System;
using System.IO;

namespace Brabefen.Logging
{
    /// <summary>
    /// The log of an action: one text file per Open under the log folder, one timestamped line per
    /// WriteLine. A name such as "Site/List" puts the file in a sub-folder "Site".
    /// </summary>
    public class ActionLogger
    {
        private readonly string m_sDirectory;
        private readonly object m_lock = new object();
        private StreamWriter m_writer;
        private string m_sLogFilePath;

        public ActionLogger(string sLogDirectory)
        {
            m_sDirectory = sLogDirectory;
        }

        /// <summary>The file of the last Open; kept after Close.</summary>
        public string LogFilePath { get { return m_sLogFilePath; } }

        public bool IsOpen { get { return m_writer != null; } }

        /// <summary>Closes any open file and starts a new one named after sName and the time.</summary>
        public void Open(string sName)
        {
            lock (m_lock)
            {
                Close();
                string sDirectory = m_sDirectory;
                string[] parts = sName.Split('/');
                for (int i = 0; i < parts.Length - 1; i++)
                    sDirectory = Path.Combine(sDirectory, CleanName(parts[i]));
                Directory.CreateDirectory(sDirectory);

                string sBase = Path.Combine(sDirectory, CleanName(parts[parts.Length - 1]) + " " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));
                string sPath = sBase + ".txt";
                for (int n = 2; File.Exists(sPath); n++)
                    sPath = sBase + " (" + n + ").txt";

                m_writer = new StreamWriter(sPath, false, System.Text.Encoding.UTF8);
                m_writer.AutoFlush = true;
                m_sLogFilePath = sPath;
            }
        }

        /// <summary>Writes one line; opens a file named "Action" when none is open.</summary>
        public void WriteLine(string sLine)
        {
            lock (m_lock)
            {
                if (m_writer == null)
                    Open("Action");
                m_writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + sLine);
            }
        }

        public void Close()
        {
            lock (m_lock)
            {
                if (m_writer != null)
                {
                    m_writer.Close();
                    m_writer = null;
                }
            }
        }

        private static string CleanName(string sName)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                sName = sName.Replace(c, '_');
            return sName.Trim().Length == 0 ? "_" : sName.Trim();
        }
    }
}
