using System.Xml;

namespace Brabefen.Data
{
	/// <summary>
	/// Echos the ISerializable interface but includes DefaultsKey property
	/// </summary>
	public interface IDefaultable
	{
		/// <summary>
		/// This function MUST be overridden.  It must return a string of XML that represents 
		/// the settings in this instance.
		/// </summary>
		string ExportSettings();

		/// <summary>
		/// This function must be overridden.  It must accept an XmlWriter object and write XML 
		/// to the object that represents the settings in this instance.
		/// </summary>
		/// <param name="writer"></param>
		void ExportSettings( XmlWriter writer );

		/// <summary>
		/// This function must be overridden.  It must accept an XML string and import the settings 
		/// within the XML into this settings instance.
		/// </summary>
		/// <param name="sDefaultXml"></param>
		void ImportSettings( string sDefaultXml );

		/// <summary>
		/// This function must be overridden.  It must accept an XmlReader object and read XML from a given 
		/// node and import the settings within the XML into this settings instance.
		/// </summary>
		/// <param name="node">The Xml node to import the settings from.</param>
		void ImportSettings( XmlNode node );

		/// <summary>
		///  This key is attached to the xml node we are writing settings to / reading settings from.  It will commonly 
		///  already be within the "Settings/Defaults" section and will have the XPATH "//SettingsKey"... 
		///  modify according to the type of settings being written
		/// </summary>
		string DefaultsKey { get; }
	}
}
