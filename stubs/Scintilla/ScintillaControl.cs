// Stand-in for the Scintilla editor control library that the diff views use. It is a plain
// WinForms control written from this project's calls: text and lines, positions, caret,
// scrolling, styles, markers, line backgrounds, margin symbols, dwell events and call tips.
// Colours are 0xBBGGRR ints, as the callers pass them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Scintilla.Enums;

namespace Scintilla
{
    public class ScintillaControl : Control
    {
        const int MarkerCount = 32;
        const int StyleCount = 64;
        const int WM_NOTIFY = 0x4E;
        const int SCN_UPDATEUI = 2007;

        private string text = string.Empty;
        private List<int> lineStarts = new List<int> { 0 };
        private byte[] styles = new byte[0];
        private List<int> lineMarkers = new List<int> { 0 };
        private int firstVisibleLine;
        private int currentPos;
        private int stylingPos;
        private int stylingMask;
        private int[] marginWidths = { 0, 16, 0 };
        private MarkerSymbol[] markerSymbols = new MarkerSymbol[MarkerCount];
        private int[] markerFore = new int[MarkerCount];
        private int[] markerBack = new int[MarkerCount];
        private Bitmap[] markerPixmaps = new Bitmap[MarkerCount];
        private string[] styleFonts = new string[StyleCount];
        private float[] styleSizes = new float[StyleCount];
        private int[] styleFores = new int[StyleCount];
        private bool[] styleBolds = new bool[StyleCount];
        private string callTip;
        private int callTipPos;
        private Timer dwellTimer = new Timer();
        private bool dwelling;
        private Point dwellPoint;

        public event EventHandler<NativeScintillaEventArgs> NativeScintillaEvent;
        public event EventHandler<ModifiedEventArgs> Modified;
        public event EventHandler<DwellStartEventArgs> DwellStart;
        public event EventHandler<DwellEndEventArgs> DwellEnd;

        public ScintillaControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            BackColor = Color.White;
            for (int i = 0; i < StyleCount; i++)
            {
                styleFonts[i] = "Courier New";
                styleSizes[i] = 8;
            }
            MouseDwellTime = 10000000;
            dwellTimer.Tick += new EventHandler(dwellTimer_Tick);
        }

