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

        [Fact]
        public void MergeOutput_TakesEachKindOfHunk()
        {
            string[] f = Files3();
            Diff3NoBaseDocument output = new Diff3NoBaseDocument(f[0]);
            output.SetDiff3MergeOutput(new Differ(f[0], f[1], f[2], true, false).Diff3Results);

            Assert.Equal(Original, output.GetDocumentText());
            LineState N = LineState.None, M = LineState.MergedOkay;
            Assert.Equal(new[] { N, N, N, N, N, M, M, N, N, N, LineState.MergeTheirs, LineState.MergeYours, N, LineState.MergeNoLinesTheirs, LineState.MergeYours, N },
                output.Lines.Select(l => l.State).ToArray());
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
            ScintillaControl sci = Files.Field<ScintillaControl>(control, "sciOutput");
            int y = Enumerable.Range(0, sci.Height).First(py => sci.LineFromPosition(sci.PositionFromPoint(60, py)) == line);
            Point screen = sci.PointToScreen(new Point(60, y + 3));
            Process.Start("xdotool", "mousemove " + screen.X + " " + screen.Y + " click 3").WaitForExit();

            ToolStripMenuItem item = Files.Field<ToolStripMenuItem>(control, menuItem);
            for (int i = 0; i < 100 && !(item.Owner.Visible && item.Visible); i++)
                Files.Pump();
            Assert.True(item.Visible, menuItem + " is not offered");
            item.PerformClick();
            ((ContextMenuStrip)item.Owner).Close();
            Files.Pump();
        }

        static string Counts(MergeOutputControl c)
        {
            return c.NumberOfConflicts + " " + c.NumberOfMerges + " " + c.NumberOfResolutions + " " + c.NumberOfUndoneMerges;
        }

        [Theory]
        [InlineData("useMineToolStripMenuItem", "i\ni2\nJl\nk\n<<Deleted Range>>\nLl", "1 2 1 0")]
        [InlineData("useTheirsServerToolStripMenuItem", "i\ni2\nJs\nk\n<<Deleted Range>>\nLl", "1 2 1 0")]
        [InlineData("useMineBeforeTheirsToolStripMenuItem", "i\ni2\nJl\nJs\nk\n<<Deleted Range>>\nLl", "1 2 1 0")]
        [InlineData("useMineAfterTheirsToolStripMenuItem", "i\ni2\nJs\nJl\nk\n<<Deleted Range>>\nLl", "1 2 1 0")]
        [InlineData("useNeiToolStripMenuItem", "i\ni2\nk\n<<Deleted Range>>\nLl", "1 2 1 0")]
        [InlineData("useAllMineWorkingCopyFileToolStripMenuItem", "i\ni2\nJl\nk\nLl", "0 2 2 0")]
        [InlineData("useAllTheirServerFileToolStripMenuItem", "i\ni2\nJs\nk\nm", "0 2 2 0")]
        public void ConflictActions_ResolveTheConflict(string menuItem, string middle, string counts)
        {
            InDifForm((form, control) =>
            {
                Assert.Equal(Original, control.Text);
                Assert.Equal("2 2 0 0", Counts(control));

                Choose(control, 10, menuItem);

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
            string folder = Files.Folder();
            string[] f = {
                Files.Write(folder, "local", local.Split(' ')),
                Files.Write(folder, "base", local.Split(' ')),
                Files.Write(folder, "server", server.Split(' ')),
                Path.Combine(folder, "merged")
            };
            InDifForm(f, (form, control) =>
            {
                ToolStripStatusLabel counts = Files.Field<ToolStripStatusLabel>(form, "tslCounts");
                Assert.Contains("Merges: 2 ", counts.Text);

                Choose(control, line, menuItem);

                Assert.Equal(undone.Replace(' ', '\n'), control.Text);
                Assert.Contains("Merges: 1 ", counts.Text);
                Assert.EndsWith("Undone merges: 1", counts.Text);
            });
        }
    }
}
