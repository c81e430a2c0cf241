/*
 * Shows a three-way merge result in a Scintilla editor and lets the user settle conflicts and undo
 * or redo merges through right-click menus. ShowOutput loads a DiffDocument into the editor, and
 * BuildChangeRegions scans its Line list into ChangeRegion records: runs of flagged lines, plus
 * gaps flagged on the lines beside them. The same scan tallies merges, conflicts and resolutions
 * and then raises ChangeRegionListBuilt. A right click finds the regions under the clicked line,
 * keeps them in the current-region fields and opens the conflict or merge menu. Each menu action
 * edits diffDocument.Lines in place, reloads the editor, restores scroll and caret, and rebuilds
 * the region list, so region indices hold only until the next edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Scintilla;
using Scintilla.Configuration;

namespace Albevan.Diffs
{
    public partial class MergeOutputControl : UserControl
    {
        /// <summary>
        /// Holds the two context menus created in InitializeComponent; Dispose in the designer part
        /// disposes it.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Raised at the end of every BuildChangeRegions, after the four counters below have been
        /// recomputed, so handlers can read current totals.
        /// </summary>
        public event System.EventHandler ChangeRegionListBuilt;

        /// <summary>
        /// Counters reset to zero and recounted on each BuildChangeRegions; a gap bordered by two
        /// lines is counted once, through the upper line's StateBelow flag.
        /// </summary>
        public int NumberOfMerges = 0;
        public int NumberOfUndoneMerges = 0;
        public int NumberOfConflicts = 0;
        public int NumberOfResolutions = 0;

        /// <summary>
        /// Rebuilt from diffDocument after every edit; Start and End are indices into
        /// diffDocument.Lines, which also match editor line numbers after a reload.
        /// </summary>
        private List<ChangeRegion> changeRegions;
        private DiffDocument diffDocument;
        private int curLineNum;
        /// <summary>
        /// Set by a right click to the Here region containing the clicked line; the Resolve, Undo
        /// and Redo methods act only on this field.
        /// </summary>
        private ChangeRegion curChangeRegion;
        /// <summary>
        /// Gap regions found under the clicked line; the Above and Below menu handlers copy one of
        /// them into curChangeRegion before calling the shared method. A field not matched by a
        /// click keeps what an earlier click stored.
        /// </summary>
        private ChangeRegion curChangeRegionAbove;
        private ChangeRegion curChangeRegionBelow;

        public MergeOutputControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before any menu action or Next/Previous, since it sets diffDocument and
        /// builds changeRegions. Sets style 0 to 8-point Courier New and margin 0 to 40 pixels,
        /// then loads the text and markers through ScintillaDiffDocLoader.
        /// </summary>
        public void ShowOutput(DiffDocument difDoc, Diff3Results diff3results)
        {
            diffDocument = difDoc;
            sciOutput.StartStyling(0, 63);
            sciOutput.StyleSetFont(0, "Courier New");
            sciOutput.StyleSetSize(0, 8);
            sciOutput.SetStyling(0, 0);
            sciOutput.MarginWidthN(0, 40);
            ScintillaDiffDocLoader.ShowMergedOutput(sciOutput, difDoc);
            BuildChangeRegions();
            // Dwell events fire after the mouse rests 400 milliseconds; they show and clear the
            // tooltip naming the markers on the hovered line.
            sciOutput.MouseDwellTime = 400;
            sciOutput.DwellStart += new EventHandler<Scintilla.DwellStartEventArgs>(sciOutput_DwellStart);
            sciOutput.DwellEnd += new EventHandler<Scintilla.DwellEndEventArgs>(sciOutput_DwellEnd);

        }

        void sciOutput_DwellEnd(object sender, DwellEndEventArgs e)
        {
            sciOutput.CallTipCancel();
        }

        /// <summary>
        /// Builds a tooltip from the markers on the hovered line. MarkerGet returns a bit set where
        /// bit i means marker i is present, so each known marker number is tested against its power
        /// of two. Example: a marker value of 5 has bits 0 and 2 set, giving the names stored under
        /// keys 0 and 2, joined as "name0, name2".
        /// </summary>
        void sciOutput_DwellStart(object sender, DwellStartEventArgs e)
        {
            int line = sciOutput.LineFromPosition(e.Position);
            int marker = sciOutput.MarkerGet(line);
            List<string> foundItems = new List<string>();
            foreach (long i in ScintillaDiffDocLoader.MarkerOutputNames.Keys)
            {
                bool match = (marker & (int)Math.Pow(2, i)) != 0;
                if (match) foundItems.Add(ScintillaDiffDocLoader.MarkerOutputNames[i]);
            }
            // A line with no known markers shows no tooltip.
            if (foundItems.Count > 0)
            {
                string tip = String.Join(", ", foundItems.ToArray());
                sciOutput.CallTipShow(e.Position, String.Format(tip));
            
            }

        }


        /// <summary>
        /// Rebuilds changeRegions and the counters from diffDocument.Lines in one pass. Consecutive
        /// lines whose State is not None form one Here region; after a run, x stands on the first
        /// line past it, and that line's gap flags are then read. Gap flags are read only on lines
        /// where the outer loop stands, so lines inside a run are not checked for them.
        /// </summary>
        private void BuildChangeRegions()
        {
            NumberOfMerges = 0;
            NumberOfUndoneMerges = 0;
            NumberOfConflicts = 0;
            NumberOfResolutions = 0;

            changeRegions = new List<ChangeRegion>();
            int x = 0;
            List<Line> lines = diffDocument.Lines;

            while (x < lines.Count)
            {
                //Start building a change region with the startLine x
                if (lines[x].State != LineState.None) 
                {
                    //String match from the resolved lines
                    LineState state = lines[x].State;
                    List<string> resolveTheirs = new List<string>();
                    List<string> resolveYours = new List<string>();
                    List<string> resolveResolved = new List<string>();
                    List<string> resolveMergedOkay = new List<string>();
                    List<string> resolveUnMerged = new List<string>();
                    int firstToMatch = x;
                    while (x < lines.Count && lines[x].State != LineState.None)
                    {
                        if (lines[x].State == LineState.MergeTheirs)
                            resolveTheirs.Add(lines[x].Text);
                        if (lines[x].State == LineState.MergeYours)
                            resolveYours.Add(lines[x].Text);
                        if (lines[x].State == LineState.Resolved)
                            resolveResolved.Add(lines[x].Text);
                        if (lines[x].State == LineState.MergedOkay)
                            resolveMergedOkay.Add(lines[x].Text);
                        if (lines[x].State == LineState.MergeUndone)
                            resolveUnMerged.Add(lines[x].Text);
                        x++;
                    }
                    ChangeRegion diffBlock;
                    // Precedence decides the region kind: any MergeTheirs or MergeYours line makes
                    // a conflict; otherwise any Resolved line a resolution; otherwise any
                    // MergedOkay line a merge. Example: states MergeTheirs, MergeTheirs,
                    // MergeYours give one conflict with two their lines and one your line. A run
                    // with none of these four kinds ends in the last branch as UnMerged.
                    if (resolveTheirs.Count > 0 || resolveYours.Count > 0)
                    {//feature changes with no matching base line or same changes in both
                        diffBlock = new ChangeRegion(firstToMatch, x - 1, resolveTheirs, resolveYours);
                        NumberOfConflicts++;
                    }
                    else if (resolveResolved.Count > 0)
                    {
                        // PreviousText comes from the first line of the run only.
                        diffBlock = new ChangeRegion(firstToMatch, x - 1, resolveResolved, lines[firstToMatch].DeletedLines.Here,
                            ChangeRegionState.Resolved, ChangeRegionLocation.Here);
                        NumberOfResolutions++;
                    }
                    else if (resolveMergedOkay.Count > 0)
                    {
                        diffBlock = new ChangeRegion(firstToMatch,x - 1,resolveMergedOkay,lines[firstToMatch].DeletedLines.Here,
                            ChangeRegionState.Merged, ChangeRegionLocation.Here);
                        NumberOfMerges++;
                    }
                    else
                    {
                        diffBlock = new ChangeRegion(firstToMatch, x - 1, resolveUnMerged, lines[firstToMatch].DeletedLines.Here,
                            ChangeRegionState.UnMerged, ChangeRegionLocation.Here);
                        NumberOfUndoneMerges++;
                    }
                    changeRegions.Add(diffBlock);
                }
                //Check for a next line
                if (x >= lines.Count) break;
                // StateBelow marks a change that left no lines between line x and line x + 1, and
                // StateAbove one between line x - 1 and line x. Both flags of line x are read, so a
                // line between two gaps gives a region for each.
                if (lines[x].StateBelow != LineState.None)
                {
                    // States other than the three below leave the region state None and add to no
                    // counter.
                    ChangeRegionState state = ChangeRegionState.None;
                    switch (lines[x].StateBelow)
                    {
                        case LineState.MergedOkay:
                            state = ChangeRegionState.Merged;
                            NumberOfMerges++;
                            break;
                        case LineState.Resolved:
                            state = ChangeRegionState.Resolved;
                            NumberOfResolutions++;
                            break;
                        case LineState.MergeUndone:
                            state = ChangeRegionState.UnMerged;
                            NumberOfUndoneMerges++;
                            break;
                    }
                    // A Below gap region spans lines x and x + 1, the two lines it sits between,
                    // so a right click on either finds it.
                    ChangeRegion diffBlock = new ChangeRegion(x, x + 1, new List<string>(), lines[x].DeletedLines.Below,
                        state, ChangeRegionLocation.Below);
                    changeRegions.Add(diffBlock);
                }
                if (lines[x].StateAbove != LineState.None)
                {
                    // A gap between lines x - 1 and x is flagged on both of them, and the Below
                    // branch above already counted it on line x - 1. Counting here only when x is
                    // 0, where no line above exists, keeps each gap counted once.
                    ChangeRegionState state = ChangeRegionState.None;
                    switch (lines[x].StateAbove)
                    {
                        case LineState.MergedOkay:
                            state = ChangeRegionState.Merged;
                            if (x == 0) NumberOfMerges++; 
                            break;
                        case LineState.Resolved:
                            state = ChangeRegionState.Resolved;
                            if (x == 0) NumberOfResolutions++; 
                            break;
                        case LineState.MergeUndone:
                            state = ChangeRegionState.UnMerged;
                            if (x == 0) NumberOfUndoneMerges++; 
                            break;
                    }
                    // The Above region also spans x and x + 1, not x - 1 and x; the undo methods
                    // rely on Start being the line below the gap.
                    ChangeRegion diffBlock = new ChangeRegion(x, x + 1, new List<string>(), lines[x].DeletedLines.Above,
                        state, ChangeRegionLocation.Above);
                    changeRegions.Add(diffBlock);
                }
                x++;

            }
            // Turns off Scintilla's built-in popup menu so the right-click menus of this control
            // are the ones shown.
            sciOutput.UsePopup(false);
            if (ChangeRegionListBuilt != null) ChangeRegionListBuilt(this, new System.EventArgs());
        }



        /// <summary>
        /// After normal processing, a message whose WParam equals 516 opens the control's
        /// right-click handling.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if ((int)m.WParam == 516) sciOutput_RightClick();
        }

        /// <summary>
        /// Maps the mouse position to an editor line, collects the regions containing it, then
        /// picks a menu from the region kind and from the clicked line's own State, StateAbove and
        /// StateBelow flags.
        /// </summary>
        private void sciOutput_RightClick()
        {
            // Control.MousePosition is in screen coordinates; the menu is shown at that screen
            // point, while the editor lookup needs client coordinates.
            Point pnt = Control.MousePosition;
            Point point = sciOutput.PointToClient(pnt);
            
            int pos = sciOutput.PositionFromPoint(point.X, point.Y);
            int changeline = sciOutput.LineFromPosition(pos);
            curLineNum = changeline;
            Line lineClicked = diffDocument.Lines[changeline];
            LineState state = lineClicked.State;
            LineState stateAbove = lineClicked.StateAbove;
            LineState stateBelow = lineClicked.StateBelow;

            ChangeRegion changed = null;
            // Every region is checked; where several regions of one location contain the line, the
            // last in list order wins.
            foreach (ChangeRegion region in changeRegions)
            {
                if (region.Start <= changeline && region.End >= changeline)
                {
                    switch (region.Location)
                    {
                        case ChangeRegionLocation.Here:
                            curChangeRegion = region; //Used in handling coorect menu responses
                            changed = region;
                            break;
                        case ChangeRegionLocation.Below:
                            curChangeRegionBelow = region;
                            break;
                        case ChangeRegionLocation.Above:
                            curChangeRegionAbove = region;
                            break;
                    }
                }
            }

            // All merge-menu items start hidden; the branch below reveals only those matching the
            // clicked line's flags.
            foreach (ToolStripItem menutext in cmsMerges.Items) menutext.Visible = false;
            ContextMenuStrip menustrip = null;
            List<LineState> MergeStates = new List<LineState>(new LineState[]{LineState.MergedOkay, LineState.MergeUndone, LineState.Resolved});

            #region Conflict Region clicked
            // Conflict menu: Mine and Theirs and Neither are always offered, while Before and
            // After need lines on both sides. The two whole-file items are never hidden by the
            // shown code.
            if (changed != null && changed.State == ChangeRegionState.Conflict &&
                    (changed.YourLines.Count > 0 || changed.TheirLines.Count > 0))
            {
                useMineAfterTheirsToolStripMenuItem.Visible = changed.TheirLines.Count != 0 && changed.YourLines.Count != 0;
                useMineBeforeTheirsToolStripMenuItem.Visible = changed.TheirLines.Count != 0 && changed.YourLines.Count != 0;
                useMineToolStripMenuItem.Visible = true;
                useTheirsServerToolStripMenuItem.Visible = true;
                useNeitherToolStripMenuItem.Visible = true;
                menustrip = cmsConflicts;
            #endregion
            }
            #region Resolved/Merged/Undone Line Clicked
            else if (MergeStates.Contains(state) || MergeStates.Contains(stateAbove) || MergeStates.Contains(stateBelow))
            {
                // Each of the nine items is shown only for its own flag and state, so a line with
                // a merged gap below and a resolved line itself shows Undo merge below and Undo
                // Resolution together.
                tsmUndoMerge.Visible = state == LineState.MergedOkay;
                undoMergeAboveToolStripMenuItem.Visible = stateAbove == LineState.MergedOkay;
                undoMergeBelowToolStripMenuItem.Visible = stateBelow == LineState.MergedOkay;
                tsmRedoMerge.Visible = state == LineState.MergeUndone;
                redoMergeAboveToolStripMenuItem.Visible = stateAbove == LineState.MergeUndone;
                redoMergeBelowToolStripMenuItem.Visible = stateBelow == LineState.MergeUndone;
                tsmUndoResolution.Visible = state == LineState.Resolved;
                undoResolutionAboveToolStripMenuItem.Visible = stateAbove == LineState.Resolved;
                undoResolutionBelowToolStripMenuItem.Visible = stateBelow == LineState.Resolved;
                menustrip = cmsMerges;
            }
            #endregion
            #region no action lines clicked - no menustrip is opened
            else
            {
                // On a line with nothing to act on, the conflict menu still opens with only its
                // two whole-file items left visible.
                useMineAfterTheirsToolStripMenuItem.Visible = false;
                useMineBeforeTheirsToolStripMenuItem.Visible = false;
                useMineToolStripMenuItem.Visible = false;
                useTheirsServerToolStripMenuItem.Visible = false;
                useNeitherToolStripMenuItem.Visible = false;
                menustrip = cmsConflicts;

            }

            #endregion

            menustrip.Show(pnt);
        }



        private void cmsConflicts_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
        private void useMineToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResolveUseMine();
        }

        /// <summary>
        /// Replaces the conflict lines with the working-copy lines, each marked Resolved and given
        /// both sides' lines. Acts only when the current region is a conflict.
        /// </summary>
        private void ResolveUseMine()
        {
            // replace the lines in the diffDocument
            ChangeRegion conflictRegion = curChangeRegion;
            // The position at the editor's top-left corner gives the first visible line, used to
            // put the scroll back after the reload.
            int currPos = sciOutput.PositionFromPoint(0, 0);
            int currLine = sciOutput.LineFromPosition(currPos);
            int startLine = conflictRegion.Start;
            if (conflictRegion.State == ChangeRegionState.Conflict)
            {
                for (int i = conflictRegion.End - conflictRegion.Start; i >= 0; i--)
                {
                    diffDocument.Lines.RemoveAt(conflictRegion.Start);
                }
                for (int i = 0; i < conflictRegion.YourLines.Count; i++)
                {
                    diffDocument.Lines.Insert(conflictRegion.Start + i,
                                    new Line(LineState.Resolved, conflictRegion.YourLines[i],
                                        conflictRegion.TheirLines, conflictRegion.YourLines));
                }
                // Without this, an empty choice would leave no line or flag marking where the
                // conflict was, and the resolution could not be undone.
                if (conflictRegion.YourLines.Count == 0)
                {
                    // With nothing kept, the resolution is recorded as a gap.
                    SetGapResolved(conflictRegion.Start, conflictRegion);
                }

                // The editor is reloaded from diffDocument, so its text and markers follow the
                // edited lines; the region list is rebuilt last because the edit shifted every
                // later index.
                ScintillaDiffDocLoader.ShowMergedOutput(sciOutput, diffDocument);
                // LineScroll moves relative to the current view by the old top line number; the
                // caret goes to the first line of the edited range.
                sciOutput.LineScroll(0, currLine);
                sciOutput.CurrentPos = sciOutput.PositionFromLine(startLine);
                sciOutput.SelectionStart = sciOutput.CurrentPos;
                BuildChangeRegions();
            }

        }

        private void useTheirsServerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResolveUseTheirs();
        }

        /// <summary>
        /// Same steps as ResolveUseMine, but keeps the server lines, or records a resolved gap when
        /// the server side had none.
        /// </summary>
        private void ResolveUseTheirs()
        {
            // replace the lines in the diffDocument

            ChangeRegion conflictRegion = curChangeRegion;

            int currPos = sciOutput.PositionFromPoint(0, 0);
            int currLine = sciOutput.LineFromPosition(currPos);
            int startLine = conflictRegion.Start;
            if (conflictRegion.State == ChangeRegionState.Conflict)
            {
                for (int i = conflictRegion.End - conflictRegion.Start; i >= 0; i--)
                {
                    diffDocument.Lines.RemoveAt(conflictRegion.Start);
                }
                for (int i = 0; i < conflictRegion.TheirLines.Count; i++)
                {
                    diffDocument.Lines.Insert(conflictRegion.Start + i,
                                    new Line(LineState.Resolved, conflictRegion.TheirLines[i],
                                        conflictRegion.TheirLines, conflictRegion.YourLines));
                }
                if (conflictRegion.TheirLines.Count == 0)
                {
                    SetGapResolved(conflictRegion.Start, conflictRegion);
                }
                ScintillaDiffDocLoader.ShowMergedOutput(sciOutput, diffDocument);
                sciOutput.LineScroll(0, currLine);
                sciOutput.CurrentPos = sciOutput.PositionFromLine(startLine);
                sciOutput.SelectionStart = sciOutput.CurrentPos;
                BuildChangeRegions();
            }
        }

        private void useMineBeforeTheirsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResolveUseMineBeforeTheirs();
        }

        /// <summary>
        /// Keeps both sides with the working-copy lines first. The menu offers this only when both
        /// sides have lines, so no gap case arises.
        /// </summary>
        private void ResolveUseMineBeforeTheirs()
        {
            // replace the lines in the diffDocument

            ChangeRegion conflictRegion = curChangeRegion;

            int currPos = sciOutput.PositionFromPoint(0, 0);
            int currLine = sciOutput.LineFromPosition(currPos);
            int startLine = conflictRegion.Start;
            if (conflictRegion.State == ChangeRegionState.Conflict)
            {
                for (int i = conflictRegion.End - conflictRegion.Start; i >= 0; i--)
                {
                    diffDocument.Lines.RemoveAt(conflictRegion.Start);
                }
                for (int i = 0; i < conflictRegion.TheirLines.Count; i++)
                {
                    diffDocument.Lines.Insert(conflictRegion.Start + i,
                                    new Line(LineState.Resolved, conflictRegion.TheirLines[i],
                                        conflictRegion.TheirLines, conflictRegion.YourLines));
                }
                // Inserting each working-copy line at Start + i pushes the server lines down.
                // Example: theirs T1, T2 and yours Y1 give T1, T2 at Start, then Y1 inserted at
                // Start, ending as Y1, T1, T2.
                for (int i = 0; i < conflictRegion.YourLines.Count; i++)
                {
                    diffDocument.Lines.Insert(conflictRegion.Start + i,
                                    new Line(LineState.Resolved, conflictRegion.YourLines[i],
                                        conflictRegion.TheirLines, conflictRegion.YourLines));
                }

                ScintillaDiffDocLoader.ShowMergedOutput(sciOutput, diffDocument);
                sciOutput.LineScroll(0, currLine);
                sciOutput.CurrentPos = sciOutput.PositionFromLine(startLine);
                sciOutput.SelectionStart = sciOutput.CurrentPos;
                BuildChangeRegions();
            }

        }

        private void useMineAfterTheirsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResolveUseMineAfterTheirs();
        }

        /// <summary>
        /// Mirror of ResolveUseMineBeforeTheirs: the working-copy lines go in first and the server
        /// lines are then inserted above them, giving T1, T2, Y1 for the same example.
        /// </summary>
        private void ResolveUseMineAfterTheirs()
        {
            // replace the lines in the diffDocument

            ChangeRegion conflictRegion = curChangeRegion;

            int currPos = sciOutput.PositionFromPoint(0, 0);
            int currLine = sciOutput.LineFromPosition(currPos);
            int startLine = conflictRegion.Start;
            if (conflictRegion.State == ChangeRegionState.Conflict)
            {
                for (int i = conflictRegion.End - conflictRegion.Start; i >= 0; i--)
                {
                    diffDocument.Lines.RemoveAt(conflictRegion.Start);
                }
                for (int i = 0; i < conflictRegion.YourLines.Count; i++)
                {
                    diffDocument.Lines.Insert(conflictRegion.Start + i,
                                    new Line(LineState.Resolved, conflictRegion.YourLines[i],
                                        conflictRegion.TheirLines, conflictRegion.YourLines));
                }
                for (int i = 0; i < conflictRegion.TheirLines.Count; i++)
                {
                    diffDocument.Lines.Insert(conflictRegion.Start + i,
                                    new Line(LineState.Resolved, conflictRegion.TheirLines[i],
                                        conflictRegion.TheirLines, conflictRegion.YourLines));
                }

                ScintillaDiffDocLoader.ShowMergedOutput(sciOutput, diffDocument);
                sciOutput.LineScroll(0, currLine);
                sciOutput.CurrentPos = sciOutput.PositionFromLine(startLine);
                sciOutput.SelectionStart = sciOutput.CurrentPos;
                BuildChangeRegions();
            }

        }

        private void useNeitherToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResolveUseNeither();
        }

        /// <summary>
        /// Drops both sides; the removed range becomes a resolved gap holding both sides' lines so
        /// UndoResolution can bring them back.
        /// </summary>
        private void ResolveUseNeither()
        {
            // replace the lines in the diffDocument

            ChangeRegion conflictRegion = curChangeRegion;

            int currPos = sciOutput.PositionFromPoint(0, 0);
            int currLine = sciOutput.LineFromPosition(currPos);
            int startLine = conflictRegion.Start;
            if (conflictRegion.State == ChangeRegionState.Conflict)
            {
                for (int i = conflictRegion.End - conflictRegion.Start; i >= 0; i--)
                {
                    diffDocument.Lines.RemoveAt(conflictRegion.Start);
                }
                SetGapResolved(conflictRegion.Start, conflictRegion);

                ScintillaDiffDocLoader.ShowMergedOutput(sciOutput, diffDocument);
                sciOutput.LineScroll(0, currLine);
                sciOutput.CurrentPos = sciOutput.PositionFromLine(startLine);
                sciOutput.SelectionStart = sciOutput.CurrentPos;
                BuildChangeRegions();
            }
        }

        private void useAllTheirServerFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResolveUseAllTheirs();
        }

        /// <summary>
        /// Applies the server side to every conflict in the list. The list was built before any
        /// edit, so each region's Start is shifted by the net change in line count from conflicts
        /// handled before it.
        /// </summary>
        private void ResolveUseAllTheirs()
        {
            int currPos = sciOutput.PositionFromPoint(0, 0);
            int currLine = sciOutput.LineFromPosition(currPos);

            int LengthModification = 0;

            int startPos = sciOutput.CurrentPos;
            int startLine = sciOutput.LineFromPosition(startPos);
            foreach (ChangeRegion conflictRegion in changeRegions)
            {
                if (conflictRegion.State == ChangeRegionState.Conflict)
                {
                    // offset is taken before this region's edits. Example: a first conflict at 5
                    // to 7 with one server line changes the count by -3 + 1 = -2, so a later
                    // conflict listed at Start 20 is edited at 18.
                    int offset = LengthModification;
                    for (int j = 0; j <= conflictRegion.End - conflictRegion.Start; j++)
                    {
                        diffDocument.Lines.RemoveAt(conflictRegion.Start + offset);
                        LengthModification--;
                    }
                    for (int i = 0; i < conflictRegion.TheirLines.Count; i++)
                    {
                        diffDocument.Lines.Insert(conflictRegion.Start + i + offset,
                                        new Line(LineState.Resolved, conflictRegion.TheirLines[i],
                                            conflictRegion.TheirLines, conflictRegion.YourLines));
                        LengthModification++;
                    }
                    if (conflictRegion.TheirLines.Count == 0)
                    {
                        SetGapResolved(conflictRegion.Start + offset, conflictRegion);
                    }
                }

                // The reload, scroll and caret steps run once per region in the list, conflict or
                // not; the caret returns to the line it was on before the edits.
                ScintillaDiffDocLoader.ShowMergedOutput(sciOutput, diffDocument);
                sciOutput.LineScroll(0, currLine);
                sciOutput.CurrentPos = sciOutput.PositionFromLine(startLine);
                sciOutput.SelectionStart = sciOutput.CurrentPos;                 
            }

            BuildChangeRegions();
        }

        private void useAllMineWorkingCopyFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResolveUseAllMine();
        }

        /// <summary>
        /// Same pass as ResolveUseAllTheirs, keeping the working-copy lines of each conflict
        /// instead.
        /// </summary>
        private void ResolveUseAllMine()
        {
            int currPos = sciOutput.PositionFromPoint(0, 0);
            int currLine = sciOutput.LineFromPosition(currPos);

            int LengthModification = 0;

            int startPos = sciOutput.CurrentPos;
            int startLine = sciOutput.LineFromPosition(startPos);
            foreach (ChangeRegion conflictRegion in changeRegions)
            {
                if (conflictRegion.State == ChangeRegionState.Conflict)
                {
                    int offset = LengthModification;
                    for (int j = 0; j <= conflictRegion.End - conflictRegion.Start; j++)
                    {
                        diffDocument.Lines.RemoveAt(conflictRegion.Start + offset);
                        LengthModification--;
                    }
                    for (int i = 0; i < conflictRegion.YourLines.Count; i++)
                    {
                        diffDocument.Lines.Insert(conflictRegion.Start + i + offset,
                                        new Line(LineState.Resolved, conflictRegion.YourLines[i],
                                            conflictRegion.TheirLines, conflictRegion.YourLines));
                        LengthModification++;
                    }
                    if (conflictRegion.YourLines.Count == 0)
                    {
                        SetGapResolved(conflictRegion.Start + offset, conflictRegion);
                    }
                }

                ScintillaDiffDocLoader.ShowMergedOutput(sciOutput, diffDocument);
                sciOutput.LineScroll(0, currLine);
                sciOutput.CurrentPos = sciOutput.PositionFromLine(startLine);
                sciOutput.SelectionStart = sciOutput.CurrentPos;                
            }

            BuildChangeRegions();
        }

        private void tsmUndoMerge_Click(object sender, EventArgs e)
        {
            UndoMerge();
        }

        private void tsmRedoMerge_Click(object sender, EventArgs e)
        {
            RedoMerge();
        }

        private void tsmUndoResolution_Click(object sender, EventArgs e)
        {
            UndoResolution();
        }

        /// <summary>
        /// Turns a resolved region back into a conflict. A Here region's lines are removed; a gap
        /// region's lines are taken from the flags of the line at Start. Both sides are then
        /// reinserted, with a placeholder line for a side that had none.
        /// </summary>
        private void UndoResolution()
        {
            int currPos = sciOutput.PositionFromPoint(0, 0);
            int currLine = sciOutput.LineFromPosition(currPos);
            List<String> resolution = new List<string>();
            List<String> linesYours = new List<string>();
            List<String> linesTheirs = new List<string>();

            ChangeRegion region = curChangeRegion;
            int startLine = region.Start;

            if (region.State == ChangeRegionState.Resolved)
            {
                // A Here resolution kept lines, so MergedText is non-empty; a gap region was built
                // with an empty list.
                if (region.MergedText.Count > 0)
                {
                    //Restore the lines which were merged
                    for (int i = region.End - region.Start; i >= 0; i--)
                    {
                        // Each pass reads then removes the line at Start, so after the loop the
                        // lists hold what the line originally at End carried.
                        linesYours = diffDocument.Lines[region.Start].ResolvedLines.Yours.Here;
                        linesTheirs = diffDocument.Lines[region.Start].ResolvedLines.Theirs.Here;
                        diffDocument.Lines.RemoveAt(region.Start);
                    }
                }
                else
                {
                    //Restore Above and below lines
                    if (curChangeRegion.Location == ChangeRegionLocation.Below)
                    {
                        // Resolved-gap lists are stored on the line beside the gap by
                        // SetLineResolvedBelow and SetLineResolvedAbove.
                        linesYours = diffDocument.Lines[region.Start].ResolvedLines.Yours.Below;
                        linesTheirs = diffDocument.Lines[region.Start].ResolvedLines.Theirs.Below;
                    }
                    else if (curChangeRegion.Location == ChangeRegionLocation.Above)
                    {
                        linesYours = diffDocument.Lines[region.Start].ResolvedLines.Yours.Above;
                        linesTheirs = diffDocument.Lines[region.Start].ResolvedLines.Theirs.Above;
                    }
                }

                if (linesYours.Count == 0)
                {
                    Line mergeIdentifier = new Line(LineState.MergeNoLinesYours, "<<No Context Lines>>");
                    mergeIdentifier.DeletedLines.Here = region.MergedText;
                    // The index is Start + 1 for a Below gap, the slot after line Start, and Start
                    // otherwise: a Here range was removed from Start, and an Above gap sits just
                    // before line Start.
                    diffDocument.Lines.Insert(region.Start + (region.MergedText.Count == 0 && region.Location != ChangeRegionLocation.Above ? 1 : 0), mergeIdentifier);
                }
                // Inserting from the last line back at one fixed index keeps the original order.
                // Yours go in first and theirs after at the same index, so theirs end up above:
                // theirs T1, T2 and yours Y1 give T1, T2, Y1.
                for (int i = linesYours.Count - 1; i >= 0; i--)
                {
                    Line mergeIdentifier = new Line(LineState.MergeYours, linesYours[i]);
                    mergeIdentifier.DeletedLines.Here = region.MergedText;
                    diffDocument.Lines.Insert(region.Start + (region.MergedText.Count == 0 && region.Location != ChangeRegionLocation.Above ? 1 : 0), mergeIdentifier);
                }

                if (linesTheirs.Count == 0)
                {
                    Line mergeIdentifier = new Line(LineState.MergeNoLinesTheirs, "<<Deleted Range>>");
                    mergeIdentifier.DeletedLines.Here = region.MergedText;
                    diffDocument.Lines.Insert(region.Start + (region.MergedText.Count == 0 && region.Location != ChangeRegionLocation.Above ? 1 : 0), mergeIdentifier);
                }
                for (int i = linesTheirs.Count - 1; i >= 0; i--)
                {
                    Line mergeIdentifier = new Line(LineState.MergeTheirs, linesTheirs[i]);
                    mergeIdentifier.DeletedLines.Here = region.MergedText;
                    diffDocument.Lines.Insert(region.Start + (region.MergedText.Count == 0 && region.Location != ChangeRegionLocation.Above ? 1 : 0), mergeIdentifier);
                }                

                // The conflict lines now fill the gap, so the gap flags on the bordering lines are
                // cleared and the rebuild no longer reports a gap there. Each side was put back as
                // its lines or one placeholder line.
                int restored = Math.Max(1, linesTheirs.Count) + Math.Max(1, linesYours.Count);
                if (curChangeRegion.Location == ChangeRegionLocation.Above)
                {
                    if (region.Start > 0) diffDocument.Lines[region.Start - 1].StateBelow = LineState.None;
                    diffDocument.Lines[region.Start + restored].StateAbove = LineState.None;
                }
                if (curChangeRegion.Location == ChangeRegionLocation.Below)
                {
                    // For a Below gap line Start stays put, and the old line Start + 1 is now
                    // restored + 1 lines below it.
                    diffDocument.Lines[region.Start].StateBelow = LineState.None;
                    if (region.Start + restored + 1 < diffDocument.Lines.Count) diffDocument.Lines[region.Start + restored + 1].StateAbove = LineState.None;
                }

                ScintillaDiffDocLoader.ShowMergedOutput(sciOutput, diffDocument);
                sciOutput.LineScroll(0, currLine);
                sciOutput.CurrentPos = sciOutput.PositionFromLine(startLine);
                sciOutput.SelectionStart = sciOutput.CurrentPos;
                BuildChangeRegions();
            }
        }

        /// <summary>
        /// The six Above and Below handlers point curChangeRegion at the gap region stored by the
        /// right click, then run the shared method.
        /// </summary>
        private void undoMergeBelowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            curChangeRegion = curChangeRegionBelow;
            UndoMerge();
        }

        private void redoMergeBelowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            curChangeRegion = curChangeRegionBelow;
            RedoMerge();
        }

        private void undoResolutionBelowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            curChangeRegion = curChangeRegionBelow;
            UndoResolution();
        }

        private void undoMergeAboveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            curChangeRegion = curChangeRegionAbove;
            UndoMerge();
        }

        private void redoMergeAboveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            curChangeRegion = curChangeRegionAbove;
            RedoMerge();
        }

        private void undoResolutionAboveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            curChangeRegion = curChangeRegionAbove;
            UndoResolution();
        }

        /// <summary>
        /// Replaces merged text with the text it replaced, marking the restored lines MergeUndone.
        /// Each restored line's DeletedLines.Here holds the merged text, so RedoMerge can swap it
        /// back; the two methods toggle the same pair of texts.
        /// </summary>
        private void UndoMerge()
        {
            int currPos = sciOutput.PositionFromPoint(0, 0);
            int currLine = sciOutput.LineFromPosition(currPos);
            List<String> linesDeleted = new List<string>();

            ChangeRegion region = curChangeRegion;
            int startLine = region.Start;

            // Only a Merged region is undone; any other state leaves the document and view
            // untouched.
            if (region.State == ChangeRegionState.Merged)
            {
                if (region.MergedText.Count > 0)
                {
                    //Restore the lines which were merged
                    for (int i = region.End - region.Start; i >= 0; i--)
                    {
                        // DeletedLines.Here on the merged lines holds the text from before the
                        // merge; the line originally at End supplies the final list.
                        linesDeleted = diffDocument.Lines[region.Start].DeletedLines.Here;
                        diffDocument.Lines.RemoveAt(region.Start);
                    }
                }
                else
                {
                    if (curChangeRegion.Location == ChangeRegionLocation.Below)
                        linesDeleted = diffDocument.Lines[region.Start].DeletedLines.Below;
                    else if (curChangeRegion.Location == ChangeRegionLocation.Above)
                        linesDeleted = diffDocument.Lines[region.Start].DeletedLines.Above;
                }

                // Inserted in reverse at one index so the restored lines keep their order; the
                // index rule matches the one in UndoResolution.
                for (int i = linesDeleted.Count - 1; i >= 0; i--)
                {
                    Line mergeIdentifier = new Line(LineState.MergeUndone, linesDeleted[i]);
                    mergeIdentifier.DeletedLines.Here = region.MergedText;
                    diffDocument.Lines.Insert(region.Start + (region.MergedText.Count == 0 && region.Location != ChangeRegionLocation.Above ? 1 : 0), mergeIdentifier);
                }
                // With no lines to restore, the undone merge becomes a gap again. The bordering
                // lines are flagged MergeUndone and keep the merged text so RedoMerge can reinsert
                // it. At the first or last line only the line on the other side is flagged.
                if (linesDeleted.Count == 0)
                {
                    if (region.Start > 0)
                    {
                        Line aboveLine = diffDocument.Lines[region.Start - 1];
                        aboveLine.StateBelow = LineState.MergeUndone;
                        aboveLine.DeletedLines.Below = region.MergedText;
                    }
                    if (region.Start < diffDocument.Lines.Count)
                    {
                        Line belowLine = diffDocument.Lines[region.Start];
                        belowLine.StateAbove = LineState.MergeUndone;
                        belowLine.DeletedLines.Above = region.MergedText;
                    }
                }
                else
                {
                    // Restored lines fill the gap, so the gap flags on the bordering lines are
                    // cleared: for an Above gap the old line Start now sits linesDeleted.Count
                    // lines lower.
                    if (region.Location == ChangeRegionLocation.Above)
                    {
                        // A gap above the first line has no line above it.
                        if (region.Start > 0) diffDocument.Lines[region.Start - 1].StateBelow = LineState.None;
                        diffDocument.Lines[region.Start + linesDeleted.Count].StateAbove = LineState.None;
                    }
                    if (region.Location == ChangeRegionLocation.Below)
                    {
                        diffDocument.Lines[region.Start].StateBelow = LineState.None;
                        // For a Below gap the old line Start + 1 is now linesDeleted.Count + 1
                        // lines below Start; the bounds check covers a gap after the last line.
                        if (region.Start + linesDeleted.Count + 1 < diffDocument.Lines.Count) diffDocument.Lines[region.Start + linesDeleted.Count + 1].StateAbove = LineState.None;
                    }
                }
                ScintillaDiffDocLoader.ShowMergedOutput(sciOutput, diffDocument);
                sciOutput.LineScroll(0, currLine);
                sciOutput.CurrentPos = sciOutput.PositionFromLine(startLine);
                sciOutput.SelectionStart = sciOutput.CurrentPos;
                BuildChangeRegions();
            }
        }

        /// <summary>
        /// Mirror of UndoMerge for UnMerged regions: the text held in DeletedLines.Here, or in the
        /// gap lists, goes back in as MergedOkay lines, and the shown text is stored on them for
        /// the next undo.
        /// </summary>
        private void RedoMerge()
        {
            int currPos = sciOutput.PositionFromPoint(0, 0);
            int currLine = sciOutput.LineFromPosition(currPos);
            List<String> linesDeleted = new List<string>();

            ChangeRegion region = curChangeRegion;
            int startLine = region.Start;

            if (region.State == ChangeRegionState.UnMerged)
            {
                if (region.MergedText.Count > 0)
                {
                    //Restore the lines which were merged
                    for (int i = region.End - region.Start; i >= 0; i--)
                    {
                        linesDeleted = diffDocument.Lines[region.Start].DeletedLines.Here;
                        diffDocument.Lines.RemoveAt(region.Start);
                    }
                }
                else
                {
                    if (curChangeRegion.Location == ChangeRegionLocation.Below)
                        linesDeleted = diffDocument.Lines[region.Start].DeletedLines.Below;
                    else if (curChangeRegion.Location == ChangeRegionLocation.Above)
                        linesDeleted = diffDocument.Lines[region.Start].DeletedLines.Above;
                }

                for (int i = linesDeleted.Count - 1; i >= 0; i--)
                {
                    Line mergeIdentifier = new Line(LineState.MergedOkay, linesDeleted[i]);
                    mergeIdentifier.DeletedLines.Here = region.MergedText;
                    diffDocument.Lines.Insert(region.Start + (region.MergedText.Count == 0 && region.Location != ChangeRegionLocation.Above ? 1 : 0), mergeIdentifier);
                }
                // With nothing to reinsert, the merge becomes a gap again, flagged MergedOkay on
                // the bordering lines that exist.
                if (linesDeleted.Count == 0)
                {
                    // These flags give the next rebuild a Merged gap region; the bounds checks
                    // skip a side with no line at the start or end of the document.
                    if (region.Start > 0) diffDocument.Lines[region.Start - 1].StateBelow = LineState.MergedOkay;
                    if (region.Start < diffDocument.Lines.Count) diffDocument.Lines[region.Start].StateAbove = LineState.MergedOkay;
                }
                else
                {
                    if (region.Location == ChangeRegionLocation.Above)
                    {
                        if (region.Start > 0) diffDocument.Lines[region.Start - 1].StateBelow = LineState.None;
                        diffDocument.Lines[region.Start + linesDeleted.Count].StateAbove = LineState.None;
                    }
                    if (region.Location == ChangeRegionLocation.Below)
                    {
                        diffDocument.Lines[region.Start].StateBelow = LineState.None;
                        if (region.Start + linesDeleted.Count + 1 < diffDocument.Lines.Count) diffDocument.Lines[region.Start + linesDeleted.Count + 1].StateAbove = LineState.None;
                    }
                }
                ScintillaDiffDocLoader.ShowMergedOutput(sciOutput, diffDocument);
                sciOutput.LineScroll(0, currLine);
                sciOutput.CurrentPos = sciOutput.PositionFromLine(startLine);
                sciOutput.SelectionStart = sciOutput.CurrentPos;
                BuildChangeRegions();
            }
        }




        /// <summary>
        /// Records a resolution that kept no lines as a gap between the line before start and the
        /// line at start, the one that now follows the removed range. Where the range was at the
        /// first or last line, only the line on the other side is marked.
        /// </summary>
        private void SetGapResolved(int start, ChangeRegion conflictRegion)
        {
            // After removal, start is the index of the line that followed the range; when the
            // range ran to the end, start equals Lines.Count and only the line above is marked.
            if (start > 0) SetLineResolvedBelow(diffDocument.Lines[start - 1], conflictRegion);
            if (start < diffDocument.Lines.Count) SetLineResolvedAbove(diffDocument.Lines[start], conflictRegion);
        }
        /// <summary>
        /// Sets the gap flag and the two sides on one bordering line; UndoResolution reads these
        /// lists back from the Below or Above slot.
        /// </summary>
        private void SetLineResolvedBelow(Line line, ChangeRegion conflictRegion)
        {
            line.StateBelow = LineState.Resolved;
            line.ResolvedLines.Theirs.Below = conflictRegion.TheirLines;
            line.ResolvedLines.Yours.Below = conflictRegion.YourLines;
        }
        private void SetLineResolvedAbove(Line line, ChangeRegion conflictRegion)
        {
            line.StateAbove = LineState.Resolved;
            line.ResolvedLines.Theirs.Above = conflictRegion.TheirLines;
            line.ResolvedLines.Yours.Above = conflictRegion.YourLines;
        }

        /// <summary>
        /// Moves the caret to the start of the next marked run. The mask 65535 has bits 0 to 15
        /// set, so any of those markers counts. The loop keeps searching while the found line is
        /// the very line searched from, so a run starting right after the caret is skipped.
        /// Example: caret on 10, markers on 11 to 13 and 20: searches find 11, 12 and 13, then from
        /// 14 find 20.
        /// </summary>
        public void Next()
        {
            int curLine = sciOutput.LineFromPosition(sciOutput.CurrentPos);
            int nextLine = curLine;
            int topPos = sciOutput.PositionFromPoint(0, 0);
            int topLineBeforeMove = sciOutput.LineFromPosition(topPos);

            // When no marked line follows, MarkerNext returns -1 and the loop ends.
            while (nextLine < curLine + 1 && nextLine >= 0)
            {
                nextLine = sciOutput.MarkerNext(++curLine, 65535);
            }
            sciOutput.GotoLine(nextLine);
            topPos = sciOutput.PositionFromPoint(0, 0);
            int topline = sciOutput.LineFromPosition(topPos);

            // Adds further scrolling after GotoLine: 10 lines when the top line moved more than
            // 10, otherwise as many lines as it moved.
            if (topline > topLineBeforeMove + 10)
            {
                sciOutput.LineScroll(0, 10);
            }
            else if (topline > topLineBeforeMove)
            {
                sciOutput.LineScroll(0, topline - topLineBeforeMove);
            }
            sciOutput.CurrentPos = sciOutput.PositionFromLine(nextLine);
            sciOutput.Focus();
        }

        /// <summary>
        /// Mirror of Next moving upward: it skips a marked run that ends right above the caret and
        /// stops at the nearest marked line above a gap.
        /// </summary>
        public void Previous()
        {
            int curLine = sciOutput.LineFromPosition(sciOutput.CurrentPos);
            int prevLine = curLine;
            int topPos = sciOutput.PositionFromPoint(0, 0);
            int topLineBeforeMove = sciOutput.LineFromPosition(topPos);
            while (prevLine > curLine - 1 && prevLine >= 0)
            {
                prevLine = sciOutput.MarkerPrevious(--curLine, 65535);
            }
            sciOutput.GotoLine(prevLine);
            topPos = sciOutput.PositionFromPoint(0, 0);
            int topline = sciOutput.LineFromPosition(topPos);

            // Scrolls a further 10 lines up when the top moved up more than 10, otherwise by the
            // same distance again.
            if (topline < topLineBeforeMove - 10)
            {
                sciOutput.LineScroll(0, -10);
            }
            else if (topline < topLineBeforeMove)
            {
                sciOutput.LineScroll(0, topline - topLineBeforeMove);
            }

            sciOutput.CurrentPos = sciOutput.PositionFromLine(prevLine);
            sciOutput.Focus();
        }

        /// <summary>
        /// Start and End are inclusive line indices in diffDocument.Lines; for gap regions they are
        /// the two lines the gap lies between or, for Above, the line below the gap and the next
        /// one.
        /// </summary>
        private class ChangeRegion
        {
            public ChangeRegionState State = ChangeRegionState.None;
            public ChangeRegionLocation Location = ChangeRegionLocation.Here;
            public int Start = 0;
            public int End = 0;
            /// <summary>
            /// Filled only for conflicts; TheirLines and YourLines stay null for the other region
            /// kinds.
            /// </summary>
            public List<String> TheirLines = null;
            public List<String> YourLines = null;
            public List<String> Resolution = null;
            /// <summary>
            /// The lines a merge, resolution or undone merge shows; empty for gap regions, which
            /// the undo and redo methods use to tell gaps from Here regions.
            /// </summary>
            public List<String> MergedText = null;
            public List<String> PreviousText = null;

            /// <summary>
            /// Builds a conflict region; the Location is always Here.
            /// </summary>
            public ChangeRegion(int start, int end, List<String> theirs, List<String> yours)
            {
                Start = start;
                End = end;
                TheirLines = theirs;
                YourLines = yours;
                State = ChangeRegionState.Conflict;
                Location = ChangeRegionLocation.Here;
            }
            /// <summary>
            /// Builds a merged, resolved or undone region, either a run of lines or a gap, as
            /// chosen by location.
            /// </summary>
            public ChangeRegion(int start, int end, List<String> mergedText, List<String> previousText, ChangeRegionState state, ChangeRegionLocation location)
            {
                Start = start;
                End = end;
                MergedText = mergedText;
                PreviousText = previousText;
                State = state;
                Location = location;
            }
        }
        /// <summary>
        /// None marks a gap whose flag held a state other than the three handled, and such a region
        /// matches no menu action.
        /// </summary>
        private enum ChangeRegionState
        {
            None,
            Conflict,
            Merged,
            Resolved,
            UnMerged
        }
        /// <summary>
        /// Here covers lines present in the document; Above and Below are gaps with no lines,
        /// recorded by flags on the bordering lines.
        /// </summary>
        private enum ChangeRegionLocation
        {
            Here,
            Above,
            Below
        }
        /// <summary>
        /// Returns the editor's current text, which follows diffDocument after each reload.
        /// </summary>
        public string Text
        {
            get { return sciOutput.Text; }
        }

    }
}
