/*
 * Presents a Team Foundation version-control server as a read-only tree of files and folders,
 * either at its latest state or pinned to one changeset. Every single-item lookup goes through
 * GetItem, which takes a name from the path and queries the server with the current version and
 * deletion id fields. Callers can change both fields through properties between calls, and that
 * changes every later lookup. The existence checks turn any lookup failure into false. File
 * contents are downloaded to the temp folder, read into memory, and the temp copy is then deleted.
 */
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.VersionControl.Client;
using System.IO;

namespace Albevan.Remoting.TFAccess
{
    public class TFDifRepository : IDifRepository
    {
        private VersionControlServer vcServer;

        private string tempPath;

        /// <summary>
        /// Passed to every single-item lookup. In GetQuickItemCount, zero counts non-deleted files
        /// and any other value counts deleted ones.
        /// </summary>
        private int deletionId;
        /// <summary>
        /// Zero makes GetItem and GetFolderItems use the latest state. A positive value pins them
        /// to that changeset number.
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

        public int DeletionId
        {
            get { return deletionId; }
            set { deletionId = value; }
        }

        /// <summary>
        /// Any exception from the lookup, including an item that is not found, yields false instead
        /// of propagating.
        /// </summary>
        public bool FolderExists(string path)
        {
            try
            {
                Item folder = GetItem(path);
                return folder.ItemType == ItemType.Folder;
            }
            catch { return false; }
        }

        public bool FileExists(string path)
        {
            try
            {
                Item file = GetItem(path);
                return file.ItemType == ItemType.File;
            }
            catch { return false; }
        }

        public bool FileOrFolderExists(string path)
        {
            try
            {
                Item item = GetItem(path);
                return true;
            }
            catch { return false; }
        }

        public IEnumerable<string> GetFolderItems(string path, DifItemType itemType)
        {
            if (FolderExists(path))
            {
                // When pinned, the listing is one level deep at the changeset. Each child is then
                // fetched again by its id at that version before it is filtered.
                if (version > 0)
                {
                    List<int> idList = new List<int>();
                    Item[] items = vcServer.GetItems(path, new ChangesetVersionSpec(version), RecursionType.OneLevel, DeletedState.NonDeleted, ItemType.Any).Items;
                    // One-level recursion also returns the folder itself, so entries whose server
                    // path equals the requested path are skipped.
                    foreach (Item item in items)
                        if (item.ServerItem != path) idList.Add(item.ItemId);                    
                    foreach (int id in idList)
                    {
                        Item itemId = vcServer.GetItem(id, version);
                        // FileAndFolder keeps only entries with a zero DeletionId. File and Folder
                        // filter on item type alone.
                        if (itemId != null)
                            if ((itemId.DeletionId == 0 && itemType == DifItemType.FileAndFolder) ||
                                (itemType == DifItemType.File && itemId.ItemType == ItemType.File) ||
                                (itemType == DifItemType.Folder && itemId.ItemType == ItemType.Folder))                            
                            yield return itemId.ServerItem;
                    }
                }
                else
                {
                    // The trailing wildcard lists the direct children at the server's default
                    // version, with no version spec.
                    Item[] items = vcServer.GetItems(path + "/*").Items;
                    foreach (Item item in items)
                    {
                        if ((item.DeletionId == 0 && itemType == DifItemType.FileAndFolder) ||
                            (itemType == DifItemType.File && item.ItemType == ItemType.File) ||
                            (itemType == DifItemType.Folder && item.ItemType == ItemType.Folder))
                            yield return item.ServerItem;
                    }
                }
            }
            else throw new DirectoryNotFoundException(string.Format("Folder {0} does not exist.", path));
        }

        public Stream GetFileItemStream(string path)
        {
            Item file = GetItem(path);
            // The temp file is named after the last path segment only, so files with the same name
            // share one temp path.
            string fileName = string.Format("{0}/{1}", tempPath, Path.GetFileName(path));
            file.DownloadFile(fileName);

            // The bytes are read fully before the temp file is deleted, so the returned stream
            // does not depend on the file on disk.
            byte[] bytes = File.ReadAllBytes(fileName);
            File.Delete(fileName);

            MemoryStream stream = new MemoryStream(bytes);
            stream.Position = 0;
            return stream;
        }

        private Item GetItem(string path)
        {
            string name;
            int version;
            LizardFileAccess.GetNameAndVersionFromPath(path, out name, out version);
            Item item;
            if (this.version > 0)
            {
                item = this.vcServer.GetItem(name, new ChangesetVersionSpec(this.version), deletionId);
                return item;
            }
            else
            {
                item = this.vcServer.GetItem(name, VersionSpec.Latest, deletionId);
                return item;
            }          
        }

        public bool LastItemHasPotentialConflict
        {
            // Always false.
            get { return false; }
        }

        public int GetQuickItemCount(Remoting.Settings.TFSettings settings, string path)
        {
            VersionSpec spec;
            // Latest is turned into a concrete changeset id so the recursive query below runs
            // against a fixed changeset.
            if (version == 0) spec = new ChangesetVersionSpec(vcServer.GetLatestChangesetId());
            else spec = new ChangesetVersionSpec(version);

            // The recursion is full and only files are counted, so folders at any depth add
            // nothing to the total.
            Item[] items = vcServer.GetItems(path, spec,
                RecursionType.Full, deletionId == 0 ? DeletedState.NonDeleted : DeletedState.Deleted, ItemType.File).Items;
            return items.Length;
        }
    }
}
