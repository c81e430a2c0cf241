using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;

namespace Albevan.Diffs
{
	/// <summary>
	/// usage: diff3 [-ex3AimTX] [-i | -m] [-L label1 [-L label2 [-L label3]]] file1 file2 file3
	///  -e      Output unmerged changes from file2 to file1 in ed script format.
	///  -x      Output overlapping changes from file1 to file2 in ed script format.
	///  -3      Output unmerged changes from file1 to file3 in ed script format.
	///  -A      Output all changes from file1 to file2 in ed script format,
	///          bracketing changes.
	///  -i      Append w and q commands to output of -e, -x, and -3 options.
	///  -m      Output diff3 merged with conflict listing.
	///  -T      Output a line prefix, reserving space for ed commands.
	///  -X      Output overlapping changes from file2 to file1 and file 3 in ed script
	///          format, bracketing changes.
	///  
	/// 
	///===1
	///0a1
	///> a: line 0
	///3a5,6
	///> a: line 3
	///> a: line 4
	///====
	/// </summary>
	public class Diff3Results
	{
		public List<Diff3Hunk> Hunks;

		private const string ChangePattern = @"^====[123]?$" +
			@"(?<first>[123]):(?<ffrom>[0-9]+),(?<fto>[0-9]+))[ac]$" +
			@"(?<second>[123]):(?<sfrom>[0-9]+),(?<sto>[0-9]+))[ac]$" +
			@"(?<third>[123]):(?<tfrom>[0-9]+),(?<tto>[0-9]+))[ac]$";

		/// <summary>
		/// Reads diff3 output into hunks. A "====" line, optionally followed by 1, 2 or 3, opens a
		/// hunk; lines that start like "1:3,4c" or "2:0a" set a file's range; later lines, minus
		/// their first two characters, go to that range. Empty input gives no hunks.
		/// </summary>
		public Diff3Results(string diff3results)
		{
			string begin = @"====(?<diff>[123])?";
			string entry = @"^(?<fileno>[123]):(?<from>[0-9]+)(,(?<to>[0-9]+))?(?<type>[ac])";

			StringReader reader = new StringReader(diff3results);
			Regex beginRegex = new Regex(begin);
			Regex entryRegex = new Regex(entry);

			string line = null;
			Diff3Hunk hunk = null;

			Hunks = new List<Diff3Hunk>();

			// The inner loop stops on the next "====" line and leaves it in line, so the outer
			// loop matches it without reading again.
			line = reader.ReadLine();
			do
			{
				if (line != null)
				{
					Match b = beginRegex.Match(line);
					if (b.Success)
					{
						int hunkType = 0;
						// A bare "====" has no digit, so hunkType stays 0 and the hunk is AllDiff.
						int.TryParse(b.Groups["diff"].Value, out hunkType);
						hunk = new Diff3Hunk((Diff3HunkType)hunkType);
						Hunks.Add(hunk);

						List<string> lines = new List<string>();

						do
						{
							line = reader.ReadLine();
							if (line != null)
							{
								Match s = entryRegex.Match(line);
								if (s.Success)
								{
									int fileNo = int.Parse(s.Groups["fileno"].Value);
									int from = int.Parse(s.Groups["from"].Value);
									RangeType type = s.Groups["type"].Value == "a" ?
										RangeType.Add : RangeType.Change;

									int to = 0;
									// A single-line entry has no "to"; zero means it was absent,
									// so the range becomes from..from, e.g. "2:5a" gives 5..5.
									int.TryParse(s.Groups["to"].Value, out to);
									// A fresh list per entry keeps each file's text separate; body
									// lines are added to the list most recently handed to
									// SetRange.
									lines = new List<string>();

									hunk.SetRange(fileNo, from, to == 0 ? from : to, lines, type);
								}
								else if (!line.StartsWith("===="))
									lines.Add(line.Substring(2));
							}
						}
						while (line != null && !line.StartsWith("===="));
						lines = new List<string>();
					}
					else
						line = reader.ReadLine();
				}
			}
			while (line != null);
		}

		/// <summary>
		/// The values match the digit after "====": 1 local, 2 base, 3 server, 0 for all.
		/// </summary>
		[Flags]
		public enum Diff3HunkType
		{
			AllDiff = 0,
			LocalDiff = 1,
			BaseDiff = 2,
			ServerDiff = 3
		}

		public enum RangeType
		{ 
			None, Add, Change
		}

		public class Diff3Hunk
		{
			public Diff3HunkType HunkType;

			public List<string> LocalLines;

			public List<string> BaseLines;

			public List<string> ServerLines;


			public Range LocalRange;

			public Range BaseRange;

			public Range ServerRange;


			public Diff3Hunk(Diff3HunkType hunkType)
			{
				HunkType = hunkType;
			}


			public Diff3Hunk(Diff3HunkType hunkType, Range localRange, Range baseRange, Range serverRange)
			{
				HunkType = hunkType;
				LocalRange = localRange;
				BaseRange = baseRange;
				ServerRange = serverRange;
				LocalLines = new List<string>();
				BaseLines = new List<string>();
				ServerLines = new List<string>();
			}


			/// <summary>
			/// fileNo 1 is local, 2 base, 3 server; any other number is ignored.
			/// </summary>
			public void SetRange(int fileNo, int from, int to, List<string> lines, RangeType type)
			{
				Range r = new Range(from, to, type);
				switch (fileNo)
				{
					case 1:
						LocalRange = r;
						LocalLines = lines;
						break;
					case 2:
						BaseRange = r;
						BaseLines = lines;
						break;
					case 3:
						ServerRange = r;
						ServerLines = lines;
						break;
				}
			}

			/// <summary>
			/// Builds a hunk from plain line numbers; each range gets RangeType.None and HunkType
			/// stays AllDiff.
			/// </summary>
			public Diff3Hunk(int localStart, int localEnd, int baseStart, int baseEnd, int serverStart, int serverEnd)
				: this(new Range(localStart, localEnd), new Range(baseStart, baseEnd), new Range(serverStart, serverEnd))
			{ }

			public Diff3Hunk(Range localRange, Range baseRange, Range serverRange)
			{
				LocalRange = localRange;
				BaseRange = baseRange;
				ServerRange = serverRange;
				LocalLines = new List<string>();
				BaseLines = new List<string>();
				ServerLines = new List<string>();
			}
		}

		public struct Range
		{
			public Range(string from, string to)
			{
				From = int.Parse(from);

				if (string.IsNullOrEmpty(to))
					To = From;
				else
					To = int.Parse(to);

				RangeType = RangeType.None;
			}

			public Range(int from, int to, RangeType type)
			{
				From = from;
				To = to;
				RangeType = type;
			}


			public Range(int from, int to)
			{
				From = from;
				To = to;
				RangeType = RangeType.None;
			}

			public Range(int from)
			{
				From = To = from;
				RangeType = RangeType.None;
			}

			public Range(string from)
			{
				From = To = int.Parse(from);
				RangeType = RangeType.None;
			}

			/// <summary>
			/// Inclusive count: 3..5 gives 3. Setting it keeps From and moves To, so Interval 2
			/// from 3 gives To 4.
			/// </summary>
			public int Interval
			{
				get { return To - From + 1; }
				set { To = From + value - 1; }
			}

			/// <summary>
			/// An add range names the line after which text goes, so it covers no lines: "3a"
			/// counts 0, while "3,5c" counts 3.
			/// </summary>
			public int LineCount
			{
				get { return RangeType == RangeType.Add ?  0 : To - From + 1; }
			}

			public int From;

			public int To;

			public RangeType RangeType;
		}
	}
}
