/*
 * Shows text comparisons in four Scintilla editors: a main text pane and a narrow gutter pane on
 * each side of a splitter, plus a shared vertical scrollbar and a bottom box for character-level
 * differences within one line. Each public Show method unlocks the editors, sets pane widths and
 * visibility for its mode, builds a Differ, loads its documents through ScintillaDiffDocLoader,
 * resets the scrollbar range, relocks the editors, jumps to the first marked line and aligns the
 * panes. Scrolling, mouse-ups and clicks in any editor, and moves of the shared scrollbar, are
 * passed on to the others by scrolling them by the same number of lines. The isSyncronising flag
 * keeps the native-event handler quiet while that code scrolls the editors itself.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Albevan.Diffs;
using System.Drawing;

namespace Albevan.Diffs
{
    public class TwoWayDiffControl : UserControl
    {
        /// <summary>
        /// Read-only box under the panes that shows the two clicked lines back to back with colored
        /// hunks; it is 57 pixels high in the side-by-side view and collapsed to 0 in every other
        /// view.
        /// </summary>
        private RichTextBox rtbLineDiff;
        private Panel pnlMain;
        private Panel panel1;
        private TextBox txtNameLeft;
        private Splitter splitter1;
        private Panel pnlRight;
        private TextBox txtNameRight;
        private ScintillaExtra sciMainLeft;
        private ScintillaExtra sciSideRight;
        private ScintillaExtra sciMainRight;
        /// <summary>
        /// The only vertical scrollbar in use once the editors' own bars are turned off; its value
        /// tracks the top visible line of the pane being followed.
        /// </summary>
        private VScrollBar vsbDocScroller;
        private ScintillaExtra sciSideLeft;
        /// <summary>
        /// Width of the left main pane divided by the right one, kept so that a resize preserves
        /// the user's split; the designer sizes give 320/258, about 1.24.
        /// </summary>
        private float leftToRight;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docking follows reverse add order, so each Fill control added first takes what is left
        /// after the docked name box, gutter, splitter or scrollbar in its panel, and pnlMain fills
        /// the area above the bottom-docked rtbLineDiff.
        /// </summary>
        private void InitializeComponent()
        {
            this.rtbLineDiff = new System.Windows.Forms.RichTextBox();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.sciMainLeft = new Albevan.Diffs.ScintillaExtra();
            this.txtNameLeft = new System.Windows.Forms.TextBox();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.sciMainRight = new Albevan.Diffs.ScintillaExtra();
            this.vsbDocScroller = new System.Windows.Forms.VScrollBar();
            this.sciSideRight = new Albevan.Diffs.ScintillaExtra();
            this.txtNameRight = new System.Windows.Forms.TextBox();
            this.sciSideLeft = new Albevan.Diffs.ScintillaExtra();
            this.pnlMain.SuspendLayout();
            this.panel1.SuspendLayout();
            this.pnlRight.SuspendLayout();
            this.SuspendLayout();
            // 
            // rtbLineDiff
            // 
            this.rtbLineDiff.BackColor = System.Drawing.SystemColors.ControlLight;
            this.rtbLineDiff.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.rtbLineDiff.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtbLineDiff.Location = new System.Drawing.Point(0, 408);
            this.rtbLineDiff.Name = "rtbLineDiff";
            this.rtbLineDiff.ReadOnly = true;
            this.rtbLineDiff.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedHorizontal;
            this.rtbLineDiff.Size = new System.Drawing.Size(698, 57);
            this.rtbLineDiff.TabIndex = 1;
            this.rtbLineDiff.Text = "";
            this.rtbLineDiff.WordWrap = false;
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.panel1);
            this.pnlMain.Controls.Add(this.splitter1);
            this.pnlMain.Controls.Add(this.pnlRight);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(698, 408);
            this.pnlMain.TabIndex = 2;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.sciMainLeft);
            this.panel1.Controls.Add(this.sciSideLeft);
            this.panel1.Controls.Add(this.txtNameLeft);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(370, 408);
            this.panel1.TabIndex = 2;
            // 
            // sciMainLeft
            // 
            this.sciMainLeft.Configuration = null;
            this.sciMainLeft.ConfigurationLanguage = null;
            this.sciMainLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sciMainLeft.LegacyConfiguration = null;
            this.sciMainLeft.Location = new System.Drawing.Point(50, 20);
            this.sciMainLeft.Name = "sciMainLeft";
            this.sciMainLeft.Size = new System.Drawing.Size(320, 388);
            this.sciMainLeft.SmartIndentingEnabled = false;
            this.sciMainLeft.TabIndex = 2;
            // 
            // txtNameLeft
            // 
            this.txtNameLeft.Dock = System.Windows.Forms.DockStyle.Top;
            this.txtNameLeft.Location = new System.Drawing.Point(0, 0);
            this.txtNameLeft.Name = "txtNameLeft";
            this.txtNameLeft.ReadOnly = true;
            this.txtNameLeft.Size = new System.Drawing.Size(370, 20);
            this.txtNameLeft.TabIndex = 0;
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
            this.splitter1.Location = new System.Drawing.Point(370, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 408);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            // 
            // pnlRight
            // 
            this.pnlRight.Controls.Add(this.sciMainRight);
            this.pnlRight.Controls.Add(this.vsbDocScroller);
            this.pnlRight.Controls.Add(this.sciSideRight);
            this.pnlRight.Controls.Add(this.txtNameRight);
            this.pnlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlRight.Location = new System.Drawing.Point(373, 0);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(325, 408);
            this.pnlRight.TabIndex = 0;
            // 
            // sciMainRight
            // 
            this.sciMainRight.Configuration = null;
            this.sciMainRight.ConfigurationLanguage = null;
            this.sciMainRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sciMainRight.LegacyConfiguration = null;
            this.sciMainRight.Location = new System.Drawing.Point(50, 20);
            this.sciMainRight.Name = "sciMainRight";
            this.sciMainRight.Size = new System.Drawing.Size(258, 388);
            this.sciMainRight.SmartIndentingEnabled = false;
            this.sciMainRight.TabIndex = 4;
            // 
            // vsbDocScroller
            // 
            this.vsbDocScroller.Dock = System.Windows.Forms.DockStyle.Right;
            this.vsbDocScroller.Location = new System.Drawing.Point(308, 20);
            this.vsbDocScroller.Name = "vsbDocScroller";
            this.vsbDocScroller.Size = new System.Drawing.Size(17, 388);
            this.vsbDocScroller.TabIndex = 3;
            // 
            // sciSideRight
            // 
            this.sciSideRight.Configuration = null;
            this.sciSideRight.ConfigurationLanguage = null;
            this.sciSideRight.Dock = System.Windows.Forms.DockStyle.Left;
            this.sciSideRight.LegacyConfiguration = null;
            this.sciSideRight.Location = new System.Drawing.Point(0, 20);
            this.sciSideRight.Name = "sciSideRight";
            this.sciSideRight.Size = new System.Drawing.Size(50, 388);
            this.sciSideRight.SmartIndentingEnabled = false;
            this.sciSideRight.TabIndex = 1;
            // 
            // txtNameRight
            // 
            this.txtNameRight.Dock = System.Windows.Forms.DockStyle.Top;
            this.txtNameRight.Location = new System.Drawing.Point(0, 0);
            this.txtNameRight.Name = "txtNameRight";
            this.txtNameRight.ReadOnly = true;
            this.txtNameRight.Size = new System.Drawing.Size(325, 20);
            this.txtNameRight.TabIndex = 0;
            // 
            // sciSideLeft
            // 
            this.sciSideLeft.Configuration = null;
            this.sciSideLeft.ConfigurationLanguage = null;
            this.sciSideLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.sciSideLeft.LegacyConfiguration = null;
            this.sciSideLeft.Location = new System.Drawing.Point(0, 20);
            this.sciSideLeft.Name = "sciSideLeft";
            this.sciSideLeft.Size = new System.Drawing.Size(50, 388);
            this.sciSideLeft.SmartIndentingEnabled = false;
            this.sciSideLeft.TabIndex = 1;
            // 
            // TwoWayDiffControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Controls.Add(this.rtbLineDiff);
            this.Name = "TwoWayDiff";
            this.Size = new System.Drawing.Size(698, 465);
            this.pnlMain.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.pnlRight.ResumeLayout(false);
            this.pnlRight.PerformLayout();
            this.ResumeLayout(false);

        }

        private IContainer components = null;


        /// <summary>
        /// Set while Resize moves the splitter in code, so the SplitterMoved handler leaves
        /// leftToRight unchanged and only moves made by the user change the ratio.
        /// </summary>
        private bool isMovingSplitter = false;

        /// <summary>
        /// True while this class scrolls editors itself; the native-event handler skips its work
        /// then, so those scroll messages do not start another round of aligning.
        /// </summary>
        private bool isSyncronising = false;

        public TwoWayDiffControl()
        {
            this.InitializeComponent();

            ScintillaExtra[] scis = {
                                        this.sciMainLeft,
                                        this.sciMainRight,
                                        this.sciSideLeft,
                                        this.sciSideRight
                                    };

            // Every editor gets style 0 in Courier New at size 8, so all four share one monospaced
            // font and line height, which keeps their lines aligned.
            foreach (ScintillaExtra sci in scis)
            {
                sci.StartStyling(0, 0x3f);
                sci.StyleSetFont(0, "Courier New");
                sci.StyleSetSize(0, 8);
                sci.SetStyling(0, 0);
            }

            AllReadOnly(false);

            // Gutter panes get a minimal scroll width and a zero-width margin 1, so each shows
            // only its narrow text column.
            this.sciSideLeft.ScrollWidth = 1;
            this.sciSideRight.ScrollWidth = 1;
            this.sciSideLeft.MarginWidthN(1, 0);
            this.sciSideRight.MarginWidthN(1, 0);

            // The main panes hide their own vertical bars; vsbDocScroller stands in for them.
            this.sciMainLeft.IsVScrollBar = false;
            this.sciMainRight.IsVScrollBar = false;

            this.vsbDocScroller.Minimum = 0;
            // Uses the line count of the still-empty editor; every Show method sets this again
            // after loading.
            this.vsbDocScroller.Maximum = this.sciMainLeft.LineCount - 1;

            this.sciMainLeft.TabWidth = 3;
            this.sciMainRight.TabWidth = 3;

            this.vsbDocScroller.Scroll += new ScrollEventHandler(this.vsbDocScroller_Scroll);
            // All four editors report native messages to one handler, which finds the sending
            // editor by comparing window handles.
            this.sciMainLeft.NativeScintillaEvent += new EventHandler<Scintilla.NativeScintillaEventArgs>(this.sciMainLeft_NativeScintillaEvent);
            this.sciMainRight.NativeScintillaEvent += new EventHandler<Scintilla.NativeScintillaEventArgs>(this.sciMainLeft_NativeScintillaEvent);
            this.sciSideLeft.NativeScintillaEvent += new EventHandler<Scintilla.NativeScintillaEventArgs>(this.sciMainLeft_NativeScintillaEvent);
            this.sciSideRight.NativeScintillaEvent += new EventHandler<Scintilla.NativeScintillaEventArgs>(this.sciMainLeft_NativeScintillaEvent);
            this.sciMainLeft.Modified += new EventHandler<Scintilla.ModifiedEventArgs>(this.sciMainLeft_Modified);
            this.sciMainLeft.MouseUp += new MouseEventHandler(this.LizardDiff_MouseUp);
            this.sciSideLeft.MouseUp += new MouseEventHandler(this.LizardDiff_MouseUp);
            this.sciMainRight.MouseUp += new MouseEventHandler(this.LizardDiff_MouseUp);
            this.sciSideRight.MouseUp += new MouseEventHandler(this.LizardDiff_MouseUp);
            // Editors are locked again once setup is done; the Show methods unlock them only while
            // they load text.
            AllReadOnly(true);
            this.sciMainLeft.Click += new EventHandler(this.sciMain_Click);
            this.sciMainRight.Click += new EventHandler(this.sciMain_Click);
            this.splitter1.SplitterMoved += new SplitterEventHandler(this.splitter1_SplitterMoved);
            this.Resize += new EventHandler(this.TwoWayDiff_Resize);
            this.leftToRight = this.sciMainLeft.Width / (float)this.sciMainRight.Width;
        }

        private void sciMainLeft_Modified(object sender, Scintilla.ModifiedEventArgs e)
        {
        }

        /// <summary>
        /// Only splitter moves made by the user update the ratio; moves made by TwoWayDiff_Resize
        /// are skipped through isMovingSplitter.
        /// </summary>
        private void splitter1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (!this.isMovingSplitter)
                this.leftToRight = (this.sciMainLeft.Width / (float)this.sciMainRight.Width);
        }

        /// <summary>
        /// Keeps the left-to-right width ratio when the control is resized, except in the inline
        /// view, whose splitter is disabled and stays collapsed. SplitPosition of the
        /// right-docked splitter is the width of pnlRight: the right text pane, its gutter and the
        /// 17-pixel document scrollbar. With the designer sizes the ratio is 320/258, total is 578,
        /// lw is 320 and rw is 258, which gives a SplitPosition of 325.
        /// </summary>
        private void TwoWayDiff_Resize(object sender, EventArgs e)
        {
            // ShowDiffInLine disables the splitter, so the inline view leaves the layout to
            // docking.
            if (!this.splitter1.Enabled)
                return;
            Console.WriteLine("total {0}, lw={1}, rw={2}", 0, this.sciMainLeft.Width, this.sciMainRight.Width);
            float total = this.sciMainRight.Width + this.sciMainLeft.Width;
            int lw = (int)(total * this.leftToRight / (this.leftToRight + 1));
            int rw = (int)total - lw;

            Console.WriteLine("total {0}, lw={1}, rw={2}, sp={3}", total, lw, rw, rw + this.sciSideRight.Width - this.splitter1.Width);

            // Setting SplitPosition raises SplitterMoved, so the flag must be set first or the
            // ratio would be recomputed from the widths in the middle of the move.
            this.isMovingSplitter = true;
            this.splitter1.SplitPosition = rw + this.sciSideRight.Width + 17;
            this.isMovingSplitter = false;
        }

        /// <summary>
        /// Scintilla refuses edits, including loading text, while a pane is read-only, so every
        /// Show method wraps its loading in AllReadOnly(false) and AllReadOnly(true).
        /// </summary>
        private void AllReadOnly(bool readOnly)
        {
            this.sciMainLeft.IsReadOnly = readOnly;
            this.sciSideLeft.IsReadOnly = readOnly;
            this.sciMainRight.IsReadOnly = readOnly;
            this.sciSideRight.IsReadOnly = readOnly;

        }


        /// <summary>
        /// Fills the read-only name boxes above the two panes.
        /// </summary>
        public void SetCaptions(string captionLeft, string captionRight)
        {
            this.txtNameLeft.Text = captionLeft;
            this.txtNameRight.Text = captionRight;
        }

        /// <summary>
        /// Blame view: the left gutter is hidden, the blame document is loaded into the left gutter
        /// and main panes, and the combined diff document into the right ones. With a 698-pixel
        /// control and a 17-pixel scrollbar, SplitPosition becomes 698 - 17 - 200 = 481, which
        /// leaves the left pane about 200 pixels.
        /// </summary>
        public void ShowBlame(string blameFile)
        {
            AllReadOnly(false);
            isSyncronising = true;

            this.splitter1.Left = 200;
            this.splitter1.Width = 3;
            this.sciMainLeft.Width = 200;
            this.sciSideLeft.Width = 0;
            this.sciSideRight.Width = 50;

            this.sciSideLeft.Visible = false;
            this.sciSideRight.Visible = true;
            this.sciMainLeft.Visible = true;
            this.sciMainRight.Visible = true;

            this.splitter1.SplitPosition = this.Width - this.vsbDocScroller.Width - 200;
            this.splitter1.Enabled = true;

            this.rtbLineDiff.Height = 0;

            Differ diff = new Differ(blameFile);
            ScintillaDiffDocLoader.ShowBlameDocument(this.sciSideLeft, this.sciMainLeft, diff.CombinedDocument);
            ScintillaDiffDocLoader.ShowDiffDocument(this.sciSideRight, this.sciMainRight, diff.CombinedDocument);


            // Math.Max keeps the maximum at 0 or above, whatever LineCount returns.
            this.vsbDocScroller.Maximum = Math.Max(this.sciMainLeft.LineCount - 1, 0);
            this.sciMainLeft.IsVScrollBar = false;
            this.sciSideLeft.IsVScrollBar = false;
            this.sciMainRight.IsVScrollBar = false;
            this.sciSideRight.IsVScrollBar = false;

            AllReadOnly(true);

            isSyncronising = false;
            int currentLine = this.sciMainLeft.MarkerNext(0, 0xff);
            this.sciMainLeft.GotoLine(currentLine);

            SynchroniseVPositions(this.sciMainLeft);

        }

        /// <summary>
        /// Inline view: only the left gutter and main pane stay visible, and they show the combined
        /// document. The right widths and the splitter are set to 0 and the splitter is disabled,
        /// so TwoWayDiff_Resize does nothing in this mode. A negative contextLines skips
        /// RemoveCombinedLines and keeps all lines.
        /// </summary>
        public void ShowDiffInLine(string fileLeft, string fileRight, int contextLines)
        {
            isSyncronising = true;
            AllReadOnly(false);

            this.splitter1.Width = this.sciMainRight.Width = this.sciSideRight.Width = 0;
            this.splitter1.Left = this.Width;
            this.sciMainLeft.Width = this.Width - this.sciSideLeft.Width;
            this.sciSideLeft.Width = 50;

            this.splitter1.SplitPosition = 0;
            this.splitter1.Enabled = false;

            this.sciSideLeft.Visible = true;
            this.sciSideRight.Visible = false;
            this.sciMainLeft.Visible = true;
            this.sciMainRight.Visible = false;

            this.rtbLineDiff.Height = 0;

            Differ diff = new Differ(fileLeft, fileRight);
            if (contextLines >= 0) diff.CombinedDocument.RemoveCombinedLines(contextLines);
            ScintillaDiffDocLoader.ShowDiffDocument(this.sciSideLeft, this.sciMainLeft, diff.CombinedDocument);

            this.vsbDocScroller.Maximum = Math.Max(this.sciMainLeft.LineCount - 1, 0);
            this.sciMainLeft.IsVScrollBar = false;
            this.sciSideLeft.IsVScrollBar = false;

            AllReadOnly(true);

            isSyncronising = false;
            int currentLine = this.sciMainLeft.MarkerNext(0, 0xff);
            this.sciMainLeft.GotoLine(currentLine);

            SynchroniseVPositions(this.sciMainLeft);
        }

        /// <summary>
        /// Side-by-side view: the left and right documents of the Differ go into separate panes,
        /// the splitter starts at half the control width, and the line-diff box is shown at 57
        /// pixels.
        /// </summary>
        public void ShowDiffSideBySide(string fileLeft, string fileRight)
        {
            isSyncronising = true;
            AllReadOnly(false);

            this.splitter1.Width = 3;
            this.splitter1.SplitPosition = this.Width / 2;
            this.splitter1.Enabled = true;

            this.rtbLineDiff.Height = 57;

            this.sciSideRight.Width = this.sciSideLeft.Width = 50;

            this.sciSideLeft.Visible = true;
            this.sciSideRight.Visible = true;
            this.sciMainLeft.Visible = true;
            this.sciMainRight.Visible = true;


            Differ diff = new Differ(fileLeft, fileRight);
            ScintillaDiffDocLoader.ShowDiffDocument(this.sciSideLeft, this.sciMainLeft, diff.LeftDocument);
            ScintillaDiffDocLoader.ShowDiffDocument(this.sciSideRight, this.sciMainRight, diff.RightDocument);


            this.vsbDocScroller.Maximum = this.sciMainLeft.LineCount - 1;
            this.sciSideLeft.IsVScrollBar = false;
            this.sciMainRight.IsVScrollBar = false;
            this.sciSideRight.IsVScrollBar = false;
            this.sciMainLeft.IsVScrollBar = false;


            AllReadOnly(true);

            isSyncronising = true;
            int currentLine;
            currentLine = this.sciMainLeft.MarkerNext(0, 0xff);
            this.sciMainLeft.GotoLine(currentLine);

            SynchroniseVPositions(this.sciMainLeft);

        }

        /// <summary>
        /// Three-way view: the left panes show the base-to-server document and the right panes the
        /// base-to-local document, both trimmed to contextLines when it is 0 or more. The right
        /// main pane gets focus, and the Differ's Diff3Results are returned to the caller.
        /// </summary>
        public Diff3Results ShowDiff3(string fileLocal, string fileBase, string fileServer, int contextLines, bool mergeView, bool commonBase)
        {
            isSyncronising = true;
            AllReadOnly(false);

            this.splitter1.Left = this.Width / 2;
            this.splitter1.Width = 3;
            this.sciSideRight.Width = this.sciSideLeft.Width = 50;
            this.splitter1.SplitPosition = (this.Width - this.vsbDocScroller.Width) / 2;
            this.splitter1.Enabled = true;

            this.sciSideLeft.Visible = true;
            this.sciSideRight.Visible = true;
            this.sciMainLeft.Visible = true;
            this.sciMainRight.Visible = true;

            this.rtbLineDiff.Height = 0;

            Differ diff = new Differ(fileLocal, fileBase, fileServer, mergeView, commonBase);
            if (contextLines >= 0)
            {
                diff.BaseServerDocument.RemoveCombinedLines(contextLines);
                diff.BaseLocalDocument.RemoveCombinedLines(contextLines);
            }
            ScintillaDiffDocLoader.ShowDiffDocument(this.sciSideLeft, this.sciMainLeft, diff.BaseServerDocument);
            ScintillaDiffDocLoader.ShowDiffDocument(this.sciSideRight, this.sciMainRight, diff.BaseLocalDocument);


            this.vsbDocScroller.Maximum = Math.Max(this.sciMainLeft.LineCount - 1, 0);
            this.sciMainLeft.IsVScrollBar = false;
            this.sciSideLeft.IsVScrollBar = false;
            this.sciMainRight.IsVScrollBar = false;
            this.sciSideRight.IsVScrollBar = false;


            // Dwell events fire after the mouse rests for 400 ms. The handlers of an earlier call
            // are removed first, so each fires once.
            this.sciMainRight.MouseDwellTime = 400;
            this.sciMainLeft.MouseDwellTime = 400;
            this.sciMainRight.DwellStart -= new EventHandler<Scintilla.DwellStartEventArgs>(sciMainRight_DwellStart);
            this.sciMainRight.DwellEnd -= new EventHandler<Scintilla.DwellEndEventArgs>(sciMainRight_DwellEnd);
            this.sciMainLeft.DwellStart -= new EventHandler<Scintilla.DwellStartEventArgs>(sciMainLeft_DwellStart);
            this.sciMainLeft.DwellEnd -= new EventHandler<Scintilla.DwellEndEventArgs>(sciMainLeft_DwellEnd);
            this.sciMainRight.DwellStart += new EventHandler<Scintilla.DwellStartEventArgs>(sciMainRight_DwellStart);
            this.sciMainRight.DwellEnd += new EventHandler<Scintilla.DwellEndEventArgs>(sciMainRight_DwellEnd);
            this.sciMainLeft.DwellStart += new EventHandler<Scintilla.DwellStartEventArgs>(sciMainLeft_DwellStart);
            this.sciMainLeft.DwellEnd += new EventHandler<Scintilla.DwellEndEventArgs>(sciMainLeft_DwellEnd);


            AllReadOnly(true);

            isSyncronising = false;
            int currentLine;
            currentLine = this.sciMainLeft.MarkerNext(0, 0xff);
            this.sciMainLeft.GotoLine(currentLine);
            this.sciMainRight.Focus();

            SynchroniseVPositions(this.sciMainLeft);

            return diff.Diff3Results;
        }

        private void sciMainRight_DwellEnd(object sender, Scintilla.DwellEndEventArgs e)
        {
            sciMainRight.CallTipCancel();
        }

        /// <summary>
        /// MarkerGet returns the marker bitmask of the hovered line, and a call tip appears only
        /// when that whole mask value is a key in MarkerNames. A line holding a combination of
        /// markers whose mask is not listed shows no tip.
        /// </summary>
        private void sciMainRight_DwellStart(object sender, Scintilla.DwellStartEventArgs e)
        {


            int line = this.sciMainRight.LineFromPosition(e.Position);
            int marker = this.sciMainRight.MarkerGet(line);
            if (ScintillaDiffDocLoader.MarkerNames.ContainsKey(marker))
            {
                string displayString = ScintillaDiffDocLoader.MarkerNames[marker];

                sciMainRight.CallTipShow(e.Position, string.Format(displayString));
            }

        }

        private void sciMainLeft_DwellEnd(object sender, Scintilla.DwellEndEventArgs e)
        {
            sciMainLeft.CallTipCancel();
        }

        private void sciMainLeft_DwellStart(object sender, Scintilla.DwellStartEventArgs e)
        {


            int line = this.sciMainLeft.LineFromPosition(e.Position);
            int marker = this.sciMainLeft.MarkerGet(line);
            if (ScintillaDiffDocLoader.MarkerNames.ContainsKey(marker))
            {
                string displayString = ScintillaDiffDocLoader.MarkerNames[marker];

                sciMainLeft.CallTipShow(e.Position, string.Format(displayString));
            }

        }


        public void Next()
        {
            int currentLine = this.sciMainLeft.LineFromPosition(this.sciMainLeft.CurrentPos);
            int nextLine;
            int pos;
            int startLine;
            nextLine = currentLine;
            pos = this.sciMainLeft.PositionFromPoint(0, 0);
            startLine = this.sciMainLeft.LineFromPosition(pos);
            int topLine;
            while ((nextLine = this.sciMainLeft.MarkerNext(++currentLine, 0xfffe)) < currentLine + 1 && nextLine >= 0)
                ;

            this.sciMainLeft.GotoLine(nextLine);
            pos = this.sciMainLeft.PositionFromPoint(0, 0);
            topLine = this.sciMainLeft.LineFromPosition(pos);
            // After GotoLine the view is scrolled further by the distance its top line moved, at
            // most 10 lines. If the top goes from 100 to 104, it is scrolled 4 more, to 108.
            if (topLine > startLine + 10) this.sciMainLeft.LineScroll(0, 10);
            else if (topLine > startLine) this.sciMainLeft.LineScroll(0, topLine - startLine);


            this.sciMainLeft.CurrentPos = this.sciMainLeft.PositionFromLine(nextLine);

            SynchroniseVPositions(this.sciMainLeft);

            this.sciMainLeft.Focus();
        }

        /// <summary>
        /// Mirror of Next. The loop goes on while MarkerPrevious returns the very line it started
        /// from, so a run of marked lines directly above the caret is passed over, and the search
        /// stops at the next marked line above a gap.
        /// </summary>
        public void Previous()
        {
            int currentLine = this.sciMainLeft.LineFromPosition(this.sciMainLeft.CurrentPos);
            int nextLine = currentLine;

            int pos;
            pos = this.sciMainLeft.PositionFromPoint(0, 0);
            int startLine = this.sciMainLeft.LineFromPosition(pos);
            int topLine;

            while ((nextLine = this.sciMainLeft.MarkerPrevious(--currentLine, 0xfffe)) > currentLine - 1 && nextLine >= 0) ;


            this.sciMainLeft.GotoLine(nextLine);
            pos = this.sciMainLeft.PositionFromPoint(0, 0);
            topLine = this.sciMainLeft.LineFromPosition(pos);
            // Extra upward scroll by the distance the top line moved, capped at 10 lines, matching
            // Next.
            if (topLine < startLine - 10) this.sciMainLeft.LineScroll(0, -10);
            else if (topLine < startLine) this.sciMainLeft.LineScroll(0, topLine - startLine);


            this.sciMainLeft.CurrentPos = this.sciMainLeft.PositionFromLine(nextLine);

            SynchroniseVPositions(this.sciMainLeft);

            this.sciMainLeft.Focus();
        }


        /// <summary>
        /// Aligns the panes, moves the other main pane's caret to the same line number as the
        /// clicked pane, and passes the clicked line first and the other pane's line second to
        /// ShowLineDiff.
        /// </summary>
        private void sciMain_Click(object sender, EventArgs e)
        {
            this.SynchroniseVPositions(sender);

            string line1, line2;
            line1 = line2 = string.Empty;
            int lineNumber;
            if (sender == this.sciMainLeft)
            {
                line1 = sciMainLeft.GetCurLine();
                lineNumber = sciMainLeft.LineFromPosition(sciMainLeft.CurrentPos);
                sciMainRight.GotoLine(lineNumber);
                line2 = sciMainRight.GetCurLine();
            }
            else
            {
                line1 = sciMainRight.GetCurLine();
                lineNumber = sciMainRight.LineFromPosition(sciMainRight.CurrentPos);
                sciMainLeft.GotoLine(lineNumber);
                line2 = sciMainLeft.GetCurLine();
            }

            this.ShowLineDiff(line1, line2);


        }

        /// <summary>
        /// Mouse-ups, such as ending a drag that scrolled one pane, realign the others to the pane
        /// that was used.
        /// </summary>
        private void LizardDiff_MouseUp(object sender, MouseEventArgs e)
        {
            if (sender == sciMainRight ||
                sender == sciMainLeft ||
                sender == sciSideLeft ||
                sender == sciSideRight)
            {
                SynchroniseVPositions(sender);
            }
        }

        /// <summary>
        /// The handler relies on isSyncronising; without it, every LineScroll made while aligning
        /// would send messages that start aligning again.
        /// </summary>
        private void sciMainLeft_NativeScintillaEvent(object sender, Scintilla.NativeScintillaEventArgs e)
        {
            if (!this.isSyncronising)
            {
                object obj;
                obj = null;
                if (e.Msg.HWnd == this.sciMainLeft.Handle) obj = this.sciMainLeft;
                else if (e.Msg.HWnd == this.sciMainRight.Handle) obj = this.sciMainRight;
                else if (e.Msg.HWnd == this.sciSideLeft.Handle) obj = this.sciSideLeft;
                else if (e.Msg.HWnd == this.sciSideRight.Handle) obj = this.sciSideRight;

                SynchroniseVPositions(obj);
            }
        }

        /// <summary>
        /// Reads the top visible line of the source pane with PositionFromPoint(0, 0) and sets the
        /// scrollbar to it, clamped to Maximum because ScrollBar.Value throws outside its range.
        /// Each other pane is scrolled by the gap between that line and a reference pane's top
        /// line. If the source top is 40 and the reference top is 35, the other three scroll 5
        /// lines down. This works only while the other panes already share the reference pane's top
        /// line.
        /// </summary>
        private void SynchroniseVPositions(object sender)
        {
            isSyncronising = true;
            ScintillaExtra sci = (ScintillaExtra)sender;
            int pos = sci.PositionFromPoint(0, 0);
            int line = sci.LineFromPosition(pos);
            this.vsbDocScroller.Value = Math.Min(line, this.vsbDocScroller.Maximum);

            int lastLine = 0;
            // For the left main pane, the left gutter is the reference when it has the same number
            // of lines; otherwise the right main pane is. For any other source, the left main pane
            // is the reference.
            if (sci == this.sciMainLeft)
            {
                if (this.sciSideLeft.LineCount == this.sciMainLeft.LineCount)
                {
                    pos = this.sciSideLeft.PositionFromPoint(0, 0);
                    lastLine = this.sciSideLeft.LineFromPosition(pos);
                }
                else
                {
                    pos = this.sciMainRight.PositionFromPoint(0, 0);
                    lastLine = this.sciMainRight.LineFromPosition(pos);
                }
            }
            else
            {
                pos = this.sciMainLeft.PositionFromPoint(0, 0);
                lastLine = this.sciMainLeft.LineFromPosition(pos);
            }
            int diff = line - lastLine;

            if (sci != this.sciSideLeft) this.sciSideLeft.LineScroll(0, diff);
            if (sci != this.sciSideRight) this.sciSideRight.LineScroll(0, diff);
            if (sci != this.sciMainLeft) this.sciMainLeft.LineScroll(0, diff);
            if (sci != this.sciMainRight) this.sciMainRight.LineScroll(0, diff);

            isSyncronising = false;
        }

        /// <summary>
        /// The box holds line1 followed by line2. Source ranges are turned into indexes with From -
        /// 1, and target ranges are shifted past line1's text. Changed text is colored sky blue on
        /// the source side and goldenrod on the target side, added text tomato, and deleted text
        /// steel blue.
        /// </summary>
        private void ShowLineDiff(string line1, string line2)
        {
            Diff2Results d = Differ.CompareLines(line1, line2);

            rtbLineDiff.Text = line1 + line2;

            foreach (Diff2Results.DiffHunk h in d.Hunks)
            {
                switch (h.HunkType)
                {
                    case Diff2Results.DiffHunkType.Change:
                        rtbLineDiff.SelectionStart = h.SourceRange.From - 1;
                        rtbLineDiff.SelectionLength = h.SourceRange.Interval;
                        rtbLineDiff.SelectionBackColor = Color.SkyBlue;

                        rtbLineDiff.SelectionStart = h.TargetRange.From + line1.Length - 2;
                        rtbLineDiff.SelectionLength = h.TargetRange.Interval;
                        rtbLineDiff.SelectionBackColor = Color.Goldenrod;

                        break;
                    case Diff2Results.DiffHunkType.Added:
                        rtbLineDiff.SelectionStart = h.TargetRange.From + line1.Length - 2;
                        rtbLineDiff.SelectionLength = h.TargetRange.Interval;
                        rtbLineDiff.SelectionBackColor = Color.Tomato;
                        break;
                    case Diff2Results.DiffHunkType.Deleted:
                        rtbLineDiff.SelectionStart = h.SourceRange.From - 1;
                        rtbLineDiff.SelectionLength = h.SourceRange.Interval;
                        rtbLineDiff.SelectionBackColor = Color.SteelBlue;
                        break;
                }
            }

        }

        /// <summary>
        /// Applies the scrollbar's change to all four panes by the same amount; moving from 10 to
        /// 13 scrolls each pane 3 lines down. The flag keeps the native-event handler from aligning
        /// again in between.
        /// </summary>
        private void vsbDocScroller_Scroll(object sender, ScrollEventArgs e)
        {

            int diffValue = e.NewValue - e.OldValue;
            isSyncronising = true;
            this.sciSideLeft.LineScroll(0, diffValue);
            this.sciSideRight.LineScroll(0, diffValue);
            this.sciMainLeft.LineScroll(0, diffValue);
            this.sciMainRight.LineScroll(0, diffValue);
            isSyncronising = false;
        }

        /// <summary>
        /// Makes whitespace visible: each space becomes U+2219 (bullet operator) and each tab
        /// becomes U+25E6 (white bullet).
        /// </summary>
        private string ShowWhiteSpace(string text)
        {
            return text.Replace(' ', '\x2219').Replace('\t', '\x25e6');
        }
    }
}
