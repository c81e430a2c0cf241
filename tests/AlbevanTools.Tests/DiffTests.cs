/*
 * Tests the diff engine and the two-way diff control against small text files written to a scratch
 * folder: side-by-side, inline, blame, three-way and character comparisons. Helpers build the
 * inputs, and the engine tests read line states, texts and line numbers off the Differ's
 * documents. The UI tests go through InForm, which hosts a TwoWayDiffControl in a shown form,
 * pumps messages around the view call and pulls the four editor panes out by field name. Mask
 * turns marker numbers into the bit set MarkerGet returns.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Albevan.Diffs;
using Scintilla;
using Xunit;

namespace AlbevanTools.Tests
{
    public class DiffTests
    {
        /// <summary>
        /// Shortens the many None entries in expected state arrays.
        /// </summary>
        const LineState N = LineState.None;

        /// <summary>
        /// Projects a document to its line states so a whole view compares as one array.
        /// </summary>
        static LineState[] States(DiffDocument doc)
        {
            return doc.Lines.Select(l => l.State).ToArray();
        }

        /// <summary>
        /// Right changes two to TWO, inserts "inserted" after three and drops five, giving one
        /// change, one insertion and one deletion; extraLines appends the same "same n" lines to
        /// both files, giving the inline tests a long unchanged run.
        /// </summary>
        static string[] TwoFiles(int extraLines)
        {
            string folder = Files.Folder();
            // Enumerable.Range(1, 0) is empty, so extraLines of 0 adds nothing.
            string[] tail = Enumerable.Range(1, extraLines).Select(i => "same " + i).ToArray();
            return new[] {
                Files.Write(folder, "left", new[] { "one", "two", "three", "four", "five", "six" }.Concat(tail).ToArray()),
                Files.Write(folder, "right", new[] { "one", "TWO", "three", "inserted", "four", "six" }.Concat(tail).ToArray())
            };
        }

        /// <summary>
        /// Local changes b to L and h to X; server changes d to D, inserts D2, deletes f and
        /// changes h to Y, so only h is changed on both sides.
        /// </summary>
        static string[] ThreeFiles()
        {
            string folder = Files.Folder();
            return new[] {
                Files.Write(folder, "local", "a", "L", "c", "d", "e", "f", "g", "X", "i"),
                Files.Write(folder, "base", "a", "b", "c", "d", "e", "f", "g", "h", "i"),
                Files.Write(folder, "server", "a", "b", "c", "D", "D2", "e", "g", "Y", "i")
            };
        }

        /// <summary>
        /// Each blame line is changeset, user and version path, tab-separated, newest first; v1 to
        /// v2 changes b to B and adds d, v2 to v3 drops c.
        /// </summary>
        static string BlameFile()
        {
            string folder = Files.Folder();
            string v1 = Files.Write(folder, "v1", "a", "b", "c");
            string v2 = Files.Write(folder, "v2", "a", "B", "c", "d");
            string v3 = Files.Write(folder, "v3", "a", "B", "d");
            return Files.Write(folder, "blame", "30\tcarol\t" + v3, "20\tbob\t" + v2, "10\talice\t" + v1);
        }

        [Fact]
        public void SideBySide_PadsBothSidesToTheSameHeight()
        {
            string[] files = TwoFiles(0);
            Differ d = new Differ(files[0], files[1]);

            // Seven rows for six lines a side: row 3 pads the left for the inserted line and row 5
            // pads the right for the dropped five, and both sides carry the same states there.
            Assert.Equal(new[] { N, LineState.ChangedFrom, N, LineState.Inserted, N, LineState.Deleted, N }, States(d.LeftDocument));
            Assert.Equal(new[] { N, LineState.ChangedTo, N, LineState.Inserted, N, LineState.Deleted, N }, States(d.RightDocument));
            // The padding row has no line number, and numbering resumes at 4 for "four".
            Assert.Equal(new int?[] { 1, 2, 3, null, 4, 5, 6 }, d.LeftDocument.Lines.Select(l => l.LineNumber).ToArray());
            // A padding row is an empty line in both texts, so right numbers run 5, blank, 6.
            Assert.Equal("one\nTWO\nthree\ninserted\nfour\n\nsix", d.RightDocument.GetDocumentText());
            Assert.Equal("1\n2\n3\n4\n5\n\n6", d.RightDocument.GetLineNumbersText());
        }

        [Fact]
        public void Inline_KeepsContextAroundChanges_AndBreaksTheRest()
        {
            string[] files = TwoFiles(12);
            Differ d = new Differ(files[0], files[1]);
            // The last change is the deleted five; the five lines after it (six, same 1 to same 4)
            // stay as context and the remaining unchanged run becomes one empty SectionBreak line.
            d.CombinedDocument.RemoveCombinedLines(5);

            string[] texts = d.CombinedDocument.Lines.Select(l => l.Text).ToArray();
            // The old line comes before its replacement (two then TWO), and the deleted five stays
            // between four and six.
            Assert.Equal(new[] { "one", "two", "TWO", "three", "inserted", "four", "five", "six", "same 1", "same 2", "same 3", "same 4", "" }, texts);
            Assert.Equal(LineState.ChangedFrom, d.CombinedDocument.Lines[1].State);
            Assert.Equal(LineState.Deleted, d.CombinedDocument.Lines[6].State);
            Assert.Equal(LineState.SectionBreak, d.CombinedDocument.Lines.Last().State);

            // Deleted lines show in their own order.
            string folder = Files.Folder();
            // Two adjacent deleted lines both appear, in source order, before five.
            d = new Differ(Files.Write(folder, "left", "one", "two", "three", "five"), Files.Write(folder, "right", "one", "five"));
            Assert.Equal(new[] { "one", "two", "three", "five" }, d.CombinedDocument.Lines.Select(l => l.Text).ToArray());
        }

        [Fact]
        public void Blame_GivesEachLineTheVersionThatBroughtIt()
        {
            Differ d = new Differ(BlameFile());

            Assert.Equal(new[] { "a", "B", "d" }, d.CombinedDocument.Lines.Select(l => l.Text).ToArray());
            // a dates from 10; B and d first appear in 20 and are unchanged in 30, so both carry
            // 20.
            Assert.Equal(new[] { 10, 20, 20 }, d.CombinedDocument.Lines.Select(l => l.ChangeSet).ToArray());
            Assert.Equal("10 alice\n20 bob\n20 bob", d.CombinedDocument.GetChangeInfo());
            // B replaced b and so is ChangedTo; the other lines count as Inserted.
            Assert.Equal(new[] { LineState.Inserted, LineState.ChangedTo, LineState.Inserted }, States(d.CombinedDocument));
        }

        [Fact]
        public void ThreeWay_FullAndMergeViews_LineUp()
        {
            string[] f = ThreeFiles();
            Differ full = new Differ(f[0], f[1], f[2], false, false);
            Differ merge = new Differ(f[0], f[1], f[2], true, false);

            // Four hunks: L, the D and D2 block, the deleted f, and h changed on both sides.
            Assert.Equal(4, full.Diff3Results.Hunks.Count);
            // Changed base lines are followed by their server replacements (d then D and D2, h
            // then Y) and the deleted f stays as a row, giving 12 rows.
            Assert.Equal(new[] { "a", "b", "c", "d", "D", "D2", "e", "f", "g", "h", "Y", "i" }, full.BaseServerDocument.Lines.Select(l => l.Text).ToArray());
            // The local pane pads with empty rows opposite each extra server line so both panes
            // have 12 rows; in the full view none of its lines has a state.
            Assert.Equal(new[] { "a", "L", "c", "d", "", "", "e", "f", "g", "X", "", "i" }, full.BaseLocalDocument.Lines.Select(l => l.Text).ToArray());
            Assert.Equal(new[] { N, N, N, LineState.ChangedFrom, LineState.ChangedTo, LineState.ChangedTo, N, LineState.Deleted, N, LineState.ChangedFrom, LineState.ChangedTo, N }, States(full.BaseServerDocument));
            Assert.True(States(full.BaseLocalDocument).All(s => s == N));

            Assert.Equal(12, merge.BaseServerDocument.Lines.Count);
            Assert.Equal(12, merge.BaseLocalDocument.Lines.Count);
            // Row 10 holds Y, and local also changed h, so it is a conflict.
            Assert.Equal(LineState.ConflictChange, merge.BaseServerDocument.Lines[10].State);
            // In the merge view the local pane takes states: ChangedFrom at d, MergeableChange on
            // the padding opposite D and D2, MergeableDelete at f, ConflictChange at X.
            Assert.Equal(new[] { N, N, N, LineState.ChangedFrom, LineState.MergeableChange, LineState.MergeableChange, N, LineState.MergeableDelete, N, LineState.ConflictChange, N, N }, States(merge.BaseLocalDocument));

            // A local block taller than the base and server blocks together, and a line that
            // reads like a range.
            string folder = Files.Folder();
            f = new[] {
                Files.Write(folder, "local", "a", "L1", "L2", "L3", "c", "at 2:30am", "e"),
                Files.Write(folder, "base", "a", "b", "c", "d", "e"),
                Files.Write(folder, "server", "a", "S", "c", "d", "e")
            };
            // L1 to L3 replace one base line and one server line, yet both views still give 7
            // rows; the line with a colon must come through whole as the second hunk's local text.
            foreach (bool mergeView in new[] { false, true })
            {
                Differ d = new Differ(f[0], f[1], f[2], mergeView, false);
                Assert.Equal(7, d.BaseServerDocument.Lines.Count);
                Assert.Equal(7, d.BaseLocalDocument.Lines.Count);
                Assert.Equal(new[] { "at 2:30am" }, d.Diff3Results.Hunks[1].LocalLines);
            }
        }

        [Fact]
        public void Diff3Output_TakesEachServerChangeInTurn()
        {
            string folder = Files.Folder();
            string local = Files.Write(folder, "local", "a", "b", "c", "d", "e", "f", "g");
            string server = Files.Write(folder, "server", "a", "x", "b", "C", "D", "e", "g");
            Diff3NoBaseDocument output = new Diff3NoBaseDocument(local);
            // Passing local as both local and base leaves only the server's changes, so the output
            // must equal the server file.
            output.SetDiff3Output(new Differ(local, local, server, false, false).Diff3Results);

            Assert.Equal("a\nx\nb\nC\nD\ne\ng", output.GetDocumentText());
        }

        [Fact]
        public void CompareLines_FindsTheChangedCharacters()
        {
            // Positions are one-based: c at 3 becomes X, and g and h are added at 7 and 8.
            Diff2Results r = Differ.CompareLines("abcdef", "abXdefgh");

            Assert.Equal(2, r.Hunks.Count);
            Assert.Equal(Diff2Results.DiffHunkType.Change, r.Hunks[0].HunkType);
            Assert.Equal(3, r.Hunks[0].SourceRange.From);
            Assert.Equal(3, r.Hunks[0].TargetRange.To);
            Assert.Equal(Diff2Results.DiffHunkType.Added, r.Hunks[1].HunkType);
            Assert.Equal(7, r.Hunks[1].TargetRange.From);
            Assert.Equal(8, r.Hunks[1].TargetRange.To);
        }

        /// <summary>
        /// Shows the control in a form, runs the view and hands back the four panes: main left,
        /// main right, side left, side right.
        /// </summary>
        static void InForm(Action<TwoWayDiffControl> show, Action<ScintillaControl[]> check)
        {
            Files.Ui(delegate
            {
                using (Form form = new Form())
                {
                    form.ClientSize = new System.Drawing.Size(800, 500);
                    TwoWayDiffControl control = new TwoWayDiffControl();
                    control.Dock = DockStyle.Fill;
                    form.Controls.Add(control);
                    form.Show();
                    // Lets the form lay out before the view is shown; the second pump lets the
                    // view's work land before the checks.
                    Files.Pump();
                    show(control);
                    Files.Pump();
                    check(new ScintillaControl[] {
                        Files.Field<ScintillaControl>(control, "sciMainLeft"), Files.Field<ScintillaControl>(control, "sciMainRight"),
                        Files.Field<ScintillaControl>(control, "sciSideLeft"), Files.Field<ScintillaControl>(control, "sciSideRight") });
                }
            });
        }

        static int Mask(params int[] markers)
        {
            // Mask(3, 23) = 8 + 8388608 = 8388616; summing equals OR-ing only while the markers
            // are distinct.
            return markers.Sum(m => 1 << m);
        }

        [Fact]
        public void ShowDiffSideBySide_MarksEachLineInBothPanes()
        {
            string[] files = TwoFiles(0);
            InForm(c => c.ShowDiffSideBySide(files[0], files[1]), panes =>
            {
                Assert.Equal(7, panes[0].LineCount);
                Assert.Equal(7, panes[1].LineCount);
                // Rows 1, 3 and 5 carry two markers each; the right pane differs only at row 1,
                // matching ChangedFrom against ChangedTo.
                Assert.Equal(new[] { 0, Mask(3, 23), 0, Mask(4, 24), 0, Mask(5, 25), 0 }, Enumerable.Range(0, 7).Select(panes[0].MarkerGet).ToArray());
                Assert.Equal(new[] { 0, Mask(2, 22), 0, Mask(4, 24), 0, Mask(5, 25), 0 }, Enumerable.Range(0, 7).Select(panes[1].MarkerGet).ToArray());
                // The side left pane shows left line numbers with a blank at the padding row.
                Assert.Equal("1\n2\n3\n\n4\n5\n6", panes[2].Text);
                // The caret is placed on row 1, the first changed row.
                Assert.Equal(1, panes[0].LineFromPosition(panes[0].CurrentPos));
            });
        }

        [Fact]
        public void ShowDiffInLine_ShowsTheCombinedLinesWithABreak()
        {
            string[] files = TwoFiles(12);
            InForm(c => c.ShowDiffInLine(files[0], files[1], 5), panes =>
            {
                Assert.Equal(13, panes[0].LineCount);
                // The section break row carries marker 27 alone.
                Assert.Equal(Mask(27), panes[0].MarkerGet(12));
                Assert.Equal(Mask(3, 23), panes[0].MarkerGet(1));
                // The inline view hides the right main pane.
                Assert.False(panes[1].Visible);
            });
        }

        [Fact]
        public void ShowBlame_ShowsWhoBroughtEachLine()
        {
            string blame = BlameFile();
            InForm(c => c.ShowBlame(blame), panes =>
            {
                // The change info goes to the left pane, the blamed text to the right.
                Assert.Equal("10 alice\n20 bob\n20 bob", panes[0].Text);
                Assert.Equal("a\nB\nd", panes[1].Text);
                Assert.Equal(Mask(2, 22), panes[1].MarkerGet(1));
            });
        }

        [Fact]
        public void AfterTheInlineView_AResizeKeepsItAndTheThreeWayViewHasBothGutters()
        {
            string[] two = TwoFiles(0), f = ThreeFiles();
            InForm(c =>
            {
                c.ShowDiffInLine(two[0], two[1], -1);
                Panel right = Files.Field<Panel>(c, "pnlRight");
                int width = right.Width;
                c.FindForm().Width += 100;
                Files.Pump();
                // After the inline view, widening the form leaves the right panel's width
                // unchanged.
                Assert.Equal(width, right.Width);
                // The three-way view that follows must give the side right pane a width of 50.
                c.ShowDiff3(f[0], f[1], f[2], -1, false, false);
            }, panes => Assert.Equal(50, panes[3].Width));
        }

        [Fact]
        public void ShowDiff3_FullAndMergeViews_KeepThePanesLevel()
        {
            string[] f = ThreeFiles();
            foreach (bool mergeView in new[] { false, true })
                InForm(c => c.ShowDiff3(f[0], f[1], f[2], -1, mergeView, false), panes =>
                {
                    Assert.Equal(12, panes[0].LineCount);
                    Assert.Equal(12, panes[1].LineCount);
                    // Row 10 (Y) carries a different marker pair in each view; row 4 of the local
                    // pane, padding opposite D, is marked only in the merge view.
                    Assert.Equal(mergeView ? Mask(8, 28) : Mask(2, 22), panes[0].MarkerGet(10));
                    Assert.Equal(mergeView ? Mask(9, 29) : 0, panes[1].MarkerGet(4));
                });
        }
    }
}
