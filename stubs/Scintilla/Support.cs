// Stand-in for the Scintilla editor control library: the event arguments, enums and
// configuration types that the project names.
using System;
using System.Windows.Forms;

namespace Scintilla
{
    /// <summary>
    /// A notification the control sends about itself, such as a change of the top line.
    /// </summary>
    public class NativeScintillaEventArgs : EventArgs
    {
        public Message Msg;

        public NativeScintillaEventArgs(Message msg)
        {
            Msg = msg;
        }
    }

    public class ModifiedEventArgs : EventArgs
    {
    }

    public class DwellStartEventArgs : EventArgs
    {
        public int Position;
        public int X;
        public int Y;

        public DwellStartEventArgs(int position, int x, int y)
        {
            Position = position;
            X = x;
            Y = y;
        }
    }

    public class DwellEndEventArgs : DwellStartEventArgs
    {
        public DwellEndEventArgs(int position, int x, int y) : base(position, x, y)
        {
        }
    }
}

namespace Scintilla.Enums
{
    public enum MarkerSymbol
    {
        Circle, RoundRect, Empty, Minus, Plus, BoxPlus, BoxMinus, CirclePlus, CircleMinus,
        Background, Pixmap,
    }
}

namespace Scintilla.Configuration
{
    /// <summary>
    /// Editor configuration; the views set none.
    /// </summary>
    public class ScintillaConfig
    {
    }
}

namespace Scintilla.Configuration.SciTE
{
    public class SciTEProperties
    {
    }
}
