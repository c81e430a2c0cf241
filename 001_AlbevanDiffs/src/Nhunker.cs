using System;
using System.Collections.Generic;

namespace Albevan.Model
{
    /// <summary>
    /// Finds the blocks two sequences have in common, through their longest common subsequence.
    /// </summary>
    public class Nhunker
    {
        /// <summary>
        /// A matched block: source items SourceStart..SourceEnd - 1 equal target items
        /// TargetStart..TargetEnd - 1, 0-based with exclusive ends.
        /// </summary>
        public class Nhunk
        {
            public int SourceStart;
            public int SourceEnd;
            public int TargetStart;
            public int TargetEnd;

            public Nhunk(int sourceStart, int sourceEnd, int targetStart, int targetEnd)
            {
                SourceStart = sourceStart;
                SourceEnd = sourceEnd;
                TargetStart = targetStart;
                TargetEnd = targetEnd;
            }
        }

        /// <summary>
        /// The matched blocks in order, between an empty block at the start and one at the end of
        /// both sequences, so that changes at either edge fall between two blocks too.
        /// </summary>
        public static List<Nhunk> GetMatchingBlocks<T>(IList<T> source, IList<T> target)
        {
            EqualityComparer<T> equal = EqualityComparer<T>.Default;
            int n = source.Count, m = target.Count;

            // The common start and end are matched directly; only the middle needs the table.
            int prefix = 0, suffix = 0;
            while (prefix < n && prefix < m && equal.Equals(source[prefix], target[prefix]))
                prefix++;
            while (suffix < n - prefix && suffix < m - prefix && equal.Equals(source[n - 1 - suffix], target[m - 1 - suffix]))
                suffix++;

            // common[i, j] is the length of the longest common subsequence of the middle parts
            // from source[prefix + i] and target[prefix + j] on.
            int rows = n - prefix - suffix, columns = m - prefix - suffix;
            int[,] common = new int[rows + 1, columns + 1];
            for (int i = rows - 1; i >= 0; i--)
                for (int j = columns - 1; j >= 0; j--)
                    common[i, j] = equal.Equals(source[prefix + i], target[prefix + j]) ? common[i + 1, j + 1] + 1 : Math.Max(common[i + 1, j], common[i, j + 1]);

            List<Nhunk> blocks = new List<Nhunk>();
            blocks.Add(new Nhunk(0, 0, 0, 0));
            if (prefix > 0)
                blocks.Add(new Nhunk(0, prefix, 0, prefix));
            int s = 0, t = 0;
            while (s < rows && t < columns)
            {
                if (equal.Equals(source[prefix + s], target[prefix + t]))
                {
                    AddMatch(blocks, prefix + s, prefix + t);
                    s++;
                    t++;
                }
                else if (common[s + 1, t] >= common[s, t + 1])
                    s++;
                else
                    t++;
            }
            for (int i = suffix; i > 0; i--)
                AddMatch(blocks, n - i, m - i);
            blocks.Add(new Nhunk(n, n, m, m));
            return blocks;
        }

        /// <summary>
        /// Adds one matched pair, growing the last block when the pair follows it.
        /// </summary>
        private static void AddMatch(List<Nhunk> blocks, int source, int target)
        {
            Nhunk last = blocks[blocks.Count - 1];
            if (blocks.Count > 1 && last.SourceEnd == source && last.TargetEnd == target)
            {
                last.SourceEnd++;
                last.TargetEnd++;
            }
            else
                blocks.Add(new Nhunk(source, source + 1, target, target + 1));
        }
    }
}
