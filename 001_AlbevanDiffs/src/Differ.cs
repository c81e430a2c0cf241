using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Albevan.Model;

namespace Albevan.Diffs
{
    /// <summary>
    /// Compares files and builds the documents the diff views show: GNU diff and diff3 for two
    /// and three files, the Nhunker for blame and for the characters of two lines.
    /// </summary>
    public class Differ
    {
        public Diff2Document LeftDocument;
        public Diff2Document RightDocument;
        public Diff2Document CombinedDocument;
        public Diff3NoBaseDocument BaseServerDocument;
        public Diff3NoBaseDocument BaseLocalDocument;
        public Diff3Results Diff3Results;

        /// <summary>
        /// Compares two files side by side and inline.
        /// </summary>
        public Differ(string fileLeft, string fileRight)
        {
            Diff2Results results = new Diff2Results(RunGnu("diff.exe", fileLeft, fileRight));

            LeftDocument = new Diff2Document(fileLeft);
            LeftDocument.SetDiff(results, DiffSide.Left);
            RightDocument = new Diff2Document(fileRight);
            RightDocument.SetDiff(results, DiffSide.Right);
            CombinedDocument = new Diff2Document(fileRight);
            CombinedDocument.SetDiff(results, DiffSide.Combined);
        }

        /// <summary>
        /// Compares the local, base and server files: the server file goes in the left pane, the
        /// local file in the right one.
        /// </summary>
        public Differ(string fileLocal, string fileBase, string fileServer, bool mergeView, bool commonBase)
        {
            Diff3Results = new Diff3Results(RunGnu("diff3.exe", fileLocal, fileBase, fileServer));

            BaseServerDocument = new Diff3NoBaseDocument(fileServer);
            BaseLocalDocument = new Diff3NoBaseDocument(fileLocal);
            if (mergeView)
            {
                MergeChangesToDisplay all = MergeChangesToDisplay.Conflicts | MergeChangesToDisplay.Mergeable | MergeChangesToDisplay.Same;
                BaseServerDocument.SetDiff3MergeView(Diff3Results, DiffSide.Left, all);
                BaseLocalDocument.SetDiff3MergeView(Diff3Results, DiffSide.Right, all);
            }
            else
            {
                BaseServerDocument.SetDiff3(Diff3Results, DiffSide.Left);
                BaseLocalDocument.SetDiff3(Diff3Results, DiffSide.Right);
            }
        }

        /// <summary>
        /// Blames the newest version listed in the blame file. Each line of that file names a
        /// version, newest first: change set, author and path, tab-separated.
        /// </summary>
        public Differ(string blameFile)
        {
            List<string[]> versions = new List<string[]>();
            foreach (string entry in File.ReadAllLines(blameFile))
                if (entry.Trim().Length > 0)
                    versions.Add(entry.Split('\t'));

            CombinedDocument = new Diff2Document(versions[0][2], int.Parse(versions[0][0]), versions[0][1]);
            string[] newer = File.ReadAllLines(versions[0][2]);
            for (int i = 0; i < versions.Count; i++)
            {
                // Each version is compared with the next older one, the oldest with an empty file.
                string[] older = i + 1 < versions.Count ? File.ReadAllLines(versions[i + 1][2]) : new string[0];
                CombinedDocument.AddBlameResults(new Diff2Results(Nhunker.GetMatchingBlocks(older, newer)), int.Parse(versions[i][0]), versions[i][1]);
                newer = older;
            }
        }

        /// <summary>
        /// The character differences between two lines.
        /// </summary>
        public static Diff2Results CompareLines(string line1, string line2)
        {
            return new Diff2Results(Nhunker.GetMatchingBlocks(line1.ToCharArray(), line2.ToCharArray()));
        }

        /// <summary>
        /// Runs a GNU tool from the gnu folder beside the assembly and returns what it prints.
        /// </summary>
        private static string RunGnu(string tool, params string[] files)
        {
            ProcessStartInfo psi = new ProcessStartInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\gnu\\" + tool, "\"" + string.Join("\" \"", files) + "\"");
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            using (Process process = Process.Start(psi))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
