/*
 * Exposes local Team Foundation workspace folders as a diff repository: a path counts as present
 * only when it exists on disk and the meta folder its connection gives for it exists too. Listings
 * come from the local file system. File contents are fetched by resolving the path to its
 * workspace item, downloading the server copy of the locally held version into the meta folder,
 * and reading that into memory. Each lookup also records whether the local version lags the latest
 * one.
 */
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.Client;
using System.IO;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System.Windows.Forms;
using Albevan.Remoting.TeamFoundation;
using Albevan.Remoting.Settings;

namespace Albevan.Remoting.TFAccess
{
    public class LocalTFDifRepository : IDifRepository
    {
        VersionControlServer vcServer;
        string tempPath;

        public LocalTFDifRepository(VersionControlServer vcServer, string tempPath)
        {
            this.vcServer = vcServer;
            this.tempPath = tempPath;
        }

        int version = 0;
        public int Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }

        public bool FolderExists(string path)
        {
            // A directory whose meta folder is missing is reported as absent even though it exists
            // on disk.
            bool exists = System.IO.Directory.Exists(path) && System.IO.Directory.Exists(ServerConnections.GetConnectionForPath(path).GetMetaFolder(path));
            return exists;
        }

        public bool FileExists(string path)
        {
            bool exists = System.IO.File.Exists(path) && System.IO.Directory.Exists(ServerConnections.GetConnectionForPath(path).GetMetaFolder(path));
            return exists;
        }

        public bool FileOrFolderExists(string path)
        {
            return FolderExists(path) || FileExists(path);
        }

        public IEnumerable<string> GetFolderItems(string path, DifItemType itemType)
        {
            TFServerConnection folderServer = ServerConnections.GetConnectionForPath(path);
            // Since this method is an iterator, the exception is raised on first enumeration, not
            // when the method is called.
            if (FolderExists(path) == false)
                throw new DirectoryNotFoundException(string.Format("Folder {0} does not exist.", path));
            else
            {
                // For FileOrFolder, files are yielded before folders.
                if (itemType == DifItemType.File || itemType == DifItemType.FileOrFolder)
                {
                    foreach (string filePath in System.IO.Directory.GetFiles(path))
                        yield return filePath;
                }
                if (itemType == DifItemType.Folder || itemType == DifItemType.FileOrFolder)
                {
                    // Subfolders without their own meta folder are skipped; files are not filtered
                    // this way.
                    foreach (string folderPath in System.IO.Directory.GetDirectories(path))
                        if (System.IO.Directory.Exists(folderServer.GetMetaFolder(folderPath)))
                            yield return folderPath;
                }
            }
        }

        public Stream GetFileItemStream(string path)
        {
            string folderName = System.IO.Path.GetDirectoryName(path);
            string fileName = System.IO.Path.GetFileName(path);

            // For example, for a path ending in a\b.cs the copy is written as b.cs.server inside
            // the meta folder of a.
            string tempFileName = System.IO.Path.Combine(ServerConnections.GetConnectionForPath(path).GetMetaFolder(folderName), fileName) + ".server";

            // Any failure, including the FileNotFoundException from GetItem, returns null instead
            // of throwing, so callers must check for null.
            try
            {
                Item item = GetItem(path);
                item.DownloadFile(tempFileName);
                byte[] buffer = System.IO.File.ReadAllBytes(tempFileName);
                MemoryStream result = new MemoryStream(buffer);
                result.Position = 0;
                return result;
            }
            catch
            {
                return null;
            }
        }

        private Item GetItem(string path)
        {
            string folder = System.IO.Path.GetDirectoryName(path);
            string file = System.IO.Path.GetFileName(path);

            WorkspaceInfo wkSpace = Workstation.Current.GetLocalWorkspaceInfo(folder);

            // A path with no workspace, or with an empty folder part, falls through to
            // FileNotFoundException.
            if (wkSpace != null && folder != string.Empty)
            {
                string serverItemPath = folder + "/" + file;
                Microsoft.TeamFoundation.VersionControl.Client.Workspace ws = wkSpace.GetWorkspace(vcServer.TeamFoundationServer);
                ItemSpec itemSpec = new ItemSpec(serverItemPath, RecursionType.None);

                // The single item spec gives one result array; only non-deleted files are matched.
                ExtendedItem[] items = ws.GetExtendedItems(new ItemSpec[] { itemSpec }, DeletedState.NonDeleted, ItemType.File)[0];

                if (items.Length > 0)
                {
                    ExtendedItem itm = items[0];
                    // Requests the version held locally, not the latest one, so the diff compares
                    // against what the workspace was based on.
                    Item result = vcServer.GetItem(itm.ItemId, itm.VersionLocal);

                    // Set only on a successful lookup; a failed lookup leaves the previous value
                    // unchanged.
                    lastItemHasPotentialConflict = (itm.VersionLocal != itm.VersionLatest);

                    return result;
                }
            }

            throw new FileNotFoundException();
        }


        bool lastItemHasPotentialConflict = false;
        public bool LastItemHasPotentialConflict
        {
            get
            {
                return lastItemHasPotentialConflict;
            }
        }

        /// <summary>
        /// Counts every file in the whole tree that the settings include, without checking meta
        /// folders; the list is only used for its count.
        /// </summary>
        public int GetQuickItemCount(TFSettings settings, string path)
        {
            List<string> result = new List<string>();
            string[] files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
            foreach (string filePath in files)
                if (settings.IsFullFilePathIncluded(filePath))
                    result.Add(filePath);

            return result.Count;
        }
    }
}