        public Configuration.ScintillaConfig Configuration { get; set; }
        public string ConfigurationLanguage { get; set; }
        public Configuration.SciTE.SciTEProperties LegacyConfiguration { get; set; }
        public bool SmartIndentingEnabled { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsVScrollBar { get; set; }
        public int ScrollWidth { get; set; }
        public int TabWidth { get; set; } = 8;
        public int MouseDwellTime { get; set; }
        public int SelectionStart { get; set; }

        #region Text and lines

        /// <summary>
        /// Replacing the text resets styles and markers and puts the caret and view at the top;
        /// a read-only control keeps its text.
        /// </summary>
        public override string Text
        {
            get { return text; }
            set
            {
                if (IsReadOnly)
                    return;
                text = value ?? string.Empty;
                lineStarts = new List<int> { 0 };
                for (int i = 0; i < text.Length; i++)
                    if (text[i] == '\n')
                        lineStarts.Add(i + 1);
                styles = new byte[text.Length];
                lineMarkers = new List<int>(new int[lineStarts.Count]);
                currentPos = SelectionStart = 0;
                SetFirstVisibleLine(0);
                if (Modified != null)
                    Modified(this, new ModifiedEventArgs());
                Invalidate();
            }
        }

        public int LineCount
        {
            get { return lineStarts.Count; }
        }

        public int PositionFromLine(int line)
        {
            if (line < 0)
                return -1;
            return line < lineStarts.Count ? lineStarts[line] : text.Length;
        }

        public int LineFromPosition(int position)
        {
            int index = lineStarts.BinarySearch(Math.Max(0, Math.Min(position, text.Length)));
            return index >= 0 ? index : ~index - 1;
        }

        /// <summary>
        /// The line's text without its line end.
        /// </summary>
        private string GetLine(int line)
        {
            int start = lineStarts[line];
            int end = line + 1 < lineStarts.Count ? lineStarts[line + 1] : text.Length;
            return text.Substring(start, end - start).TrimEnd('\r', '\n');
        }

        /// <summary>
        /// The text of the caret's line, line end included.
        /// </summary>
        public string GetCurLine()
        {
            int line = LineFromPosition(currentPos);
            int end = line + 1 < lineStarts.Count ? lineStarts[line + 1] : text.Length;
            return text.Substring(lineStarts[line], end - lineStarts[line]);
        }

        #endregion

        #region Caret and scrolling

        public int CurrentPos
        {
            get { return currentPos; }
            set
            {
                currentPos = Math.Max(0, Math.Min(value, text.Length));
                Invalidate();
            }
        }

        private int LinesOnScreen
        {
            get { return Math.Max(1, ClientSize.Height / LineHeight); }
        }

        /// <summary>
        /// Puts the caret at the start of the line, and scrolls just enough to show it.
        /// </summary>
        public void GotoLine(int line)
        {
            line = Math.Max(0, Math.Min(line, LineCount - 1));
            CurrentPos = SelectionStart = lineStarts[line];
            if (line < firstVisibleLine)
                SetFirstVisibleLine(line);
            else if (line >= firstVisibleLine + LinesOnScreen)
                SetFirstVisibleLine(line - LinesOnScreen + 1);
        }

        /// <summary>
        /// The columns argument is ignored, so this only scrolls vertically; Scintilla also scrolls
        /// horizontally by that many columns.
        /// </summary>
        public void LineScroll(int columns, int lines)
        {
            SetFirstVisibleLine(firstVisibleLine + lines);
        }

        /// <summary>
        /// The top line stays within the text; each change of it is sent on as a native
        /// update notification.
        /// </summary>
        private void SetFirstVisibleLine(int line)
        {
            line = Math.Max(0, Math.Min(line, LineCount - 1));
            if (line == firstVisibleLine)
                return;
            firstVisibleLine = line;
            Invalidate();
            // Scintilla also sends SCN_UPDATEUI when the text, styling or selection changes. Here
            // only a change of the top line sends it, and nothing is sent before the window handle
            // exists.
            if (NativeScintillaEvent != null && IsHandleCreated)
                NativeScintillaEvent(this, new NativeScintillaEventArgs(Message.Create(Handle, WM_NOTIFY, IntPtr.Zero, (IntPtr)SCN_UPDATEUI)));
        }

        private int TextLeft
        {
            get { return marginWidths[0] + marginWidths[1] + marginWidths[2]; }
        }

        public int PositionFromPoint(int x, int y)
        {
            int line = Math.Max(0, Math.Min(firstVisibleLine + y / LineHeight, LineCount - 1));
            string lineText = GetLine(line);
            int column = 0, index = 0, wanted = Math.Max(0, (x - TextLeft + CharWidth / 2) / CharWidth);
            while (index < lineText.Length && column < wanted)
            {
                column = lineText[index] == '\t' ? (column / TabWidth + 1) * TabWidth : column + 1;
                index++;
            }
            return lineStarts[line] + index;
        }

        public void MarginWidthN(int margin, int pixelWidth)
        {
            marginWidths[margin] = pixelWidth;
            Invalidate();
        }

        #endregion

        #region Styles

        public void StartStyling(int position, int mask)
        {
            stylingPos = position;
            stylingMask = mask;
        }

        public void SetStyling(int length, int style)
        {
            // Scintilla's older mask argument changes only the style bits inside the mask and
            // keeps the others. Here the bits outside the mask are cleared to 0.
            for (int i = stylingPos; i < stylingPos + length && i < styles.Length; i++)
                styles[i] = (byte)(style & stylingMask);
            stylingPos += length;
            Invalidate();
        }

        public void StyleSetFont(int style, string fontName)
        {
            styleFonts[style] = fontName;
        }

        public void StyleSetSize(int style, int size)
        {
            styleSizes[style] = size;
        }

        public void StyleSetFore(int style, int colour)
        {
            styleFores[style] = colour;
        }

        public void StyleSetBold(int style, bool bold)
        {
            styleBolds[style] = bold;
        }

        #endregion

        #region Markers

        public void MarkerDefine(int markerNumber, MarkerSymbol markerSymbol)
        {
            markerSymbols[markerNumber] = markerSymbol;
            Invalidate();
        }

        public void MarkerDefinePixmap(int markerNumber, string xpm)
        {
            markerPixmaps[markerNumber] = ReadXpm(xpm);
        }

        public void MarkerSetForegroundColor(int markerNumber, int colour)
        {
            markerFore[markerNumber] = colour;
        }

        public void MarkerSetBackgroundColor(int markerNumber, int colour)
        {
            markerBack[markerNumber] = colour;
        }

        /// <summary>
        /// Scintilla returns a marker handle that identifies the added marker. This returns the
        /// line number instead, or -1 for a line out of range.
        /// </summary>
        public int MarkerAdd(int line, int markerNumber)
        {
            if (line < 0 || line >= LineCount)
                return -1;
            lineMarkers[line] |= 1 << markerNumber;
            Invalidate();
            return line;
        }

        /// <summary>
        /// A bit mask of the markers on the line: bit n is set when marker n is there.
        /// </summary>
        public int MarkerGet(int line)
        {
            return line >= 0 && line < LineCount ? lineMarkers[line] : 0;
        }

        /// <summary>
        /// The first line from lineStart down that carries a marker in the mask, or -1.
        /// </summary>
        public int MarkerNext(int lineStart, int markerMask)
        {
            for (int line = Math.Max(0, lineStart); line < LineCount; line++)
                if ((lineMarkers[line] & markerMask) != 0)
                    return line;
            return -1;
        }

        /// <summary>
        /// The first line from lineStart up that carries a marker in the mask, or -1.
        /// </summary>
        public int MarkerPrevious(int lineStart, int markerMask)
        {
            for (int line = Math.Min(lineStart, LineCount - 1); line >= 0; line--)
                if ((lineMarkers[line] & markerMask) != 0)
                    return line;
            return -1;
        }

        /// <summary>
        /// Reads an XPM image held in one string: the quoted parts are the size line, the colours
        /// and then the rows. "None" is transparent.
        /// </summary>
        private static Bitmap ReadXpm(string xpm)
        {
            List<string> parts = new List<string>();
            for (int start = xpm.IndexOf('"'); start >= 0; start = xpm.IndexOf('"', start + 1))
            {
                int end = xpm.IndexOf('"', start + 1);
                parts.Add(xpm.Substring(start + 1, end - start - 1));
                start = end;
            }
            string[] header = parts[0].Split(' ');
            int width = int.Parse(header[0]), height = int.Parse(header[1]);
            int colours = int.Parse(header[2]), perPixel = int.Parse(header[3]);
            Dictionary<string, Color> palette = new Dictionary<string, Color>();
            for (int i = 1; i <= colours; i++)
            {
                string value = parts[i].Substring(perPixel).Trim().Substring(1).Trim();
                palette[parts[i].Substring(0, perPixel)] = value.StartsWith("#") ? ColorTranslator.FromHtml(value) : Color.Transparent;
            }
            Bitmap bitmap = new Bitmap(width, height);
            for (int y = 0; y < height && colours + 1 + y < parts.Count; y++)
                for (int x = 0; x < width; x++)
                    bitmap.SetPixel(x, y, palette[parts[colours + 1 + y].Substring(x * perPixel, perPixel)]);
            return bitmap;
        }

        #endregion

        #region Call tips, dwell and popup

        public void CallTipShow(int position, string definition)
        {
            callTip = definition;
            callTipPos = position;
            Invalidate();
        }

        public void CallTipCancel()
        {
            callTip = null;
            Invalidate();
        }

        /// <summary>
        /// This control has no built-in context menu, so there is none to turn off.
        /// </summary>
        public void UsePopup(bool allowPopUp)
        {
        }

        private void dwellTimer_Tick(object sender, EventArgs e)
        {
            dwellTimer.Stop();
            dwelling = true;
            if (DwellStart != null)
                DwellStart(this, new DwellStartEventArgs(PositionFromPoint(dwellPoint.X, dwellPoint.Y), dwellPoint.X, dwellPoint.Y));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Location == dwellPoint)
                return;
            if (dwelling && DwellEnd != null)
                DwellEnd(this, new DwellEndEventArgs(PositionFromPoint(e.X, e.Y), e.X, e.Y));
            dwelling = false;
            dwellPoint = e.Location;
            dwellTimer.Stop();
            if (MouseDwellTime < 10000000)
            {
                dwellTimer.Interval = Math.Max(1, MouseDwellTime);
                dwellTimer.Start();
            }
        }

