using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Xml;
using Brabefen.SharePoint;
using Brabefen.SharePoint.RPC;

namespace Brabefen.ViewPoint.Actions
{
	public partial class SPCopyList : ViewPointAction
	{
		private new enum ActionStatus { Success }

		private enum Retry { Allow, Deny }

		private enum OperationStatus { Running }

		private enum OperationMessageLevel { Info, Normal }

		/// <summary>
		/// The overloads below would otherwise hide the base's for calls with ints (0 converts to an enum).
		/// </summary>
		private new void FireActionStatus(int iProgress, int iMax, string sMessage)
		{
			base.FireActionStatus(iProgress, iMax, sMessage);
		}

		/// <summary>
		/// Retry.Deny marks a warning or failure: it goes out as (0, 1), as other status lines of that kind do.
		/// </summary>
		private void FireActionStatus(ActionStatus status, Retry retry, string sMessage)
		{
			FireActionStatus((int)status, (int)retry, sMessage);
		}

		/// <summary>
		/// Info goes out as (0, 0), Normal as (0, 1).
		/// </summary>
		private void FireActionStatus(OperationStatus status, OperationMessageLevel level, string sMessage)
		{
			FireActionStatus((int)status, (int)level, sMessage);
		}

		/// <summary>
		/// Keeps Items the operations of the batch.
		/// </summary>
		private void On_operations_ListChanged(object sender, ListChangedEventArgs e)
		{
			object[] items = new object[m_operations.Count];
			for (int i = 0; i < items.Length; i++)
				items[i] = m_operations[i];
			Items = items;
		}

		private string Plural(string sWord, int iCount)
		{
			return iCount == 1 ? sWord : sWord + "s";
		}

		/// <summary>
		/// Reads the audiences of the source and the target through the extensions service. Without the
		/// service, or when a server has no audiences, audience values are copied unchanged.
		/// </summary>
		private void InitializeAudienceMap()
		{
			SPSite source = m_currentOperation.SourceNode.Node.ParentSite;
			SPSite target = m_currentOperation.DestinationContainer.Node.ParentSite;
			m_audienceMapper = null;
			m_bAudMapSourceNodeIs2007 = source.SharePointVersion.StartsWith("12");
			m_bAudMapTargetNodeIs2007 = target.SharePointVersion.StartsWith("12");
			if (!source.SPExtensionsServiceRunning || !target.SPExtensionsServiceRunning)
				return;
			try
			{
				m_audienceMapper = new SPAudienceMapper(source, target, m_bAudMapTargetNodeIs2007);
			}
			catch (Exception ex)
			{
				FireActionStatus(0, 0, "Info: Audiences will not be mapped: " + ex.Message);
			}
		}

		/// <summary>
		/// The audience value with the source's audiences replaced by the target's of the same name.
		/// </summary>
		private string MapAudienceString(string sAudiences)
		{
			return m_audienceMapper == null ? sAudiences : m_audienceMapper.Map(sAudiences);
		}

		/// <summary>
		/// Links into the operation's source node are corrected to where that node is copied to.
		/// </summary>
		private void InitializeLinkCorrection()
		{
			string sTarget = GetTargetURLForLinkCorrection();
			m_urlCorrector = new SimpleURLCorrector(m_currentOperation.SourceNode.URL, sTarget);
			FireActionStatus(0, 0, "Links to " + m_currentOperation.SourceNode.URL + " will point to " + sTarget);
		}

		/// <summary>
		/// Where the operation's source node ends up on the target: the new site collection, the new
		/// sub-site, the list below the target web, or else the target container itself.
		/// </summary>
		private string GetTargetURLForLinkCorrection()
		{
			SPLocation source = m_currentOperation.SourceNode;
			SPLocation target = m_currentOperation.DestinationContainer;
			if (m_currentOperation is SPCopySiteCollectionOperation)
			{
				SPCreateSiteCollectionSettings settings = ((SPCopySiteCollectionOperation)m_currentOperation).SiteCollectionCreationSettings;
				return settings.WebApplication.URL + settings.Path + settings.URL;
			}
			if (m_currentOperation is SPCopySiteOperation && !(m_currentOperation is SPCopyNavigationOperation) && ((SPCopySiteOperation)m_currentOperation).CreateNewSubSite)
			{
				SPCopySiteOperation operation = (SPCopySiteOperation)m_currentOperation;
				return target.URL.TrimEnd('/') + "/" + (operation.RenameSite ? operation.RenameValues.NewSiteUrlName : source.URL.Substring(source.URL.TrimEnd('/').LastIndexOf('/') + 1).TrimEnd('/'));
			}
			if (source.List != null && target.List == null)
				return target.URL.TrimEnd('/') + source.URL.Substring(source.URL.IndexOf("/" + source.List, source.URL.IndexOf("//") + 2, StringComparison.OrdinalIgnoreCase));
			return target.URL;
		}

		/// <summary>
		/// A link into the source web points into the target web; otherwise a link into the operation's
		/// source points to where it is copied to; other links stay.
		/// </summary>
		private string CorrectUrl(string sUrl, SPWeb source, SPWeb target)
		{
			string sCorrected = new SimpleURLCorrector(source.Address, target.Address).Correct(sUrl);
			if (sCorrected == sUrl && m_urlCorrector != null)
				sCorrected = m_urlCorrector.Correct(sUrl);
			return sCorrected;
		}

