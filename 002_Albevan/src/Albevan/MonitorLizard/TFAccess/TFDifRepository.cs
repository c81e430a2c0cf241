/*
 * Reads items straight from the Team Foundation server, either at the latest version or at a
 * changeset pinned through the constructor or Version. Every lookup goes through GetItem, which
 * uses that changeset when version is above zero and Latest otherwise. The existence checks turn
 * any lookup failure into false. Listings return server paths, file reads download to the temp
 * folder and delete the copy after loading it, and no item reports a conflict.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.TeamFoundation.VersionControl.Client;
using Albevan.Remoting.Settings;

namespace Albevan.MonitorLizard.TFAccess
{
  public class TFDifRepository : IDifRepository
  {
    private VersionControlServer vcServer = null;
    private string tempPath = null;
    /// <summary>
    /// Zero or less means latest; a positive value is treated as a changeset number by every
    /// lookup.
    /// </summary>
    private int version = 0;

    public TFDifRepository(VersionControlServer vcServer, string tempPath)
    {
      this.vcServer = vcServer;
      this.tempPath = tempPath;
    }

    public TFDifRepository(VersionControlServer vcServer, int version, string tempPath)
    {
      this.vcServer = vcServer;
      this.tempPath = tempPath;
      this.version = version;
    }

    public int Version
    {
      get { return version; }
      set { version = value; }
    }

    public bool FolderExists(string path)
    {
      try
      {
        Item item = GetItem(path);

        return item.ItemType == Microsoft.TeamFoundation.VersionControl.Client.ItemType.Folder;
      }
      catch
      {
        return false;
      }
    }

    public bool FileExists(string path)
    {
      try
      {
        Item item = GetItem(path);

        return item.ItemType == Microsoft.TeamFoundation.VersionControl.Client.ItemType.File;
      }
      catch
      {
        return false;
      }
    }

    public bool FileOrFolderExists(string path)
    {
      try
      {
        GetItem(path);
        return true;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// This is an iterator, so a missing folder throws DirectoryNotFoundException only when
    /// enumeration starts.
    /// </summary>
    public IEnumerable<string> GetFolderItems(string path, DifItemType itemType)
    {
      if (FolderExists(path))
      {
        // A pinned changeset needs a second lookup per item id so each item is read as it stood at
        // that changeset. OneLevel also returns the folder itself, so it is left out by path.
        if (version > 0)
        {
          List<int> ids = new List<int>();

          {
            foreach (Item it in vcServer.GetItems(path, new ChangesetVersionSpec(version),
              RecursionType.OneLevel).Items)
            {
              if (it.ServerItem != path)
                ids.Add(it.ItemId);
            }

            foreach (int i in ids)
            {
              // Each id is read again at the pinned changeset; a null result is skipped.
              Item item = vcServer.GetItem(i, version);
              // With Any, only items whose DeletionId is 0 pass; the File and Folder filters test
              // the item type alone.
              if ((item != null) &&
                (((item.DeletionId == 0) && (itemType == DifItemType.Any)) ||
                ((item.ItemType == Microsoft.TeamFoundation.VersionControl.Client.ItemType.File) && (itemType == DifItemType.File)) ||
                ((item.ItemType == Microsoft.TeamFoundation.VersionControl.Client.ItemType.Folder) && (itemType == DifItemType.Folder))))
              {
                yield return item.ServerItem;
              }
            }
          }
        }
        else
        {
          // This branch runs only when no changeset is pinned, so the children under path are
          // listed at the latest version.
          foreach (Item item in vcServer.GetItems(path + "/*").Items)
          {
            if (((item.DeletionId == 0) && (itemType == DifItemType.Any)) ||
            ((item.ItemType == Microsoft.TeamFoundation.VersionControl.Client.ItemType.File) && (itemType == DifItemType.File)) ||
            ((item.ItemType == Microsoft.TeamFoundation.VersionControl.Client.ItemType.Folder) && (itemType == DifItemType.Folder)))
            {
              yield return item.ServerItem;
            }
          }
        }
      }
      else
      {
        throw new DirectoryNotFoundException(String.Format("Folder {0} does not exist.", path));
      }
    }

    public System.IO.Stream GetFileItemStream(string path)
    {
      Item item = GetItem(path);

      // For temp folder T and path $/p/a.txt this gives T/a.txt, so reads of files with the same
      // name reuse one temp file.
      string tempFileName = String.Format("{0}/{1}", tempPath, Path.GetFileName(path));

      item.DownloadFile(tempFileName);

      byte[] buffer = File.ReadAllBytes(tempFileName);

      // The bytes are already in memory, so the temp copy can be removed before the stream is
      // returned.
      File.Delete(tempFileName);

      MemoryStream stream = new MemoryStream(buffer);
      stream.Position = 0;

      return stream;
    }

    private Item GetItem(string path)
    {
      Item item;

      if (version > 0)
      {
        item = vcServer.GetItem(path, new ChangesetVersionSpec(version));

        return item;
      }
      else
      {
        item = vcServer.GetItem(path, VersionSpec.Latest);

        return item;
      }
    }

    public bool LastItemHasPotentialConflict { get { return false; } }

    public int GetQuickItemCount(TFSettings settings, string path)
    {
      VersionSpec versionSpec;

      // Zero or less pins the count to the latest changeset id, read once from the server here.
      if (version <= 0)
      {
        // Get latest version
        versionSpec = new ChangesetVersionSpec(vcServer.GetLatestChangesetId());
      }
      else
      {
        versionSpec = new ChangesetVersionSpec(version);
      }

      // Counts non-deleted files at every depth below path; folders are left out, and settings is
      // not consulted.
      Item[] items = vcServer.GetItems(path, versionSpec, RecursionType.Full,
        DeletedState.NonDeleted, ItemType.File).Items;

      return items.Length;
    }
  }
}
