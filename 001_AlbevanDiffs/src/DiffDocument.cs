using System;
using System.Collections.Generic;
using System.IO;

namespace Albevan.Diffs
{
    /// <summary>
    /// The lines of one file as a diff view shows them. Lines[i] is line i of every text made
    /// here, so the loader can mark line i for it.
    /// </summary>
    public class DiffDocument
    {
        public List<Line> Lines = new List<Line>();

        /// <summary>
        /// The changes a merge view was asked to show.
        /// </summary>
        protected MergeChangesToDisplay mergeChangesToDisplay;

        /// <summary>
        /// Reads the file; lines are numbered from 1.
        /// </summary>
        public DiffDocument(string fileName)
        {
            int number = 1;
            foreach (string text in File.ReadAllLines(fileName))
                Lines.Add(new Line(text, number++));
        }

        /// <summary>
        /// Reads the file and gives every line the change set and author.
        /// </summary>
        public DiffDocument(string fileName, int changeSet, string author)
        {
            int number = 1;
            foreach (string text in File.ReadAllLines(fileName))
                Lines.Add(new Line(LineState.None, text, number++, changeSet, author));
        }

        public string GetDocumentText()
        {
            return JoinLines(delegate(Line line) { return line.Text; });
        }

        /// <summary>
        /// Each line's number, blank where it has none.
        /// </summary>
        public string GetLineNumbersText()
        {
            return JoinLines(delegate(Line line) { return line.LineNumber.HasValue ? line.LineNumber.ToString() : string.Empty; });
        }

        /// <summary>
        /// Each line's change set and author, blank where it has none.
        /// </summary>
        public string GetChangeInfo()
        {
            return JoinLines(delegate(Line line) { return line.Author == null ? string.Empty : line.ChangeSet + " " + line.Author; });
        }

        private string JoinLines(Converter<Line, string> text)
        {
            return string.Join(Environment.NewLine, Lines.ConvertAll(text).ToArray());
        }

        /// <summary>
        /// Keeps the changed lines and contextLines unchanged lines on either side of each; every
        /// run removed in between becomes one SectionBreak line.
        /// </summary>
        public void RemoveCombinedLines(int contextLines)
        {
            bool[] keep = new bool[Lines.Count];
            for (int i = 0; i < Lines.Count; i++)
            {
                if (Lines[i].State == LineState.None)
                    continue;
                for (int j = Math.Max(0, i - contextLines); j <= Math.Min(Lines.Count - 1, i + contextLines); j++)
                    keep[j] = true;
            }

            List<Line> kept = new List<Line>();
            for (int i = 0; i < Lines.Count; i++)
            {
                if (keep[i])
                    kept.Add(Lines[i]);
                else if (i == 0 || keep[i - 1])
                    kept.Add(new Line(LineState.SectionBreak));
            }
            Lines = kept;
        }
    }
}
