using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Xml;

using Brabefen.Data;

namespace Brabefen.ViewPoint.Actions
{
	#region OperationDefaults Class
	/// <summary>
	/// This class is intended to manage the user client defaults for all export operations. 
	/// Any class that implements the IDefaultable interface.
	/// </summary>
	public class OperationDefaults
	{
		#region Constants
		/// <summary>
		/// The directory where defaults will be stored.
		/// </summary>
		private static string SettingsDirectory { get { string path = ApplicationData.Path + "\\DefaultSettings";
														// Reading this property creates the folder if
														// needed, so every path built from it points into a
														// folder that exists.
														DirectoryInfo dir = new DirectoryInfo(path);
														if (!dir.Exists)
															dir.Create();
														return path; } }
		#endregion

		#region Private Members
		/// <summary>
		/// Holds the cached XML text per key. It can hold values that were never written to disk,
		/// and SaveDefaults persists only the keys listed in ChangedKeys.
		/// </summary>
		private static Hashtable DefaultTable = new Hashtable();
		private static List<string> ChangedKeys = new List<string>();
		/// <summary>
		/// Set before the read is attempted, so a missing or broken settings file is tried once per
		/// process, not on every access to Enabled.
		/// </summary>
		private static bool settingsRetrieved = false;
		private static bool m_bEnabled = true;
		#endregion

		#region Private Methods
		/// <summary>
		/// This method returns the file path for the given key.
		/// </summary>
		/// <param name="key">The key containing the default.</param>
		private static string GetFilePath(string key)
		{
			return SettingsDirectory + "\\" + key + ".xml";
		}

