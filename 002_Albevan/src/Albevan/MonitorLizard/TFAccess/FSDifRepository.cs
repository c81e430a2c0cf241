/*
 * Answers the repository questions straight from the local file system. Existence checks map to
 * Directory.Exists and File.Exists, listings and reads use the folders and files as they stand,
 * and no item ever reports a potential conflict. Items are plain paths, so this class fits
 * wherever the server-backed repositories are used.
 */
using System.Collections.Generic;
using System.IO;

namespace Albevan.MonitorLizard.TFAccess
{
  public class FSDifRepository : IDifRepository
  {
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
    /// This is an iterator, so the DirectoryNotFoundException for a missing folder is raised on
    /// first enumeration, not at the call. With Any, files come before folders.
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
      return File.OpenRead(path);
    }

    public bool LastItemHasPotentialConflict { get { return false; } }

    public int GetQuickItemCount(Albevan.Remoting.Settings.TFSettings settings, string path)
    {
      List<string> filesToCommit = new List<string>();

      // Counts every file the settings include, at any depth below path; a folder with no files
      // gives 0.
      string[] files =  Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);

      foreach (string file in files)
      {
        // Ignore items in the contents
        if ((settings.IsFullFilePathIncluded(file)) && !Directory.Exists(file))
        {
          filesToCommit.Add(file);
        }
      }

      return filesToCommit.Count;
    }
  }
}
