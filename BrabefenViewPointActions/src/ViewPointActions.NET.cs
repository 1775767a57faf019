/*
 * Keeps the layout of the main window and its panes, such as sizes and which panes are shown, in
 * one shared DialogSettings object with DialogSettings.xml as its file name. The instance is
 * created on first access to Instance, and its constructor calls Load, so whatever Load sets
 * replaces the values from the field initializers, which act as defaults. ToXml writes every value
 * as an attribute on a child element of a DialogSettings root. FromXml reads the same elements and
 * attributes back and leaves any value whose element or attribute is absent unchanged.
 */
using Brabefen.Data;
using Brabefen.Explorer;
using System.Xml;
namespace Brabefen.ViewPoint.Actions
{
  internal class DialogSettings : SettingsManager
  {
    /// <summary>
    /// Returned as both the current and the old settings file name.
    /// </summary>
    private string m_sSettingsFileName = "DialogSettings.xml";
    /// <summary>
    /// Initial values stand until Load or a setter replaces them; the show flags start false.
    /// </summary>
    private int m_iPrimaryExplorerWidth = 375;
    private bool m_bSecondExplorerShow;
    private int m_iBatchCopyViewHeight = 140;
    private bool m_bBatchCopyViewShow;
    private int m_iMainDialogHeight = 640;
    private int m_iMainDialogWidth = 800;
    private bool m_bMainDialogMaximized;
    private bool m_bSiteUrlsShow;
    private bool m_bListInternalNamesShow;
    private static DialogSettings s_instance;

    /// <summary>
    /// Being protected, it cannot be called from outside the class or its subclasses, so other code
    /// reaches the object through Instance.
    /// </summary>
    protected DialogSettings()
    {
      this.Load();
    }

    public static DialogSettings Instance
    {
      get
      {
        // The check and the creation happen under one lock, so callers arriving together on first
        // use get the same single instance.
        lock (typeof (DialogSettings))
        {
          if (DialogSettings.s_instance == null)
            DialogSettings.s_instance = new DialogSettings();
        }
        return DialogSettings.s_instance;
      }
    }

    public bool SecondExplorerShow
    {
      get
      {
        return this.m_bSecondExplorerShow;
      }
      set
      {
        this.m_bSecondExplorerShow = value;
      }
    }

    public bool BatchCopyViewShow
    {
      get
      {
        return this.m_bBatchCopyViewShow;
      }
      set
      {
        this.m_bBatchCopyViewShow = value;
      }
    }

    public bool SiteUrlsShow
    {
      get
      {
        return this.m_bSiteUrlsShow;
      }
      set
      {
        this.m_bSiteUrlsShow = value;
      }
    }

    public bool ListInternalNamesShow
    {
      get
      {
        return this.m_bListInternalNamesShow;
      }
      set
      {
        this.m_bListInternalNamesShow = value;
      }
    }

    public int PrimaryExplorerWidth
    {
      get
      {
        return this.m_iPrimaryExplorerWidth;
      }
      set
      {
        this.m_iPrimaryExplorerWidth = value;
      }
    }

    public int BatchCopyViewHeight
    {
      get
      {
        return this.m_iBatchCopyViewHeight;
      }
      set
      {
        this.m_iBatchCopyViewHeight = value;
      }
    }

    public int MainDialogHeight
    {
      get
      {
        return this.m_iMainDialogHeight;
      }
      set
      {
        this.m_iMainDialogHeight = value;
      }
    }

    public int MainDialogWidth
    {
      get
      {
        return this.m_iMainDialogWidth;
      }
      set
      {
        this.m_iMainDialogWidth = value;
      }
    }

    public bool MainDialogMaximized
    {
      get
      {
        return this.m_bMainDialogMaximized;
      }
      set
      {
        this.m_bMainDialogMaximized = value;
      }
    }

    public override string OldSettingsFileName
    {
      get
      {
        return this.m_sSettingsFileName;
      }
    }

    public override string SettingsFileName
    {
      get
      {
        return this.m_sSettingsFileName;
      }
    }

