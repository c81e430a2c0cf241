/*
 * Shows file differences in four Scintilla editors: a left and right main text pane, each paired
 * with a narrow side pane, plus one shared vertical scrollbar. Each Show method unlocks the
 * editors, builds a Differ from the file paths, loads its documents through
 * ScintillaDiffDocLoader, sets the scrollbar range from the left main pane and locks the editors
 * again. Clicks, mouse-ups and selected native messages call SynchroniseVPositions, which scrolls
 * the other panes by a relative line count so their top lines line up. The isSyncronising flag is
 * the only state those handlers share.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Scintilla;
using System.Windows.Forms.Layout;

namespace Albevan.Diffs
{
	/// <summary>
	/// Control that hosts the four panes and raises LineClick when a main pane is clicked.
	/// </summary>
	public class LizardDiff : System.Windows.Forms.Control
	{
		private Scintilla.Configuration.SciTE.SciTEProperties properties;
		private Scintilla.Configuration.ScintillaConfig scintillaConfig;

		private event EventHandler LineClickEvent;

		/// <summary>
		/// Raised by sciMain_Click with the clicked line's text and the text of the same line
		/// number in the opposite main pane.
		/// </summary>
		public event EventHandler LineClick
		{
			add { LineClickEvent += value; }
			remove { LineClickEvent -= value; }
		}
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel pnlDiffs;
		private System.Windows.Forms.VScrollBar vsbDocScroller;
		/// <summary>
		/// True only while SynchroniseVPositions runs, so native events caused by its own
		/// LineScroll calls do not start a second sync.
		/// </summary>
		private bool isSyncronising = false;
		private ScintillaExtra sciMainRight;
		private ScintillaExtra sciSideRight;
		private ScintillaExtra sciSideLeft;
		private ScintillaExtra sciMainLeft;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public LizardDiff()
		{
			InitializeComponent();

			// Style 0 on every pane gets the same fixed font and size, so lines are the same
			// height and rows line up across panes.
			foreach (ScintillaExtra sci in new ScintillaExtra[] { sciMainLeft, sciMainRight, sciSideLeft, sciSideRight })
			{
				sci.StartStyling(0, 31);
				sci.StyleSetFont(0, "Courier New");
				sci.StyleSetSize(0, 8);
				sci.SetStyling(0, 0);
			}

			// The panes are writable during setup and locked again at the end, the same unlock and
			// relock pattern the Show methods use.
			AllReadOnly(false);

			// Side panes get a scroll width of 1 and a zero-width margin 1, keeping them as narrow
			// columns.
			sciSideLeft.ScrollWidth = 1;
			sciSideRight.ScrollWidth = 1;
			this.sciSideLeft.MarginWidthN(1, 0);
			this.sciSideRight.MarginWidthN(1, 0);

			// Main panes hide their own vertical scrollbars; vsbDocScroller moves all four panes
			// instead.
			this.sciMainLeft.IsVScrollBar = false;
			this.sciMainRight.IsVScrollBar = false;

			this.vsbDocScroller.Minimum = 0;
			// The range runs from 0 to LineCount - 1, so a 100-line document gives 0 to 99, one
			// value per line; each Show method sets it again.
			this.vsbDocScroller.Maximum = this.sciMainLeft.LineCount - 1;

			this.sciMainLeft.TabWidth = 3;
			this.sciMainRight.TabWidth = 3;

			this.vsbDocScroller.Scroll += new ScrollEventHandler(vsbDocScroller_Scroll);

			// All four panes share one handler, which finds the source pane by comparing window
			// handles.
			this.sciMainLeft.NativeScintillaEvent += new EventHandler<NativeScintillaEventArgs>(sciMainLeft_NativeScintillaEvent);
			this.sciMainRight.NativeScintillaEvent += new EventHandler<NativeScintillaEventArgs>(sciMainLeft_NativeScintillaEvent);
			this.sciSideLeft.NativeScintillaEvent += new EventHandler<NativeScintillaEventArgs>(sciMainLeft_NativeScintillaEvent);
			this.sciSideRight.NativeScintillaEvent += new EventHandler<NativeScintillaEventArgs>(sciMainLeft_NativeScintillaEvent);

			this.sciMainLeft.MouseUp += LizardDiff_MouseUp;
			this.sciSideLeft.MouseUp += LizardDiff_MouseUp;
			this.sciMainRight.MouseUp += LizardDiff_MouseUp;
			this.sciSideRight.MouseUp += LizardDiff_MouseUp;

			AllReadOnly(true);
			this.sciMainLeft.Click += new EventHandler(sciMain_Click);
			this.sciMainRight.Click += new EventHandler(sciMain_Click);
		}

		private void AllReadOnly(bool readOnly)
		{
			this.sciMainLeft.IsReadOnly = readOnly;
			this.sciSideLeft.IsReadOnly = readOnly;
			this.sciMainRight.IsReadOnly = readOnly;
			this.sciSideRight.IsReadOnly = readOnly;
		}

		/// <summary>
		/// Left main pane is set to 200 pixels and the left side pane is hidden. The same
		/// CombinedDocument is loaded as a blame view on the left and as a diff view on the right.
		/// </summary>
		public void ShowBlame(string blameFile)
		{
			AllReadOnly(false);

			splitter1.Left = 200;
			sciMainLeft.Width = 200;
			sciSideLeft.Width = 0;
			sciSideLeft.Visible = false;

			Differ blame = new Differ(blameFile);
			ScintillaDiffDocLoader.ShowBlameDocument(sciSideLeft, sciMainLeft, blame.CombinedDocument);
			ScintillaDiffDocLoader.ShowDiffDocument(sciSideRight, sciMainRight, blame.CombinedDocument);

			this.vsbDocScroller.Maximum = this.sciMainLeft.LineCount - 1;

			sciMainLeft.IsVScrollBar = false;
			sciSideLeft.IsVScrollBar = false;
			sciMainRight.IsVScrollBar = false;
			sciSideRight.IsVScrollBar = false;

			AllReadOnly(true);
		}

		/// <summary>
		/// The right panes and splitter are given zero width so the left main pane fills the
		/// control. The combined document goes through RemoveCombinedLines(5) before it is shown.
		/// </summary>
		public void ShowDiffInLine(string fileLeft, string fileRight)
		{
			AllReadOnly(false);

			splitter1.Width = sciSideRight.Width = sciMainRight.Width = 0;
			splitter1.Left = this.Width;
			sciMainLeft.Width = this.Width - sciSideLeft.Width;

			Differ d = new Differ(fileLeft, fileRight);
			d.CombinedDocument.RemoveCombinedLines(5);

			ScintillaDiffDocLoader.ShowDiffDocument(sciSideLeft, sciMainLeft, d.CombinedDocument);

			this.vsbDocScroller.Maximum = this.sciMainLeft.LineCount - 1;

			sciMainLeft.IsVScrollBar = false;
			sciSideLeft.IsVScrollBar = false;

			AllReadOnly(true);
		}

		public void ShowDiffSideBySide(string fileLeft, string fileRight)
		{
			AllReadOnly(false);

			Differ d = new Differ(fileLeft, fileRight);

			ScintillaDiffDocLoader.ShowDiffDocument(sciSideLeft, sciMainLeft, d.LeftDocument);
			ScintillaDiffDocLoader.ShowDiffDocument(sciSideRight, sciMainRight, d.RightDocument);

			// The scrollbar range is taken from the left main pane only.
			this.vsbDocScroller.Maximum = this.sciMainLeft.LineCount - 1;

			sciSideLeft.IsVScrollBar = false;
			sciMainRight.IsVScrollBar = false;
			sciSideRight.IsVScrollBar = false;
			sciMainLeft.IsVScrollBar = false;

			AllReadOnly(true);
		}

		/// <summary>
		/// After syncing, the caret in the other main pane is moved to the clicked line number with
		/// GotoLine. Any sender that is not sciMainLeft is handled as the right pane.
		/// </summary>
		void sciMain_Click(object sender, EventArgs e)
		{
			SynchroniseVPositions(sender);

			string curLine = string.Empty;
			string otherLine = string.Empty;

			if (sender == sciMainLeft)
			{
				curLine = sciMainLeft.GetCurLine();
				int lineNumber = sciMainLeft.LineFromPosition(sciMainLeft.CurrentPos);
				sciMainRight.GotoLine(lineNumber);
				otherLine = sciMainRight.GetCurLine();
			}
			else
			{
				curLine = sciMainRight.GetCurLine();
				int lineNumber = sciMainRight.LineFromPosition(sciMainRight.CurrentPos);
				sciMainLeft.GotoLine(lineNumber);
				otherLine = sciMainLeft.GetCurLine();
			}

			if (LineClickEvent != null)
				LineClickEvent(this, new LineClickEventArgs(curLine, otherLine));
		}

		void LizardDiff_MouseUp(object sender, MouseEventArgs e)
		{
			if (sender == sciMainRight ||
				sender == sciMainLeft ||
				sender == sciSideLeft ||
				sender == sciSideRight)
			{
				SynchroniseVPositions(sender);
			}
		}

		void sciMainLeft_NativeScintillaEvent(object sender, NativeScintillaEventArgs e)
		{
			// Only the low 16 bits of LParam are compared with the second list. The first list is
			// compared against the full value and excludes those messages.
			int keysMessage = (int)(long)e.Msg.LParam & 0XFFFF;

			if (!((int)(long)e.Msg.LParam == 57464 ||
				(int)(long)e.Msg.LParam == 57624 ||
				(int)(long)e.Msg.LParam == 57528
				) &&
				(keysMessage == 49016 ||
				keysMessage == 57760 ||
				keysMessage == 55832 ||
				keysMessage == 57808 ||
				keysMessage == 55800 ||
				keysMessage == 55704
				))
			{
				if (!isSyncronising)
				{

					object sender2 = null;

					if (e.Msg.HWnd == this.sciMainLeft.Handle)
						sender2 = this.sciMainLeft;
					else if (e.Msg.HWnd == this.sciMainRight.Handle)
						sender2 = this.sciMainRight;
					else if (e.Msg.HWnd == this.sciSideLeft.Handle)
						sender2 = this.sciSideLeft;
					else if (e.Msg.HWnd == this.sciSideRight.Handle)
						sender2 = this.sciSideRight;

					SynchroniseVPositions(sender2);
				}
			}
		}

		private void SynchroniseVPositions(object sender)
		{
			isSyncronising = true;

			ScintillaControl sci = (ScintillaControl)sender;

			int curPos = sci.PositionFromPoint(0, 0);
			int lineCur = sci.LineFromPosition(curPos);

			int lineOther = 0;

			if (sci == sciMainLeft)
			{
				curPos = this.sciSideLeft.PositionFromPoint(0, 0);
				lineOther = this.sciSideLeft.LineFromPosition(curPos);
			}
			else
			{
				curPos = this.sciMainLeft.PositionFromPoint(0, 0);
				lineOther = this.sciMainLeft.LineFromPosition(curPos);

			}

			int lineDiff = lineCur - lineOther;

			if (sci != sciSideLeft)
				this.sciSideLeft.LineScroll(0, lineDiff);

			if (sci != sciSideRight)
				this.sciSideRight.LineScroll(0, lineDiff);

			if (sci != sciMainLeft)
				this.sciMainLeft.LineScroll(0, lineDiff);

			if (sci != sciMainRight)
				this.sciMainRight.LineScroll(0, lineDiff);

			isSyncronising = false;
		}

		private void vsbDocScroller_Scroll(object sender, ScrollEventArgs e)
		{
			// The scroll is relative: old 10 and new 13 scrolls all four panes 3 lines, so any
			// offset between panes is kept.
			int scrollDelta = e.NewValue - e.OldValue;

			this.sciSideLeft.LineScroll(0, scrollDelta);
			this.sciSideRight.LineScroll(0, scrollDelta);
			this.sciMainLeft.LineScroll(0, scrollDelta);
			this.sciMainRight.LineScroll(0, scrollDelta);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlDiffs = new System.Windows.Forms.Panel();
			this.sciMainRight = new Albevan.Diffs.ScintillaExtra();
			this.vsbDocScroller = new System.Windows.Forms.VScrollBar();
			this.sciSideRight = new Albevan.Diffs.ScintillaExtra();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.sciMainLeft = new Albevan.Diffs.ScintillaExtra();
			this.sciSideLeft = new Albevan.Diffs.ScintillaExtra();
			this.pnlDiffs.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlDiffs
			// 
			this.pnlDiffs.Controls.Add(this.sciMainRight);
			this.pnlDiffs.Controls.Add(this.vsbDocScroller);
			this.pnlDiffs.Controls.Add(this.sciSideRight);
			this.pnlDiffs.Controls.Add(this.splitter1);
			this.pnlDiffs.Controls.Add(this.sciMainLeft);
			this.pnlDiffs.Controls.Add(this.sciSideLeft);
			this.pnlDiffs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlDiffs.Location = new System.Drawing.Point(0, 0);
			this.pnlDiffs.Name = "pnlDiffs";
			this.pnlDiffs.Size = new System.Drawing.Size(831, 508);
			this.pnlDiffs.TabIndex = 0;
			// 
			// sciMainRight
			// 
			this.sciMainRight.Configuration = null;
			this.sciMainRight.ConfigurationLanguage = null;
			this.sciMainRight.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sciMainRight.LegacyConfiguration = null;
			this.sciMainRight.Location = new System.Drawing.Point(276, 0);
			this.sciMainRight.Name = "sciMainRight";
			this.sciMainRight.Size = new System.Drawing.Size(538, 508);
			this.sciMainRight.SmartIndentingEnabled = false;
			this.sciMainRight.TabIndex = 5;
			// 
			// vsbDocScroller
			// 
			this.vsbDocScroller.Dock = System.Windows.Forms.DockStyle.Right;
			this.vsbDocScroller.Location = new System.Drawing.Point(814, 0);
			this.vsbDocScroller.Name = "vsbDocScroller";
			this.vsbDocScroller.Size = new System.Drawing.Size(17, 508);
			this.vsbDocScroller.TabIndex = 4;
			// 
			// sciSideRight
			// 
			this.sciSideRight.Configuration = null;
			this.sciSideRight.ConfigurationLanguage = null;
			this.sciSideRight.Dock = System.Windows.Forms.DockStyle.Left;
			this.sciSideRight.LegacyConfiguration = null;
			this.sciSideRight.Location = new System.Drawing.Point(232, 0);
			this.sciSideRight.Name = "sciSideRight";
			this.sciSideRight.Size = new System.Drawing.Size(44, 508);
			this.sciSideRight.SmartIndentingEnabled = false;
			this.sciSideRight.TabIndex = 3;
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(229, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 508);
			this.splitter1.TabIndex = 2;
			this.splitter1.TabStop = false;
			// 
			// sciMainLeft
			// 
			this.sciMainLeft.Configuration = null;
			this.sciMainLeft.ConfigurationLanguage = null;
			this.sciMainLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.sciMainLeft.LegacyConfiguration = null;
			this.sciMainLeft.Location = new System.Drawing.Point(44, 0);
			this.sciMainLeft.Name = "sciMainLeft";
			this.sciMainLeft.Size = new System.Drawing.Size(185, 508);
			this.sciMainLeft.SmartIndentingEnabled = false;
			this.sciMainLeft.TabIndex = 1;
			// 
			// sciSideLeft
			// 
			this.sciSideLeft.Configuration = null;
			this.sciSideLeft.ConfigurationLanguage = null;
			this.sciSideLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.sciSideLeft.LegacyConfiguration = null;
			this.sciSideLeft.Location = new System.Drawing.Point(0, 0);
			this.sciSideLeft.Name = "sciSideLeft";
			this.sciSideLeft.Size = new System.Drawing.Size(44, 508);
			this.sciSideLeft.SmartIndentingEnabled = false;
			this.sciSideLeft.TabIndex = 0;
			// 
			// LizardDiff
			// 
			this.Controls.Add(this.pnlDiffs);
			this.Size = new System.Drawing.Size(831, 508);
			this.Text = "Form1";
			this.pnlDiffs.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
