/*
 * Stores one choice for a SharePoint audience copy, namely how audiences already at the
 * destination are treated, on top of the list copy it inherits. Configure lets the user pick the
 * value in a dialog and records it as the default for this operation kind under the key
 * CopyAudiences. The value travels as the text of a PreserveExistingAudiences element.
 * ExportSettings writes only that element, ToXml also writes the base list data, and both readers
 * parse it back through GetAudiencePreservationType.
 */
using Brabefen.Data;
using Brabefen.Explorer;
using Brabefen.Licensing;
using System.Windows.Forms;
using System.Xml;
namespace Brabefen.ViewPoint.Actions
{
  internal class SPCopyAudiencesOperation : SPCopyListOperation
  {
    /// <summary>
    /// Used until a dialog or an imported setting replaces it.
    /// </summary>
    private AudiencePreservationType m_audiencePreservation = AudiencePreservationType.UpdateExisting;

    public AudiencePreservationType AudiencePreservation
    {
      get
      {
        return this.m_audiencePreservation;
      }
      set
      {
        this.m_audiencePreservation = value;
      }
    }

    public override bool Configure()
    {
      this.ShowNag();
      SPCopyAudiencesDialog audiencesDialog = new SPCopyAudiencesDialog();
      audiencesDialog.AudiencePreservation = this.AudiencePreservation;
      // The dialog starts from the current value; on cancel nothing changes and false is returned.
      if (audiencesDialog.ShowDialog() == DialogResult.OK)
      {
        this.AudiencePreservation = audiencesDialog.AudiencePreservation;
        this.m_bConfigured = true;
        // A failure to store the defaults is ignored, so the operation still counts as configured.
        try
        {
          OperationDefaults.SetDefaults((IDefaultable) this);
        }
        catch
        {
        }
        return true;
      }
      return false;
    }

    public override void ExportSettings(XmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement("CopyOperation");
      xmlWriter.WriteAttributeString("Type", "CopyAudiences");
      xmlWriter.WriteElementString("PreserveExistingAudiences", this.AudiencePreservation.ToString());
      xmlWriter.WriteEndElement();
    }

    public override void ImportSettings(XmlNode node)
    {
      XmlNode preserveNode = node.SelectSingleNode("./PreserveExistingAudiences");
      // A missing element leaves the current value as it is.
      if (preserveNode == null)
        return;
      this.AudiencePreservation = SPCopyAudiencesOperation.GetAudiencePreservationType(preserveNode.InnerText);
    }

    public override string DefaultsKey
    {
      get
      {
        return "CopyAudiences";
      }
    }

    public override void ToXml(XmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement("CopyOperation");
      xmlWriter.WriteAttributeString("Type", "CopyAudiences");
      this.ToXmlList(xmlWriter);
      xmlWriter.WriteElementString("PreserveExistingAudiences", this.AudiencePreservation.ToString());
      xmlWriter.WriteEndElement();
    }

    public override void FromXml(XmlNode node)
    {
      XmlNode preserveNode = node.SelectSingleNode("./PreserveExistingAudiences");
      if (preserveNode != null)
        this.AudiencePreservation = SPCopyAudiencesOperation.GetAudiencePreservationType(preserveNode.InnerText);
      // The preservation value is read first, then the base class reads its own list data from the
      // same node.
      base.FromXml(node);
    }

    private static AudiencePreservationType GetAudiencePreservationType(string val)
    {
      // Matching is exact and case-sensitive against the member names that ToString writes, so
      // "UpdateExisting" maps back to UpdateExisting while "updateexisting" throws.
      if (val == AudiencePreservationType.PreserveExisting.ToString())
        return AudiencePreservationType.PreserveExisting;
      if (val == AudiencePreservationType.UpdateExisting.ToString())
        return AudiencePreservationType.UpdateExisting;
      if (val == AudiencePreservationType.OverwriteExisting.ToString())
        return AudiencePreservationType.OverwriteExisting;
      throw new System.Exception("\"" + val + "\" is not a valid audience preservation type");
    }
  }
}
