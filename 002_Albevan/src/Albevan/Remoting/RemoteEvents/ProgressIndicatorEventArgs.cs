/*
 * Carries a progress message, plus flags that a handler can set and the raiser reads back after
 * the event returns: cancel, skip, finished, rescale, and a count of extra increments. Only Text
 * is passed to the constructor; every flag starts false and the count starts at 0.
 */
using System;

namespace Albevan.Remoting.RemoteEvents
{
	/// <summary>
	/// Summary description for ProgressIndicatorEventArgs.
	/// </summary>
	public class ProgressIndicatorEventArgs:EventArgs
	{
		private string text;
		private bool cancel=false;
		private bool skip=false;
		private bool finished=false;
		private bool reScale=false;
		private int extraIncrements=0;

		public ProgressIndicatorEventArgs(string text)
		{
			this.text=text;
		}

		public string Text
		{
			get {return text;}
			set {text=value;}
		}

		public bool Cancel
		{
			get {return cancel;}
			set {cancel=value;}
		}

		public bool Skip
		{
			get {return skip;}
			set {skip=value;}
		}

		public bool Finished
		{
			get {return finished;}
			set {finished=value;}
		}

		public bool ReScale
		{
			get {return reScale;}
			set {reScale=value;}
		}

		/// <summary>
		/// Recalculates the scale and add the extra increments
		/// </summary>
		public int ExtraIncrements
		{
			get {return extraIncrements;}
			set {extraIncrements=value;}
		}
	}
}
