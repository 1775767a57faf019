/*
 * Copies local files and folders, given as paths in the action's items, into the SharePoint list
 * set as DestinationList. Configure needs a destination and at least one item; it loads stored
 * option defaults, shows the options dialog and saves the choices. RunBatch opens an edit on the
 * list's items through Initialize. When the destination is a document library, it uploads
 * top-level files first, then runs RunAction for each item, which walks folders and updates or
 * adds a list item for every file. Finalize_ commits and closes that edit on the abort, error and
 * normal exits of the batch.
 */
using Brabefen.Data;
using Brabefen.Explorer;
using Brabefen.SharePoint;
using Brabefen.SharePoint.RPC;
using static Brabefen.SharePoint.RPC.Documents;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
namespace Brabefen.ViewPoint.Actions
{
  public class SPCopyFile : ViewPointAction
  {
    /// <summary>
    /// Name and display name of the text field that records each file's full local path.
    /// </summary>
    private const string SOURCEMETADATA = "ViewPointSourceFile";
    private SPList m_spListDest;
    private SPCopyFileOptions m_options;

    public override Action.ActionType Type
    {
      get
      {
        return Action.ActionType.SharePoint;
      }
    }

    public override bool SupportsItemType(Type ItemType)
    {
      return true;
    }

    public override bool ShowStatusDialog
    {
      get
      {
        return true;
      }
    }

    public override string MenuText
    {
      get
      {
        return "To SharePoint";
      }
    }

    public override string Name
    {
      get
      {
        return "Copy File";
      }
    }

    public override ActionCategory ActionCategory
    {
      get
      {
        return (ActionCategory) null;
      }
    }

    public override ActionSettings Settings
    {
      get
      {
        return (ActionSettings) null;
      }
      set
      {
      }
    }

    public override bool Configure()
    {
      // With no destination or no items there is nothing to copy, so configuration fails without
      // showing a dialog.
      if (this.m_spListDest == null || this.m_items == null || this.m_items.Length == 0)
        return false;
      this.m_options = new SPCopyFileOptions(this.m_spListDest);
      try
      {
        // Stored defaults for these options are applied before the dialog opens; any error while
        // reading them is ignored and the fresh options are used.
        if (OperationDefaults.HasDefaults(this.m_options))
        {
          string defaults = OperationDefaults.GetDefaults(this.m_options);
          this.m_options.ImportSettings(defaults);
        }
      }
      catch
      {
      }
      SPCopyFileOptionsDialog fileOptionsDialog = new SPCopyFileOptionsDialog();
      fileOptionsDialog.Options = this.m_options;
      fileOptionsDialog.TopLevel = true;
      fileOptionsDialog.TopMost = true;
      if (fileOptionsDialog.ShowDialog() != DialogResult.OK)
        return false;
      // The source-path field must exist before CopyFile writes to it during the batch.
      if (this.m_options.AddDirectoryMetadata)
        SPCopyFile.AddMetadataField(this.m_spListDest);
      try
      {
        OperationDefaults.SetDefaults(this.m_options);
      }
      catch
      {
      }
      return true;
    }