		private static FileStream getFileStream(string key, FileMode mode)
		{
			return new FileStream(GetFilePath(key), mode);
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// This property allows you to turn this class (and the dependend dialogs) ON and OFF.
		/// </summary>
		public static bool Enabled
		{
			get
			{
				// Loads the stored switch lazily on first read. The setter loads it first as well,
				// so an assigned value is not overwritten by the stored one.
				if (!settingsRetrieved)
					RetrieveSettings();
				return m_bEnabled;
			}
			set
			{
				if (!settingsRetrieved)
					RetrieveSettings();
				m_bEnabled = value;
				SaveSettings();
			}
		}

		private static void RetrieveSettings()
		{
			try
			{
				// Must be set before GetDefaults runs, because GetDefaults reads Enabled and would
				// otherwise recurse back into this method.
				settingsRetrieved = true;
				string operationDefaultsSettings = GetDefaults(DefaultsKey);
				ImportSettings(operationDefaultsSettings);
			}
			catch { }
		}

		/// <summary>
		/// Only places the switch's own XML into the cache and marks it changed. It reaches disk
		/// only when SaveDefaults runs.
		/// </summary>
		private static void SaveSettings()
		{
			try
			{
				string operationDefaultsSettings = ExportSettings();
				bool bTempEnabled = m_bEnabled;
				// SetDefaults refuses to work while disabled, so remembering is forced on for the
				// call. Without this, turning the switch off could never be stored.
				if (!m_bEnabled) m_bEnabled = true;
				try { SetDefaults(operationDefaultsSettings, DefaultsKey); }
				finally { m_bEnabled = bTempEnabled; }
			}
			catch { }
		}
		#endregion

		#region Public Methods
		#region Operation Defaults Methods
		/// <summary>
		/// This method returns the default settings stored for the given operation.
		/// </summary>
		/// <param name="operation">The operation that holds the defaults.</param>
		/// <returns>The resulting string containing the operation's stored XML settings.</returns>
		public static string GetDefaults(IDefaultable operation)
		{
			return GetDefaults(operation.DefaultsKey);
		}
		/// <summary>
		/// This method returns the default settings from the specified key. 
		/// If the default was already fetched it simply returns it from the table. 
		/// If not, it reads the file, turns it into a string, and adds the value to the table in case it is referenced more than once.
		/// </summary>
		/// <param name="key">The key containing the default.</param>
		/// <returns>The resulting string containing the default settings for the specified key. Throws if failed.</returns>
		public static string GetDefaults(string key)
		{
			try
			{
				#region Try to get the default
				// Reading Enabled can load the stored switch here. When remembering is off, every
				// read throws, including reads of keys already cached.
				if (!Enabled)
					throw new Exception("Sticky settings has been disabled");

				//If the default was already fetched, just return it from the hashtable
				if (DefaultTable.ContainsKey(key))
					return DefaultTable[key].ToString();

				//Otherwise, try to get the value from the file, and store it in the hashtable
				string defaultValue = "";
				if (File.Exists(GetFilePath(key)))
				{
					FileStream fileStream = getFileStream(key, FileMode.Open);
					StreamReader fileReader = new StreamReader(fileStream);
					try
					{
						// Locks the whole current length while reading, so another process writing
						// the same key cannot interleave with this read.
						fileStream.Lock(0, fileStream.Length);
						// ReadLine drops line breaks, so multi-line content comes back joined into
						// one line. This is harmless for XML, where line breaks between elements
						// do not matter.
						while (!fileReader.EndOfStream)
							defaultValue += fileReader.ReadLine();
					}
					finally { fileStream.Unlock(0, fileStream.Length);
							fileReader.Close();
							fileStream.Close();
					}
					// Caches the text so later calls for this key skip the disk. A missing file is
					// never cached, so the check repeats each time.
					DefaultTable.Add(key, defaultValue);
					return defaultValue;
				}
				else
					throw new Exception("File does not exist for this key.");
				#endregion
			}
			catch (Exception ex) { 
				// Every failure, including the disabled switch and a missing file, surfaces as
				// this wrapped exception. Callers should treat any exception as "no defaults".
				throw new Exception("Failed to fetch defaults for key: " + ex.Message); 
			}
		}

		/// <summary>
		/// This method sets the specified defaults for the specified operation.
		/// </summary>
		/// <param name="operation">The operation defaults are to be set.</param>
		public static void SetDefaults(IDefaultable operation)
		{
			SetDefaults(operation.ExportSettings(), operation.DefaultsKey);
		}

		/// <summary>
		/// This method updates the specified defaults to use the specified value.
		/// </summary>
		/// <param name="newDefaults">The new value for the defaults.</param>
		/// <param name="key">The key of the value to update.</param>
		public static void SetDefaults(string newDefaults, string key)
		{
			try
			{
				// The change is kept in memory only. It is written to disk when SaveDefaults is
				// called.
				if (!Enabled)
					throw new Exception("Sticky settings has been disabled");

				if (DefaultTable.ContainsKey(key))
					DefaultTable[key] = newDefaults;
				else
					DefaultTable.Add(key, newDefaults);

				if (!ChangedKeys.Contains(key))
					ChangedKeys.Add(key);
			}
			catch (Exception ex) { throw new Exception("Failed to set defaults: " + ex.Message); }
		}

		/// <summary>
		/// This method saves the specified changes to the stored default value on the client's file system.
		/// </summary>
		public static void SaveDefaults()
		{
			try
			{
				// ChangedKeys is never cleared here, so each call rewrites every key changed since
				// startup or since the last clear.
				foreach (string key in ChangedKeys)
				{
					string newDefault = DefaultTable[key].ToString();
					// FileMode.Create truncates an existing file, so the length is 0 and the lock
					// below covers no bytes.
					FileStream fileStream = getFileStream(key, FileMode.Create);
					StreamWriter fileWriter = new StreamWriter(fileStream);
					long lFileLength = fileStream.Length;
					try
					{
						fileStream.Lock(0, lFileLength);
						fileWriter.WriteLine(newDefault);
						fileWriter.Flush();
					}
					finally { fileStream.Unlock(0, lFileLength);
						fileWriter.Close();
						fileStream.Close();
					}
				}
			}
			catch (Exception ex) { throw new Exception("Failed to save default settings: " + ex.Message); }
		}

		/// <summary>
		/// This method clears the default settings for the specified operation, and permanently deletes the settings file.
		/// </summary>
		/// <param name="operation">The operation.</param>
		public static void ClearDefaults(IDefaultable operation)
		{
			ClearDefaults(operation.DefaultsKey);
		}
		/// <summary>
		/// This method clears the default settings for the specified key, and permanently deletes the settings file.
		/// </summary>
		/// <param name="key">The key.</param>
		public static void ClearDefaults(string key)
		{
			try
			{
				//Clear hash entry
				if (DefaultTable.ContainsKey(key))
					DefaultTable.Remove(key);
				// Dropping the key from ChangedKeys stops a later SaveDefaults from recreating the
				// file this method deletes.
				if (ChangedKeys.Contains(key))
					ChangedKeys.Remove(key);

				//Clear file
				if (File.Exists(GetFilePath(key)))
					File.Delete(GetFilePath(key));
			}
			catch (Exception ex) { throw new Exception("Failed to clear defaults: " + ex.Message); }
		}

		/// <summary>
		/// This method clears all the stored defaults from the client's file system.
		/// </summary>
		public static void ClearAllDefaults()
		{
			try
			{
				DefaultTable.Clear();
				ChangedKeys.Clear();

				DirectoryInfo dirInfo = new DirectoryInfo(SettingsDirectory);
				// Keeps the file holding the on/off switch, so clearing all defaults does not also
				// reset remembering. The switch is also removed from the cache, so it reloads from
				// its file on the next lookup.
				foreach (FileInfo file in dirInfo.GetFiles())
					if (file.FullName != GetFilePath(DefaultsKey))
						file.Delete();
			}
			catch (Exception ex) { throw new Exception("Failed to clear all defaults: " + ex.Message); }
		}

		/// <summary>
		/// This method returns a boolean representing whether or not a default setting was found for the specified operation.
		/// </summary>
		/// <param name="operation">The operation.</param>
		public static bool HasDefaults(IDefaultable operation)
		{
			return HasDefaults(operation.DefaultsKey);
		}
		/// <summary>
		/// This method returns a boolean representing whether or not a default setting was found for the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		public static bool HasDefaults(string key)
		{
			try
			{
				// When remembering is off this reports no defaults, even if files exist.
				if (Enabled)
					if (DefaultTable.ContainsKey(key) || File.Exists(GetFilePath(key)))
						return true;
			}
			catch { }
			return false;
		}
		#endregion

		#region General Methods
		//Export settings
		private static void ExportSettings(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("OperationDefaultsSettings");
			// Calls the Enabled getter, which can trigger RetrieveSettings if the settings have
			// not been loaded yet.
			xmlWriter.WriteElementString("Enabled", Enabled.ToString());
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// This method creates a string representing this class's own settings.
		/// </summary>
		/// <returns>The resulting string containing the current XML settings.</returns>
		private static string ExportSettings()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(100);
			StringWriter swDefaultXml = new StringWriter(sb);
			XmlTextWriter writer = new XmlTextWriter(swDefaultXml);
			ExportSettings(writer);
			// Nothing is flushed or closed explicitly. The result relies on the writer having
			// pushed WriteEndElement's output into the StringBuilder.
			return sb.ToString();
		}

		//Import settings
		private static void ImportSettings(XmlNode node)
		{
			XmlNode enabled = node.SelectSingleNode("Enabled");
			if (enabled != null)
			{
				bool tempEnabled = false;
				// Leaves the current value unchanged when the text is not "True" or "False" in any
				// letter case.
				if(bool.TryParse(enabled.InnerText, out tempEnabled))
					m_bEnabled = tempEnabled;
			}
		}
		private static void ImportSettings(String sDefaultXml)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(sDefaultXml);
			ImportSettings(xmlDoc.DocumentElement);
		}
		#endregion
		#endregion

		#region Properties
		/// <summary>
		/// This property returns the unique ID to store the defaults for this class.
		/// </summary>
		private static string DefaultsKey
        {
            get { return "OperationDefaultsSettings"; }
        }
		#endregion
	}
	#endregion
}
