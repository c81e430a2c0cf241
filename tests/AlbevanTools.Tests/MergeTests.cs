/*
 * Checks a three-way merge of local, base and server files. First come the merged document's text
 * and line states, then the merge output inside a DifForm opened on its own STA thread and driven
 * by real right clicks and menu items. Each UI test starts from a merged text, performs menu
 * actions, and checks the text and the control's four counters of conflicts, merges, resolutions
 * and undone merges. Files3 writes the three inputs and names a merged output path that is not
 * written yet.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Albevan.Diffs;
using Scintilla;
using Xunit;

namespace AlbevanTools.Tests
{
    public class MergeTests
    {
        /// <summary>
        /// Sixteen lines, counted from 0 in the tests: the server's F1 and F2 replace f and h is
        /// gone, conflict j shows theirs (Js) before yours (Jl), and conflict l shows a
        /// &lt;&lt;Deleted Range&gt;&gt; line for the server's deletion before Ll.
        /// </summary>
        const string Original = "a\nL\nc\nD\ne\nF1\nF2\ng\ni\ni2\nJs\nJl\nk\n<<Deleted Range>>\nLl\nm";

        /// <summary>
        /// Hunks: b changed only here (====1), d changed alike (====2), f changed and h deleted
        /// on the server (====3), j changed on both sides and l changed here but deleted on the
        /// server (====).
        /// </summary>
        static string[] Files3()
        {
            string folder = Files.Folder();
            return new[] {
                Files.Write(folder, "local", "a", "L", "c", "D", "e", "f", "g", "h", "i", "i2", "Jl", "k", "Ll", "m"),
                Files.Write(folder, "base", "a", "b", "c", "d", "e", "f", "g", "h", "i", "i2", "j", "k", "l", "m"),
                Files.Write(folder, "server", "a", "b", "c", "D", "e", "F1", "F2", "g", "i", "i2", "Js", "k", "m"),
                Path.Combine(folder, "merged")
            };
        }

        /// <summary>
        /// Files from words, one a line.
        /// </summary>
        static string[] Files3(string baseWords, string local, string server)
        {
            string folder = Files.Folder();
            return new[] {
                Files.Write(folder, "local", local.Split(' ')),
                Files.Write(folder, "base", baseWords.Split(' ')),
                Files.Write(folder, "server", server.Split(' ')),
                Path.Combine(folder, "merged")
            };
        }

        [Fact]
        public void MergeOutput_TakesEachKindOfHunk()
        {
            string[] f = Files3();
            // The document starts from the local file, and the Differ's three-way results are laid
            // over it.
            Diff3NoBaseDocument output = new Diff3NoBaseDocument(f[0]);
            output.SetDiff3MergeOutput(new Differ(f[0], f[1], f[2], true, false).Diff3Results);

            Assert.Equal(Original, output.GetDocumentText());
            LineState N = LineState.None, M = LineState.MergedOkay;
            // Only merged server changes are MergedOkay; the local-only L and the D made alike on
            // both sides stay None.
            Assert.Equal(new[] { N, N, N, N, N, M, M, N, N, N, LineState.MergeTheirs, LineState.MergeYours, N, LineState.MergeNoLinesTheirs, LineState.MergeYours, N },
                output.Lines.Select(l => l.State).ToArray());
            // The replaced base line f is kept on F2, the last line of the merged block, and the
            // deleted h is kept on the lines bordering the gap: below g and above i.
            Assert.Equal(new[] { "f" }, output.Lines[6].DeletedLines.Here);
            Assert.Equal(M, output.Lines[7].StateBelow);
            Assert.Equal(new[] { "h" }, output.Lines[7].DeletedLines.Below);
            Assert.Equal(M, output.Lines[8].StateAbove);
            Assert.Equal(new[] { "h" }, output.Lines[8].DeletedLines.Above);
        }

        /// <summary>
        /// Opens the merge as DifForm shows it and hands the merge output control to the test.
        /// </summary>
        static void InDifForm(Action<DifForm, MergeOutputControl> act)
        {
            InDifForm(Files3(), act);
        }

        static void InDifForm(string[] f, Action<DifForm, MergeOutputControl> act)
        {
            Files.Ui(delegate
            {
                using (DifForm form = new DifForm(new[] { "AlbevanDiffs.exe", f[0], f[1], f[2], f[3] }))
                {
                    form.Show();
                    // Pumping after Show lets the form lay out and paint before act looks up line
                    // positions.
                    Files.Pump();
                    act(form, Files.Field<MergeOutputControl>(form, "mergeOutput"));
                }
            });
        }

        /// <summary>
        /// A right click on the line, as the mouse gives it, then a click on the menu item.
        /// </summary>
        static void Choose(MergeOutputControl control, int line, string menuItem)
        {
            RightClick(control, line);
            ToolStripMenuItem item = Files.Field<ToolStripMenuItem>(control, menuItem);
            // The item must be visible, so a test fails when the menu does not offer that action
            // for the clicked line.
            Assert.True(item.Visible, menuItem + " is not offered");
            item.PerformClick();
            ((ContextMenuStrip)item.Owner).Close();
            Files.Pump();
        }

        /// <summary>
        /// A right click on the line, as the mouse gives it; returns the menu it opens.
        /// </summary>
        static ContextMenuStrip RightClick(MergeOutputControl control, int line)
        {
            ScintillaControl sci = Files.Field<ScintillaControl>(control, "sciOutput");
            // Scans pixel rows from the top for the first one whose point at x 60 falls on the
            // line; First throws when the line is not on screen.
            int y = Enumerable.Range(0, sci.Height).First(py => sci.LineFromPosition(sci.PositionFromPoint(60, py)) == line);
            Point screen = sci.PointToScreen(new Point(60, y + 3));
            // xdotool sends a real right click (button 3) three pixels below that row, so the
            // control receives it as it would from the mouse.
            Process.Start("xdotool", "mousemove " + screen.X + " " + screen.Y + " click 3").WaitForExit();

            ContextMenuStrip[] menus = { Files.Field<ContextMenuStrip>(control, "cmsConflicts"), Files.Field<ContextMenuStrip>(control, "cmsMerges") };
            // Waits up to 100 pumps, about 20 s, for whichever of the two menus the clicked line
            // opens.
            for (int i = 0; i < 100 && !menus.Any(m => m.Visible); i++)
                Files.Pump();
            return menus.First(m => m.Visible);
        }

        static string Counts(MergeOutputControl c)
        {
            // The starting text gives "2 2 0 0": conflicts j and l, and the merges of f and of h.
            return c.NumberOfConflicts + " " + c.NumberOfMerges + " " + c.NumberOfResolutions + " " + c.NumberOfUndoneMerges;
        }

        [Theory]
        [InlineData("useMineToolStripMenuItem", "i\ni2\nJl\nk\n<<Deleted Range>>\nLl", "1 2 1 0")]
        [InlineData("useTheirsServerToolStripMenuItem", "i\ni2\nJs\nk\n<<Deleted Range>>\nLl", "1 2 1 0")]
        [InlineData("useMineBeforeTheirsToolStripMenuItem", "i\ni2\nJl\nJs\nk\n<<Deleted Range>>\nLl", "1 2 1 0")]
        [InlineData("useMineAfterTheirsToolStripMenuItem", "i\ni2\nJs\nJl\nk\n<<Deleted Range>>\nLl", "1 2 1 0")]
        [InlineData("useNeitherToolStripMenuItem", "i\ni2\nk\n<<Deleted Range>>\nLl", "1 2 1 0")]
        [InlineData("useAllMineWorkingCopyFileToolStripMenuItem", "i\ni2\nJl\nk\nLl", "0 2 2 0")]
        [InlineData("useAllTheirServerFileToolStripMenuItem", "i\ni2\nJs\nk\nm", "0 2 2 0")]
        public void ConflictActions_ResolveTheConflict(string menuItem, string middle, string counts)
        {
            InDifForm((form, control) =>
            {
                Assert.Equal(Original, control.Text);
                Assert.Equal("2 2 0 0", Counts(control));

                Choose(control, 10, menuItem);

                // The newline added to the text lets a middle part that ends at the last line
                // match; use-all-theirs ends in m because the server's deletion of l is taken.
                Assert.Contains("\ng\n" + middle + "\n", control.Text + "\n");
                Assert.Equal(counts, Counts(control));
            });
        }

        [Fact]
        public void UndoAndRedoMerge_PutTheLinesBack()
        {
            InDifForm((form, control) =>
            {
                Choose(control, 5, "tsmUndoMerge");
                Assert.Equal(Original.Replace("F1\nF2", "f"), control.Text);
                Assert.Equal("2 1 0 1", Counts(control));

                Choose(control, 5, "tsmRedoMerge");
                Assert.Equal(Original, control.Text);
                Assert.Equal("2 2 0 0", Counts(control));

                Choose(control, 7, "undoMergeBelowToolStripMenuItem");
                Assert.Equal(Original.Replace("g\ni\n", "g\nh\ni\n"), control.Text);
                Assert.Equal("2 1 0 1", Counts(control));
            });
        }

        [Fact]
        public void UndoResolution_BringsTheConflictBack_AndSaveWritesTheOutput()
        {
            InDifForm((form, control) =>
            {
                Choose(control, 10, "useMineToolStripMenuItem");
                Choose(control, 10, "tsmUndoResolution");
                Assert.Equal(Original, control.Text);
                Assert.Equal("2 2 0 0", Counts(control));

                Choose(control, 13, "useMineToolStripMenuItem");
                Files.Field<ToolStripButton>(form, "tsbSave").PerformClick();
                // Save writes the control's text to the path the form keeps at index 3 of its args
                // field.
                Assert.Equal(control.Text, File.ReadAllText(Files.Field<string[]>(form, "args")[3]));
                Assert.EndsWith("k\nLl\nm", control.Text);
            });
        }

        /// <summary>
        /// Local is the same as base, so both server deletions merge, and one line borders both
        /// gaps.
        /// </summary>
        [Theory]
        [InlineData("a b c d e", "a c e", 1, "undoMergeBelowToolStripMenuItem", "a c d e")]
        [InlineData("a b c d", "b d", 0, "undoMergeAboveToolStripMenuItem", "a b d")]
        public void ALineBetweenTwoMergedDeletions_UndoesTheChosenOne(string local, string server, int line, string menuItem, string undone)
        {
            InDifForm(Files3(local, local, server), (form, control) =>
            {
                ToolStripStatusLabel counts = Files.Field<ToolStripStatusLabel>(form, "tslCounts");
                // The trailing space stops a count such as 21 from passing as 2.
                Assert.Contains("Merges: 2 ", counts.Text);

                Choose(control, line, menuItem);

                Assert.Equal(undone.Replace(' ', '\n'), control.Text);
                Assert.Contains("Merges: 1 ", counts.Text);
                Assert.EndsWith("Undone merges: 1", counts.Text);
            });
        }

        /// <summary>
        /// Changes at the first or last line: the first action and then the one that reverses it.
        /// Counts are conflicts, merges, resolutions and undone merges.
        /// </summary>
        [Theory]
        [InlineData("a b c", "a b c", "z a b c", 0, "tsmUndoMerge", "a b c", "0 0 0 1", 0, "redoMergeAboveToolStripMenuItem", "z a b c", "0 1 0 0")]
        [InlineData("a b c", "a b c", "a b c z", 3, "tsmUndoMerge", "a b c", "0 0 0 1", 2, "redoMergeBelowToolStripMenuItem", "a b c z", "0 1 0 0")]
        [InlineData("a b c", "a b c", "b c", 0, "undoMergeAboveToolStripMenuItem", "a b c", "0 0 0 1", 0, "tsmRedoMerge", "b c", "0 1 0 0")]
        [InlineData("a b c", "a b c", "a b", 1, "undoMergeBelowToolStripMenuItem", "a b c", "0 0 0 1", 2, "tsmRedoMerge", "a b", "0 1 0 0")]
        [InlineData("a b c", "x b c", "y b c", 0, "useNeitherToolStripMenuItem", "b c", "0 0 1 0", 0, "undoResolutionAboveToolStripMenuItem", "y x b c", "1 0 0 0")]
        [InlineData("a b c", "a b x", "a b y", 2, "useNeitherToolStripMenuItem", "a b", "0 0 1 0", 1, "undoResolutionBelowToolStripMenuItem", "a b y x", "1 0 0 0")]
        public void AChangeAtTheFirstOrLastLine_IsTakenAndPutBack(string baseWords, string local, string server,
            int line, string menuItem, string text, string counts, int backLine, string backMenuItem, string backText, string backCounts)
        {
            InDifForm(Files3(baseWords, local, server), (form, control) =>
            {
                // The first four rows undo a server insertion or deletion at either end, then redo
                // it from the line beside it. The last two take neither side of a conflict on the
                // first or last line and then undo that, which brings theirs back before yours, as
                // in y x b c.
                Choose(control, line, menuItem);
                Assert.Equal(text.Replace(' ', '\n'), control.Text);
                Assert.Equal(counts, Counts(control));

                Choose(control, backLine, backMenuItem);
                Assert.Equal(backText.Replace(' ', '\n'), control.Text);
                Assert.Equal(backCounts, Counts(control));
            });
        }

        /// <summary>
        /// After the undo, c (line 3) no longer borders a resolution.
        /// </summary>
        [Theory]
        [InlineData("a b c d", "a x c d", "a y c d", "useNeitherToolStripMenuItem", 1, "undoResolutionAboveToolStripMenuItem", "a\ny\nx\nc\nd")]
        [InlineData("a b c", "a c", "a B c", "useMineToolStripMenuItem", 0, "undoResolutionBelowToolStripMenuItem", "a\nB\n<<No Context Lines>>\nc")]
        public void UndoResolutionOfAGap_ClearsTheMarkOfTheLineBelow(string baseWords, string local, string server,
            string menuItem, int undoLine, string undoMenuItem, string text)
        {
            InDifForm(Files3(baseWords, local, server), (form, control) =>
            {
                Choose(control, 1, menuItem);
                Choose(control, undoLine, undoMenuItem);
                // The undo gives the conflict back with theirs first: y before x, or B before the
                // <<No Context Lines>> line that stands for the local deletion.
                Assert.Equal(text, control.Text);
                Assert.Equal("1 0 0 0", Counts(control));

                ContextMenuStrip menu = RightClick(control, 3);
                Assert.DoesNotContain(menu.Items.Cast<ToolStripItem>(), item => item.Visible && item.Text.Replace("&", "").StartsWith("Undo"));
                menu.Close();
            });
        }
    }
}