        #endregion

        #region Input and painting

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            if (e.Button == MouseButtons.Left)
                CurrentPos = SelectionStart = PositionFromPoint(e.X, e.Y);
            base.OnMouseDown(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            LineScroll(0, -e.Delta / 40);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            int line = LineFromPosition(currentPos);
            // Only caret moves are handled. Typed characters, Delete, Backspace and Shift
            // selection change nothing here, whereas Scintilla edits the text unless it is
            // read-only.
            switch (e.KeyCode)
            {
                case Keys.Up: GotoLine(line - 1); break;
                case Keys.Down: GotoLine(line + 1); break;
                case Keys.PageUp: LineScroll(0, -LinesOnScreen); GotoLine(line - LinesOnScreen); break;
                case Keys.PageDown: LineScroll(0, LinesOnScreen); GotoLine(line + LinesOnScreen); break;
                case Keys.Home: GotoLine(e.Control ? 0 : line); break;
                case Keys.End: GotoLine(e.Control ? LineCount - 1 : line); break;
            }
        }

        private int LineHeight
        {
            get { return StyleFont(0).Height + 1; }
        }

        private int CharWidth
        {
            get { return Math.Max(1, TextRenderer.MeasureText("MMMMMMMMMM", StyleFont(0), Size.Empty, TextFormatFlags.NoPadding).Width / 10); }
        }