		private string UpdateURL(string sUrl, string sSourceUrl, string sTargetUrl)
		{
			return new SimpleURLCorrector(sSourceUrl, sTargetUrl).Correct(sUrl);
		}

		/// <summary>
		/// Corrects the links (values "url" or "url, description") of an item's XML (its Field values) and of
		/// its meta string (its SW| values) from the source site collection to the target's.
		/// </summary>
		private void UpdateLinks(SPList sourceList, SPList targetList, ref string sXml, ref string sMetaInfo)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(sXml);
			foreach (XmlNode field in doc.DocumentElement.SelectNodes("Field"))
				field.InnerText = CorrectLink(field.InnerText, sourceList, targetList);
			sXml = doc.DocumentElement.OuterXml;

			string[] parts = sMetaInfo.Split(';');
			for (int i = 0; i < parts.Length; i++)
			{
				if (!parts[i].StartsWith("SW|"))
					continue;
				string sValue = HttpUtility.UrlDecode(parts[i].Substring(3));
				string sCorrected = CorrectLink(sValue, sourceList, targetList);
				if (sCorrected != sValue)
					parts[i] = "SW|" + HttpUtility.UrlEncode(sCorrected);
			}
			sMetaInfo = String.Join(";", parts);
		}

		private string CorrectLink(string sValue, SPList sourceList, SPList targetList)
		{
			int iComma = sValue.IndexOf(", ");
			string sUrl = iComma < 0 ? sValue : sValue.Substring(0, iComma);
			return CorrectUrl(sUrl, sourceList.ParentSite, targetList.ParentSite) + (iComma < 0 ? "" : sValue.Substring(iComma));
		}

		/// <summary>
		/// Logs the visible source columns that the target lacks or holds with another type.
		/// </summary>
		private int CompareListColumns(SPList sourceList, SPList targetList)
		{
			int iDifferences = 0;
			FireActionStatus(0, 0, "Comparing the columns of " + sourceList.Name + " with " + targetList.Address);
			foreach (SPPropertyDescriptor sourceField in sourceList.Fields)
			{
				if (sourceField.SPField.Hidden)
					continue;
				SPPropertyDescriptor targetField = (SPPropertyDescriptor)targetList.Fields[sourceField.Name];
				if (targetField == null)
					FireActionStatus(0, 0, "Column difference: " + sourceField.DisplayName + " (" + sourceField.Name + ") does not exist on the target");
				else if (targetField.SPType != sourceField.SPType)
					FireActionStatus(0, 0, "Column difference: " + sourceField.DisplayName + " is " + sourceField.SPType + " on the source but " + targetField.SPType + " on the target");
				else
					continue;
				iDifferences++;
			}
			return iDifferences;
		}

		/// <summary>
		/// Gives a pages library item the values of a source version: every writable field the version
		/// has except the page layout, users mapped to the target site.
		/// </summary>
		private void SetPagesLibraryItemValues(SPList sourceList, SPList targetList, ref SPListItem item, XmlNode versionNode)
		{
			foreach (SPPropertyDescriptor field in targetList.Fields)
			{
				XmlAttribute versionValue = versionNode.Attributes[field.Name];
				if (versionValue == null || field.IsReadOnly || field.Name == "PublishingPageLayout")
					continue;
				string sValue = versionValue.Value;
				if (field.SPField.IsUserField)
				{
					string sFailedUser = null;
					sValue = RPCUtil.MapUser(sValue, sourceList.ParentSite, targetList.ParentSite, ref sFailedUser);
					if (sFailedUser != null)
					{
						FireActionStatus(0, 0, "Info: " + sFailedUser);
						continue;
					}
				}
				item.Properties[field.Name].SetValue(sValue, true);
			}
		}

		private partial class DiscussionItem
		{
			private ArrayList m_children = new ArrayList();
			private SPListItem m_sourceItem;
			private SPListItem m_destItem;
			private DiscussionItem m_parent;
			private DateTime m_lastDate = DateTime.MinValue;

			public DiscussionItem(SPListItem sourceItem, DiscussionItem parent)
			{
				m_sourceItem = sourceItem;
				m_parent = parent;
			}

			public DiscussionItem Parent
			{
				get { return m_parent; }
			}

			/// <summary>
			/// A new Ordering part (yyyyMMddHHmmss), later than every one given before.
			/// </summary>
			public string UniqueDate
			{
				get
				{
					DateTime now = DateTime.Now;
					m_lastDate = now > m_lastDate.AddSeconds(1) ? now : m_lastDate.AddSeconds(1);
					return m_lastDate.ToString("yyyyMMddHHmmss");
				}
			}

			/// <summary>
			/// Files an item under the item whose source Ordering begins its own (the post it replies to),
			/// or here when there is none; the new node.
			/// </summary>
			public DiscussionItem AddChild(SPListItem sourceItem)
			{
				string sOrdering = Convert.ToString(sourceItem["Ordering"]);
				foreach (DiscussionItem child in m_children)
				{
					if (sOrdering.StartsWith(Convert.ToString(child.m_sourceItem["Ordering"])))
						return child.AddChild(sourceItem);
				}
				DiscussionItem item = new DiscussionItem(sourceItem, this);
				m_children.Add(item);
				return item;
			}
		}
	}
}
