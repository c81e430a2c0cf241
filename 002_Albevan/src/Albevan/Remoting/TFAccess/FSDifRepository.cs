/*
 * Implements the repository interface directly on the local file system through System.IO static
 * calls, so every query reads the disk at call time. The class keeps no state, and its existence
 * checks, folder listing, stream opening and filtered recursive count need no particular call
 * order.
 */
using Albevan.Remoting.Settings;
using Albevan.MonitorLizard.TFAccess;
using System.Collections.Generic;
using System.IO;

namespace Albevan.Remoting.TFAccess
{
    public class FSDifRepository : IDifRepository
    {
        #region IDifRepository Members

        public bool FolderExists(string path)
        {
            return Directory.Exists(path);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool FileOrFolderExists(string path)
        {
            return Directory.Exists(path) || File.Exists(path);
        }

        /// <summary>
        /// Runs lazily as an iterator, so a missing folder throws DirectoryNotFoundException only
        /// when enumeration starts, not at this call. Files come before subfolders, and Any returns
        /// both.
        /// </summary>
        public IEnumerable<string> GetFolderItems(string path, DifItemType itemType)
        {
            if (FolderExists(path))
            {
                if (itemType == DifItemType.Any || itemType == DifItemType.File)
                {
                    foreach (string filePath in Directory.GetFiles(path))
                    {
                        yield return filePath;
                    }
                }

                if (itemType == DifItemType.Any || itemType == DifItemType.Folder)
                {
                    foreach (string directory in Directory.GetDirectories(path))
                    {
                        yield return directory;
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
            // The caller owns the returned read-only stream and must dispose it; a missing file
            // throws rather than returning null.
            return File.OpenRead(path);
        }

        public bool LastItemHasPotentialConflict
        {
            // A plain file system read has nothing to conflict with, so this is always false.
            get { return false; }
        }

        public int GetQuickItemCount(Albevan.Remoting.Settings.TFSettings settings, string path)
        {
            List<string> files = new List<string>();
            // The search covers the whole subtree. A missing root throws here, as soon as the
            // method is called, unlike the deferred throw in GetFolderItems.
            foreach (string filePath in Directory.GetFiles(path,"*.*", System.IO.SearchOption.AllDirectories))
            {
                // Only paths that the settings include are counted.
                if (settings.IsFullFilePathIncluded(filePath) && !Directory.Exists(filePath))
                {
                    files.Add(filePath);
                }
            }
            return files.Count;
        }

        #endregion
    }
}