    public override void ToXml(XmlTextWriter writer)
    {
      // Passing true writes standalone="yes" in the XML declaration.
      writer.WriteStartDocument(true);
      writer.WriteStartElement("DialogSettings");
      writer.WriteStartElement("MainDialog");
      // XmlConvert writes invariant text, e.g. a height of 640 becomes "640" and a false flag
      // becomes "false", which int.Parse and bool.Parse in FromXml read back.
      writer.WriteAttributeString("height", XmlConvert.ToString(this.m_iMainDialogHeight));
      writer.WriteAttributeString("width", XmlConvert.ToString(this.m_iMainDialogWidth));
      writer.WriteAttributeString("maximized", XmlConvert.ToString(this.m_bMainDialogMaximized));
      writer.WriteEndElement();
      writer.WriteStartElement("SecondExplorer");
      writer.WriteAttributeString("show", XmlConvert.ToString(this.m_bSecondExplorerShow));
      writer.WriteEndElement();
      writer.WriteStartElement("PrimaryExplorer");
      writer.WriteAttributeString("width", XmlConvert.ToString(this.m_iPrimaryExplorerWidth));
      writer.WriteEndElement();
      writer.WriteStartElement("BatchCopyView");
      writer.WriteAttributeString("show", XmlConvert.ToString(this.m_bBatchCopyViewShow));
      writer.WriteAttributeString("height", XmlConvert.ToString(this.m_iBatchCopyViewHeight));
      writer.WriteEndElement();
      // Element names here, including SiteUrlsShow and ShowListInternalNames, must stay the same
      // as the ones FromXml queries.
      writer.WriteStartElement("SiteUrlsShow");
      writer.WriteAttributeString("show", XmlConvert.ToString(this.m_bSiteUrlsShow));
      writer.WriteEndElement();
      writer.WriteStartElement("ShowListInternalNames");
      writer.WriteAttributeString("show", XmlConvert.ToString(this.m_bListInternalNamesShow));
      writer.WriteEndElement();
      writer.WriteEndElement();
    }

    public override void FromXml(XmlDocument xmlDoc)
    {
      XmlNode dialogSettings = xmlDoc.SelectSingleNode("//DialogSettings");
      // A file without a DialogSettings element leaves every value at its current setting.
      if (dialogSettings == null)
        return;
      // A path starting with "//" searches from the document root, not below dialogSettings.
      // The first MainDialog anywhere in the file is used.
      XmlNode mainDialog = dialogSettings.SelectSingleNode("//MainDialog");
      if (mainDialog != null)
      {
        // Each attribute is optional; int.Parse and bool.Parse throw on malformed text such as
        // height="big", and that exception leaves FromXml with the earlier values already applied.
        if (mainDialog.Attributes["height"] != null)
          this.m_iMainDialogHeight = int.Parse(mainDialog.Attributes["height"].Value);
        if (mainDialog.Attributes["width"] != null)
          this.m_iMainDialogWidth = int.Parse(mainDialog.Attributes["width"].Value);
        if (mainDialog.Attributes["maximized"] != null)
          this.m_bMainDialogMaximized = bool.Parse(mainDialog.Attributes["maximized"].Value);
      }
      XmlNode secondExplorer = dialogSettings.SelectSingleNode("//SecondExplorer");
      if (secondExplorer != null && secondExplorer.Attributes["show"] != null)
        this.m_bSecondExplorerShow = bool.Parse(secondExplorer.Attributes["show"].Value);
      XmlNode primaryExplorer = dialogSettings.SelectSingleNode("//PrimaryExplorer");
      if (primaryExplorer != null && primaryExplorer.Attributes["width"] != null)
        this.m_iPrimaryExplorerWidth = int.Parse(primaryExplorer.Attributes["width"].Value);
      XmlNode batchCopyView = dialogSettings.SelectSingleNode("//BatchCopyView");
      // For example <BatchCopyView show="true"/> sets the flag but keeps the current height, 140
      // unless already changed.
      if (batchCopyView != null)
      {
        if (batchCopyView.Attributes["show"] != null)
          this.m_bBatchCopyViewShow = bool.Parse(batchCopyView.Attributes["show"].Value);
        if (batchCopyView.Attributes["height"] != null)
          this.m_iBatchCopyViewHeight = int.Parse(batchCopyView.Attributes["height"].Value);
      }
      XmlNode siteUrls = dialogSettings.SelectSingleNode("//SiteUrlsShow");
      if (siteUrls != null && siteUrls.Attributes["show"] != null)
        this.m_bSiteUrlsShow = bool.Parse(siteUrls.Attributes["show"].Value);
      XmlNode listInternalNames = dialogSettings.SelectSingleNode("//ShowListInternalNames");
      // The last setting uses an early return instead of a nested if; a missing element or
      // attribute keeps the current flag.
      if (listInternalNames == null || listInternalNames.Attributes["show"] == null)
        return;
      this.m_bListInternalNamesShow = bool.Parse(listInternalNames.Attributes["show"].Value);
    }
  }
}