    public override void RunBatch()
    {
      // If Initialize fails the batch ends at once, without the started event or Finalize_.
      if (!this.Initialize())
      {
        this.FireBatchFinished();
      }
      else
      {
        this.FireBatchStarted();
        if (this.LogActions)
          ViewPointActionLogHeader.PrintHeader(this.m_logger, null, (SPNode) this.m_spListDest);
        try
        {
          int iCount = this.m_items == null ? 0 : this.m_items.Length;
          // For a library, files named directly in the items are uploaded first, and the list
          // items are refetched so that CopyFile, run later through RunAction, can find each
          // uploaded document by its file name. Directory items are skipped in this pass.
          if (this.m_spListDest is SPLibrary)
          {
            for (int index = 0; index < iCount; ++index)
            {
              string path = (string) this.Items[index];
              if (System.IO.File.Exists(path))
              {
                if (this.Aborting())
                {
                  this.Finalize_();
                  this.FireBatchFinished();
                  return;
                }
                FileInfo info = new FileInfo(path);
                string caption = "Uploading: " + info;
                this.FireActionStarted(info, caption, 0, 1);
                this.LogBytesUploaded(((SPLibrary) this.m_spListDest).UploadDocument(info).FileSize);
                this.FireActionFinished(info, caption, 0, 1);
              }
            }
            this.m_spListDest.ListItems.FetchData();
          }
          // Second pass over every item: for library files it sets metadata and attachments on the
          // documents uploaded above, and for other lists it adds new items.
          for (int iCurrent = 0; iCurrent < iCount; ++iCurrent)
          {
            if (this.Aborting())
            {
              this.Finalize_();
              this.FireBatchFinished();
              return;
            }
            this.RunAction(iCurrent);
          }
          this.Finalize_();
          this.FireBatchFinished();
        }
        catch (Exception ex)
        {
          // Any exception ends the whole batch; the message is shown and pending edits are still
          // committed.
          MessageBox.Show("Error copying files: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
          this.Finalize_();
          this.FireBatchFinished();
        }
      }
    }

    public override void RunAction(int iCurrent)
    {
      string path = (string) this.Items[iCurrent];
      if (Directory.Exists(path))
      {
        DirectoryInfo directory = new DirectoryInfo(path);
        // Without PreserveFolders the directory's whole tree is flattened into the destination
        // itself.
        if (!this.m_options.PreserveFolders)
        {
          this.CopyDirectory(directory, this.m_spListDest);
        }
        else
        {
          SPList listDest = null;
          // The folder is created only if missing, and FetchChildren refreshes SubFolders so the
          // lookup below finds it.
          if (this.m_spListDest.SubFolders[directory.Name] == null)
          {
            Lists.AddFolder(this.m_spListDest, directory.Name, null);
            this.m_spListDest.FetchChildren();
          }
          IFolder folder = this.m_spListDest.SubFolders[directory.Name];
          if (folder is SPList)
            listDest = (SPList) folder;
          this.CopyDirectory(directory, listDest);
          listDest.ListItems.CommitChanges();
        }
      }
      else
      {
        if (!System.IO.File.Exists(path))
          return;
        this.CopyFile(new FileInfo(path), this.m_spListDest);
      }
    }

    private void CopyDirectory(DirectoryInfo directory, SPList listDest)
    {
      if (directory == null)
        return;
      // Subdirectories are handled depth first, before the files of this directory.
      foreach (DirectoryInfo directoryInfo in directory.GetDirectories())
      {
        if (!this.m_options.PreserveFolders)
        {
          this.CopyDirectory(directoryInfo, listDest);
        }
        else
        {
          SPList spList = null;
          if (listDest.SubFolders[directoryInfo.Name] == null)
          {
            Lists.AddFolder(listDest, directoryInfo.Name, null);
            listDest.FetchChildren();
          }
          IFolder folder = listDest.SubFolders[directoryInfo.Name];
          if (folder is SPList)
            spList = (SPList) folder;
          // Each created folder gets its own edit block, committed once its subtree is copied.
          spList.ListItems.BeginEdit();
          this.CopyDirectory(directoryInfo, spList);
          spList.ListItems.CommitChanges();
          spList.ListItems.EndEdit();
        }
        // After each subdirectory, an abort ends this level before any of its files are copied.
        if (this.m_bAbortRequested)
          return;
      }
      // The library check uses the batch destination, while uploads go to listDest, the folder
      // currently being filled.
      if (this.m_spListDest is SPLibrary)
      {
        foreach (FileInfo fileInfo in directory.GetFiles())
        {
          if (this.m_bAbortRequested)
            return;
          // While paused, the loop polls every 100 ms and still honours an abort.
          if (this.m_bPauseRequested)
          {
            while (this.m_bPauseRequested)
            {
              if (this.m_bAbortRequested)
                return;
              Thread.Sleep(100);
            }
          }
          string caption = "Uploading: " + fileInfo;
          this.FireActionStarted(fileInfo, caption, 0, 1);
          this.LogBytesUploaded(((SPLibrary) listDest).UploadDocument(fileInfo).FileSize);
          this.FireActionFinished(fileInfo, caption, 0, 1);
        }
        // Refetching lets CopyFile in the loop below find each document just uploaded.
        listDest.ListItems.FetchData();
      }
      foreach (FileInfo info in directory.GetFiles())
      {
        if (this.m_bAbortRequested)
          break;
        if (this.m_bPauseRequested)
        {
          while (this.m_bPauseRequested)
          {
            if (this.m_bAbortRequested)
              return;
            Thread.Sleep(100);
          }
        }
        this.CopyFile(info, listDest);
      }
    }

    private void CopyFile(FileInfo file, SPList listDst)
    {
      string caption = "Updating: " + file;
      try
      {
        this.FireActionStarted(file, caption, 0, 1);
        SPListItem spListItem = null;
        if (listDst is SPLibrary)
        {
          // In a library the item for a file is the document whose FileLeafRef equals the file
          // name, e.g. report.docx; when none is found spListItem stays null and no source path is
          // written.
          PropertyDescriptor prop = listDst.Fields["FileLeafRef"];
          int index = listDst.ListItems.Find(prop, file.Name);
          if (index >= 0)
            spListItem = (SPListItem) listDst.ListItems[index];
        }
        else
          spListItem = (SPListItem) listDst.ListItems.AddNew();
        if (this.m_options.AddDirectoryMetadata && spListItem != null)
          spListItem.Properties[SOURCEMETADATA].SetValue(file.FullName);
        if (this.m_options.IncludeAttachements)
          spListItem.UploadAttachment(file);
        this.FireActionFinished(file, caption, 0, 1);
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    public override bool Initialize()
    {
      // The edit opened here is committed and closed by Finalize_.
      this.m_spListDest.ListItems.BeginEdit();
      return base.Initialize();
    }

    public override void Finalize_()
    {
      this.m_spListDest.ListItems.CommitChanges();
      this.m_spListDest.ListItems.EndEdit();
      base.Finalize_();
    }

    private static void AddMetadataField(SPList listDst)
    {
      SPPropertyDescriptorCollection properties = listDst.Fields;
      bool bExists = false;
      // A field counts as present when its display name matches, so repeated configuration does
      // not add it twice.
      foreach (SPPropertyDescriptor propertyDescriptor in (PropertyDescriptorCollection) properties)
      {
        if (propertyDescriptor.DisplayName == SOURCEMETADATA)
        {
          bExists = true;
          break;
        }
      }
      if (bExists)
        return;
      SPField spField = new SPField(SOURCEMETADATA);
      spField.DisplayName = SOURCEMETADATA;
      spField.Description = "The directory from which the file was migrated by Brabefen ViewPoint";
      spField.SPType = "Text";
      spField.ReadOnly = false;
      SPPropertyDescriptor property = new SPPropertyDescriptor(spField);
      listDst.Fields.Add((PropertyDescriptor) property);
      listDst.Fields.CommitChanges();
      listDst.FetchChildren();
    }

    public SPList DestinationList
    {
      get
      {
        return this.m_spListDest;
      }
      set
      {
        this.m_spListDest = value;
      }
    }
  }
}
