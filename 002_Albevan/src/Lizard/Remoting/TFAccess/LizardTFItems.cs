/*
 * Gathers Team Foundation version-control records (items, extended items, pending changes and
 * conflicts) into four dictionaries keyed by item id, then joins them per id into TFInfoSet
 * bundles. Callers fill the store with Add or AddRange, and afterwards the indexer and the
 * enumerating properties build a fresh TFInfoSet for each id. Adding extended items also tracks
 * the shortest server directory seen, which RootPath exposes. The enumerations are lazy and read
 * the dictionaries while being iterated, so adding records during such a loop makes the dictionary
 * enumerator throw.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Lizard.Remoting.TFAccess
{
    /// <summary>
    /// Holds whatever records exist for one item id; a field stays null when no record of that kind
    /// was added for the id.
    /// </summary>
    public class TFInfoSet
    {
        public Item Item;
        public ExtendedItem ExtendedItem;
        public PendingChange PendingChange;
        public Conflict Conflict;

        public TFInfoSet(Item item, ExtendedItem extItem, PendingChange pendingChange, Conflict conflict)
        {
            Item = item;
            ExtendedItem = extItem;
            PendingChange = pendingChange;
            Conflict = conflict;
        }

        public TFInfoSet() {}
    }

    public class LizardTFItems
    {
        /// <summary>
        /// All four maps are keyed by item id, and a later record with the same id replaces the
        /// earlier one.
        /// </summary>
        Dictionary<int, Item> items;
        Dictionary<int, ExtendedItem> extItems;
        Dictionary<int, PendingChange> pendingChanges;
        Dictionary<int, Conflict> conflicts;
        /// <summary>
        /// Stays null until the first ExtendedItem is added, so RootPath may only be read after
        /// that.
        /// </summary>
        string rootPath;

        public LizardTFItems()
        {
            items = new Dictionary<int, Item>();
            extItems = new Dictionary<int, ExtendedItem>();
            pendingChanges = new Dictionary<int, PendingChange>();
            conflicts = new Dictionary<int, Conflict>();
        }

        public void AddRange(Item[] items)
        {
            foreach (Item item in items)
                Add(item);
        }

        public void AddRange(ExtendedItem[] extItems)
        {
            foreach (ExtendedItem extItem in extItems)
                Add(extItem);
        }

        public void AddRange(PendingChange[] pendingChanges)
        {
            foreach (PendingChange pendingChange in pendingChanges)
                Add(pendingChange);
        }

        public void AddRange(Conflict[] conflicts)
        {
            foreach (Conflict conflict in conflicts)
                Add(conflict);
        }

        public void Add(Item item)
        {
            items[item.ItemId] = item;
        }

        public void Add(ExtendedItem extItem)
        {
            extItems[extItem.ItemId] = extItem;

            // The first extended item seeds the root, and the check below keeps the shortest
            // directory seen. For example, "$/P/A/x.cs" gives "$/P/A", and a later "$/P/y.cs"
            // gives the shorter "$/P". Only lengths are compared; prefixes are not checked.
            if (rootPath == null)
                rootPath = Path.GetDirectoryName(extItem.SourceServerItem);
            string temp = Path.GetDirectoryName(extItem.SourceServerItem);
            if (temp.Length < rootPath.Length)
                rootPath = temp;
        }

        public void Add(PendingChange pendingChange)
        {
            pendingChanges[pendingChange.ItemId] = pendingChange;
        }

        public void Add(Conflict conflict)
        {
            // Keyed by YourItemId, so a lookup by the local item's id finds its conflict.
            conflicts[conflict.YourItemId] = conflict;
        }

        public string RootPath
        {
            get
            {
                // Path.GetDirectoryName can return backslash separators on Windows, so they are
                // turned back into forward slashes.
                return rootPath.Replace('\\', '/');
            }
        }

        public TFInfoSet this[int itemId]
        {
            get
            {
                // A new set is built on every call, and ids missing from a map leave that field
                // null.
                TFInfoSet ret = new TFInfoSet();
                if (items.ContainsKey(itemId))
                    ret.Item = items[itemId];
                if (extItems.ContainsKey(itemId))
                    ret.ExtendedItem = extItems[itemId];
                if (pendingChanges.ContainsKey(itemId))
                    ret.PendingChange = pendingChanges[itemId];
                if (conflicts.ContainsKey(itemId))
                    ret.Conflict = conflicts[itemId];
                return ret;
            }
        }

        public IEnumerable<TFInfoSet> Itemsets
        {
            get
            {
                // Walks only ids present in the Item map, so ids known only to other maps are left
                // out.
                foreach (KeyValuePair<int, Item> kv in items)
                    yield return this[kv.Key];
            }
        }

        public IEnumerable<TFInfoSet> PendingItemsets
        {
            get
            {
                foreach (KeyValuePair<int, PendingChange> kv in pendingChanges)
                    yield return this[kv.Key];
            }
        }

        public IEnumerable<TFInfoSet> ConflictItemsets
        {
            get
            {
                foreach (KeyValuePair<int, Conflict> kv in conflicts)
                    yield return this[kv.Key];
            }
        }

        public IEnumerable<TFInfoSet> OutOfDateItemsets
        {
            get
            {
                ExtendedItem extItem;
                foreach (KeyValuePair<int, ExtendedItem> kv in extItems)
                {
                    extItem = kv.Value;
                    // Yields items whose local version differs from the latest and that are not
                    // marked deleted.
                    if (extItem.VersionLatest != extItem.VersionLocal
                        && extItem.DeletionId == 0)
                        yield return this[kv.Key];
                }
            }
        }

        public IEnumerable<TFInfoSet> GetDifferentVersionItemsets(int version)
        {
            foreach (KeyValuePair<int, ExtendedItem> kv in extItems)
            {
                ExtendedItem extItem = kv.Value;
                // An item is yielded when the version is below its local version, except when the
                // version is 0 and the item is already at latest. It is also yielded when the
                // version is above a nonzero local version and the item is behind latest and not
                // deleted. For local 5 and latest 7, the versions 0, 3 and 8 all yield it. For
                // local 5 and latest 5, only 3 does.
                if (((extItem.VersionLatest == extItem.VersionLocal && version == 0) || version >= extItem.VersionLocal)
                    && (version <= extItem.VersionLocal || extItem.VersionLatest == extItem.VersionLocal || extItem.DeletionId != 0
                        || extItem.VersionLocal == 0))
                    continue;
                var ret = this[kv.Key];
                yield return ret;
            }
        }

        public IEnumerable<TFInfoSet> AllItemsets
        {
            get
            {
                // Walks the ExtendedItem map, unlike Itemsets, which walks the Item map.
                foreach (var kv in extItems)
                {
                    yield return this[kv.Key];
                }
            }
        }

        public bool IsOutOfDate(int itemId)
        {
            // Unlike OutOfDateItemsets, this ignores DeletionId.
            return extItems.ContainsKey(itemId)
                && extItems[itemId].VersionLocal != extItems[itemId].VersionLatest;
        }

        public bool IsConflicted(int itemId)
        {
            return conflicts.ContainsKey(itemId);
        }

        public bool IsPendingChange(int itemId)
        {
            return pendingChanges.ContainsKey(itemId);
        }
    }
}
