/*
 * Wraps the Scintilla control so every native Scintilla notification is raised again through the
 * public NativeEvents event; also defines event data carrying two line strings.
 */
using System;
using System.Windows.Forms;

namespace Albevan.Diffs
{
	public class ScintillaExtra : Scintilla.ScintillaControl
	{
		public ScintillaExtra() : base()
		{
			this.NativeScintillaEvent +=
				new EventHandler<Scintilla.NativeScintillaEventArgs>(ScintillaExtra_NativeScintillaEvent);
		}

		/// <summary>
		/// Passes the original sender through; with no handler attached, the notification is
		/// dropped.
		/// </summary>
		void ScintillaExtra_NativeScintillaEvent(object sender, Scintilla.NativeScintillaEventArgs e)
		{
			if(NativeEvents != null)
				NativeEvents(sender, e);
		}

		public event EventHandler<Scintilla.NativeScintillaEventArgs> NativeEvents;
	}
	
	public class LineClickEventArgs : EventArgs
	{
		public string Line1;

		public string Line2;

		public LineClickEventArgs(string line1, string line2)
		{
			Line1 = line1;
			Line2 = line2;
		}
	}
}
