/*
 * Exports a SharePoint list or library and all of its subfolders into a local directory tree that
 * the user picks. Configure shows a folder browser and stores the choice; RunBatch then calls
 * ExportFolder on the list. ExportFolder finds or creates a directory with the folder's name,
 * writes one XML manifest for that folder and recurses into each subfolder. ExportItem downloads
 * each document when the list is a document library, writes the item's properties as a ListItem
 * element and saves its attachments. Every local path goes through GetChildPath, which rejects
 * names that resolve outside their parent directory.
 */
using System;
using System.IO;
using System.Xml;
using Brabefen.Web.InternetExplorer;
using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
	public class SPExportLibraryToFile : Action
	{
		private SPList m_list;
		private string m_sTargetAddress;
		/// <summary>
		/// This field is static, so the last chosen folder is shared by every instance and
		/// preselected in later dialogs; it stays null until a dialog first returns OK.
		/// </summary>
		private static string sDefaultAddress;

		public override ActionType Type
		{
			get
			{
				return ActionType.Export;
			}
		}

		public override string MenuText
		{
			get { return "Export library to file system"; }
		}

		public override ActionSettings Settings
		{
			// There are no stored settings; the only configuration is the folder chosen in
			// Configure.
			get { return null; }
			set {  }
		}

		public override string Name
		{
			get
			{
				return "Export library to file system";
			}
		}

		public override bool ShowStatusDialog
		{
			get { return true; }
		}

		/// <summary>
		/// Only SPList nodes are accepted, and any other node throws before the action can be
		/// configured.
		/// </summary>
		public SPExportLibraryToFile(SPNode source)
		{
			InitializeLogger();
			if (source is SPList)
			{
				m_list = (SPList)source;
			}
			else
				throw new Exception("Invalid node: Source node must be a library");
		}

		public override bool Configure()
		{
			System.Windows.Forms.DialogResult res = System.Windows.Forms.DialogResult.None;
			System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();

			if (sDefaultAddress != null)
			{
				fbd.SelectedPath = sDefaultAddress;
			}

			res = fbd.ShowDialog();
			if (res == System.Windows.Forms.DialogResult.OK)
			{
				m_sTargetAddress = fbd.SelectedPath;
				sDefaultAddress = fbd.SelectedPath;
				return true;
			}

			return false;
		}

		/// <summary>
		/// The target address is set only by a successful Configure, so that call must come first.
		/// </summary>
		public override void RunBatch()
		{
			FireBatchStarted();

			DirectoryInfo targetDir = new DirectoryInfo(m_sTargetAddress);

			ExportFolder(m_list, targetDir);

			m_sResultsLink = targetDir.FullName;

			FireBatchFinished();
		}

		/// <summary>
		/// Aborting mid-loop breaks rather than returns, so the manifest is still closed;
		/// subfolders are then entered and each one returns at once.
		/// </summary>
		private void ExportFolder(SPList folder, DirectoryInfo targetDir)
		{
			DirectoryInfo thisDir;

			if (Aborting())
				return;

			FireActionStarted(folder, "Exporting " + folder.Name, 0, 0);

			thisDir = null;
			// An existing directory is reused only on an exact, case-sensitive name match;
			// otherwise a new one is created.
			foreach (DirectoryInfo directory in targetDir.GetDirectories())
			{
				if (directory.Name == folder.Name)
				{
					thisDir = directory;
					break;
				}
			}

			if (thisDir == null)
			{
				thisDir = Directory.CreateDirectory(GetChildPath(targetDir, folder.Name));
			}

			// The manifest sits inside the folder's own directory, is named after the folder and
			// is written as UTF-16.
			XmlWriter xmlWriter = new XmlTextWriter(GetChildPath(thisDir, folder.Name + ".xml"), System.Text.Encoding.Unicode);
			xmlWriter.WriteStartElement("ListItems");

			// The CAML query selects only direct children, whose FileDirRef equals this folder's
			// site-relative address; ID > -1 matches every item. Subfolder contents come through
			// the recursion below.
			string sQuery = "<Where><And><Eq><FieldRef Name=\"FileDirRef\" /><Value Type=\"Text\">" + folder.SiteRelativeAddress + "</Value></Eq>";
			sQuery += "<Gt><FieldRef Name=\"ID\" /><Value Type=\"Counter\">-1</Value></Gt></And></Where>";
			string sViewFields = "<FieldRef Name=\"ID\" /><FieldRef Name=\"EncodedAbsUrl\" />";
			// Only the ID and URL are fetched here, because ExportItem fetches the full item again
			// by its ID.
			SPListItemCollection items = folder.FetchItems(sQuery, sViewFields);
			for (int k = 0; k < items.Count; k++)
			{
				if (Aborting())
					break;

				SPListItem item = (SPListItem)items[k];
				// For the third of ten items, the status reads "Exporting item 3//10 : " followed
				// by the item URL.
				FireActionStatus(k + 1, items.Count, "Exporting item {0}//{1} : {2}", (k + 1), items.Count, item["EncodedAbsUrl"]);
				ExportItem(item.IntegerID, folder, thisDir, xmlWriter);
			}
			// The writer is closed before recursing, so each folder's manifest is complete on its
			// own.
			xmlWriter.WriteEndElement();
			xmlWriter.Flush();
			xmlWriter.Close();

			foreach(IFolder subFolder in folder.SubFolders)
			{
				ExportFolder((SPList)subFolder.Node, thisDir);
			}

			FireActionFinished(folder, "Finished exporting " + folder.Name, 0, 0);
		}

		/// <summary>
		/// Writes one ListItem element into a writer that the caller opened and will close.
		/// </summary>
		private void ExportItem(int iDocID, SPList folder, DirectoryInfo targetDir, XmlWriter xmlWriter)
		{
			if (Aborting())
				return;

			SPListItem item = folder.FetchItem(iDocID.ToString());

			FileInfo fileInfo = null;
			// File content is saved only for document libraries; for other lists fileInfo stays
			// null, so no ML_ExportedPath attribute is written.
			if(folder.BaseType == ListType.DocumentLibrary)
			{
				string fileName = item["FileLeafRef"].ToString();
				string fileUrl = item["EncodedAbsUrl"].ToString();

				fileInfo = new FileInfo(GetChildPath(targetDir, fileName));
				// OpenOrCreate does not truncate, so the old file is deleted first to keep a
				// shorter download from leaving stale trailing bytes.
				if (fileInfo.Exists)
				{
					fileInfo.Delete();
				}
				FileStream fs = fileInfo.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite);
				// The forms-auth cookie is refreshed before each download.
				if (folder.SiteContext.UsingFormsAuthentication)
				{
					folder.SiteContext.UpdateFormsAuthCookie();
				}
				byte[] data = WebClient.DownloadURLToByteArray(folder.SiteContext.Credentials, fileUrl, folder.SiteContext.FormsAuthCookie);
				fs.Write(data, 0, data.Length);
				fs.Flush();
				fs.Close();
			}

			xmlWriter.WriteStartElement("ListItem");
			if (fileInfo != null)
			{
				xmlWriter.WriteAttributeString("ML_ExportedPath", fileInfo.FullName);
			}
			foreach (SPPropertyValue property in item.Properties)
			{
				// Each property is written as text under its own name, and null values become
				// empty strings.
				object propVal = property.GetValue(SPValueType.Text);
				string sVal = propVal != null ? propVal.ToString() : "";
				xmlWriter.WriteAttributeString(property.Name, sVal);
			}
			
			if (item.HasAttachments == true)
			{
				DirectoryInfo thisDir = null;
				// For example, item ID 42 gets the directory "Attachments-42" next to the exported
				// documents.
				string sDirName = "Attachments-" + item.ID;
				foreach (DirectoryInfo directory in targetDir.GetDirectories())
				{
					if (directory.Name == sDirName)
					{
						thisDir = directory;
						break;
					}
				}

				if (thisDir == null)
				{
					thisDir = Directory.CreateDirectory(GetChildPath(targetDir, sDirName));
				}

				for(int i = 0; i < item.Attachments.Count; i ++)
				{
					SPAttachment att = item.Attachments[i];

					fileInfo = new FileInfo(GetChildPath(thisDir, att.FileName));
					if (fileInfo.Exists)
					{
						fileInfo.Delete();
					}
					FileStream fs = fileInfo.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite);
					fs.Write(att.FileContents, 0, att.FileContents.Length);
					fs.Flush();
					fs.Close();

					// Attachment elements nest inside the ListItem element, which is closed below.
					xmlWriter.WriteStartElement("Attachment");
					xmlWriter.WriteAttributeString("FileName", att.FileName);
					xmlWriter.WriteAttributeString("ML_ExportedPath", fileInfo.FullName);
					xmlWriter.WriteEndElement();
				}
			}
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// For example, parent C:\Export with "a.txt" gives C:\Export\a.txt, while "..\x" resolves
		/// to C:\x and throws. The appended separator stops a sibling such as C:\Export2 from
		/// passing the prefix check, and the length check rejects "." and other names that resolve
		/// to the parent itself.
		/// </summary>
		private static string GetChildPath(DirectoryInfo parent, string name)
		{
			string parentPath = parent.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(Path.Combine(parentPath, name));
			if (fullPath.Length <= parentPath.Length || !fullPath.StartsWith(parentPath, StringComparison.OrdinalIgnoreCase))
				throw new Exception("Invalid name: \"" + name + "\" does not resolve to a location inside " + parent.FullName);
			return fullPath;
		}
	}
}
