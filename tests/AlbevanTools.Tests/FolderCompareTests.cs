/*
 * Builds two folder trees that hold one case of each kind of difference, compares them with a
 * Differ over two file-system repositories, and checks the XML it returns. Kind reads the verdict
 * for a name: the element name of a top-level file entry, or else the DirDiff attribute of a
 * DiffPath. The tests cover a full comparison, the whitespace flag, cancelling during BeginDiffs,
 * and a second folder that does not exist.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Albevan.Remoting.Commands;
using Albevan.Remoting.RemoteEvents;
using Albevan.Remoting.TFAccess;
using Xunit;

namespace AlbevanTools.Tests
{
    public class FolderCompareTests
    {
        static string[] Folders()
        {
            TestConfig.Ensure();
            string root = Files.Folder();
            string one = Path.Combine(root, "one"), two = Path.Combine(root, "two");
            foreach (string side in new[] { one, two })
            {
                Files.Write(side, "same.txt", "alike");
                // Of the plain files on both sides, only changed.txt and swapped.txt differ in
                // content.
                Files.Write(side, "changed.txt", side == one ? "before" : "after");
                // The same words in another order give the same checksum.
                Files.Write(side, "swapped.txt", side == one ? "abcd" : "cdab");
                // Each .exe holds its own folder path, so the two sides differ, yet the test
                // expects no entry for it, as for added.exe and the bin folder.
                Files.Write(side, "skip.exe", side);
                Directory.CreateDirectory(Path.Combine(side, "sameDir"));
                Files.Write(Path.Combine(side, "sameDir"), "a.txt", "alike");
                Directory.CreateDirectory(Path.Combine(side, "changedDir"));
                // The differing a.txt makes changedDir a DirDiff whose DiffPath holds a FileDiff
                // for a.txt.
                Files.Write(Path.Combine(side, "changedDir"), "a.txt", side);
                Directory.CreateDirectory(Path.Combine(side, "bin"));
                Files.Write(Path.Combine(side, "bin"), "a.txt", side);
            }
            Files.Write(one, "missing.txt", "only here");
            Files.Write(two, "added.txt", "only there");
            Files.Write(two, "added.exe", "only there");
            Directory.CreateDirectory(Path.Combine(one, "missingDir"));
            Directory.CreateDirectory(Path.Combine(two, "addedDir"));
            return new[] { one, two };
        }

        static Differ NewDiffer(string one, string two, bool ignoreWhiteSpace)
        {
            return new Differ(new FSDifRepository(), new FSDifRepository(), one, two, false, false, ignoreWhiteSpace, false, false);
        }

        static string Kind(XmlDocument result, string name)
        {
            // Only direct children of DiffResults match, so a file inside a folder's DiffPath is
            // not found here; the first test's last assertion looks that one up with //.
            XmlNode file = result.SelectSingleNode("/DiffResults/*[@FileName='" + name + "']");
            if (file != null)
                return file.Name;
            XmlNode dir = result.SelectSingleNode("/DiffResults/DiffPath[@DirName='" + name + "']");
            // Null when neither query matches, which is how the tests see an entry that was left
            // out.
            return dir == null ? null : dir.Attributes["DirDiff"].Value;
        }

        [Fact]
        public void GoDiffs_ReportsEachFileAndFolder()
        {
            string[] f = Folders();
            XmlDocument result = NewDiffer(f[0], f[1], false).GoDiffs();

            Assert.Equal("FileSame", Kind(result, "same.txt"));
            Assert.Equal("FileDiff", Kind(result, "changed.txt"));
            // Although the checksums of swapped.txt match, the file is still reported as changed.
            Assert.Equal("FileDiff", Kind(result, "swapped.txt"));
            Assert.Equal("FileMissing", Kind(result, "missing.txt"));
            Assert.Equal("FileAdded", Kind(result, "added.txt"));
            Assert.Equal("DirSame", Kind(result, "sameDir"));
            Assert.Equal("DirDiff", Kind(result, "changedDir"));
            Assert.Equal("DirMissing", Kind(result, "missingDir"));
            Assert.Equal("DirAdded", Kind(result, "addedDir"));
            Assert.Null(Kind(result, "skip.exe"));
            Assert.Null(Kind(result, "added.exe"));
            Assert.Null(Kind(result, "bin"));
            Assert.Equal("FileDiff", result.SelectSingleNode("//DiffPath[@DirName='changedDir']/*[@FileName='a.txt']").Name);
        }

        [Fact]
        public void WhitespaceSwitch_MakesAWhitespaceChangeTheSame()
        {
            TestConfig.Ensure();
            string root = Files.Folder();
            Files.Write(Path.Combine(root, "one"), "a.txt", "x = 1;");
            // The second file adds spaces around = and a trailing space, giving FileDiff when
            // whitespace counts and FileSame when it is ignored.
            Files.Write(Path.Combine(root, "two"), "a.txt", "x  =  1; ");

            Assert.Equal("FileDiff", Kind(NewDiffer(Path.Combine(root, "one"), Path.Combine(root, "two"), false).GoDiffs(), "a.txt"));
            Assert.Equal("FileSame", Kind(NewDiffer(Path.Combine(root, "one"), Path.Combine(root, "two"), true).GoDiffs(), "a.txt"));
        }

        [Fact]
        public void BeginDiffs_StopsWhenProgressClickCancels()
        {
            string[] f = Folders();
            Differ differ = NewDiffer(f[0], f[1], false);
            int clicks = 0;
            bool finished = false;
            // Cancelling on the first progress click must stop the run: the test expects exactly
            // one click, Finished still raised, and one child under the results root.
            differ.ProgressClick += (sender, e) => { clicks++; ((ProgressIndicatorEventArgs)e).Cancel = true; };
            differ.Finished += (sender, e) => finished = true;

            differ.BeginDiffs();

            // These checks come straight after BeginDiffs, so it has run to its end, Finished
            // included, by the time it returns.
            Assert.True(finished);
            Assert.True(differ.Cancelled);
            Assert.Equal(1, clicks);
            Assert.Single(differ.Results.DocumentElement.ChildNodes);
        }

        [Fact]
        public void GoDiffs_ReportsAMissingFolder()
        {
            string[] f = Folders();
            Differ differ = NewDiffer(f[0], f[1] + "-gone", false);

            // A second folder that does not exist makes GoDiffs return null and leaves a single
            // error that joins "No such directory -" to the path with no space.
            Assert.Null(differ.GoDiffs());
            Assert.Equal("No such directory -" + f[1] + "-gone", differ.Errors.Cast<string>().Single());
        }
    }
}
