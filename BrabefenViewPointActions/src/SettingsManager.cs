using System;
using System.IO;
using System.Text;
using System.Xml;
namespace Brabefen.ViewPoint.Actions
{
  /// <summary>
  /// Base of a settings class kept as one XML file, SettingsFileName in ApplicationData.Path. Until
  /// that file exists, OldSettingsFileName in the program's folder is read instead.
  /// </summary>
  public abstract class SettingsManager
  {
    public abstract string SettingsFileName { get; }

    public abstract string OldSettingsFileName { get; }

    public abstract void ToXml(XmlTextWriter writer);

    public abstract void FromXml(XmlDocument xmlDoc);

    /// <summary>
    /// A missing or unreadable file leaves the current values, so the defaults stay.
    /// </summary>
    protected void Load()
    {
      string sPath = ApplicationData.Path + this.SettingsFileName;
      if (!File.Exists(sPath))
        sPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.OldSettingsFileName);
      try
      {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(sPath);
        this.FromXml(xmlDoc);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Rewrites the whole file; errors reach the caller.
    /// </summary>
    public void Save()
    {
      XmlTextWriter writer = new XmlTextWriter(ApplicationData.Path + this.SettingsFileName, Encoding.UTF8);
      try
      {
        writer.Formatting = Formatting.Indented;
        this.ToXml(writer);
      }
      finally
      {
        writer.Close();
      }
    }
  }
}
