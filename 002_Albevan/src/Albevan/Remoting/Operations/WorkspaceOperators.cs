/*
 * Wraps one TFS Workspace and its server connection to run version control operations: gets,
 * pending adds, edits, renames and deletes, undo, check-in, shelving, branching, mapping and
 * undelete. It also queries items, conflicts, pending changes and version numbers. Both Get
 * overloads attach the server's Getting handler for the length of the workspace get, so each
 * downloaded item is reported to the optional busy message receiver and counted. They then pass
 * the affected local paths to ServerFunctions.StatusScanEx. CheckIn and Shelve load work items
 * from a WorkItemStore opened on the connection's server and attach them to the changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Albevan.Remoting.Server;
using Albevan.Remoting.Commands;
using Lizard.Remoting.TFAccess;
using Albevan.Remoting.TFAccess;
using Albevan.Remoting.TeamFoundation;

namespace Albevan.Remoting.Operations
{
    public class WorkspaceOperators {
        /// <summary>
        /// The signatures match CheckIn and the string-path Get overload, so those methods can be
        /// bound to these delegate types.
        /// </summary>
        public delegate int CheckInDelegate(PendingChange[] changes, string comments, int[] workItems, bool resolveWorkItems);
        public delegate GetStatus GetDelegate(string[] pathlist, VersionSpec versionSpec, RecursionType recursionType, bool overwrite, bool forceAll);

        /// <summary>
        /// Shared by every operation; all paths are resolved against this workspace's mappings.
        /// </summary>
        Workspace workspace;
        /// <summary>
        /// May be null; the Getting handler then skips the message but still counts the item.
        /// </summary>
        IBusyMessageReceiver busyMessageReceiver;
        /// <summary>
        /// Gives access to the server for work items, history and overlay generation, and to the
        /// settings that can override the shelveset owner.
        /// </summary>
        TFServerConnection connection;

        public WorkspaceOperators(TFServerConnection connection, Workspace workspace)
            : this(connection, workspace, null) {
        }
        public WorkspaceOperators(TFServerConnection connection, Workspace workspace, IBusyMessageReceiver busyMessageReceiver) {
            this.connection = connection;
            this.workspace = workspace;
            this.busyMessageReceiver = busyMessageReceiver;
        }

        /// <summary>
        /// Can be changed between or during gets, because the Getting handler reads the field on
        /// each event rather than capturing it.
        /// </summary>
        public IBusyMessageReceiver BusyMessageReceiver {
            get { return busyMessageReceiver; }
            set { busyMessageReceiver = value; }
        }

        public GetStatus Get(string[] pathlist, VersionSpec versionSpec, RecursionType recursionType, bool overwrite, bool forceAll) {
            // The handler is removed again once the get is done, so each get raises the progress
            // message once.
            workspace.VersionControlServer.Getting += new GettingEventHandler(VersionControlServer_Getting);
            // Flags start at None and are OR-ed in: overwrite adds Overwrite and forceAll adds
            // GetAll, so both true gives Overwrite | GetAll.
            GetOptions options = GetOptions.None;
            if (overwrite) options |= GetOptions.Overwrite;
            
            if (forceAll) options |= GetOptions.GetAll;
            GetStatus getStatus = workspace.Get(pathlist, versionSpec, recursionType, options);
            // Removal works with a fresh delegate instance because delegates compare equal when
            // target and method match.
            workspace.VersionControlServer.Getting -= new GettingEventHandler(VersionControlServer_Getting);

            List<String> pathInfoList = new List<string>();
            foreach(string path in pathlist) {
                // Paths starting with "$" are server paths and are mapped to their local item, so
                // the scan list holds local paths; for example "$/Proj/a.cs" becomes the mapped
                // file under the workspace folder, while local paths pass through unchanged.
                if (path.StartsWith("$")) pathInfoList.Add(workspace.GetLocalItemForServerItem(path));
                else pathInfoList.Add(path);
            }
            ServerFunctions functions = new ServerFunctions();
            functions.StatusScanEx(pathInfoList.ToArray(), false);
            return getStatus;
        }
        /// <summary>
        /// Incremented once per Getting event over the lifetime of this instance and never reset
        /// between gets.
        /// </summary>
        int getCount = 0;
        /// <summary>
        /// Builds one GetRequest per ItemSpec, all at the same versionSpec, so a whole set of items
        /// is fetched in a single workspace call with each spec keeping its own recursion.
        /// </summary>
        public GetStatus Get(ItemSpec[] itemspecs, VersionSpec versionSpec, bool overwrite, bool forceAll) {

            List<GetRequest> requestQue = new List<GetRequest>();
            foreach (ItemSpec itemspec in itemspecs) {
                requestQue.Add(new GetRequest(itemspec, versionSpec));
            }
            GetRequest[] requests = requestQue.ToArray();
            workspace.VersionControlServer.Getting += new GettingEventHandler(VersionControlServer_Getting);
            GetOptions options = GetOptions.None;
            if (overwrite) options |= GetOptions.Overwrite;

            if (forceAll) options |= GetOptions.GetAll;
            GetStatus getStatus = workspace.Get(requests, options);
            workspace.VersionControlServer.Getting -= new GettingEventHandler(VersionControlServer_Getting);

            List<String> pathInfoList = new List<string>();
            foreach (ItemSpec itemspec in itemspecs) {
                string path = itemspec.Item;
                if (path.StartsWith("$")) path = workspace.GetLocalItemForServerItem(path);
                if (!pathInfoList.Contains(Path.GetDirectoryName(path))) {
                    pathInfoList.Add(path);
                }
            }
            ServerFunctions functions = new ServerFunctions();
            functions.StatusScanEx(pathInfoList.ToArray(), false);
            return getStatus;
        }


        /// <summary>
        /// The local pending change is undone first. If a conflict remains, the latest server copy
        /// is downloaded over the file, and the first conflict is resolved and removed locally. A
        /// non-recursive get with GetAll | Overwrite then forces the file to versionSpec, whatever
        /// the workspace believes is on disk.
        /// </summary>
        public GetStatus GetWithForcedResolve(string path, VersionSpec versionSpec) {

            workspace.Undo(path);
            Conflict[] conflicts = workspace.QueryConflicts(new string[] {path} , false);
            if (conflicts.Length > 0) {
                Item item = workspace.VersionControlServer.GetItem(workspace.GetServerItemForLocalItem(path));

                item.DownloadFile(path);
                workspace.ResolveConflict(conflicts[0]);
                workspace.RemoveLocalConflict(conflicts[0]);
            }

            GetStatus getStatus = workspace.Get(new string[] { path }, versionSpec, RecursionType.None, GetOptions.GetAll | GetOptions.Overwrite);
            return getStatus;
        }
        /// <summary>
        /// Runs once per item the server reports during a get, with SourceLocalItem naming the
        /// local file being written.
        /// </summary>
        void VersionControlServer_Getting(object sender, GettingEventArgs e) {
            if (busyMessageReceiver != null) busyMessageReceiver.SendMessage(string.Format("Getting {0}", e.SourceLocalItem));
            getCount++;
        }
       
        public void PendAdd(string[] files) {
            // The true argument makes the add recursive, so a folder path also pends its contents.
            workspace.PendAdd(files, true);
        }
        public void PendEdit(string[] files) {
            // Full recursion means a folder path pends edits on everything beneath it.
            workspace.PendEdit(files, RecursionType.Full);
        }
        public void PendEdit(string[] files, LockLevel lockLevel) {
            // Passes "Auto" as the file type so only the lock level is chosen by the caller.
            PendEdit(files, "Auto", lockLevel);
        }
        public void PendEdit(string[] files, string type, LockLevel lockLevel) {
            workspace.PendEdit(files, RecursionType.Full, type, lockLevel);
        }
        public void PendRename(string file, string newname) {
            // newname is a name only and stays in the same folder; for example "C:\ws\a.cs" with
            // "b.cs" pends a rename to "C:\ws\b.cs".
            workspace.PendRename(file, Path.Combine(Path.GetDirectoryName(file), newname));
        }
        public void PendDelete(string[] files) {
            // Deletes recursively and takes a CheckOut lock on the deleted items.
            workspace.PendDelete(files, RecursionType.Full, LockLevel.CheckOut);
        }

        public void UndoPending(PendingChange[] changes) {
            workspace.Undo(changes);
        }

        /// <summary>
        /// Each id in workItems is loaded from the store and given the same action: Resolve if
        /// resolveWorkItems is true, otherwise Associate. An empty array checks in with no work
        /// items. The result is the changeset number returned by workspace.CheckIn.
        /// </summary>
        public int CheckIn(PendingChange[] changes, string comments, int[] workItems, bool resolveWorkItems) {

            WorkItemStore workItemStore = new WorkItemStore(connection.TeamFoundationServer);
            List<WorkItemCheckinInfo> workItemInfo = new List<WorkItemCheckinInfo>();
            foreach (int workitem in workItems) {
                WorkItemCheckinInfo info = new WorkItemCheckinInfo(workItemStore.GetWorkItem(workitem),resolveWorkItems ? WorkItemCheckinAction.Resolve : WorkItemCheckinAction.Associate);
                workItemInfo.Add(info);
            }

            return workspace.CheckIn(changes, comments, null, workItemInfo.ToArray(),null);
        }

        public string Shelve(PendingChange[] changes, string name, string comments, int[] workItems, bool replaceExisting, bool revertChanges) {

            WorkItemStore workItemStore = new WorkItemStore(connection.TeamFoundationServer);
            List<WorkItemCheckinInfo> workItemInfo = new List<WorkItemCheckinInfo>();
            foreach (int workitem in workItems) {
                // revertChanges decides both the work item action here and the Move option below.
                WorkItemCheckinInfo info = new WorkItemCheckinInfo(workItemStore.GetWorkItem(workitem), revertChanges ? WorkItemCheckinAction.Resolve : WorkItemCheckinAction.Associate);
                workItemInfo.Add(info);
            }
            // The shelveset owner is the workspace owner unless the connection settings name a
            // user. The chosen name is returned so the caller knows under which owner the
            // shelveset was stored.
            string userName = workspace.OwnerName;
            if (!string.IsNullOrEmpty(connection.Settings.User)) userName = connection.Settings.User;
            Shelveset shelveSet = new Shelveset(workspace.VersionControlServer, name, userName);
            shelveSet.Comment = comments;
            shelveSet.WorkItemInfo = workItemInfo.ToArray();

            ShelvingOptions options = ShelvingOptions.None;
            // Replace lets a shelveset with the same name and owner be overwritten, and Move
            // removes the shelved pending changes from the workspace.
            if (replaceExisting) options |= ShelvingOptions.Replace;
            if (revertChanges) options |= ShelvingOptions.Move;
            workspace.Shelve(shelveSet, changes, options);

            return userName;
        }

        /// <summary>
        /// Version 0 means the latest version.
        /// </summary>
        public LizardTFItems GetTFItems(string[] pathList) {
            return GetTFItems(pathList, 0);
        }

        /// <summary>
        /// Each local path is mapped to its server path and previewed with a get at the given
        /// changeset (latest when version is 0, otherwise for example ChangesetVersionSpec(1234)),
        /// so nothing is written to disk. Extended items for all paths are then read recursively.
        /// Recursive conflicts and pending changes for the same local paths are added, and
        /// everything is merged into one LizardTFItems.
        /// </summary>
        public LizardTFItems GetTFItems(string[] pathList, int version) {
            LizardTFItems tfItems = new LizardTFItems();
            List<ItemSpec> itemSpecList = new List<ItemSpec>();
            List<string> pathlist = new List<string>();
            foreach (string path in pathList) {
                VersionSpec vSpec = VersionSpec.Latest;
                if (version != 0) vSpec = new ChangesetVersionSpec(version);

                string serverPath = workspace.GetServerItemForLocalItem(path);
                GetRequest request = new GetRequest(serverPath, RecursionType.Full, vSpec);
                GetStatus status = workspace.Get(request, GetOptions.Preview);
                ItemSpec itemSpec = new ItemSpec(serverPath, RecursionType.Full);
                itemSpecList.Add(itemSpec);
                pathlist.Add(path);
            }

            // Returns one array per ItemSpec, in the same order; the loop below flattens them into
            // tfItems.
            ExtendedItem[][] extendedItems = workspace.GetExtendedItems(itemSpecList.ToArray(), DeletedState.NonDeleted, ItemType.Any);

            List<String> downloadedFiles = new List<string>();
            foreach (ExtendedItem[] items in extendedItems) {
                tfItems.AddRange(items);
            }

            string[] folderPathList = pathlist.ToArray();
            Conflict[] conflicts = workspace.QueryConflicts(folderPathList, true);
            tfItems.AddRange(conflicts);

            PendingChange[] pendingChanges = workspace.GetPendingChanges(folderPathList, RecursionType.Full, true);
            tfItems.AddRange(pendingChanges);

            return tfItems;
        }

        /// <summary>
        /// Copies the given paths and queries their conflicts recursively, so a folder path returns
        /// conflicts on everything beneath it.
        /// </summary>
        public Conflict[] GetConflicts(string[] pathList) {
            List<string> pathmapingList = new List<string>();
            foreach (string path in pathList) {
                pathmapingList.Add(path);
            }
            string[] folderPathList = pathmapingList.ToArray();
            Conflict[] conflicts = workspace.QueryConflicts(folderPathList, true);
            return conflicts;
        }


        /// <summary>
        /// Reads the extended item for one path, without recursion, and hands it to
        /// GenerateOverlayInfo to produce its file status. Any exception is swallowed, including an
        /// index error when no item is found, so a failure produces no status and no error.
        /// </summary>
        public void ParseSingleFile(string path) {
            try {
                ExtendedItem tfItem = workspace.GetExtendedItems(new ItemSpec[] { new ItemSpec(path, RecursionType.None) }, DeletedState.NonDeleted, ItemType.Any)[0][0];

                GenerateOverlayInfo generateOverlayInfo = new GenerateOverlayInfo(connection);

                generateOverlayInfo.GenerateFileStatus(0, tfItem, null, true, null, false);
            }
            catch { }
        }



        private void LoadTFConflicts(LizardTFItems tfItems, string[] pathList) {

        }

        /// <summary>
        /// The path is split by LizardFileAccess into item path, version and item id, and a version
        /// above 0 selects that changeset instead of latest. Outputs start at 0 and empty. A failed
        /// server lookup is ignored, leaving them so. A file takes its changeset id as server
        /// version, while a folder asks TFHistory. If the workspace knows the item, its extended
        /// info sets the local version, the local path and VersionLatest as server version,
        /// replacing the earlier value.
        /// </summary>
        public void GetVersionInfo(string path, out string localPath, out string serverPath, out int localVersion, out int serverVersion) {
            int version = 0;
            int itemId = 0;

            string itemPath;
            LizardFileAccess.GetNameAndVersionFromPath(path, out itemPath, out version, out itemId);

            VersionSpec vSpec = VersionSpec.Latest;
            if (version > 0) vSpec = new ChangesetVersionSpec(version);

            serverVersion = localVersion = 0;
            serverPath = localPath = string.Empty;
            Item latestItem=null;
            try {
                latestItem = workspace.VersionControlServer.GetItem(itemPath, vSpec, itemId);
            }catch{}
            if (latestItem != null) {
                serverPath = latestItem.ServerItem;
                if (latestItem.ItemType == ItemType.File) serverVersion = latestItem.ChangesetId;
                else {
                    TFHistory history = new TFHistory(connection, path, workspace);

                    serverVersion = history.GetServerLatest(vSpec);
                }
            }

            ExtendedItem[] extendedItems = workspace.GetExtendedItems(new ItemSpec[] { new ItemSpec(itemPath, RecursionType.None) }, DeletedState.Any, ItemType.Any)[0];

            if (extendedItems.Length > 0) {
                ExtendedItem extendedItem = extendedItems[0];
                localVersion = extendedItem.VersionLocal;
                serverVersion = extendedItem.VersionLatest;
                localPath = extendedItem.LocalItem;
            }

        }

        /// <summary>
        /// The source string carries both path and version, which LizardFileAccess splits. The
        /// branch is pended without a lock, and updateDisk decides whether the branched files are
        /// written locally.
        /// </summary>
        public void Branch(string sourcePathAndVersion, string targetPath, bool updateDisk) {
            string sourcePath;
            VersionSpec fromVersion;
            LizardFileAccess.GetNameAndVersionSpecFromPath(sourcePathAndVersion, out sourcePath, out fromVersion);

            workspace.PendBranch(sourcePath, targetPath, fromVersion, LockLevel.None, updateDisk);
        }

        public PendingChange[] GetPendingChanges(string path, RecursionType recursionType) {
            return workspace.GetPendingChanges(path, recursionType);
        }

        public void CreateMapping(string serverItem, string localItem) {
            // Maps serverItem to localItem in this workspace, so later gets place that server
            // folder under the local path.
            workspace.CreateMapping(new WorkingFolder(serverItem, localItem));
        }

        public void PendUndelete(string path, int deleteionId) {
            // deleteionId identifies which deleted item at that path is restored.
            workspace.PendUndelete(path, deleteionId);
        }
    }
}