        private Dictionary<string, Font> fonts = new Dictionary<string, Font>();

        private Font StyleFont(int style)
        {
            string key = styleFonts[style] + styleSizes[style] + styleBolds[style];
            Font font;
            if (!fonts.TryGetValue(key, out font))
                fonts[key] = font = new Font(styleFonts[style], styleSizes[style], styleBolds[style] ? FontStyle.Bold : FontStyle.Regular);
            return font;
        }

        private static Color ToColor(int bgr)
        {
            return Color.FromArgb(bgr & 0xFF, (bgr >> 8) & 0xFF, (bgr >> 16) & 0xFF);
        }

        /// <summary>
        /// There is no selection highlight and no horizontal scroll offset. Each line shows at most
        /// one background marker and one margin symbol, the highest-numbered of each.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            int lineHeight = LineHeight, charWidth = CharWidth, left = TextLeft;
            for (int line = firstVisibleLine, y = 0; line < LineCount && y < ClientSize.Height; line++, y += lineHeight)
            {
                int background = -1, symbol = -1;
                for (int m = 0; m < MarkerCount; m++)
                    if ((lineMarkers[line] & (1 << m)) != 0)
                    {
                        if (markerSymbols[m] == MarkerSymbol.Background) background = m;
                        else symbol = m;
                    }
                if (background >= 0)
                    using (Brush b = new SolidBrush(ToColor(markerBack[background])))
                        g.FillRectangle(b, left, y, ClientSize.Width - left, lineHeight);
                if (marginWidths[0] > 0)
                    TextRenderer.DrawText(g, (line + 1).ToString(), StyleFont(0), new Rectangle(0, y, marginWidths[0] - 2, lineHeight), Color.Gray, TextFormatFlags.Right);
                if (marginWidths[1] > 0 && symbol >= 0)
                    DrawSymbol(g, symbol, new Rectangle(marginWidths[0], y, Math.Min(marginWidths[1], lineHeight), lineHeight));

                // Runs of one style are drawn together, tabs expanded to TabWidth columns.
                int start = lineStarts[line], column = 0;
                string lineText = GetLine(line);
                for (int i = 0; i < lineText.Length; )
                {
                    int style = styles[start + i], j = i;
                    while (j < lineText.Length && styles[start + j] == style && lineText[j] != '\t') j++;
                    if (j == i)
                    {
                        column = (column / TabWidth + 1) * TabWidth;
                        i++;
                        continue;
                    }
                    TextRenderer.DrawText(g, lineText.Substring(i, j - i), StyleFont(style), new Point(left + column * charWidth, y), ToColor(styleFores[style]), TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
                    column += j - i;
                    i = j;
                }
                if (Focused && LineFromPosition(currentPos) == line)
                {
                    int caretColumn = 0;
                    for (int i = start; i < currentPos; i++)
                        caretColumn = text[i] == '\t' ? (caretColumn / TabWidth + 1) * TabWidth : caretColumn + 1;
                    g.DrawLine(Pens.Black, left + caretColumn * charWidth, y, left + caretColumn * charWidth, y + lineHeight - 1);
                }
            }
            if (callTip != null)
            {
                int line = LineFromPosition(callTipPos);
                Size size = TextRenderer.MeasureText(callTip, Font);
                Rectangle tip = new Rectangle(left, (line - firstVisibleLine + 1) * lineHeight, size.Width + 6, size.Height + 4);
                g.FillRectangle(SystemBrushes.Info, tip);
                g.DrawRectangle(Pens.Gray, tip);
                TextRenderer.DrawText(g, callTip, Font, new Point(tip.X + 3, tip.Y + 2), SystemColors.InfoText);
            }
        }

