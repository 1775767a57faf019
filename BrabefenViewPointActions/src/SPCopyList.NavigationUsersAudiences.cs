/*
 * Copies navigation, users and audiences from a source SharePoint web or server to a target as
 * steps of one copy action. Each method reads its settings from the current operation, cast to its
 * own operation type. An item that goes through raises m_iSuccesses. One that fails is reported
 * through FireActionStatus and raises m_iFailures or m_iWarnings, and the loop goes on with the
 * next item. Every loop checks Aborting before each item and returns at once when it is set.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Brabefen.SharePoint;
using Brabefen.SharePoint.BrabefenWebServiceWraps;
using Brabefen.SharePoint.RPC;
using Brabefen.SharePoint.Service;
namespace Brabefen.ViewPoint.Actions{
	public partial class SPCopyList : ViewPointAction
	{
		/// <summary>
		/// Copies the navigation the operation selects: the top navigation bar (its inheritance and
		/// the items the target lacks, list URLs changed by the list name mappings), the quick launch
		/// (shown or not, and the current navigation settings), and with CopySubSiteNavigation the
		/// same for every sub-site that has a match by URL name on the target.
		/// </summary>
		private void CopyNavigation(SPWeb sourceWeb, SPWeb targetWeb)
		{
			// The cast needs the current operation to be a SPCopyNavigationOperation; any other
			// type throws before anything is copied.
			SPCopyNavigationOperation operation = (SPCopyNavigationOperation)this.m_currentOperation;
			// Navigation inheritance and the quick launch are only changed when both servers run
			// the extensions service, but top bar items are copied either way.
			bool bServices = sourceWeb.ParentSite.SPExtensionsServiceRunning && targetWeb.ParentSite.SPExtensionsServiceRunning;
			if (operation.CopyTopNavBar)
			{
				try
				{
					if (bServices && sourceWeb.InheritsNavigation != targetWeb.InheritsNavigation)
					{
						base.FireActionStatus(0, 0, "Setting Navigation Inheritance to " + sourceWeb.InheritsNavigation.ToString());
						targetWeb.InheritsNavigation = sourceWeb.InheritsNavigation;
					}
				}
				catch (Exception ex)
				{
					base.FireActionStatus(0, 0, "Error: Failed to copy the navigation inheritance: " + ex.Message);
					this.m_iFailures++;
				}
				// Starts as the URLs already on the target's top bar, and each URL added below
				// joins it. A source item whose mapped URL is here is skipped, so two source items
				// with the same URL add only one node.
				List<string> existingUrls = new List<string>();
				foreach (SPWebStructureNode targetNode in targetWeb.Navigation.TopNavigationBarNode.ChildNodes)
				{
					existingUrls.Add(targetNode.Url);
				}
				foreach (SPWebStructureNode sourceNode in sourceWeb.Navigation.TopNavigationBarNode.ChildNodes)
				{
					if (base.Aborting())
						return;
					try
					{
						// A link into a mapped list is pointed at the target list, web-relative
						// ("Lists/A/…") or server-relative ("/site/Lists/A/…") as it was given.
						string url = sourceNode.Url;
						// Each key is a source list name and each value a target list name. An
						// empty value, or a list missing on either side, leaves the URL unchanged.
						// Mappings apply in turn, so a later mapping sees the URL an earlier one
						// produced.
						foreach (KeyValuePair<string, string> mapping in operation.ListNameMappings)
						{
							SPList sourceList = sourceWeb.Lists[mapping.Key];
							SPList targetList = mapping.Value.Length > 0 ? targetWeb.Lists[mapping.Value] : null;
							if (sourceList == null || targetList == null)
								continue;
							// The prefix takes the same form as the URL: a URL with a leading "/"
							// is compared with the "/"-prefixed site-relative address, any other
							// URL with the relative address.
							string from = url.StartsWith("/") ? "/" + sourceList.SiteRelativeAddress : sourceList.RelativeAddress;
							// Appending "/" to both sides makes a match end on a path segment.
							// With the prefix "Lists/A", both "Lists/A" and "Lists/A/x" match and
							// keep their rest after the prefix, while "Lists/AB" does not match.
							// The comparison ignores case.
							if ((url + "/").StartsWith(from + "/", StringComparison.OrdinalIgnoreCase))
								url = (url.StartsWith("/") ? "/" + targetList.SiteRelativeAddress : targetList.RelativeAddress) + url.Substring(from.Length);
						}
						if (existingUrls.Contains(url))
						{
							base.FireActionStatus(0, 0, "Skipping Navigation Item '" + sourceNode.Name + "': the target already has it");
							continue;
						}
						base.FireActionStatus(0, 0, "Copying Navigation Item: " + sourceNode.Name);
						// The new node keeps the source item's name, type, child nodes and meta
						// info, with the mapped URL in place of the source URL.
						SPWebStructureNode node = new SPWebStructureNode(sourceNode.Name, url, sourceNode.Type, sourceNode.ChildNodes.ToArray(), sourceNode.MetaInfo.ToHashTable());
						string audience = node.MetaInfo["Audience"];
						if (audience != null)
						{
							// Only the part after the first "|" is mapped and written back behind
							// "SW|". When the value has no "|", IndexOf gives -1, so the whole
							// value is mapped.
							node.MetaInfo["Audience"] = "SW|" + this.MapAudienceString(audience.Substring(audience.IndexOf("|") + 1));
						}
						targetWeb.Navigation.TopNavigationBarNode.ChildNodes.Add(node);
						// Commit runs inside this item's try, so a failing commit counts as this
						// item's failure and the next item is still tried.
						targetWeb.Navigation.Commit();
						existingUrls.Add(url);
						this.m_iSuccesses++;
					}
					catch (Exception ex)
					{
						base.FireActionStatus(0, 0, "Error: Failed to copy Navigation Item '" + sourceNode.Name + "': " + ex.Message);
						this.m_iFailures++;
					}
				}
			}
			if (operation.CopyQuickLaunch)
			{
				try
				{
					// Without the service on both sides, the quick launch counts as one failure
					// rather than being skipped.
					if (!bServices)
						throw new Exception("The Brabefen SharePoint Extensions service is needed on the source and the target server");
					base.FireActionStatus(0, 0, "Setting Quick Launch Enabled to " + sourceWeb.QuickLaunchEnabled.ToString());
					targetWeb.QuickLaunchEnabled = sourceWeb.QuickLaunchEnabled;
					base.FireActionStatus(0, 0, "Copying Current Navigation Settings");
					RPCUtil.CopyCurrentNavigation(sourceWeb, targetWeb);
					this.m_iSuccesses++;
				}
				catch (Exception ex)
				{
					base.FireActionStatus(0, 0, "Error: Failed to copy the Quick Launch: " + ex.Message);
					this.m_iFailures++;
				}
			}
			// Counted for this web. The recursive call below reaches this line again, so each
			// matched sub-site is counted here as well.
			this.m_iSitesCopied++;
			if (operation.CopySubSiteNavigation)
			{
				foreach (SPWeb sourceSubWeb in sourceWeb.SubWebs)
				{
					if (base.Aborting())
						return;
					SPWeb targetSubWeb = targetWeb.GetSubWebByName(sourceSubWeb.URLName, sourceSubWeb.Name, null, false, null);
					if (targetSubWeb == null)
					{
						base.FireActionStatus(0, 0, "Skipping subsite " + sourceSubWeb.URLName + ": Could not find matching subsite");
						continue;
					}
					base.FireActionStatus(0, 0, "Copying navigation of " + sourceSubWeb.Address + " to " + targetSubWeb.Address);
					// The sub-site's own sub-sites are handled the same way with the same
					// operation. An abort inside returns only from that call, and this loop checks
					// Aborting again before its next sub-site.
					this.CopyNavigation(sourceSubWeb, targetSubWeb);
					// Counted once the recursive call returns, even when items inside it failed;
					// those failures show in m_iFailures.
					this.m_iSubSitesSuccessful++;
				}
			}
		}

		/// <summary>
		/// Adds the operation's users to the target web: through the extensions service of both
		/// servers with all their user information (directly into the database when that is allowed
		/// and the plain add fails), else only with name and e-mail. A user the target already has is
		/// skipped unless OverwriteExisting. Each user then gets the roles it has on the source web and
		/// joins the target's groups of the names of its source groups.
		/// </summary>
		private void CopyUsers(SPWeb sourceWeb, SPWeb targetWeb)
		{
			SPCopyUsersOperation operation = (SPCopyUsersOperation)this.m_currentOperation;
			IMLSharePointService targetService = MLSharePointServiceProxy.GetService(targetWeb.SiteContext.Machine);
			// Null when the source runs no extensions service. That choice sends every user down
			// the name-and-e-mail branch below.
			IMLSharePointService sourceService = sourceWeb.ParentSite.SPExtensionsServiceRunning ? MLSharePointServiceProxy.GetService(sourceWeb.SiteContext.Machine) : null;
			SPPartyMappingCollection roles = new SPPartyMappingCollection(sourceWeb, targetWeb);
			// The role mappings are built once from the source, then looked up per login inside
			// the loop.
			roles.BuildMappingFromSource();
			int num = 0;
			foreach (string login in operation.UserLoginNames)
			{
				if (base.Aborting())
					return;
				num++;
				// For the third of ten logins the status reads "Copying user: 3/10 - " followed by
				// the login.
				base.FireActionStatus(0, 1, "Copying user: " + num + "/" + operation.UserLoginNames.Count + " - " + login);
				try
				{
					SPUser sourceUser = sourceWeb.Users[login];
					if (sourceUser == null)
						throw new Exception("The user does not exist on the source site");
					// With OverwriteExisting, a user the target already has is added again and
					// then gets its roles and groups as well.
					if (!operation.OverwriteExisting && targetWeb.Users[login] != null)
					{
						base.FireActionStatus(0, 0, "Skipping user " + login + ": the user already exists on the target");
						continue;
					}
					if (sourceService != null)
					{
						XmlDocument userXml = new XmlDocument();
						userXml.LoadXml(sourceService.SqlGetUser(sourceWeb.Address, sourceWeb.ID, login));
						// The root element carries AllowSql as CanUseSql, so the target service
						// receives the choice together with the user's data.
						userXml.DocumentElement.SetAttribute("CanUseSql", operation.AllowSql.ToString());
						bool bUsedSql, bFailedInDangerZone;
						string sWarnings, sErrors;
						targetService.SqlAddUser(targetWeb.Address, targetWeb.ID, userXml.OuterXml, targetWeb.SiteContext.UserName, out bUsedSql, out bFailedInDangerZone, out sWarnings, out sErrors);
						// Any error text fails the whole user, and its roles and groups are not
						// copied. When bFailedInDangerZone is set, the message warns that the user
						// may be left half written.
						if (sErrors != null)
							throw new Exception(bFailedInDangerZone ? sErrors + " (the user may be left half written in the SharePoint database)" : sErrors);
						if (bUsedSql)
							base.FireActionStatus(0, 0, "User was written directly to the SharePoint database");
						if (sWarnings != null)
						{
							base.FireActionStatus(0, 0, "Warning: " + sWarnings);
							this.m_iWarnings++;
						}
					}
					else
					{
						targetService.AddUser(targetWeb.Address, targetWeb.ID, login, sourceUser.Name, sourceUser.Email, "");
					}
					// A role mapped to DoNotMigrate, or one whose add throws, is only a warning
					// and doesn't fail the user.
					foreach (SPRoleMapping roleMapping in roles[login])
					{
						try
						{
							if (roleMapping.Target.Name.Equals(SPPartyMappingCollection.DoNotMigrate))
								throw new Exception("the target has no such role");
							roleMapping.Target.AddParty(sourceUser);
							base.FireActionStatus(0, 0, "Gave the role " + roleMapping.Target.Name);
						}
						catch (Exception ex)
						{
							base.FireActionStatus(0, 0, "Warning: Could not give the role " + roleMapping.Source.Name + ": " + ex.Message);
							this.m_iWarnings++;
						}
					}
					foreach (SPGroup group in sourceUser.Groups)
					{
						try
						{
							// The source group is matched to a target group; a null match is
							// reported as a warning for that group alone.
							SPGroup targetGroup = targetWeb.Groups.MapGroup(group);
							if (targetGroup == null)
								throw new Exception("the target has no such group");
							new UserGroupService(targetWeb.SiteContext).AddUserToGroup(targetGroup.Name, sourceUser.Name, login, sourceUser.Email, "");
							base.FireActionStatus(0, 0, "Added to the group " + targetGroup.Name);
						}
						catch (Exception ex)
						{
							base.FireActionStatus(0, 0, "Warning: Could not add the user to the group " + group.Name + ": " + ex.Message);
							this.m_iWarnings++;
						}
					}
					// The user counts as a success even after role or group warnings.
					this.m_iSuccesses++;
				}
				catch (Exception ex)
				{
					base.FireActionStatus(0, 0, "Error: Failed to copy user " + login + ": " + ex.Message);
					this.m_iFailures++;
				}
			}
			// Runs only when the loop ends normally, since an abort returns from the method first.
			targetWeb.ResetUsers();
		}

		/// <summary>
		/// Copies the source server's audiences with their rules through the extensions service.
		/// PreserveExisting leaves a target audience of the same name as it is, UpdateExisting
		/// rewrites it, and OverwriteExisting first deletes every audience of the target.
		/// </summary>
		private void CopyAudiences(SPServer sourceServer, SPServer targetServer)
		{
			SPCopyAudiencesOperation operation = (SPCopyAudiencesOperation)this.m_currentOperation;
			// A server without the service throws out of the method before anything is read or
			// deleted.
			if (!sourceServer.SPExtensionsServiceRunning)
				throw new Exception("Extensions Service is not detected on source server");
			if (!targetServer.SPExtensionsServiceRunning)
				throw new Exception("Extensions Service is not detected on target server");
			IMLSharePointService sourceService = MLSharePointServiceProxy.GetService(sourceServer.SiteContext.Machine);
			IMLSharePointService targetService = MLSharePointServiceProxy.GetService(targetServer.SiteContext.Machine);
			string error;
			XmlDocument sourceAudiences = new XmlDocument();
			string xml = sourceService.GetAudienceCollection(sourceServer.Address, sourceServer.ID, out error);
			// Both collections are read before any change, so a failed read of either leaves the
			// target untouched.
			if (error != null)
				throw new Exception("Could not read the source audiences: " + error);
			sourceAudiences.LoadXml(xml);
			XmlDocument targetAudiences = new XmlDocument();
			xml = targetService.GetAudienceCollection(targetServer.Address, targetServer.ID, out error);
			if (error != null)
				throw new Exception("Could not read the target audiences: " + error);
			targetAudiences.LoadXml(xml);
			// These names are taken before any deletion. OverwriteExisting deletes them, and
			// PreserveExisting checks against them.
			List<string> existing = new List<string>();
			foreach (XmlElement audience in targetAudiences.DocumentElement.SelectNodes("Audience"))
			{
				existing.Add(audience.GetAttribute("Name"));
			}
			if (operation.AudiencePreservation == AudiencePreservationType.OverwriteExisting)
			{
				foreach (string name in existing)
				{
					if (base.Aborting())
						return;
					base.FireActionStatus(0, 0, "Deleting audience: " + name);
					// A failed delete is counted as a failure, but the remaining deletes and the
					// copy still run.
					targetService.DeleteAudience(targetServer.Address, targetServer.ID, name, out error);
					if (error != null)
					{
						base.FireActionStatus(0, 0, "Error: Failed to delete audience " + name + ": " + error);
						this.m_iFailures++;
					}
				}
			}
			foreach (XmlElement audience in sourceAudiences.DocumentElement.SelectNodes("Audience"))
			{
				if (base.Aborting())
					return;
				string name = audience.GetAttribute("Name");
				// Only PreserveExisting skips an existing name. UpdateExisting and
				// OverwriteExisting send every source audience.
				if (operation.AudiencePreservation == AudiencePreservationType.PreserveExisting && existing.Contains(name))
				{
					base.FireActionStatus(0, 0, "Skipping audience " + name + ": it already exists on the target");
					continue;
				}
				base.FireActionStatus(0, 1, "Copying audience: " + name);
				// Each source Audience element is sent whole as its OuterXml, its rules included.
				targetService.UpdateAudience(targetServer.Address, targetServer.ID, audience.OuterXml, true, out error);
				if (error != null)
				{
					base.FireActionStatus(0, 0, "Error: Failed to copy audience " + name + ": " + error);
					this.m_iFailures++;
				}
				else
				{
					this.m_iSuccesses++;
				}
			}
		}
	}
}
