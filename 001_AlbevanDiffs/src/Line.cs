/*
 * Holds the data a diff view keeps per line. Line carries text, an optional number, a state,
 * change-set and author, plus two attached groups: DeletedLines (a RelatedLines) and ResolvedLines
 * (a theirs/yours pair of RelatedLines). Field initializers give each new object its own empty
 * lists and groups, so nothing is shared between lines unless a constructor or caller assigns the
 * same reference.
 */
using System.Collections.Generic;

namespace Albevan.Diffs
{
	public class RelatedLines
	{
		public List<string> Here = new List<string>();
		public List<string> Above = new List<string>();
		public List<string> Below = new List<string>();

		public RelatedLines()
		{ }

		/// <summary>
		/// The given lists are stored by reference, not copied, and replace the empty defaults; a
		/// null argument is stored as null.
		/// </summary>
		public RelatedLines(List<string> here, List<string> above, List<string> below)
		{
			Here = here;
			Above = above;
			Below = below;
		}
	}

	public class ResolvedLines
	{
		public RelatedLines Theirs = new RelatedLines();
		public RelatedLines Yours = new RelatedLines();

		public ResolvedLines()
		{ }

		public ResolvedLines(RelatedLines theirs, RelatedLines yours)
		{
			Theirs = theirs;
			Yours = yours;
		}
	}

	public class Line
	{
		/// <summary>
		/// Constructors that take no number leave LineNumber null; those without change-set or
		/// author leave ChangeSet at 0 and Author null.
		/// </summary>
		public Line(string text)
		{
			Text = text;
			LineNumber = null;
			State = LineState.None;
		}

		public Line(string text, int? number)
		{
			Text = text;
			LineNumber = number;
			State = LineState.None;
		}

		public Line(string text, int? number, LineState state)
		{
			Text = text;
			LineNumber = number;
			State = state;
		}

		/// <summary>
		/// Text is set to an empty string here, so it is never null after this constructor.
		/// </summary>
		public Line(LineState state, int changeSet, string author)
		{
			Author = author;
			ChangeSet = changeSet;
			State = state;
			Text = string.Empty;
			LineNumber = null;
		}

		public Line(LineState state, string text, int changeSet, string author)
		{
			Author = author;
			ChangeSet = changeSet;
			State = state;
			Text = text;
			LineNumber = null;
		}

		public Line(LineState state, string text, int? number, int changeSet, string author)
		{
			Author = author;
			ChangeSet = changeSet;
			State = state;
			Text = text;
			LineNumber = number;
			
		}

		/// <summary>
        /// Sets the line properties.
        /// </summary>
		/// <param name="changeSet">The change set.</param>
        /// <param name="author">The author.</param>
		/// <param name="state">The state.</param>
		public void SetLineProperties(LineState state, int changeSet, string author)
		{
			// Only these three fields change; Text, LineNumber and the attached groups keep their
			// values.
			State = state;
			Author = author;
			ChangeSet = changeSet;
		}

		public Line(LineState state)
		{
			State = state;
			Text = string.Empty;
			LineNumber = null;
		}

		public Line(LineState state, string text)
		{
			State = state;
			Text = text;
			LineNumber = null;
		}

		/// <summary>
		/// ResolvedLines is already built by its field initializer before this body runs, so these
		/// writes are safe; only the Here lists change, while Above and Below stay empty.
		/// </summary>
		public Line(LineState state, string text, List<string> resolvedTheirs, List<string> resolvedYours)
		{
			State = state;
			Text = text;
			LineNumber = null;

			ResolvedLines.Theirs.Here = resolvedTheirs;
			ResolvedLines.Yours.Here = resolvedYours;
		}

		public Line(LineState state, string text, int? number)
		{
			State = state;
			Text = text;
			LineNumber = number;
		}
		
		public void SetLineState(LineState state)
		{
			this.State = state;
		}

		public string Text;

		public int? LineNumber;

		public LineState State;

		/// <summary>
		/// No constructor sets StateAbove or StateBelow; they keep the enum's zero value until
		/// assigned.
		/// </summary>
		public LineState StateAbove;

		public LineState StateBelow;

		public int ChangeSet;

		public string Author;

		public RelatedLines DeletedLines = new RelatedLines();

		public ResolvedLines ResolvedLines = new ResolvedLines();

	}
}