        private void DrawSymbol(Graphics g, int marker, Rectangle r)
        {
            Rectangle box = new Rectangle(r.X + 2, r.Y + (r.Height - 10) / 2, 9, 9);
            int midX = box.X + 4, midY = box.Y + 4;
            using (Brush back = new SolidBrush(ToColor(markerBack[marker])))
            using (Pen fore = new Pen(ToColor(markerFore[marker])))
            {
                switch (markerSymbols[marker])
                {
                    case MarkerSymbol.Pixmap:
                        if (markerPixmaps[marker] != null)
                            g.DrawImage(markerPixmaps[marker], r.X, r.Y + (r.Height - markerPixmaps[marker].Height) / 2);
                        return;
                    case MarkerSymbol.Circle:
                    case MarkerSymbol.CirclePlus:
                    case MarkerSymbol.CircleMinus:
                        g.FillEllipse(back, box);
                        g.DrawEllipse(fore, box);
                        break;
                    case MarkerSymbol.RoundRect:
                    case MarkerSymbol.BoxPlus:
                    case MarkerSymbol.BoxMinus:
                        g.FillRectangle(back, box);
                        g.DrawRectangle(fore, box);
                        break;
                }
                switch (markerSymbols[marker])
                {
                    case MarkerSymbol.Plus:
                    case MarkerSymbol.BoxPlus:
                    case MarkerSymbol.CirclePlus:
                        g.DrawLine(fore, midX, box.Y + 2, midX, box.Bottom - 2);
                        g.DrawLine(fore, box.X + 2, midY, box.Right - 2, midY);
                        break;
                    case MarkerSymbol.Minus:
                    case MarkerSymbol.BoxMinus:
                    case MarkerSymbol.CircleMinus:
                        g.DrawLine(fore, box.X + 2, midY, box.Right - 2, midY);
                        break;
                }
            }
        }

        #endregion
    }
}
