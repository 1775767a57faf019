/*
 * Holds process-wide settings for the log directory and the extensions service check in static
 * fields, loading them lazily from GlobalSettings.xml under ApplicationData.Path the first time
 * either property is read. A load parses the XML and assigns each value through its public setter,
 * so a new log directory is accepted only after a probe file has been written and deleted there.
 * Saving serializes the current values back to the same file. Load and save failures are
 * swallowed, so missing or bad settings leave the built-in defaults in place.
 */
namespace Brabefen.ViewPoint
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;

    public class ViewPointGlobalSettings
    {
        /// <summary>
        /// Shared by both getters, though each getter locks a different object.
        /// </summary>
        private static bool m_bSettingsLoaded = false;
        /// <summary>
        /// Default used when no settings file exists or loading fails; the setter stores paths
        /// without trailing slashes.
        /// </summary>
        private static string m_sLogFileDirectory = (ApplicationData.Path + "logs");
        private static object m_oLogFileDirectoryLock = new object();
        private static bool m_bExtensionsServiceCheck = true;
        private static object m_oExtensionsServiceCheck = new object();

        public static bool bExtensionsServiceCheck
        {
            get
            {
                lock (m_oExtensionsServiceCheck)
                {
                    if (!m_bSettingsLoaded)
                    {
                        // The flag is set before loading, so a load that finds no file or throws
                        // still counts as done, and later reads return the current values without
                        // retrying.
                        m_bSettingsLoaded = true;
                        LoadGlobalSettings();
                    }
                    return m_bExtensionsServiceCheck;
                }
            }
            set
            {
                m_bExtensionsServiceCheck = value;
            }
        }

        public static string LogFileDirectory
        {
            get
            {
                lock (m_oLogFileDirectoryLock)
                {
                    if (!m_bSettingsLoaded)
                    {
                        m_bSettingsLoaded = true;
                        LoadGlobalSettings();
                    }
                    return m_sLogFileDirectory;
                }
            }
            set
            {
                lock (m_oLogFileDirectoryLock)
                {
                    // Assigning the current value skips the probe, so reloading an unchanged path
                    // does no disk work.
                    if (value != m_sLogFileDirectory)
                    {
                        try
                        {
                            // For "C:/logs/" the probe is "C:/logs/<guid>.txt"; a slash is added
                            // only when missing, and a new GUID is drawn while the name is taken.
                            FileInfo info = new FileInfo(value + (value.EndsWith("/") ? "" : "/") + Guid.NewGuid().ToString() + ".txt");
                            while (info.Exists)
                            {
                                info = new FileInfo(value + (value.EndsWith("/") ? "" : "/") + Guid.NewGuid().ToString() + ".txt");
                            }
                            string fullName = info.FullName;
                            using (StreamWriter writer = new StreamWriter(fullName))
                            {
                                writer.WriteLine("This is a pilot file created by SSMM to ensure that it can create log files in this directory.");
                                writer.Flush();
                            }
                            // A fresh FileInfo re-reads the file system, because the earlier
                            // instance's Exists reflects the state before the write.
                            info = new FileInfo(fullName);
                            if (!info.Exists)
                            {
                                throw new Exception();
                            }
                            // Once the write is confirmed, failing to remove the probe does not
                            // reject the directory.
                            try
                            {
                                info.Delete();
                            }
                            catch
                            {
                            }
                            m_sLogFileDirectory = value;
                            // Trailing slashes are stripped, so "C:/logs//" is stored as
                            // "C:/logs".
                            while (m_sLogFileDirectory.EndsWith("/"))
                            {
                                m_sLogFileDirectory = m_sLogFileDirectory.Substring(0, m_sLogFileDirectory.Length - 1);
                            }
                        }
                        catch
                        {
                            // Any failure, including a null value or a write error, surfaces as
                            // this single message and leaves the old directory in place.
                            throw new Exception("Failed to create test log file in the specified directory.");
                        }
                    }
                }
            }
        }

        private static string SettingsFilePath
        {
            get
            {
                return (ApplicationData.Path + "GlobalSettings.xml");
            }
        }

        public static void SaveGlobalSettings()
        {
            try
            {
                SaveFile(SettingsFilePath, ToXml());
            }
            catch (Exception)
            {
            }
        }

        private static string ToXml()
        {
            StringBuilder builder = new StringBuilder();
            XmlTextWriter writer = new XmlTextWriter(new StringWriter(builder));
            writer.WriteStartElement("GlobalSettings");
            // Values are read through the getters, so saving before any read first loads the
            // settings file.
            writer.WriteElementString("LogFileDirectory", LogFileDirectory);
            // bool.ToString writes "True" or "False", which Convert.ToBoolean reads back during
            // load.
            writer.WriteElementString("ExtensionsServiceCheck", bExtensionsServiceCheck.ToString());
            writer.WriteEndElement();
            writer.Flush();
            return builder.ToString();
        }

        public static void LoadGlobalSettings()
        {
            try
            {
                string sSettingsXml = LoadFile(SettingsFilePath);
                FromXml(sSettingsXml);
            }
            catch (Exception)
            {
            }
        }

        private static void FromXml(string sSettingsXml)
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, DTDs and external entities in the file are not fetched.
            document.XmlResolver = null;
            document.LoadXml(sSettingsXml);
            XmlNode documentElement = document.DocumentElement;
            // The ".//" path matches the element at any depth below the root, taking the first in
            // document order.
            XmlNode node = documentElement.SelectSingleNode(".//LogFileDirectory");
            if (node != null)
            {
                // If this directory fails the probe, the exception leaves FromXml before the
                // service check is read, and LoadGlobalSettings discards it.
                LogFileDirectory = node.InnerText;
            }
            XmlNode checkNode = documentElement.SelectSingleNode(".//ExtensionsServiceCheck");
            if (checkNode != null)
            {
                // Text other than "true" or "false" (any case) throws FormatException, which the
                // caller swallows, keeping the previous value.
                bExtensionsServiceCheck = Convert.ToBoolean(checkNode.InnerText);
            }
        }

        private static void SaveFile(string sFilePath, string sData)
        {
            // FileMode.Create truncates an existing file, so the stream's length here is zero.
            FileStream stream = new FileStream(sFilePath, FileMode.Create);
            StreamWriter writer = new StreamWriter(stream);
            long position = stream.Length;
            try
            {
                stream.Lock(0L, position);
                writer.Write(sData);
                writer.Flush();
            }
            finally
            {
                stream.Unlock(0L, position);
                writer.Close();
                stream.Close();
            }
        }

        private static string LoadFile(string sFilePath)
        {
            string sData = "";
            if (!File.Exists(sFilePath))
            {
                // LoadGlobalSettings catches this, which keeps the defaults when no settings have
                // been saved.
                throw new Exception("File does not exist.");
            }
            FileStream stream = new FileStream(sFilePath, FileMode.Open);
            StreamReader reader = new StreamReader(stream);
            try
            {
                sData = reader.ReadToEnd();
            }
            finally
            {
                reader.Close();
                stream.Close();
            }
            return sData;
        }
    }
}
