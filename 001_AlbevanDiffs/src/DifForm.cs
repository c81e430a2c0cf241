using System;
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
            "AlbevanDiffs <local> <base> <server>\tthree-way";

        private ToolStrip tsMain;
        private ToolStripButton tsbPrevious;
        private ToolStripButton tsbNext;
        private TwoWayDiffControl twoWayDiff;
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

            this.args = new string[commandLine.Length - 1];
            Array.Copy(commandLine, 1, this.args, 0, this.args.Length);
        }

        private void InitializeComponent()
        {
            this.tsMain = new System.Windows.Forms.ToolStrip();
            this.tsbPrevious = new System.Windows.Forms.ToolStripButton();
            this.tsbNext = new System.Windows.Forms.ToolStripButton();
            this.twoWayDiff = new Albevan.Diffs.TwoWayDiffControl();
            this.tsMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsMain
            // 
            this.tsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbPrevious,
            this.tsbNext});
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
            // twoWayDiff
            // 
            this.twoWayDiff.Dock = System.Windows.Forms.DockStyle.Fill;
            this.twoWayDiff.Name = "twoWayDiff";
            this.twoWayDiff.TabIndex = 1;
            // 
            // DifForm
            // 
            this.ClientSize = new System.Drawing.Size(900, 600);
            this.Controls.Add(this.twoWayDiff);
            this.Controls.Add(this.tsMain);
            this.Name = "DifForm";
            this.Text = "Albevan Diffs";
            this.tsMain.ResumeLayout(false);
            this.tsMain.PerformLayout();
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
            else
            {
                MessageBox.Show(Usage, this.Text);
                this.Close();
            }
        }

        private void tsbPrevious_Click(object sender, EventArgs e)
        {
            this.twoWayDiff.Previous();
        }

        private void tsbNext_Click(object sender, EventArgs e)
        {
            this.twoWayDiff.Next();
        }
    }
}
