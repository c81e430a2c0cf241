// Stand-in for the Team Foundation version control client: the local workspaces and their
// working folders, as far as TFServerConnection uses them. The workspaces this machine knows
// come from the stand-in's own workspace file (see Workstation).
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class VersionControlServer
    {
    }

    /// <summary>
    /// One mapping of a workspace: a local folder and the server folder it holds.
    /// </summary>
    public class WorkingFolder
    {
        public WorkingFolder(string serverItem, string localItem)
        {
            ServerItem = serverItem;
            LocalItem = localItem;
        }

        public string ServerItem { get; private set; }

        public string LocalItem { get; private set; }

        /// <summary>
        /// True for the folder itself and everything below it.
        /// </summary>
        internal bool Holds(string localPath)
        {
            string folder = LocalItem.TrimEnd('/', '\\');
            return localPath == folder || localPath.StartsWith(folder + "/") || localPath.StartsWith(folder + "\\");
        }
    }

    public class Workspace
    {
        private List<WorkingFolder> folders;

        internal Workspace(List<WorkingFolder> folders)
        {
            this.folders = folders;
        }

        /// <summary>
        /// The innermost working folder that holds the item, or null.
        /// </summary>
        public WorkingFolder GetWorkingFolderForLocalItem(string localItem)
        {
            WorkingFolder found = null;
            foreach (WorkingFolder folder in folders)
                if (folder.Holds(localItem) && (found == null || folder.LocalItem.Length > found.LocalItem.Length))
                    found = folder;
            return found;
        }
    }

    public class WorkspaceInfo
    {
        internal List<WorkingFolder> Folders = new List<WorkingFolder>();

        public Workspace GetWorkspace(TeamFoundationServer server)
        {
            return new Workspace(Folders);
        }
    }

    /// <summary>
    /// This machine. Its workspaces are read from the workspace file, workspaces.txt in a
    /// TeamFoundation folder under the user's application data, one working folder a line: the
    /// workspace name, the server address, the local folder and the server folder, tab-separated
    /// (the address is kept for the reader; the stand-in connects to nothing).
    /// Lines starting with # are comments.
    /// </summary>
    public class Workstation
    {
        private static Workstation current = new Workstation();

        public static Workstation Current
        {
            get { return current; }
        }

        private static string WorkspaceFile
        {
            get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TeamFoundation"), "workspaces.txt"); }
        }

        /// <summary>
        /// The workspace holding the path, or null when no workspace here maps it.
        /// </summary>
        public WorkspaceInfo GetLocalWorkspaceInfo(string path)
        {
            Dictionary<string, WorkspaceInfo> workspaces = new Dictionary<string, WorkspaceInfo>();
            WorkspaceInfo found = null;
            if (!File.Exists(WorkspaceFile))
                return null;
            foreach (string line in File.ReadAllLines(WorkspaceFile))
            {
                string[] fields = line.Split('\t');
                if (line.StartsWith("#") || fields.Length < 4)
                    continue;
                WorkspaceInfo info;
                if (!workspaces.TryGetValue(fields[0], out info))
                    workspaces[fields[0]] = info = new WorkspaceInfo();
                WorkingFolder folder = new WorkingFolder(fields[3], fields[2]);
                info.Folders.Add(folder);
                if (found == null && folder.Holds(path))
                    found = info;
            }
            return found;
        }
    }
}
