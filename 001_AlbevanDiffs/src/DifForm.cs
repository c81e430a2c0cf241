/*
 * Shows the comparison or merge that the command line asks for. The constructor keeps every
 * argument after the program path. OnLoad then picks a view from the argument count and any
 * leading /inline or /blame switch. In merge mode it also shows the merge pane, its splitter, the
 * status strip and Save, and it fills the pane from the diff3 results. Previous and Next go to the
 * merge pane while it is visible, and to the diff control otherwise. The status strip is rewritten
 * each time the merge pane reports that it has rebuilt its change list.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Albevan.Diffs
{
    /// <summary>
    /// The viewer's window: a TwoWayDiffControl under a tool strip, showing what the command line
    /// asks for.
    /// </summary>
    public class DifForm : Form
    {
        private const string Usage =
            "AlbevanDiffs <left> <right>\t\tside by side\n" +
            "AlbevanDiffs /inline <left> <right>\tinline\n" +
            "AlbevanDiffs /blame <blamefile>\t\tblame\n" +
            "AlbevanDiffs <local> <base> <server>\tthree-way\n" +
            "AlbevanDiffs <local> <base> <server> <merged>\tmerge";

        private ToolStrip tsMain;
        private ToolStripButton tsbPrevious;
        private ToolStripButton tsbNext;
        private ToolStripButton tsbSave;
        private TwoWayDiffControl twoWayDiff;
        private Splitter splitter1;
        private MergeOutputControl mergeOutput;
        private StatusStrip ssMerge;
        private ToolStripStatusLabel tslCounts;
        private string[] args;

        /// <summary>
        /// Shows what the program's command line asks for.
        /// </summary>
        public DifForm()
            : this(Environment.GetCommandLineArgs())
        {
        }

        /// <summary>
        /// commandLine starts with the program, as Environment.GetCommandLineArgs gives it.
        /// </summary>
        public DifForm(string[] commandLine)
        {
            this.InitializeComponent();

            // Drops element 0, the program path, so args holds only the user's arguments: {exe,
            // a.txt, b.txt} becomes {a.txt, b.txt}.
            this.args = new string[commandLine.Length - 1];
            Array.Copy(commandLine, 1, this.args, 0, this.args.Length);
        }

        private void InitializeComponent()
        {
            this.tsMain = new System.Windows.Forms.ToolStrip();
            this.tsbPrevious = new System.Windows.Forms.ToolStripButton();
            this.tsbNext = new System.Windows.Forms.ToolStripButton();
            this.tsbSave = new System.Windows.Forms.ToolStripButton();
            this.twoWayDiff = new Albevan.Diffs.TwoWayDiffControl();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.mergeOutput = new Albevan.Diffs.MergeOutputControl();
            this.ssMerge = new System.Windows.Forms.StatusStrip();
            this.tslCounts = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsMain.SuspendLayout();
            this.ssMerge.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsMain
            // 
            this.tsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbPrevious,
            this.tsbNext,
            this.tsbSave});
            this.tsMain.Location = new System.Drawing.Point(0, 0);
            this.tsMain.Name = "tsMain";
            this.tsMain.TabIndex = 0;
            // 
            // tsbPrevious
            // 
            this.tsbPrevious.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbPrevious.Name = "tsbPrevious";
            this.tsbPrevious.Text = "Previous";
            this.tsbPrevious.Click += new System.EventHandler(this.tsbPrevious_Click);
            // 
            // tsbNext
            // 
            this.tsbNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbNext.Name = "tsbNext";
            this.tsbNext.Text = "Next";
            this.tsbNext.Click += new System.EventHandler(this.tsbNext_Click);
            // 
            // tsbSave
            // 
            this.tsbSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbSave.Name = "tsbSave";
            this.tsbSave.Text = "Save";
            this.tsbSave.Visible = false;
            this.tsbSave.Click += new System.EventHandler(this.tsbSave_Click);
            // 
            // twoWayDiff
            // 
            this.twoWayDiff.Dock = System.Windows.Forms.DockStyle.Fill;
            this.twoWayDiff.Name = "twoWayDiff";
            this.twoWayDiff.TabIndex = 1;
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter1.Name = "splitter1";
            this.splitter1.Visible = false;
            // 
            // mergeOutput
            // 
            this.mergeOutput.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.mergeOutput.Height = 250;
            this.mergeOutput.Name = "mergeOutput";
            this.mergeOutput.TabIndex = 2;
            this.mergeOutput.Visible = false;
            this.mergeOutput.ChangeRegionListBuilt += new System.EventHandler(this.mergeOutput_ChangeRegionListBuilt);
            // 
            // ssMerge
            // 
            this.ssMerge.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tslCounts});
            this.ssMerge.Name = "ssMerge";
            this.ssMerge.Visible = false;
            // 
            // tslCounts
            // 
            this.tslCounts.Name = "tslCounts";
            // 
            // DifForm
            // 
            this.ClientSize = new System.Drawing.Size(900, 600);
            this.Controls.Add(this.twoWayDiff);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.mergeOutput);
            this.Controls.Add(this.tsMain);
            this.Controls.Add(this.ssMerge);
            this.Name = "DifForm";
            this.Text = "Albevan Diffs";
            this.tsMain.ResumeLayout(false);
            this.tsMain.PerformLayout();
            this.ssMerge.ResumeLayout(false);
            this.ssMerge.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The views lay out their panes from the control's size, so they are shown once the form
        /// has its own.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The switch tests come before the plain count tests, because "/blame f" has two
            // arguments and "/inline a b" has three, and they would otherwise be taken as side by
            // side or three-way. ToLower makes the switches case-insensitive.
            if (this.args.Length == 3 && this.args[0].ToLower() == "/inline")
                this.twoWayDiff.ShowDiffInLine(this.args[1], this.args[2], 5);
            else if (this.args.Length == 2 && this.args[0].ToLower() == "/blame")
                this.twoWayDiff.ShowBlame(this.args[1]);
            else if (this.args.Length == 2)
            {
                this.twoWayDiff.SetCaptions(this.args[0], this.args[1]);
                this.twoWayDiff.ShowDiffSideBySide(this.args[0], this.args[1]);
            }
            else if (this.args.Length == 3)
                this.twoWayDiff.ShowDiff3(this.args[0], this.args[1], this.args[2], -1, false, false);
            else if (this.args.Length == 4)
            {
                // Four arguments means merge: local, base, server, and the merged file that Save
                // writes to.
                this.splitter1.Visible = this.mergeOutput.Visible = this.ssMerge.Visible = this.tsbSave.Visible = true;
                Diff3Results results = this.twoWayDiff.ShowDiff3(this.args[0], this.args[1], this.args[2], -1, true, false);
                // The merge output starts from the local file, args[0], and SetDiff3MergeOutput
                // then applies the diff3 results to it.
                Diff3NoBaseDocument output = new Diff3NoBaseDocument(this.args[0]);
                output.SetDiff3MergeOutput(results);
                this.mergeOutput.ShowOutput(output, results);
            }
            else
            {
                // Any other count, including no arguments at all, shows the usage text and closes
                // the form.
                MessageBox.Show(Usage, this.Text);
                this.Close();
            }
        }

        /// <summary>
        /// With a merge output shown, Previous and Next move through its changes.
        /// </summary>
        private void tsbPrevious_Click(object sender, EventArgs e)
        {
            if (this.mergeOutput.Visible)
                this.mergeOutput.Previous();
            else
                this.twoWayDiff.Previous();
        }

        private void tsbNext_Click(object sender, EventArgs e)
        {
            if (this.mergeOutput.Visible)
                this.mergeOutput.Next();
            else
                this.twoWayDiff.Next();
        }

        private void tsbSave_Click(object sender, EventArgs e)
        {
            // Save is visible only in the four-argument case, so args[3] exists here. The merge
            // pane's text overwrites that file.
            File.WriteAllText(this.args[3], this.mergeOutput.Text);
        }

        private void mergeOutput_ChangeRegionListBuilt(object sender, EventArgs e)
        {
            // The four counts are read again from the merge pane every time it rebuilds its change
            // list, so the label follows resolutions and undone merges.
            this.tslCounts.Text = string.Format("Conflicts: {0}   Merges: {1}   Resolutions: {2}   Undone merges: {3}",
                this.mergeOutput.NumberOfConflicts, this.mergeOutput.NumberOfMerges,
                this.mergeOutput.NumberOfResolutions, this.mergeOutput.NumberOfUndoneMerges);
        }
    }
}
