/*
 * Defines the contract shared by the file-system, local-workspace and server repositories, with
 * DifItemType choosing whether listings return files, folders or both.
 */
using System.Collections.Generic;
using System.IO;

using Microsoft.TeamFoundation.VersionControl.Client;
using Albevan.Remoting.Settings;

namespace Albevan.MonitorLizard.TFAccess
{
  public enum DifItemType
  {
    Any = 0,
    Folder = 1,
    File = 2
  }

  public interface IDifRepository
  {
    bool FolderExists(string path);
    bool FileExists(string path);
    bool FileOrFolderExists(string path);
    IEnumerable<string> GetFolderItems(string path, DifItemType itemType);
    Stream GetFileItemStream(string path);
    bool LastItemHasPotentialConflict { get; }
    int GetQuickItemCount(TFSettings settings, string path);
  }
}
