namespace Albevan.Diffs
{
    /// <summary>
    /// Display state of a line; merge states follow the two-way states, so adding members in the
    /// middle shifts later values.
    /// </summary>
    public enum LineState
    {
        None = 0,
        ChangedTo,
        ChangedFrom,
        Inserted,
        Deleted,

        NotCheckedIn,
        SectionBreak,

        // Used for merge
        ConflictChange, MergeableChange, SameChange,
        ConflictAdd, MergeableAdd, SameAdd,
        ConflictDelete, MergeableDelete, SameDelete,
        MergeTheirs, MergeYours, MergeNoLinesTheirs, MergeNoLinesYours, MergedOkay, MergeUndone,
        Resolved,

        // Special scenario where no change is made, but the line is just being tracked
        SyncOnly,
    }
}
