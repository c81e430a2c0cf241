using System;
using System.Collections.Generic;
using System.Linq;

namespace Albevan.Diffs
{
    /// <summary>
    /// Aligns one pane of a three-way comparison that has no shared ancestor shown. Each method
    /// walks the hunks in order, marks existing lines with a state and inserts padding or base
    /// lines so the panes keep the same height.
    /// </summary>
    public class Diff3NoBaseDocument : DiffDocument, IDiff3Document
    {

        public Diff3NoBaseDocument(string fileName)
            : base(fileName)
        {
            
        }

        /// <summary>
        /// Sets up the full (non-merge) view for one pane. Only the left and right panes are
        /// supported; the combined pane throws.
        /// </summary>
        public void SetDiff3(Diff3Results results, DiffSide side)
        {
            switch (side)
            {
                case DiffSide.Left:
                    SetDiff3FullViewLeft(results);
                    break;
                case DiffSide.Right:
                    SetDiff3FullViewRight(results);
                    break;
                case DiffSide.Combined:
                    throw new NotImplementedException("Combined view not implemented for Diff3Results");
            }
        }

        /// <summary>
        /// The chosen merge changes are stored on the document before the pane is built, so the
        /// merge view and later reads see the same choice.
        /// </summary>
        public void SetDiff3MergeView(Diff3Results results, DiffSide side, MergeChangesToDisplay mergeChangesToDisplay)
        {
            this.mergeChangesToDisplay = mergeChangesToDisplay;
            switch (side)
            {
                case DiffSide.Left:
                    SetDiff3MergeViewLeft(results);
                    break;
                case DiffSide.Right:
                    SetDiff3MergeViewRight(results);
                    break;
                case DiffSide.Combined:
                    throw new NotImplementedException("Combined view not implemented for Diff3Results");
            }
        }

