/*
 * Lays out two-way diff results on the document's Lines so that each view lines up row for row
 * with the other side. SetDiff dispatches to one of three layouts. Each layout walks the hunks in
 * order, marks existing lines with a LineState and inserts filler Line objects where the other
 * side has more rows. It keeps a running offset so that later hunks, whose 1-based ranges refer to
 * the unpadded file, land on the shifted positions. AddBlameResults works separately: across
 * repeated calls, a line-number map kept in a field lets each diff's source version find its lines
 * in Lines, and changed and added lines get a change set and author.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Albevan.Diffs
{
    /// <summary>
    /// Specialized 2-way diff document
    /// </summary>
    public class Diff2Document : DiffDocument
    {
        /// <summary>
        /// Maps a 0-based line number in the target version of the next blame diff to an index in
        /// Lines. It is null until AddBlameResults first runs, then replaced by each call's result.
        /// </summary>
        private Dictionary<int, int> blameLineMap = null;
        
        #region Constructors

        /// <summary>
        /// Diff Document for a Filename
        /// </summary>
        /// <param name="fileName"></param>
        public Diff2Document(string fileName) : 
            base(fileName) 
        {
        }

        /// <summary>
        /// Diff Document for a filename and versioning info
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="changeSet"></param>
        /// <param name="author"></param>
        public Diff2Document(string fileName, int changeSet, string author) : 
            base(fileName, changeSet, author)
        {
        }

        #endregion
        
        
        #region Methods

        /// <summary>
        /// Sets Lines on either/both sides of the document to include
        /// diff information.
        /// </summary>
        /// <param name="results"></param>
        /// <param name="side"></param>
        public void SetDiff(Diff2Results results, DiffSide side)
        {
            // A side value other than these three leaves Lines untouched.
            switch (side)
            {
                case DiffSide.Left:
                    SetDiffLeft(results);
                    break;
                case DiffSide.Right:
                    SetDiffRight(results);
                    break;
                case DiffSide.Combined:
                    SetDiffCombined(results);
                    break;
            }
        }   


        /// <summary>
        /// Set the Left Diff so it only contains left lines or empty
        /// lines where there are inserts.
        /// </summary>
        /// <param name="results"></param>
        private void SetDiffLeft(Diff2Results results)
        {
            // deals with inserts
            int endloc = 0;

            // endloc counts the fillers inserted by earlier hunks, so i + endloc - 1 turns a
            // 1-based source line into its current 0-based index; the offset only holds if hunks
            // come in ascending order.
            foreach (Diff2Results.DiffHunk hunk in results.Hunks)
            {
                
                switch (hunk.HunkType)
                {
                    case Diff2Results.DiffHunkType.Change:
                        for (int i = hunk.SourceRange.From; i <= hunk.SourceRange.To; i++)
                        {
                            Lines[i + endloc - 1].SetLineState(LineState.ChangedFrom);

                        }
                        // When the target side is longer, ChangedFrom fillers go right after the
                        // last changed source line. E.g. source 3..4 and target 3..6 with endloc 0
                        // mark Lines[2] and Lines[3], insert two fillers at index 4, and leave
                        // endloc at 2.
                        if (hunk.TargetRange.Interval > hunk.SourceRange.Interval)
                        {
                            for (int j = 0; j < hunk.TargetRange.Interval - hunk.SourceRange.Interval; j++)
                            {
                                Lines.Insert(hunk.SourceRange.To + endloc, new Line(LineState.ChangedFrom));
                                endloc++;
                            }
                        }
                        break;
                    case Diff2Results.DiffHunkType.Added:
                        for (int i = hunk.TargetRange.From; i <= hunk.TargetRange.To; i++)
                        {
                            // Index SourceRange.From + endloc is 0-based, so fillers land just
                            // after 1-based source line From; repeated inserts at one index stack
                            // identical blank lines.
                            Lines.Insert(hunk.SourceRange.From + endloc, new Line(LineState.Inserted));
                        }
                        // Added hunks have no source lines to mark, so the offset grows by the
                        // whole target interval.
                        endloc += hunk.TargetRange.Interval;
                        break;
                    case Diff2Results.DiffHunkType.Deleted:
                        for (int i = hunk.SourceRange.From; i <= hunk.SourceRange.To; i++)
                        {
                            // Deleted lines already exist on this side, so they are only marked
                            // and endloc does not change.
                            Lines[i + endloc - 1].SetLineState(LineState.Deleted);
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// Set the right diff so it only contains rightside lines and 
        /// empty lines where there are deletes or changes.
        /// </summary>
        /// <param name="results"></param>
        private void SetDiffRight(Diff2Results results)
        {
            // Here Lines holds the target file, and the left view's offset scheme applies with the
            // source and target ranges swapped.
            int endloc = 0;
            foreach (Diff2Results.DiffHunk hunk in results.Hunks)
            {
                switch (hunk.HunkType)
                {
                    case Diff2Results.DiffHunkType.Change:
                        for (int i = hunk.TargetRange.From; i <= hunk.TargetRange.To; i++)
                        {
                            Lines[i + endloc - 1].SetLineState(LineState.ChangedTo);

                        }
                        // Pads with ChangedTo fillers after the changed target lines when the
                        // source side of the change is longer.
                        if (hunk.SourceRange.Interval > hunk.TargetRange.Interval)
                        {
                            for (int i = 0; i < hunk.SourceRange.Interval - hunk.TargetRange.Interval; i++)
                            {
                                Lines.Insert(hunk.TargetRange.To + endloc, new Line(LineState.ChangedTo));
                                endloc++;
                            }
                        }
                        break;
                    case Diff2Results.DiffHunkType.Added:
                        for (int i = hunk.TargetRange.From; i <= hunk.TargetRange.To; i++)
                        {
                            // Added lines already exist in the target, so they are only marked.
                            Lines[i + endloc - 1].SetLineState(LineState.Inserted);
                        }
                        break;
                    case Diff2Results.DiffHunkType.Deleted:
                        for (int i = hunk.SourceRange.From; i <= hunk.SourceRange.To; i++)
                        {
                            // Blank Deleted fillers take the place of removed source lines at
                            // 0-based position TargetRange.From + endloc; afterwards the offset
                            // grows by the whole source interval.
                            Lines.Insert(hunk.TargetRange.From + endloc, new Line(LineState.Deleted));
                        }
                        endloc += hunk.SourceRange.Interval;
                        break;
                }
            }
        }


        /// <summary>
        /// Set the combine diff so has the side by side diff view in one place, 
        /// e.g. all on the left.
        /// </summary>
        /// <param name="results"></param>
        private void SetDiffCombined(Diff2Results results)
        {
            // Lines holds the target file here too, but removed and changed source lines are
            // inserted with their text, and each insert raises the offset.
            int endloc = 0;
            foreach (Diff2Results.DiffHunk hunk in results.Hunks)
            {
                Line temp;
                switch (hunk.HunkType)
                {
                    case Diff2Results.DiffHunkType.Change:
                        for (int i = hunk.SourceRange.From; i <= hunk.SourceRange.To; i++)
                        {
                            temp = new Line(LineState.ChangedFrom, hunk.SourceLines[i - hunk.SourceRange.From]);
                            Lines.Insert(hunk.TargetRange.From + endloc - 1, temp);
                            endloc++;
                        }
                        for (int i = hunk.TargetRange.From; i <= hunk.TargetRange.To; i++)
                        {
                            // Uses the endloc already raised by the inserted source lines, so the
                            // marks skip past them.
                            Lines[i + endloc - 1].SetLineState(LineState.ChangedTo);
                        }
                        break;
                    case Diff2Results.DiffHunkType.Added:
                        for (int i = hunk.TargetRange.From; i <= hunk.TargetRange.To; i++)
                        {
                            // Added target lines are already present and only need marking.
                            Lines[i + endloc - 1].SetLineState(LineState.Inserted);
                        }
                        break;
                    case Diff2Results.DiffHunkType.Deleted:
                        for (int i = hunk.SourceRange.From; i <= hunk.SourceRange.To; i++)
                        {
                            // Unlike the left and right views, these fillers carry the removed
                            // text so the combined view shows it, each below the one before.
                            Lines.Insert(hunk.TargetRange.From + endloc + i - hunk.SourceRange.From, new Line(LineState.Deleted, hunk.SourceLines[i - hunk.SourceRange.From]));
                        }
                        endloc += hunk.SourceRange.Interval;
                        break;
                }
            }
        }


        /// <summary>
        /// Adds Source check in information for the current file.
        /// </summary>
        /// <param name="results"></param>
        /// <param name="changeSet"></param>
        /// <param name="author"></param>
        public void AddBlameResults(Diff2Results results, int changeSet, string author)
        {
            // On the first call the map is built as identity over the current Lines, so the first
            // diff's target must be the version that Lines holds.
            if (blameLineMap == null)
            {
                blameLineMap = new Dictionary<int, int>();
                for (int i = 0; i < Lines.Count; i++)
                {
                    blameLineMap.Add(i, i);
                }
            }

            // Each call replaces the map, so the next call's diff must have this call's source
            // version as its target.
            this.blameLineMap = AddBlameResults(results, this.blameLineMap, changeSet, author);
        }


        /// <summary>
        /// Adds Source check in information for the current file.        
        /// </summary>
        /// <param name="results"></param>
        /// <param name="lineMap"></param>
        /// <param name="changeSet"></param>
        /// <param name="author"></param>
        /// <returns></returns>
        private Dictionary<int, int> AddBlameResults(Diff2Results results, Dictionary<int, int> lineMap, int changeSet, string author)
        {
            // sourceIndex and targetIndex are 0-based line numbers that walk the source and target
            // versions in step; only lines outside every hunk are carried into newMap.
            int sourceIndex = 0;
            int targetIndex = 0;
            Dictionary<int, int> newMap = new Dictionary<int, int>();

            // Map the lines
            foreach (Diff2Results.DiffHunk hunk in results.Hunks)
            {
                // NOTE: Account for the 1-based differences.

                while ((targetIndex + 1) < hunk.TargetRange.From)
                {
                    // Copies unchanged lines that come before the hunk, where targetIndex + 1
                    // compares against the 1-based range. A target line missing from lineMap has
                    // already been stamped, so it stays unmapped.
                    if (lineMap.ContainsKey(targetIndex))
                    {
                        newMap.Add(sourceIndex, lineMap[targetIndex]);
                    }

                    sourceIndex++;
                    targetIndex++;
                }

                switch (hunk.HunkType)
                {
                    case Diff2Results.DiffHunkType.Change:
                        for (int i = hunk.TargetRange.From - 1; i < hunk.TargetRange.To; i++)
                        {
                            // Changed target lines that are still mapped get this change set and
                            // author, or NotCheckedIn when changeSet is 0. No new map entry is
                            // made for them, so later calls cannot stamp them again.
                            if (lineMap.ContainsKey(i)) Lines[lineMap[i]].SetLineProperties((changeSet == 0 ? LineState.NotCheckedIn : LineState.ChangedTo), changeSet, author);
                        }
                        sourceIndex += hunk.SourceRange.Interval;
                        targetIndex += hunk.TargetRange.Interval;
                        break;
                    case Diff2Results.DiffHunkType.Added:
                        for (int i = hunk.TargetRange.From - 1; i < hunk.TargetRange.To; i++)
                        {
                            if (lineMap.ContainsKey(i)) Lines[lineMap[i]].SetLineProperties((changeSet == 0 ? LineState.NotCheckedIn : LineState.Inserted), changeSet, author);
                        }
                        targetIndex += hunk.TargetRange.Interval;
                        break;
                    case Diff2Results.DiffHunkType.Deleted:
                        // Removed source lines have no counterpart in Lines, so only sourceIndex
                        // moves past them.
                        sourceIndex += hunk.SourceRange.Interval;
                        break;
                }
            }

            while (targetIndex < Lines.Count)
            {
                if (lineMap.ContainsKey(targetIndex))
                {
                    newMap.Add(sourceIndex, lineMap[targetIndex]);
                }

                sourceIndex++;
                targetIndex++;
            }

            // Keys of the returned map are line numbers in the diff's source version.
            return newMap;
        }
        #endregion
      
    }
}
