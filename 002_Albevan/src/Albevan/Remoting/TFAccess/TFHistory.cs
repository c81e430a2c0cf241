/*
 * Collects the version-control history of one item as LizardChangeset records keyed by changeset
 * id, a page at a time, and follows branch changes into the history of their source paths. Both
 * constructors resolve a server path, item version and deletion id and seed a queue with one
 * resume entry for it. Every GetHistory overload ends in the internal GetHistory, which works
 * through that queue until setTotal, passed by reference through nested branch reads, reaches the
 * page size. An entry cut off by a full page goes back to the queue, so the next call resumes it,
 * and results accumulate across calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.TeamFoundation.VersionControl.Client;
using System.IO;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

using Albevan.Remoting.TeamFoundation;

namespace Albevan.Remoting.TFAccess
{
    /// <summary>
    /// Flat, serializable copy of one server changeset, filled by TFHistory.GetHistory; Changes
    /// holds its items in server-path order.
    /// </summary>
    [Serializable]
    public class LizardChangeset
    {
        #region General variables...

        public int ChangesetId;
        public DateTime CreationDate;
        public string Commiter;
        public string Comment;
        /// <summary>
        /// Check-in note fields joined as "Name = Value" pairs separated by ", ", for example "A =
        /// 1, B = 2"; empty when the changeset has none.
        /// </summary>
        public string CheckinNote;
        /// <summary>
        /// Comma-separated work item ids; left null unless history was requested with
        /// includeWorkItems.
        /// </summary>
        public string WorkItemIds;
        /// <summary>
        /// True when the changeset was read for a branch source path rather than the root path; a
        /// re-read replaces the stored record, so the last read decides it.
        /// </summary>
        public bool IsFromBranch;
        public LizardChange[] Changes;

        #endregion
    }

    public class TFHistory
    {
        #region Variables...

        // Member variables
        private string path;
        /// <summary>
        /// Root path on the server; BranchesToFromRootPathOnly compares branch changes against it
        /// and GetServerLatest queries it.
        /// </summary>
        private string serverPath;
        /// <summary>
        /// Changeset version at which the root path is identified; 0 makes the query use the latest
        /// version.
        /// </summary>
        private int serverPathVersion;
        private int serverPathDeletionId;
        private Workspace workspace;
        // Key: Changeset ID, Value: LizardChangeset
        private Dictionary<int, LizardChangeset> changes;
        private BranchResolutionType branchResolutionType;

        /// <summary>
        /// Resume entries still to be read, starting with the root path; the front entry is read
        /// next.
        /// </summary>
        private Queue<IncompleteBranchHistory> incompleteBranchHistories;
        private TFServerConnection connection;
        private bool isMainHistoryFinished;

        #endregion

        #region Construction/destruction...

        public BranchResolutionType BranchResolutionType
        {
            get { return branchResolutionType; }
            set { branchResolutionType = value; }
        }

        /// <summary>
        /// Starts from a local path: the connection and workspace are the ones mapped for it, and
        /// the item is looked up with DeletedState.Any so a deleted item still yields its version
        /// and deletion id from the first result.
        /// </summary>
        public TFHistory(string path)
        {
            this.path = path;
            this.serverPathDeletionId = 0;
            connection = ServerConnections.GetConnectionForPath(path);
            workspace = connection.GetWorkspace(path);
            serverPath = workspace.GetServerItemForLocalItem(path);
            ExtendedItem[][] exItm = workspace.GetExtendedItems(new ItemSpec[] { new ItemSpec(path, RecursionType.None) }, DeletedState.Any, ItemType.Any);
            changes = new Dictionary<int, LizardChangeset>();
            serverPathVersion = exItm[0][0].VersionLocal;
            serverPathDeletionId = exItm[0][0].DeletionId;

            incompleteBranchHistories = new Queue<IncompleteBranchHistory>();
            incompleteBranchHistories.Enqueue(new IncompleteBranchHistory(serverPath, serverPathVersion, serverPathDeletionId));
        }

        /// <summary>
        /// Starts from a server path that may carry a version and deletion id, which
        /// LizardFileAccess splits off; the local path is the workspace mapping of the bare name.
        /// </summary>
        public TFHistory(TFServerConnection connection, string serverPath, Workspace workspace)
        {
            this.connection = connection;
            string name;
            int id, delid;
            LizardFileAccess.GetNameAndVersionFromPath(serverPath, out name, out id, out delid);
            this.serverPath = name;
            this.serverPathVersion = id;
            this.serverPathDeletionId = delid;
            path = workspace.GetLocalItemForServerItem(name);
            this.workspace = workspace;
            changes = new Dictionary<int, LizardChangeset>();
            incompleteBranchHistories = new Queue<IncompleteBranchHistory>();
            // The parameter, not the field, is queued here, so the entry keeps the path as passed;
            // the internal GetHistory splits it again before querying.
            incompleteBranchHistories.Enqueue(new IncompleteBranchHistory(serverPath, serverPathVersion, serverPathDeletionId));
        }

        #endregion

        #region Methods...

        #region Branching

        /// <summary>
        /// Only the queue is emptied, not the collected changesets; the next GetHistory then starts
        /// from the path in its arguments with no resume point, and changesets already held stay
        /// and are not counted again.
        /// </summary>
        public void Reset()
        {
            incompleteBranchHistories.Clear();
        }

        /// <summary>
        /// Dictionary order, so callers cannot rely on these being sorted by id or date.
        /// </summary>
        public IEnumerable<LizardChangeset> Changesets
        {
            get { return changes.Values; }
        }

        public int Count
        {
            get { return changes.Count; }
        }

        /// <summary>
        /// Every public overload starts a fresh page count of zero; 200 is the default page size,
        /// and a from of 0 means up to the latest changeset.
        /// </summary>
        public void GetHistory()
        {
            int setTotal = 0;
            GetHistory(serverPath, serverPathVersion, serverPathDeletionId, false, 0, 200, RecursionType.Full, false, ref setTotal);
        }

        public void GetHistory(RecursionType recursionType)
        {
            int setTotal = 0;
            GetHistory(serverPath, serverPathVersion, serverPathDeletionId, false, 0, 200, recursionType, false, ref setTotal);
        }

        public void GetHistory(int changesetId, RecursionType recursionType)
        {
            int setTotal = 0;
            GetHistory(serverPath, serverPathVersion, serverPathDeletionId, false, changesetId, 200, recursionType, false, ref setTotal);
        }

        public void GetHistory(bool includeWorkItems, int from, int maxCount)
        {
            int setTotal = 0;
            GetHistory(serverPath, serverPathVersion, serverPathDeletionId, includeWorkItems, from, maxCount, RecursionType.Full, false, ref setTotal);
        }

        public void GetHistory(bool includeWorkItems, int from, int maxCount, RecursionType recursionType)
        {
            int setTotal = 0;
            GetHistory(serverPath, serverPathVersion, serverPathDeletionId, includeWorkItems, from, maxCount, recursionType, false, ref setTotal);
        }

        // This method enables us to get the history from a single tf-path, bypassing any ovelapping history searches
        private int GetHistory(string path, bool includeWorkItems, int from, int maxCount, RecursionType recursionType, bool isFromBranch, ref int setTotal)
        {
            // Builds a resume entry for a branch source path and puts it at the front of the
            // queue, so it is read next: within this call if the page still has room, otherwise
            // first in the following call.
            int version, delid;
            string pathNoVer;
            LizardFileAccess.GetNameAndVersionFromPath(path, out pathNoVer, out version, out delid);
            IncompleteBranchHistory incompHistory = new IncompleteBranchHistory(pathNoVer, version, delid);
            incompHistory.IsFromBranch = true;
            incompHistory.procesedFromChangeset = from;
            List<IncompleteBranchHistory> temp = new List<IncompleteBranchHistory>(incompleteBranchHistories);
            temp.Insert(0, incompHistory);
            incompleteBranchHistories = new Queue<IncompleteBranchHistory>(temp);
            return GetHistory(pathNoVer, version, delid, includeWorkItems, from, maxCount, recursionType, true, ref setTotal);
        }

        // This is the one that is used internally to resolve branching, it takes into consideration that we have already processed some folders.
        private int GetHistory(string path, int version, int deletionId, bool includeWorkItems, int from, int setSize, RecursionType recursionType, bool isFromBranch, ref int setTotal)
        {
            // maxCount may grow by one below for resumed entries, while setSize stays the page
            // limit.
            int maxCount = setSize;
            IncompleteBranchHistory incompleteBranchHistory;
            // The queue takes priority over the arguments, which are used only when the queue is
            // empty or the page is already full; the loop then does not run, and the queue keeps
            // its entries. Calling again after a full page therefore resumes the path that was
            // re-queued.
            if (incompleteBranchHistories.Count > 0 && setTotal < setSize)
                incompleteBranchHistory = incompleteBranchHistories.Dequeue();
            else
                incompleteBranchHistory = new IncompleteBranchHistory(path, version, deletionId);

            // Each pass reads one queue entry; the loop ends when the page is full or no entry
            // remains.
            while ((setTotal < setSize) && incompleteBranchHistory != null)
            {
                path = incompleteBranchHistory.serverPath;
                version = incompleteBranchHistory.serverPathVersion;
                deletionId = incompleteBranchHistory.serverPathDeletionId;
                isFromBranch = incompleteBranchHistory.IsFromBranch;
                // fromVer is the version at which the path is identified, not a range bound; the
                // range runs from changeset 1 up to toVer.
                VersionSpec fromVer = version == 0 ? VersionSpec.Latest : new ChangesetVersionSpec(version);
                // A resumed entry restarts at the last changeset it reached, and that upper bound
                // is inclusive: with a page of 200 and a stop at 5000, the query asks for 201
                // changesets from 5000 down, and 5000 itself adds nothing to setTotal.
                if (incompleteBranchHistory.procesedToChangeset != 0)
                {
                    from = incompleteBranchHistory.procesedToChangeset;
                    maxCount = setSize + 1; // we must compensate by fetching extra changeset
                }
                VersionSpec toVer = from == 0 ? VersionSpec.Latest : new ChangesetVersionSpec(from);

                string pathName;
                int temp;
                LizardFileAccess.GetNameAndVersionFromPath(path, out pathName, out temp);
                VersionControlServer server = connection.VersionControlServer;
                // QueryHistory returns changesets newest first with their changes included, so the
                // page fills from the top of the range downward.
                IEnumerable enumerable = server.QueryHistory(pathName, fromVer,
                       deletionId, recursionType, "", new ChangesetVersionSpec(1), toVer, maxCount, true, false);
                // Shared by all changesets of this query, so a branch source fetched once is not
                // fetched again for a later changeset.
                List<string> pathesChecked = new List<string>(); // Helper list to avoid several queries for same changeset

                try
                {
                    bool maxCountReached = false;
                    foreach (Changeset tfChangeset in enumerable)
                    {
                        LizardChangeset changeset = new LizardChangeset();
                        string checkinNoteString = string.Empty;

                        List<LizardChange> changesetChanges = new List<LizardChange>();
                        // TFS "Bug":
                        // If we add a brand new file to a folder subsequently deleted,
                        // the changeset services will say that the file was first added
                        // and then deleted. We sort the changesets so that we
                        // process add-changes before delete-changes to avoid this problem.
                        List<Change> sortedChanges = new List<Change>(tfChangeset.Changes);
                        // The sort is a plain string comparison of server paths, so Changes ends
                        // up in path order.
                        sortedChanges.Sort(ChangeSorter);

                        changeset.ChangesetId = tfChangeset.ChangesetId;
                        changeset.CreationDate = tfChangeset.CreationDate;
                        changeset.Commiter = tfChangeset.Committer;
                        changeset.Comment = tfChangeset.Comment;
                        // Recorded before the changeset is finished, so a break below leaves the
                        // resume point at this changeset.
                        incompleteBranchHistory.procesedToChangeset = changeset.ChangesetId;
                        // Only ids not yet held count toward the page; a re-read replaces the
                        // stored record.
                        if (!changes.ContainsKey(changeset.ChangesetId))
                            setTotal++;
                        // Stored now and filled in below; the dictionary holds this same object,
                        // so the later assignments show through.
                        changes[changeset.ChangesetId] = changeset;

                        List<string> recursiveItemQueryPaths = new List<string>();
                        foreach (Change tfChange in sortedChanges)
                        {
                            LizardChange changesetChange = new LizardChange();
                            changesetChange.ChangeType = ((ChangeType)tfChange.ChangeType).ToString();
                            changesetChange.ServerItem = tfChange.Item.ServerItem;
                            changesetChanges.Add(changesetChange);

                            if ((((ChangeType)tfChange.ChangeType) & ChangeType.Branch) == ChangeType.Branch)
                            {
                                // && binds tighter than ||: every branch change is followed under
                                // RecursiveBranchToResolution, but under
                                // BranchesToFromRootPathOnly only a change to the root path
                                // itself.
                                if (branchResolutionType == BranchResolutionType.RecursiveBranchToResolution ||
                                    branchResolutionType == BranchResolutionType.BranchesToFromRootPathOnly && tfChange.Item.ServerItem == serverPath)
                                {
                                    recursiveItemQueryPaths.Add(tfChange.Item.ServerItem);
                                }
                            }
                        }
                        if (recursiveItemQueryPaths.Count > 0)
                        {
                            // Sub-paths of another branched path are dropped so one branch is
                            // queried once per changeset.
                            List<string> uniquePaths = GetUniquePaths(recursiveItemQueryPaths);
                            foreach (string uniqueBranchPath in uniquePaths)
                            {
                                string fromPath = string.Empty;
                                // Nested reads add to the same setTotal, so branch histories use
                                // up the current page; the returned changeset is not used here.
                                int currentMax = GetBranchHistory(uniqueBranchPath, new ChangesetVersionSpec(changeset.ChangesetId), ref fromPath, setSize, includeWorkItems, recursionType, pathesChecked, ref setTotal);
                            }
                        }

                        // Produce checkin note field value string
                        foreach (CheckinNoteFieldValue value in tfChangeset.CheckinNote.Values)
                        {
                            checkinNoteString += (checkinNoteString == string.Empty ? "" : ", ") +
                                string.Format("{0} = {1}", value.Name, value.Value);
                        }

                        changeset.Changes = changesetChanges.ToArray();
                        changeset.CheckinNote = checkinNoteString;
                        changeset.IsFromBranch = isFromBranch;
                        if (includeWorkItems)
                        {
                            List<string> workItem = new List<string>();
                            foreach (WorkItem workItemFetched in tfChangeset.WorkItems)
                                workItem.Add(workItemFetched.Id.ToString());

                            changeset.WorkItemIds = String.Join(",", workItem.ToArray());
                        }

                        // Checked only after the changeset and its branch sources are handled, so
                        // the changeset that fills the page is stored complete.
                        if (setTotal >= setSize)
                        {
                            maxCountReached = true;
                            break;
                        }
                    }

                    if (maxCountReached)
                    {
                        // Goes to the back: entries already waiting, such as branch sources queued
                        // during this read, come before it on the next call.
                        incompleteBranchHistories.Enqueue(incompleteBranchHistory);
                    }
                    else
                    {
                        // This entry ran out of changesets, so it is dropped and the next waiting
                        // one is read.
                        if (incompleteBranchHistories.Count > 0)
                            incompleteBranchHistory = incompleteBranchHistories.Dequeue();
                        else
                            incompleteBranchHistory = null;
                    }

                    // Rewritten after every entry, so it ends true only when the last entry read
                    // was not a branch source and did not stop at the page limit.
                    IsMainHistoryFinished = !maxCountReached && !isFromBranch;
                }
                catch (Exception e)
                {
                    // Any failure while reading ends this call's loop; the entry is not queued
                    // again, so later calls do not read its remaining history.
                    string msg = e.Message;
                    incompleteBranchHistory= null;
                }
            }
            return setTotal;
        }

        public bool IsMainHistoryFinished
        {
            get { return isMainHistoryFinished; }
            set { isMainHistoryFinished = value; }
        }

        // Compares two ChangeItems and sorts them by their server item path
        public int ChangeSorter(Change x, Change y)
        {
            // Uses the culture-aware String.CompareTo, so the order depends on the server path
            // alone.
            return x.Item.ServerItem.CompareTo(y.Item.ServerItem);
        }

        public Changeset GetChangesetDetails(int changesetId)
        {
            VersionControlServer server = connection.VersionControlServer;
            Changeset changeSet = server.GetChangeset(changesetId);
            return changeSet;
        }

        /// <summary>
        /// Reads at most two changesets up to versionSpec, newest first, and keeps the last one
        /// seen: for 120 with an earlier change in 97 it returns 97. With one changeset it returns
        /// that one, with none 0.
        /// </summary>
        public int GetPreviousRevisionId(VersionSpec versionSpec)
        {
            string pathName;
            int version, deleteId;
            LizardFileAccess.GetNameAndVersionFromPath(path, out pathName, out version, out deleteId);
            VersionControlServer server = connection.VersionControlServer;
            IEnumerable enumerable = server.QueryHistory(pathName, versionSpec,
                   deleteId, RecursionType.Full, "", new ChangesetVersionSpec(1), versionSpec, 2, false, false);
            int previousRevisionId = 0;
            foreach (Changeset changeSet in enumerable)
            {
                previousRevisionId = changeSet.ChangesetId;
            }
            return previousRevisionId;
        }

        // This method is just used to fetch the right file verion if you do a check out from bi-directionally branched folders
        public int GetServerLatest(VersionSpec versionSpec)
        {
            // Takes up to two newest changesets of the root path and returns the first in which
            // the root path itself is not deleted: if 310 deletes it and 305 edits it, the result
            // is 305. It returns 0 when both delete it or none exist.
            VersionControlServer server = connection.VersionControlServer;
            IEnumerable enumerable = server.QueryHistory(serverPath, versionSpec,
                   serverPathDeletionId, RecursionType.Full, "", new ChangesetVersionSpec(1), VersionSpec.Latest, 2, true, false);
            int serverLatest = 0;
            foreach (Changeset changeSet in enumerable)
            {
                bool itemFound = false;
                foreach (Change change in changeSet.Changes)
                {
                    // Check if our item was deleted in this changeset, then ignore it...
                    if (change.Item.ServerItem == serverPath && ((change.ChangeType & ChangeType.Delete) == ChangeType.Delete))
                    {
                        itemFound = true;
                        break;
                    }
                }

                if (!itemFound)
                {
                    serverLatest = changeSet.ChangesetId;
                    break;
                }
            }
            return serverLatest;
        }

        /// <summary>
        /// Finds where branchedItem was branched from at versionSpec and, if that source has not
        /// been fetched in this query, reads its history into the same page. fromPath returns the
        /// chosen source; the result is the highest branch changeset found, or 0.
        /// </summary>
        public int GetBranchHistory(string branchedItem, ChangesetVersionSpec versionSpec, ref string fromPath, int maxCount, bool includeWorkItems, RecursionType recursionType, List<string> fetchedHistoryPaths, ref int setTotal)
        {
            VersionControlServer server = connection.VersionControlServer;
            BranchHistoryTreeItem[] treeItems = new BranchHistoryTreeItem[0];
            // One ItemSpec is passed, so element 0 holds its branch trees; an item may have
            // several root nodes.
            treeItems = server.GetBranchHistory(new ItemSpec[] { new ItemSpec(branchedItem, RecursionType.None) }, versionSpec)[0];
            fromPath = string.Empty;
            int currentMax = 0;
            string matchPath = branchedItem;
            // Branch targets are matched against server paths, so a local path is mapped through
            // its workspace first.
            if (!branchedItem.StartsWith("$"))
                matchPath = server.GetWorkspace(branchedItem).GetServerItemForLocalItem(branchedItem);

            // There might be several root nodes with branches to the same source
            foreach (BranchHistoryTreeItem treeItem in treeItems)
            {
                // Find the maximum changeset, that should be our main query changeset, also get the source path
                currentMax = GetMaxBranchChangeSet(matchPath, treeItem, currentMax, ref fromPath);
            }
            // Now, if we got some changes, get the changeset history for the source path
            if (currentMax != 0)
            {
                // A source is skipped when it or its parent folder was already fetched;
                // Path.GetDirectoryName turns '/' into '\', which Replace undoes. The source is
                // read up to currentMax - 1 because the branch changeset is already in the
                // results: a branch made in 500 reads its source up to 499.
                if (!fetchedHistoryPaths.Contains(fromPath) && !fetchedHistoryPaths.Contains(Path.GetDirectoryName(fromPath).Replace('\\', '/')))
                {
                    fetchedHistoryPaths.Add(fromPath);
                    // Now fetch the history for that path...
                    GetHistory(fromPath, includeWorkItems, currentMax - 1, maxCount, recursionType, true, ref setTotal);
                }
            }

            return currentMax;
        }

        /// <summary>
        /// Walks the branch tree depth first. A node counts when it has a source, its target lies
        /// under matchPath and its changeset is at least currentMax, which it then becomes.
        /// </summary>
        private int GetMaxBranchChangeSet(string matchPath, BranchHistoryTreeItem treeItem, int currentMax, ref string fromPath)
        {
            string itemToPath = string.Empty;
            Item toItem = treeItem.Relative.BranchToItem;
            Item fromItem = treeItem.Relative.BranchFromItem;
            if (fromItem != null)
                itemToPath = fromItem.ServerItem;

            if (fromItem != null && toItem.ServerItem.StartsWith(matchPath) && currentMax <= toItem.ChangesetId)
            {
                currentMax = toItem.ChangesetId;
                string temp = fromPath;
                // Only a positive index cuts the string, so a ';' at index 0 is not trimmed.
                int trimIndex = fromPath.IndexOf(';');
                if (trimIndex > 0)
                    temp = temp.Substring(0, trimIndex);

                // fromPath is replaced only when empty or when the new source is shorter than the
                // stored one without its text from ';' on, so among nodes that qualify as they are
                // visited, the shortest source path is kept.
                if (fromItem.ServerItem.Length < temp.Length || string.IsNullOrEmpty(fromPath))
                    fromPath = LizardFileAccess.SetPathVersionAndDeletionId(fromItem.ServerItem, fromItem.ChangesetId, fromItem.DeletionId);
            }

            foreach (BranchHistoryTreeItem childItem in treeItem.Children)
            {
                currentMax = GetMaxBranchChangeSet(matchPath, childItem, currentMax, ref fromPath);
            }
            return currentMax;
        }

        // This methods sorts a list of paths and removes any doublettes, we need this to avoid a bunch of extra queries to database we do not need, e.g:
        // c:\path1\ and c:\path1\subfolder is the same thing
        public List<string> GetUniquePaths(List<string> paths)
        {

            // Sorts the caller's list in place and keeps a path only if it does not lie under the
            // last kept one: "$/P/A", "$/P/A/x", "$/P/B" gives "$/P/A" and "$/P/B". The '/' in the
            // test keeps "$/P/AB" apart from "$/P/A", and an exact repeat is kept because it lacks
            // that '/'.
            List<string> filteredList = new List<string>();
            if (paths.Count == 0) 
                return filteredList;
            
            paths.Sort();
            string currentString = paths[0];
            filteredList.Add(currentString);
            for (int i = 1; i < paths.Count; ++i)
            {
                if (!paths[i].StartsWith(currentString + "/"))
                {
                    currentString = paths[i];
                    filteredList.Add(currentString);
                }
            }
            return filteredList;
        }
        #endregion

        #region Classes private

        /// <summary>
        /// Resume point for one path: where to query and, in procesedToChangeset, the last
        /// changeset reached, 0 until reading begins.
        /// </summary>
        private class IncompleteBranchHistory
        {
            public string serverPath;
            public int serverPathVersion;
            public int serverPathDeletionId;
            public bool IsFromBranch;
            public int procesedFromChangeset = 0;
            public int procesedToChangeset = 0;
            public int blockSize = 200;


            public IncompleteBranchHistory(string serverPath, int serverPathVersion, int serverPathDeleteionId)
            {
                this.serverPath = serverPath;
                this.serverPathVersion = serverPathVersion;
                serverPathDeletionId = serverPathDeleteionId;

            }
        }

        #endregion

        #endregion
    }
}