        /// <summary>
        /// Builds the left pane, whose lines come from the server side. Hunk ranges are 1-based
        /// line numbers in the file before padding, so every index adds blanksAdded and subtracts
        /// one.
        /// </summary>
        public void SetDiff3FullViewLeft(Diff3Results results)
        {
            // blanksAdded is the running gap between a hunk's original line number and its index
            // in Lines. It grows with every insert, so hunks must come in ascending order or later
            // indexes will point at the wrong line. Example: with two lines already inserted,
            // server line 5 is at Lines[5 + 2 - 1] = Lines[6].
            int blanksAdded = 0;

            foreach (Diff3Results.Diff3Hunk hunk in results.Hunks)
            {
                if (hunk.HunkType == Diff3Results.Diff3HunkType.AllDiff)
                {
                    // Server range is added, need to (blank + data) lines to the server side.
                    // Base and Local document is blank in the server range
                    if (hunk.BaseRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // Only states change here and no lines are inserted, so the offset stays
                        // the same within this loop.
                        for (int i = hunk.ServerRange.From; i <= hunk.ServerRange.To; i++)
                        {
                            Lines[i + blanksAdded - 1].SetLineState(LineState.Inserted);
                        }

                        // The Local document has details and need blanks.
                        if (hunk.LocalRange.Interval > hunk.ServerRange.Interval)
                        {
                            // Pads below the server block with as many blanks as the local block
                            // is taller, so the lines after the hunk start on the same row in both
                            // panes. Example: local interval 4 and server interval 1 give 3
                            // blanks.
                            for (int i = 0; i < hunk.LocalRange.Interval - hunk.ServerRange.Interval; i++)
                            {
                                Line blankLine = new Line(LineState.None, string.Empty);
                                // The insert point is ServerRange.To + blanksAdded, which is the
                                // index just after the last server line. Each insert also
                                // increments blanksAdded, so successive blanks go in order after
                                // one another.
                                Lines.Insert(hunk.ServerRange.To + blanksAdded, blankLine);
                                blanksAdded++;
                            }
                        }
                    }
                        // Base range is added, need to (data + blank) lines to the server side
                        // Server and Local document is blank in the Local range
                    else if (hunk.ServerRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // This document has lines that will be inserted but is not changed
                        for (int i = hunk.BaseRange.From; i <= hunk.BaseRange.To; i++)
                        {
                            // Base lines are put back as deleted text, because the server side has
                            // no lines here to mark.
                            Line addedLine = new Line(LineState.Deleted, hunk.BaseLines[i - hunk.BaseRange.From]);
                            // The index moves forward by one with each insert because blanksAdded
                            // grows, so the base lines keep their original order.
                            Lines.Insert(hunk.ServerRange.From + blanksAdded,addedLine);
                            blanksAdded ++;
                        }

                        // This loop runs only when the local block is taller than the base block.
                        // A zero or negative difference inserts nothing.
                        for (int i = 0; i < hunk.LocalRange.Interval - hunk.BaseRange.Interval; i++)
                        {
                            Line blankLine = new Line(LineState.None, string.Empty);
                            Lines.Insert(hunk.ServerRange.To + blanksAdded, blankLine);
                            blanksAdded ++;
                        }
                    }
                        // Local range is added, need to (data+blank) lines to the server side
                        // Base and Server document is blank in the Local range
                    else if (hunk.LocalRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // This document is changed, and the other document is blank. No changes in this document
                        for (int i = hunk.BaseRange.From; i <= hunk.BaseRange.To; i++)
                        {
                            // The base lines are inserted one row above ServerRange.From +
                            // blanksAdded, which is just before the first server line. The server
                            // lines that follow are then marked as the new version.
                            Line deletedLine = new Line(LineState.ChangedFrom, hunk.BaseLines[i - hunk.BaseRange.From]);
                            Lines.Insert(hunk.ServerRange.From + blanksAdded - 1, deletedLine);
                            blanksAdded ++;
                        }

                        // State other document as changed too
                        for (int i = hunk.ServerRange.From; i <= hunk.ServerRange.To; i++)
                        {
                            // This reads blanksAdded after the base lines were inserted, so it
                            // lands on the server lines, which have been pushed down by the base
                            // block.
                            Lines[i + blanksAdded - 1].SetLineState(LineState.ChangedTo);
                        }

                    }
                        // All ranges have lines and document is changed and is not ready to be merged.
                    else
                    {
                        // Every side has lines in this case. The base text is shown above the
                        // server text as the old version of a changed block.
                        for (int i = hunk.BaseRange.From; i <= hunk.BaseRange.To; i++)
                        {
                            Line deletedLine = new Line(LineState.ChangedFrom, hunk.BaseLines[i - hunk.BaseRange.From]);
                            Lines.Insert(hunk.ServerRange.From + blanksAdded - 1, deletedLine);
                            blanksAdded ++;
                        }

                        // State other document as changed too
                        for (int i = hunk.ServerRange.From; i <= hunk.ServerRange.To; i++)
                        {
                            Lines[i + blanksAdded - 1].SetLineState(LineState.ChangedTo);
                        }

                        if (hunk.LocalRange.Interval > hunk.ServerRange.Interval)
                        {
                            // The base and server blocks stand above each other here, so the local
                            // block is padded by what it has beyond both of them.
                            for (int i = 0; i < hunk.LocalRange.LineCount - hunk.ServerRange.LineCount - hunk.BaseRange.LineCount; i++)
                            {
                                Line blankLine = new Line(LineState.ChangedFrom, string.Empty);
                                Lines.Insert(hunk.ServerRange.To + blanksAdded - 1, blankLine);
                                blanksAdded++;
                            }
                        }
                    }
                }
                    // Local document is changed outside this hunk
                else if (hunk.HunkType == Diff3Results.Diff3HunkType.LocalDiff)
                {
                    // The other document has lines and need blanks.
                    for (int i = 0; i < hunk.LocalRange.LineCount  - hunk.ServerRange.LineCount; i++)
                    {
                        // A negative count (server longer than local) inserts nothing. Extra
                        // height on that side is handled when the right pane is padded.
                        Line blankLine = new Line(LineState.None, string.Empty);
                        Lines.Insert(hunk.ServerRange.To + blanksAdded, blankLine);
                        blanksAdded++;
                    }
                }
                    // Other document is changed outside this hunk, need blanks or deleted lines
                else if (hunk.HunkType == Diff3Results.Diff3HunkType.BaseDiff)
                {
                    // The server side is empty for this hunk, so the base lines are inserted as
                    // deleted text to stand in for it.
                    if (hunk.ServerRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // This document is changed. Must add base to left.
                        for (int i = hunk.BaseRange.From; i <= hunk.BaseRange.To; i++)
                        {
                            Line deletedLine = new Line(LineState.Deleted, hunk.BaseLines[i - hunk.BaseRange.From]);
                            Lines.Insert(hunk.ServerRange.From + blanksAdded, deletedLine);
                            blanksAdded ++;
                        }
                    }
                        // Base range is added, need to (deleted + removed blanks) lines to the left side
                        // Local document is blank in the Server range
                    else if (hunk.BaseRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // This document is blank, and other document has lines
                        for (int i = hunk.ServerRange.From; i <= hunk.ServerRange.To; i++)
                        {
                            // With no base lines there is nothing to insert, and the server lines
                            // are only marked as inserted.
                            Lines[i + blanksAdded - 1].SetLineState(LineState.Inserted);
                        }

                    }
                        // All ranges have lines and document is changed and is not ready to be merged.
                    else
                    {
                        for (int i = hunk.BaseRange.From; i <= hunk.BaseRange.To; i++)
                        {
                            Line deletedLine = new Line(LineState.ChangedFrom, hunk.BaseLines[i - hunk.BaseRange.From]);
                            Lines.Insert(hunk.ServerRange.From + blanksAdded - 1, deletedLine);
                            blanksAdded ++;
                        }

                        // State other document as changed too
                        for (int i = hunk.ServerRange.From; i <= hunk.ServerRange.To; i++)
                        {
                            Lines[i + blanksAdded - 1].SetLineState(LineState.ChangedTo);
                        }
                    }
                }
                    // This document is changed outside this hunk, need blanks or deleted lines
                else if (hunk.HunkType == Diff3Results.Diff3HunkType.ServerDiff)
                {
                    // ServerDiff is handled the same way as BaseDiff in this pane.
                    if (hunk.ServerRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // This document is changed. Must add base to left.
                        for (int i = hunk.BaseRange.From; i <= hunk.BaseRange.To; i++)
                        {
                            Line deletedLine = new Line(LineState.Deleted, hunk.BaseLines[i - hunk.BaseRange.From]);
                            Lines.Insert(hunk.ServerRange.From + blanksAdded, deletedLine);
                            blanksAdded ++;
                        }
                    }
                        // Base range is added, need to (deleted + removed blanks) lines to the left side
                        // Local document is blank in the Server range
                    else if (hunk.BaseRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // This document is blank, and other document has lines
                        for (int i = hunk.ServerRange.From; i <= hunk.ServerRange.To; i++)
                        {
                            Lines[i + blanksAdded - 1].SetLineState(LineState.Inserted);
                        }
                    }
                        // All ranges have lines and document is changed and is not ready to be merged.
                    else
                    {
                        // This document is changed, we add the old lines and remove blank lines
                        for (int i = hunk.BaseRange.From; i <= hunk.BaseRange.To; i++)
                        {
                            Line deletedLine = new Line(LineState.ChangedFrom, hunk.BaseLines[i - hunk.BaseRange.From]);
                            Lines.Insert(hunk.ServerRange.From + blanksAdded - 1, deletedLine);
                            blanksAdded ++;
                        }

                        // State other document as changed too
                        for (int i = hunk.ServerRange.From; i <= hunk.ServerRange.To; i++)
                        {
                            Lines[i + blanksAdded - 1].SetLineState(LineState.ChangedTo);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Builds the right pane, whose lines come from the local side. This pane only receives
        /// blank padding and never changes line states.
        /// </summary>
        public void SetDiff3FullViewRight(Diff3Results results)
        {
            int blanksAdded = 0;

            foreach (Diff3Results.Diff3Hunk hunk in results.Hunks)
            {
                if (hunk.HunkType == Diff3Results.Diff3HunkType.AllDiff)
                {
                    // An AllDiff hunk shows base and server blocks stacked in the left pane, so
                    // this pane needs their combined height minus its own. Example: server 2, base
                    // 3 and local 1 give 4 blanks.
                    for (int i = 0; i < hunk.ServerRange.LineCount + hunk.BaseRange.LineCount - hunk.LocalRange.LineCount; i++)
                    {
                        Line blankLine = new Line(LineState.None, string.Empty);
                        // Blanks go after the last local line, at LocalRange.To + blanksAdded.
                        Lines.Insert(hunk.LocalRange.To + blanksAdded, blankLine);
                        blanksAdded++;
                    }
                }
                else if (hunk.HunkType == Diff3Results.Diff3HunkType.ServerDiff)
                {
                    // The other document is add, and this document is blank
                    if (hunk.ServerRange.RangeType != Diff3Results.RangeType.Add)
                    {
                        for (int i = 0; i < hunk.ServerRange.LineCount; i++)
                        {
                            Line blankLine = new Line(LineState.None, string.Empty);
                            Lines.Insert(hunk.LocalRange.To + blanksAdded, blankLine);
                            blanksAdded++;
                        }
                    }
                }
                else if (hunk.HunkType == Diff3Results.Diff3HunkType.BaseDiff)
                {
                    // The other document is add, and this document is blank
                    if (hunk.BaseRange.RangeType != Diff3Results.RangeType.Add)
                    {
                        for (int i = 0; i < hunk.BaseRange.LineCount; i++)
                        {
                            Line blankLine = new Line(LineState.None, string.Empty);
                            Lines.Insert(hunk.LocalRange.To + blanksAdded, blankLine);
                            blanksAdded++;
                        }
                    }
                }
                else if (hunk.HunkType == Diff3Results.Diff3HunkType.LocalDiff)
                {
                    // This pads only when the server block is longer than the local one.
                    for (int i = 0; i < hunk.ServerRange.LineCount - hunk.LocalRange.LineCount; i++)
                    {
                        Line blankLine = new Line(LineState.None, string.Empty);
                        Lines.Insert(hunk.LocalRange.To + blanksAdded, blankLine);
                        blanksAdded++;
                    }
                }
            }
        }


        /// <summary>
        /// Builds the merge view for the left pane. The layout and index arithmetic match
        /// SetDiff3FullViewLeft so that both panes stay aligned, but lines in AllDiff hunks get
        /// conflict states. Any change to the insert positions here must also be made in the
        /// matching right-pane method.
        /// </summary>
        public void SetDiff3MergeViewLeft(Diff3Results results)
        {
            int blanksAdded = 0;

            foreach (Diff3Results.Diff3Hunk hunk in results.Hunks)
            {
                if (hunk.HunkType == Diff3Results.Diff3HunkType.AllDiff)
                {
                    // Server range is added, need to (blank + data) lines to the server side.
                    if (hunk.BaseRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        for (int i = hunk.ServerRange.From; i <= hunk.ServerRange.To; i++)
                        {
                            // A server-only addition in a hunk where all sides differ is shown as
                            // a conflict rather than a plain insert.
                            Lines[i + blanksAdded - 1].SetLineState(LineState.ConflictAdd);
                        }

                        // The Local document has details and need blanks.
                        if (hunk.LocalRange.Interval > hunk.ServerRange.Interval)
                        {
                            for (int i = 0; i < hunk.LocalRange.Interval - hunk.ServerRange.Interval; i++)
                            {
                                Line blankLine = new Line(LineState.None, string.Empty);
                                Lines.Insert(hunk.ServerRange.To + blanksAdded, blankLine);
                                blanksAdded++;
                            }
                        }
                    }
                        // Base range is added, need to (data + blank) lines to the server side
                        // Server and Local document is blank in the Local range
                    else if (hunk.ServerRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // This document has lines that will be conflict added.
                        for (int i = hunk.BaseRange.From; i <= hunk.BaseRange.To; i++)
                        {
                            // The base lines are reinserted and marked as a conflicting delete.
                            Line addedLine = new Line(LineState.ConflictDelete, hunk.BaseLines[i - hunk.BaseRange.From]);
                            Lines.Insert(hunk.ServerRange.From + blanksAdded,addedLine);
                            blanksAdded ++;
                        }

                        for (int i = 0; i < hunk.LocalRange.Interval - hunk.BaseRange.Interval; i++)
                        {
                            Line blankLine = new Line(LineState.None, string.Empty);
                            Lines.Insert(hunk.ServerRange.To + blanksAdded, blankLine);
                            blanksAdded ++;
                        }
                    }
                        // Local range is added, need to (data+blank) lines to the server side
                        // Base and Server document is blank in the Local range
                    else if (hunk.LocalRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // This document is added this document is changed
                        for (int i = hunk.BaseRange.From; i <= hunk.BaseRange.To; i++)
                        {
                            Line deletedLine = new Line(LineState.ChangedFrom, hunk.BaseLines[i - hunk.BaseRange.From]);
                            Lines.Insert(hunk.ServerRange.From + blanksAdded - 1, deletedLine);
                            blanksAdded ++;
                        }

                        // State other document as conflict changed too
                        for (int i = hunk.ServerRange.From; i <= hunk.ServerRange.To; i++)
                        {
                            // The server lines are shown as the conflicting side of the change.
                            Lines[i + blanksAdded - 1].SetLineState(LineState.ConflictChange);
                        }

                    }
                        // All ranges have lines and document is changed and is not ready to be merged.
                    else
                    {
                        for (int i = hunk.BaseRange.From; i <= hunk.BaseRange.To; i++)
                        {
                            Line deletedLine = new Line(LineState.ChangedFrom, hunk.BaseLines[i - hunk.BaseRange.From]);
                            Lines.Insert(hunk.ServerRange.From + blanksAdded - 1, deletedLine);
                            blanksAdded ++;
                        }

                        // State other document as changed too
                        for (int i = hunk.ServerRange.From; i <= hunk.ServerRange.To; i++)
                        {
                            Lines[i + blanksAdded - 1].SetLineState(LineState.ConflictChange);
                        }

                        if (hunk.LocalRange.Interval > hunk.ServerRange.Interval)
                        {
                            // The base and server blocks stand above each other here, so the local
                            // block is padded by what it has beyond both of them.
                            for (int i = 0; i < hunk.LocalRange.LineCount - hunk.ServerRange.LineCount - hunk.BaseRange.LineCount; i++)
                            {
                                Line blankLine = new Line(LineState.ChangedFrom, string.Empty);
                                Lines.Insert(hunk.ServerRange.To + blanksAdded - 1, blankLine);
                                blanksAdded++;
                            }
                        }
                    }
                }
                    // Local document is changed outside this hunk
                else if (hunk.HunkType == Diff3Results.Diff3HunkType.LocalDiff)
                {
                    // The other document has lines and need blanks.
                    for (int i = 0; i < hunk.LocalRange.LineCount - hunk.ServerRange.LineCount; i++)
                    {
                        Line blankLine = new Line(LineState.None, string.Empty);
                        Lines.Insert(hunk.ServerRange.To + blanksAdded, blankLine);
                        blanksAdded++;
                    }
                }
                    // Other document is changed outside this hunk, need blanks or deleted lines
                else if (hunk.HunkType == Diff3Results.Diff3HunkType.BaseDiff)
                {
                    if (hunk.ServerRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // This document is changed. Must add base to left.
                        for (int i = hunk.BaseRange.From; i <= hunk.BaseRange.To; i++)
                        {
                            Line deletedLine = new Line(LineState.Deleted, hunk.BaseLines[i - hunk.BaseRange.From]);
                            Lines.Insert(hunk.ServerRange.From + blanksAdded, deletedLine);
                            blanksAdded ++;
                        }
                    }
                        // Base range is added, need to (deleted + removed blanks) lines to the left side
                        // Local document is blank in the Server range
                    else if (hunk.BaseRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // This document is blank, and other document has lines
                        for (int i = hunk.ServerRange.From; i <= hunk.ServerRange.To; i++)
                        {
                            Lines[i + blanksAdded - 1].SetLineState(LineState.Inserted);
                        }

                    }
                        // All ranges have lines and document is changed and is not ready to be merged.
                    else
                    {
                        for (int i = hunk.BaseRange.From; i <= hunk.BaseRange.To; i++)
                        {
                            Line deletedLine = new Line(LineState.ChangedFrom, hunk.BaseLines[i - hunk.BaseRange.From]);
                            Lines.Insert(hunk.ServerRange.From + blanksAdded - 1, deletedLine);
                            blanksAdded ++;
                        }

                        // State other document as changed too
                        for (int i = hunk.ServerRange.From; i <= hunk.ServerRange.To; i++)
                        {
                            Lines[i + blanksAdded - 1].SetLineState(LineState.ChangedTo);
                        }
                    }
                }
                    // This document is changed outside this hunk, need blanks or deleted lines
                else if (hunk.HunkType == Diff3Results.Diff3HunkType.ServerDiff)
                {
                    if (hunk.ServerRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // This document is changed. Must add base to left.
                        for (int i = hunk.BaseRange.From; i <= hunk.BaseRange.To; i++)
                        {
                            Line deletedLine = new Line(LineState.Deleted, hunk.BaseLines[i - hunk.BaseRange.From]);
                            Lines.Insert(hunk.ServerRange.From + blanksAdded, deletedLine);
                            blanksAdded ++;
                        }
                    }
                        // Base range is added, need to (deleted + removed blanks) lines to the left side
                        // Local document is blank in the Server range
                    else if (hunk.BaseRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // This document is blank, and other document has lines
                        for (int i = hunk.ServerRange.From; i <= hunk.ServerRange.To; i++)
                        {
                            Lines[i + blanksAdded - 1].SetLineState(LineState.Inserted);
                        }
                    }
                        // All ranges have lines and document is changed and is not ready to be merged.
                    else
                    {
                        // This document is changed, we add the old lines and remove blank lines
                        for (int i = hunk.BaseRange.From; i <= hunk.BaseRange.To; i++)
                        {
                            Line deletedLine = new Line(LineState.ChangedFrom, hunk.BaseLines[i - hunk.BaseRange.From]);
                            Lines.Insert(hunk.ServerRange.From + blanksAdded - 1, deletedLine);
                            blanksAdded ++;
                        }

                        // State other document as changed too
                        for (int i = hunk.ServerRange.From; i <= hunk.ServerRange.To; i++)
                        {
                            Lines[i + blanksAdded - 1].SetLineState(LineState.ChangedTo);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Builds the merge view for the right (local) pane. Each hunk picks a state for the local
        /// lines (docState) and a state for the padding lines (otherDocState).
        /// </summary>
        public void SetDiff3MergeViewRight(Diff3Results results)
        {
            int blanksAdded = 0;

            foreach (Diff3Results.Diff3Hunk hunk in results.Hunks)
            {
                // Both states are reset for every hunk, so a state chosen for one hunk never
                // carries over to the next.
                LineState docState = LineState.None;
                LineState otherDocState = LineState.None;
                if (hunk.HunkType == Diff3Results.Diff3HunkType.AllDiff)
                {
                    // A local add means the local side has no real lines in this hunk. Both the
                    // (absent) local lines and the padding are marked as a conflicting delete.
                    if (hunk.LocalRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        docState = LineState.ConflictDelete;
                        otherDocState = LineState.ConflictDelete;
                    }
                    else if (hunk.BaseRange.RangeType == Diff3Results.RangeType.Add)
                        docState = LineState.ConflictAdd;
                    else if (hunk.ServerRange.RangeType == Diff3Results.RangeType.Add)
                        docState = LineState.ConflictChange;
                    else
                        docState = LineState.ConflictChange;

                    // Existing local lines are marked only when the local range holds lines. For
                    // an add range there is nothing to mark.
                    if (hunk.LocalRange.RangeType != Diff3Results.RangeType.Add)
                    {
                        for (int i = hunk.LocalRange.From; i <= hunk.LocalRange.To; i++)
                        {
                            Lines[i + blanksAdded - 1].SetLineState(docState);
                        }
                    }
                    // The padding height is the same as in the full view: server plus base minus
                    // local, so the two panes stay aligned.
                    for (int i = 0; i < hunk.ServerRange.LineCount + hunk.BaseRange.LineCount - hunk.LocalRange.LineCount; i++)
                    {
                        Line blankLine = new Line(otherDocState, string.Empty);
                        Lines.Insert(hunk.LocalRange.To + blanksAdded, blankLine);
                        blanksAdded++;
                    }
                }
                else if (hunk.HunkType == Diff3Results.Diff3HunkType.ServerDiff)
                {
                    // The other document is add, and this document is blank
                    if (hunk.ServerRange.RangeType == Diff3Results.RangeType.Add)
                        docState = LineState.MergeableDelete;
                    else if (hunk.BaseRange.RangeType == Diff3Results.RangeType.Add)
                        otherDocState = LineState.MergeableAdd;
                    else
                    {
                        docState = LineState.ChangedFrom;
                        otherDocState = LineState.MergeableChange;
                    }

                    if (hunk.LocalRange.RangeType != Diff3Results.RangeType.Add)
                    {

                        for (int i = hunk.LocalRange.From; i <= hunk.LocalRange.To; i++)
                        {
                            Lines[i + blanksAdded - 1].SetLineState(docState);
                        }
                    }
                    
                    if (hunk.ServerRange.RangeType != Diff3Results.RangeType.Add)
                    {
                        // The padding rows carry the server text instead of blanks, so the
                        // incoming change can be seen in this pane.
                        for (int i = 0; i < hunk.ServerRange.LineCount; i++)
                        {
                            string text = string.Empty;
                            if (hunk.ServerRange.LineCount > i)
                                text = hunk.ServerLines[i];
                            Line blankLine = new Line(otherDocState, text);
                            Lines.Insert(hunk.LocalRange.To + blanksAdded, blankLine);
                            blanksAdded++;
                        }
                    }
                }
                else if (hunk.HunkType == Diff3Results.Diff3HunkType.BaseDiff)
                {
                    // The other document is add, and this document is blank
                    if (hunk.LocalRange.RangeType == Diff3Results.RangeType.Add)
                        otherDocState = LineState.SameDelete;
                    else if (hunk.BaseRange.RangeType == Diff3Results.RangeType.Add)
                        docState = LineState.SameAdd;
                    else
                        docState = LineState.SameChange;

                    if (hunk.LocalRange.RangeType != Diff3Results.RangeType.Add)
                    {
                        for (int i = hunk.LocalRange.From; i <= hunk.LocalRange.To; i++)
                        {
                            Lines[i + blanksAdded - 1].SetLineState(docState);
                        }
                    }

                    // One padding row is added per base line unless the base range is an add.
                    if (hunk.BaseRange.RangeType != Diff3Results.RangeType.Add)
                    {
                        for (int i = 0; i < hunk.BaseRange.LineCount; i++)
                        {
                            Line blankLine = new Line(otherDocState, string.Empty);
                            Lines.Insert(hunk.LocalRange.To + blanksAdded, blankLine);
                            blanksAdded++;
                        }
                    }
                }
                else if (hunk.HunkType == Diff3Results.Diff3HunkType.LocalDiff)
                {
                    for (int i = 0; i < hunk.ServerRange.LineCount - hunk.LocalRange.LineCount; i++)
                    {
                        Line blankLine = new Line(LineState.None, string.Empty);
                        Lines.Insert(hunk.LocalRange.To + blanksAdded, blankLine);
                        blanksAdded++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the merged result in place, starting from the local lines. Unlike the view
        /// methods, this method can also remove lines, so blanksAdded may go negative. It is the
        /// net offset between original local line numbers and current indexes.
        /// </summary>
        public void SetDiff3Output(Diff3Results results)
        {
            int blanksAdded = 0;

            foreach (Diff3Results.Diff3Hunk hunk in results.Hunks)
            {
                if (hunk.HunkType == Diff3Results.Diff3HunkType.AllDiff)
                {
                    // Server range is added, need to (data + blank) lines to the local side.
                    // Base and Server document is blank in the Local range
                    if (hunk.BaseRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        for (int i = hunk.LocalRange.From; i <= hunk.LocalRange.To; i++)
                        {
                            // The local lines are kept but flagged as a conflicting add, to be
                            // resolved before the merge is accepted.
                            Lines[i + blanksAdded - 1].SetLineState((LineState.ConflictAdd));
                        }

                        // The Server document has details and need blanks. Must add conflict and
                        // remove lines.
                        if (hunk.ServerRange.Interval > hunk.LocalRange.Interval)
                        {
                            // Empty conflict rows reserve space for the extra server lines.
                            for (int i = 0; i < hunk.ServerRange.Interval - hunk.LocalRange.Interval; i++)
                            {
                                Line blankLine = new Line(LineState.ConflictAdd, string.Empty);
                                Lines.Insert(hunk.LocalRange.To + blanksAdded - 1, blankLine);
                                blanksAdded++;
                            }
                        }
                    }
                        // Base range is added, need to (blanks) lines to the server side
                        // On the local side, the changes that exists locally will replace the lines from base
                    else if (hunk.ServerRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // This document has changed lines. Must change the conflict changed lines and add
                        // new lines.
                        for (int i = hunk.LocalRange.From; i <= hunk.LocalRange.To; i++)
                        {
                            // The local text replaces the base text here, so it is flagged as a
                            // conflicting change.
                            Lines[i + blanksAdded - 1].SetLineState(LineState.ConflictChange);
                        }

                        // The Base document will be inserted. Need new lines and conflict them.
                        if (hunk.ServerRange.Interval > hunk.LocalRange.Interval)
                        {
                            for (int i = 0; i < hunk.ServerRange.Interval - hunk.LocalRange.Interval; i++)
                            {
                                Line blankLine = new Line(LineState.ConflictChange, string.Empty);
                                Lines.Insert(hunk.LocalRange.To + blanksAdded, blankLine);
                                blanksAdded++;
                            }
                        }
                    }
                        // Local range is added, need to (data + blank) lines to the server side
                        // Base and Server document is blank in the Local range
                    else if (hunk.LocalRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // The base document is added, must add base lines and conflict them.
                        for (int i = hunk.BaseRange.From; i <= hunk.BaseRange.To; i++)
                        {
                            // The base lines are inserted before the local position and flagged as
                            // a conflicting delete, so the removal can be seen and resolved.
                            Line deletedLine = new Line(LineState.ConflictDelete, hunk.BaseLines[i - hunk.BaseRange.From]);
                            Lines.Insert(hunk.LocalRange.From + blanksAdded, deletedLine);
                            blanksAdded ++;
                        }

                        if (hunk.BaseRange.Interval > hunk.LocalRange.Interval)
                        {
                            for (int i = 0; i < hunk.BaseRange.Interval; i++)
                            {
                                Line blankLine = new Line(LineState.ConflictDelete, string.Empty);
                                Lines.Insert(hunk.LocalRange.To + blanksAdded, blankLine);
                                blanksAdded++;
                            }
                        }
                    }
                        // All ranges have lines and document is changed and is not ready to be merged.
                    else
                    {
                        // This document is changed, and no lines will be inserted. The other document
                        // has no base, and no lines are added there. This document is changed and is not
                        // ready to be merged
                        for (int i = hunk.LocalRange.From; i <= hunk.LocalRange.To; i++)
                        {
                            Lines[i + blanksAdded - 1].SetLineState(LineState.ConflictChange);
                        }

                        // The other document has chages List adds and make blank
                        if (hunk.ServerRange.Interval > hunk.LocalRange.Interval)
                        {
                            for (int i = 0; i < hunk.ServerRange.Interval - hunk.LocalRange.Interval; i++)
                            {
                                Line blankLine = new Line(LineState.ConflictChange, string.Empty);
                                Lines.Insert(hunk.LocalRange.To + blanksAdded - 1, blankLine);
                                blanksAdded++;
                            }
                        }
                    }
                }
                    // Server or Local document is changed outside this hunk, need blanks or deleted lines
                else if (hunk.HunkType == Diff3Results.Diff3HunkType.ServerDiff)
                {
                    // The other document is added, and this document is blank. We must add the lines
                    if (hunk.LocalRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // The local side has nothing here, so the server lines are copied in as
                        // ordinary merged text.
                        for (int i = hunk.ServerRange.From; i <= hunk.ServerRange.To; i++)
                        {
                            Line serverLine = new Line(LineState.None, hunk.ServerLines[i - hunk.ServerRange.From]);
                            Lines.Insert(hunk.LocalRange.From + blanksAdded, serverLine);
                            blanksAdded ++;
                        }
                    }
                        // Base range is added, need to (deleted + removed blanks) lines to the left side
                        // Local document is blank in the Server range
                    else if (hunk.ServerRange.RangeType == Diff3Results.RangeType.Add)
                    {
                        // Must remove lines in local document. This document however has a blank
                        for (int i = hunk.LocalRange.From; i <= hunk.LocalRange.To; i++)
                        {
                            // This removes the local lines that the server side deleted. Each
                            // removal reduces the offset by one, and i grows by one, so every
                            // removal is at the first line of the block.
                            Lines.RemoveAt(i + blanksAdded - 1);
                            blanksAdded --;
                        }

                    }
                        // All ranges have lines and document is changed and is not ready to be merged.
                    else
                    {
                        // The local changes must be removed, because the other document is changed.
                       
                        for (int i = 0; i < hunk.LocalRange.Interval; i++)
                        {
                            Lines.RemoveAt(hunk.LocalRange.From + i + blanksAdded - 1);
                            blanksAdded --;
                        }

                        for (int i = 0; i < hunk.ServerRange.Interval; i++)
                        {
                            // ServerLines is indexed from zero, so i selects the i-th line of the
                            // server block.
                            // The server lines go in before the line that followed the local block.
                            Line serverLine = new Line(LineState.None, hunk.ServerLines[i]);
                            Lines.Insert(hunk.LocalRange.To + blanksAdded, serverLine);
                            blanksAdded++;
                        }
                    }
                }
                else if (hunk.HunkType == Diff3Results.Diff3HunkType.LocalDiff)
                {
                    // The server document is removed, nothing needs to be done to this document
                }
            }
        }

        /// <summary>
        /// Builds the merge output from the local lines, in the line states MergeOutputControl
        /// resolves and undoes. Changes made only locally, or alike on both sides, stay as they
        /// are. A change made only on the server replaces the local lines as MergedOkay, each line
        /// keeping the lines it replaced; where the server has no lines, the lines bordering the
        /// gap carry the mark and the replaced lines. Where all three differ, their lines come
        /// first and then yours, with a placeholder line for a side that has none.
        /// </summary>
        public void SetDiff3MergeOutput(Diff3Results results)
        {
            // The net number of lines added so far, between local line numbers and indexes.
            int offset = 0;

            foreach (Diff3Results.Diff3Hunk hunk in results.Hunks)
            {
                if (hunk.HunkType != Diff3Results.Diff3HunkType.ServerDiff && hunk.HunkType != Diff3Results.Diff3HunkType.AllDiff)
                    continue;

                // An add range names the line after which the change goes, so it starts one line
                // further down and replaces nothing.
                int start = hunk.LocalRange.From - (hunk.LocalRange.RangeType == Diff3Results.RangeType.Add ? 0 : 1) + offset;
                List<string> replaced = Lines.GetRange(start, hunk.LocalRange.LineCount).ConvertAll(line => line.Text);
                Lines.RemoveRange(start, replaced.Count);

                List<Line> output = new List<Line>();
                if (hunk.HunkType == Diff3Results.Diff3HunkType.ServerDiff)
                {
                    foreach (string text in hunk.ServerLines)
                    {
                        Line merged = new Line(LineState.MergedOkay, text);
                        merged.DeletedLines.Here = replaced;
                        output.Add(merged);
                    }
                    if (output.Count == 0 && start > 0)
                    {
                        Lines[start - 1].StateBelow = LineState.MergedOkay;
                        Lines[start - 1].DeletedLines.Below = replaced;
                    }
                    if (output.Count == 0 && start < Lines.Count)
                    {
                        Lines[start].StateAbove = LineState.MergedOkay;
                        Lines[start].DeletedLines.Above = replaced;
                    }
                }
                else
                {
                    foreach (string text in hunk.ServerLines)
                        output.Add(new Line(LineState.MergeTheirs, text));
                    if (hunk.ServerLines.Count == 0)
                        output.Add(new Line(LineState.MergeNoLinesTheirs, "<<Deleted Range>>"));
                    foreach (string text in replaced)
                        output.Add(new Line(LineState.MergeYours, text));
                    if (replaced.Count == 0)
                        output.Add(new Line(LineState.MergeNoLinesYours, "<<No Context Lines>>"));
                }

                Lines.InsertRange(start, output);
                offset += output.Count - replaced.Count;
            }
        }

    }
}
