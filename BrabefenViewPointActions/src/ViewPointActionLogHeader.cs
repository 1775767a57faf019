/*
 * Writes diagnostic lines to an action log. The first line gives the client OS, assembly version
 * and license type. Then, for the source and target nodes when present, a line gives each one's
 * SharePoint version and its extensions service version, or "Not Detected".
 */
using System;
using System.Reflection;
using Brabefen.Licensing;
using Brabefen.Logging;
using Brabefen.Permissions;
using Brabefen.SharePoint;
using Brabefen.SharePoint.Adapters;
using Brabefen.UI.WinForms.ControlPanel.Selection;

namespace Brabefen.ViewPoint.Actions
{ 
	internal class ViewPointActionLogHeader
	{

		/// <summary>
		/// Either node may be null, and its line is then left out, so a one-node action logs only
		/// the client line plus one more.
		/// </summary>
		public static void PrintHeader(ActionLogger logger, SPNode source_node, SPNode target_node)
		{
			string clientInfo = "Client - ";
			// Only InvalidOperationException from the OS lookup is caught, so the header is still
			// written; any other exception propagates.
			try
			{
				string osVersion = System.Environment.OSVersion.VersionString;
				clientInfo += "OS Version: " + osVersion + "; ";
			}
			catch (InvalidOperationException)
			{
				clientInfo += "OS Version: Could not obtain; ";
			}
			// This is the version of the assembly that contains this class.
			string productVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			clientInfo += "Product Version: " + productVersion + "; ";
			MLLicense license = MLLicenseProvider.GetLicense();
			clientInfo += "License Type: " + license.LicenseType.ToString();
			logger.WriteLine(clientInfo);
			if (source_node != null)
			{
				string sourceInfo = "Source - ";
				// The SharePoint version comes from the node's parent site, but the extensions
				// service details come from the root site.
				string sourceSPVersion = source_node.ParentSite.SharePointVersion;
				sourceInfo += "SharePoint Version: " + sourceSPVersion + "; ";
				if (source_node.RootSite.SPExtensionsServiceRunning)
				{
					string sourceMigVersion = source_node.RootSite.SPExtensionsServiceVersion;
					sourceInfo += "Brabefen SharePoint Extensions Version: " + sourceMigVersion;
				}
				else
				{
					sourceInfo += "Brabefen SharePoint Extensions Version: Not Detected";
				}

				logger.WriteLine(sourceInfo);
			}
			if (target_node != null)
			{
				string targetInfo = "Target - ";
				string targetSPVersion = target_node.ParentSite.SharePointVersion;
				targetInfo += "SharePoint Version: " + targetSPVersion + "; ";

				if (target_node.RootSite.SPExtensionsServiceRunning)
				{
					string targetMigVersion = target_node.RootSite.SPExtensionsServiceVersion;
					targetInfo += "Brabefen SharePoint Extensions Version: " + targetMigVersion;
				}
				else
				{
					targetInfo += "Brabefen SharePoint Extensions Version: Not Detected";
				}
				logger.WriteLine(targetInfo);
			}
		}

	}
}
