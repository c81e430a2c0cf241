/*
 * Reads items from a local Team Foundation workspace, where a folder is marked by a meta folder
 * named in the connection settings. Existence checks and listings look at the disk but count only
 * paths whose folder holds that meta folder. Reading a file downloads the workspace's own version
 * from the server into the meta folder and returns its bytes. Each successful lookup records
 * whether the local version lags the latest one, and LastItemHasPotentialConflict reports that
 * until the next lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Albevan.Remoting.TeamFoundation;
using Albevan.Remoting.Settings;

namespace Albevan.MonitorLizard.TFAccess
{
  public class LocalTFDifRepository : IDifRepository
  {
    /// <summary>
    /// Used by GetItem to reach the workspace and to fetch items by id.
    /// </summary>
    private VersionControlServer vcServer = null;
    private string tempPath = null;
    private int version = 0;
    /// <summary>
    /// Set by GetItem on each successful lookup; a failed lookup leaves the previous value in
    /// place.
    /// </summary>
    private bool lastItemHasPotentialConflict = false;

    public LocalTFDifRepository(VersionControlServer vcServer, string tempPath)
    {
      this.vcServer = vcServer;
      this.tempPath = tempPath;
    }

    public int Version
    {
      get { return version; }
      set { version = value; }
    }

    public bool FolderExists(string path)
    {
      // Server copies are kept as files in a meta folder, so a file or folder
      // only counts as part of a project when that meta folder exists.

      return Directory.Exists(path) &&
        Directory.Exists(Path.Combine(path, 
          ConnectionInstance.Connection.Settings.AlbevanMetaFolderName));
    }

    public bool FileExists(string path)
    {
      // Pay attention to comment in FolderExists method
      return File.Exists(path) && 
        Directory.Exists(Path.Combine(Path.GetDirectoryName(path),
          ConnectionInstance.Connection.Settings.AlbevanMetaFolderName));
    }

    public bool FileOrFolderExists(string path)
    {
      return FolderExists(path) || FileExists(path);
    }

    /// <summary>
    /// This is an iterator, so a folder without a meta folder throws only once enumeration starts.
    /// Files are listed as they are, while a subfolder is listed only if it holds its own meta
    /// folder.
    /// </summary>
    public IEnumerable<string> GetFolderItems(string path, DifItemType itemType)
    {
      if (FolderExists(path))
      {
        if ((itemType == DifItemType.Any) || (itemType == DifItemType.File))
        {
          foreach (string filePath in Directory.GetFiles(path))
          {
            yield return filePath;
          }
        }

        if ((itemType == DifItemType.Any) || (itemType == DifItemType.Folder))
        {
          foreach (string folderPath in Directory.GetDirectories(path))
          {
            // Only return folders that hold a meta folder
            if (!Directory.Exists(Path.Combine(folderPath,
              ConnectionInstance.Connection.Settings.AlbevanMetaFolderName)))
              continue;

            yield return folderPath;
          }
        }
      }
      else
      {
        throw new DirectoryNotFoundException(string.Format("Folder {0} does not exist.", path));
      }
    }

    public Stream GetFileItemStream(string path)
    {
      string directoryPath = Path.GetDirectoryName(path);
      string fileName = Path.GetFileName(path);
      // For C:\w\a.txt and meta folder name M this gives C:\w\M\a.txt.server; the downloaded copy
      // stays there after reading.
      string metaFilePath = Path.Combine(Path.Combine(directoryPath,
        ConnectionInstance.Connection.Settings.AlbevanMetaFolderName), fileName) + ".server";

      try
      {
        Item item = GetItem(path);

        // The item comes from the workspace's local version, so the stream holds the server
        // content the local file was taken from, not the latest.
        item.DownloadFile(metaFilePath);

        byte[] buffer = File.ReadAllBytes(metaFilePath);

        // Reading the whole file first means the stream holds no handle on the downloaded copy.
        MemoryStream stream = new MemoryStream(buffer);
        stream.Position = 0;

        return stream;
      }
      catch
      {
        // TFS will throw an exception if it could not find the path item
        // or if the current workspace mapping is invalid.
        return null;
      }
    }

    /// <summary>
    /// Resolves a local path to the server item at the workspace's local version. It throws
    /// FileNotFoundException when no workspace maps the folder, the folder part is empty, or no
    /// non-deleted file matches.
    /// </summary>
    private Item GetItem(string path)
    {
      string directoryPath = Path.GetDirectoryName(path);
      string fileName = Path.GetFileName(path);

      WorkspaceInfo wsInfo = Workstation.Current.GetLocalWorkspaceInfo(directoryPath);

      if ((wsInfo != null) && (directoryPath != String.Empty))
      {
        string serverPath = directoryPath + "/" + fileName;

        Workspace workspace = wsInfo.GetWorkspace(vcServer.TeamFoundationServer);

        ItemSpec itemSpec = new ItemSpec(serverPath, RecursionType.None);

        // Only one ItemSpec is sent, so index 0 holds its results.
        ExtendedItem[] extItems = workspace.GetExtendedItems(new ItemSpec[] { itemSpec },
          DeletedState.NonDeleted, ItemType.File)[0];

        if (extItems.Length > 0)
        {
          ExtendedItem extItem = extItems[0];

          Item item = vcServer.GetItem(extItem.ItemId, extItem.VersionLocal);

          // True when the server has newer versions than the workspace holds; for example, local 5
          // against latest 7 sets true.
          lastItemHasPotentialConflict = extItem.VersionLocal != extItem.VersionLatest;

          return item;
        }
      }

      throw new FileNotFoundException();
    }

    public bool LastItemHasPotentialConflict { get { return lastItemHasPotentialConflict; } }

    public int GetQuickItemCount(TFSettings settings, string path)
    {
      List<string> filesToCommit = new List<string>();

      // Counts every included file at any depth below path, including copies inside meta folders
      // if the settings include them.
      string[] files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);

      foreach (string file in files)
      {
        // Ignore items in the contents
        if (settings.IsFullFilePathIncluded(file))
        {
          filesToCommit.Add(file);
        }
      }

      return filesToCommit.Count;
    }
  }
}
