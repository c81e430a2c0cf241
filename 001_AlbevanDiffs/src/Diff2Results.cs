/*
 * Builds a list of hunks describing how a source text differs from a target text, either by
 * parsing the classic diff tool's normal output or by filling the gaps between consecutive matched
 * blocks from Nhunker. Each hunk holds inclusive line ranges for both sides. When parsed from
 * text, it also holds the lines marked "<" and ">". Range derives line counts from its bounds, and
 * the two-range DiffHunk constructor infers the hunk type from which side is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Albevan.Model;

namespace Albevan.Diffs
{
    public class Diff2Results
    {
        public enum DiffHunkType
        {
            Change,
            Added,
            Deleted
        }
        public struct Range
        {
            public int From;
            public int To;

            /// <summary>
            /// A null or empty "to" yields a one-line range; "from" must be numeric or int.Parse
            /// throws.
            /// </summary>
            public Range(string from, string to)
            {
                From = int.Parse(from);
                if (String.IsNullOrEmpty(to))
                    To = From;
                else
                    To = int.Parse(to);
            }

            public Range(int from, int to)
            {
                From = from;
                To = to;
            }

            public Range(int from)
            {
                From = To = from;
            }

            public Range(string from)
            {
                From = To = int.Parse(from);
            }

            /// <summary>
            /// Number of lines.
            /// </summary>
            public int Interval 
            {
                // Bounds are inclusive: From 3, To 5 gives 3 lines, while To one below From gives
                // 0, which marks an empty side.
                get
                {
                    return To - From + 1;
                }
                // Keeps From fixed and moves To, so setting 4 on From 10 gives To 13.
                set
                {
                    To = From + value - 1;
                }
            }
        }

        public class DiffHunk
        {
            public DiffHunkType HunkType;
            public List<string> TargetLines;
            public List<string> SourceLines;
            public Range TargetRange;
            public Range SourceRange;

            public DiffHunk(DiffHunkType hunkType, Range sourceRange, Range targetRange)
            {
                HunkType = hunkType;
                TargetRange = targetRange;
                SourceRange = sourceRange;
                TargetLines = new List<string>();
                SourceLines = new List<string>();
            }

            public DiffHunk(int sourceStart, int sourceEnd, int targetStart, int targetEnd)
                : this(new Range(sourceStart, sourceEnd), new Range(targetStart, targetEnd))
            { }

            /// <summary>
            /// Interval below 1 marks an empty side; target is checked first, so a hunk with both
            /// sides empty becomes Deleted.
            /// </summary>
            public DiffHunk(Range sourceRange, Range targetRange)
            {
                TargetRange = targetRange;
                SourceRange = sourceRange;
                TargetLines = new List<string>();
                SourceLines = new List<string>();

                if (targetRange.Interval < 1)
                    HunkType = DiffHunkType.Deleted;
                else if (sourceRange.Interval < 1)
                    HunkType = DiffHunkType.Added;
                else
                    HunkType = DiffHunkType.Change;
            }
        }

        /// <summary>
        /// Matches headers such as "3,5c7,8" or "4a5", where each ",end" part is optional; only the
        /// line start is anchored.
        /// </summary>
        const string ChangePattern = @"^(?<sfrom>[0-9]+)(,(?<sto>[0-9]+))?(?<type>[c|a|d])(?<tfrom>[0-9]+)(,(?<tto>[0-9]+))?";

        public List<DiffHunk> Hunks;

        public Diff2Results(List<Nhunker.Nhunk> nhunks)
        {
            Hunks = new List<DiffHunk>();
            // Starting at 1 pairs each Nhunk with the one before it, so fewer than two Nhunks
            // gives no hunks.
            for (int i = 1; i < nhunks.Count; i++)
            {
                Nhunker.Nhunk n1 = nhunks[i - 1];
                Nhunker.Nhunk n2 = nhunks[i];
                // A hunk is emitted when either side has a gap.
                if (n1.SourceEnd < n2.SourceStart || n1.TargetEnd < n2.TargetStart)
                {
                    // For example, n1 SourceEnd 4 and n2 SourceStart 7 give source range 5 to 7,
                    // an Interval of 3.
                    DiffHunk dh = new DiffHunk(n1.SourceEnd + 1, n2.SourceStart, n1.TargetEnd + 1, n2.TargetStart);
                    Hunks.Add(dh);
                }
            }
        }

        public Diff2Results(string diffresults)
        {
            StringReader reader = new StringReader(diffresults);
            Regex re = new Regex(ChangePattern);
            string line = null;
            DiffHunk currentHunk = null;

            Hunks = new List<DiffHunk>();
            while ((line = reader.ReadLine()) != null)
            {
                Match m = re.Match(line);
                if (m.Success)
                {
                    string source_from = m.Groups["sfrom"].Value;
                    string source_to = m.Groups["sto"].Value;
                    string target_from = m.Groups["tfrom"].Value;
                    string target_to = m.Groups["tto"].Value;

                    switch (m.Groups["type"].Value)
                    {
                        case "a":
                            // For "a" the source side is the single line after which lines are
                            // added, and for "d" the target side is likewise one line; these hunks
                            // take their type from the letter, not from range inference.
                            currentHunk = new DiffHunk(DiffHunkType.Added, new Range(source_from), new Range(target_from, target_to));
                            break;
                        case "d":
                            currentHunk =  new DiffHunk(DiffHunkType.Deleted, new Range(source_from, source_to), new Range(target_from));
                            break;
                        case "c":
                            currentHunk = new DiffHunk(DiffHunkType.Change, new Range(source_from, source_to), new Range(target_from, target_to));
                            break;
                    }
                    Hunks.Add(currentHunk);
                }
                else
                {
                    // Content lines before the first header are ignored, and other lines such as
                    // "---" separators are skipped. Substring(2) drops the marker and its
                    // following space, so "< foo" becomes "foo".
                    if (currentHunk != null && line.StartsWith("<"))
                        currentHunk.SourceLines.Add(line.Substring(2));
                    else if (currentHunk != null && line.StartsWith(">"))
                        currentHunk.TargetLines.Add(line.Substring(2));
                }
            }
        }
    }
}
