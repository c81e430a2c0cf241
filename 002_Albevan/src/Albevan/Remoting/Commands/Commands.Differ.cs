/*
 * Compares two folder trees held in two repositories and records the outcome in an XML document.
 * GoDiffs checks that both roots exist, creates a DiffResults root and hands it to RecurseDiff.
 * RecurseDiff walks the first tree folder by folder. It compares each included file with the file
 * at the same relative path in the second tree, using a checksum, the full text and an external
 * diff.exe. It then records files and folders found only in the second tree. Every result element
 * gets a NodeIndex from one counter passed by ref through all calls. A cancel flag set by a
 * progress handler stops the walk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

using Albevan.Remoting.RemoteEvents;
using TreeNode=System.Windows.Forms.TreeNode;
using Albevan.Remoting.TeamFoundation;
using Albevan.Remoting.TFAccess;
using Albevan.MonitorLizard.TFAccess;
using System.Xml;

namespace Albevan.Remoting.Commands
{
    /// <summary>
    /// Holds one comparison run, whose state is read back through Results, Errors and Cancelled
    /// after GoDiffs returns.
    /// </summary>
    public class Differ
    {
        private IDifRepository repo1;
        private IDifRepository repo2;
        private string path1;
        private string path2;
        private XmlDocument result;
        private ArrayList errors;
        /// <summary>
        /// Options passed unchanged to every diff.exe call, each with a leading space.
        /// </summary>
        private string switches;
        private string tempPath;

        /// <summary>
        /// Fills headerSum and checkSum for a file on disk; only checkSum is compared below.
        /// </summary>
        [DllImport("imagehlp.dll")]
        public static extern int MapFileAndCheckSumA(string fileName, ref int headerSum, ref int checkSum);
        
        /// <summary>
        /// Raised on the eleventh file processed and then on every eleventh after that; the counter
        /// is a field, so the count carries across folders and runs.
        /// </summary>
        public event EventHandler DiffAnotherTen;
        /// <summary>
        /// Raised once per file with a ProgressIndicatorEventArgs; a handler that sets Cancel stops
        /// the walk after that file.
        /// </summary>
        public event EventHandler ProgressClick;
        public event EventHandler Finished;
        /// <summary>
        /// Reset by BeginDiffs and set from the ref cancel flag at the end of GoDiffs.
        /// </summary>
        public bool Cancelled;
        private int _counter = 0;

        public Differ(IDifRepository repo1, IDifRepository repo2, string path1, string path2, bool ignoreTabExpansion, bool ignoreSpaceChanges, bool ignoreWhiteSpace, bool ignoreBlankLines, bool ignoreCase)
        {
            this.repo1 = repo1;
            this.repo2 = repo2;
            this.path1 = path1;
            this.path2 = path2;

			// For example, ignoreSpaceChanges and ignoreCase alone give " -b -i".
			this.switches = (ignoreTabExpansion ? " -E" : "") + (ignoreSpaceChanges ? " -b" : "") + (ignoreWhiteSpace ? " -w" : "") + (ignoreBlankLines ? " -B" : "") + (ignoreCase ? " -i" : "");
            // Both sides' copies are written here, and the folder is chosen from path1's
            // connection settings.
            this.tempPath = ServerConnections.GetConnectionForPath(path1).Settings.TempPath;
        }
        
        /// <summary>
        /// Finished is raised even when GoDiffs stopped early on a missing root and left Results
        /// null.
        /// </summary>
        public void BeginDiffs()
        {
            Cancelled = false;
            GoDiffs();
            if (Finished != null)
                Finished(this, new EventArgs());
        }

        /// <summary>
        /// Errors is replaced on every call, so it only holds messages from the latest run.
        /// </summary>
        public XmlDocument GoDiffs()
        {
            errors = new ArrayList();
            
            if (!repo1.FolderExists(path1))
            {
                errors.Add("No such directory -" + path1);
                result = null;
                return result;
            }

            if (!repo2.FolderExists(path2))
            {
                errors.Add("No such directory -" + path2);
                result = null;
                return result;
            }
            
            // initialise the XML result reporting document
            result = new XmlDocument();
            // RecurseDiff appends every result under this root element, reached through
            // FirstChild.
            result.LoadXml("<DiffResults />");
            
            // Numbering starts at 1 and follows the order in which elements are written.
            int nodeIndex = 1;
			bool cancel = false;
			// cancel is shared by ref so that a nested call can stop every level above it.
			RecurseDiff(path1, result.FirstChild, ref nodeIndex, ref cancel);
			Cancelled = cancel;

            return result;
        }

        /// <summary>
        /// Returns true when this folder has a FileMissing, FileDiff, FileConflict, FileAdded,
        /// DirMissing or DirAdded result; FileError and a differing subfolder whose second-side
        /// folder exists leave it unchanged.
        /// </summary>
        private bool RecurseDiff(string path, XmlNode ResultsNode, ref int nodeIndex, ref bool cancel)
        {
            bool ret = false;

            // get the folder structure
            List<string> checkStack = new List<string>();

            // The connection's settings decide which file and folder paths in this folder take
            // part.
            TFServerConnection conn = ServerConnections.GetConnectionForPath(path);
            IEnumerator<string> i1 = repo1.GetFolderItems(path, DifItemType.File).GetEnumerator();
            while (i1.MoveNext())
            {
                string file1 = i1.Current;
                // Excluded names still go into checkStack so the second-side pass below does not
                // report them as added.
                if (!conn.Settings.IsFilePathIncluded(file1))
                {
                    checkStack.Add(Path.GetFileName(file1));
                    continue;
                }

                // The relative part is taken against the root path1, not the current folder. For
                // example, path1 "C:\a" and file1 "C:\a\sub\x.cs" give "\sub\x.cs", which is then
                // appended to path2.
                string shortname = file1.Substring(path1.Length);
                string file2 = path2 + shortname;
                string diffresult;

                if (repo2.FileExists(file2))
                {
                    int headerSum1 = 0, checkSum1 = 0, headerSum2 = 0, checkSum2 = 0;

                    try
                    {
                        using (Stream stream1 = repo1.GetFileItemStream(file1))
                        using (Stream stream2 = repo2.GetFileItemStream(file2))
                        {
                            // A second file that exists but yields no stream is reported as
                            // missing.
                            if (stream2 == null)
                            {
                                diffresult = "FileMissing";
                                ret = true;
                            }
                            else
                            using (StreamReader reader1 = new StreamReader(stream1))
                            using (StreamReader reader2 = new StreamReader(stream2))
                            {
                                // write the content to a temp file
                                string filename1 = string.Format("{0}/{1}.1", tempPath, Path.GetFileName(file1));
                                string filename2 = string.Format("{0}/{1}.2", tempPath, Path.GetFileName(file2));
                                // Both files are read whole into memory before anything is
                                // compared.
                                string text1 = reader1.ReadToEnd(), text2 = reader2.ReadToEnd();
                                File.WriteAllText(filename1, text1);
                                File.WriteAllText(filename2, text2);

                                MapFileAndCheckSumA(filename1, ref headerSum1, ref checkSum1);
                                MapFileAndCheckSumA(filename2, ref headerSum2, ref checkSum2);

                                // Both paths are quoted so that names containing spaces reach
                                // diff.exe as single arguments.
                                string cmdline = "\"" + filename1 + "\" \"" + filename2 + "\" " + switches;

                                // Words in another order give the same checksum, so equal sums are
                                // confirmed on the text before the files count as the same.
                                if (checkSum1 != checkSum2 || text1 != text2)
                                {
                                    // Only runs when the checksums or the texts differ; identical
                                    // text with equal sums is FileSame without starting a process.
                                    Process process = new Process();
                                    
                                    // run the actual diff
                                    ProcessStartInfo psi = new ProcessStartInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\gnu\\diff.exe", cmdline);
                                    // Output is redirected so its length can be measured; both
                                    // streams are read before WaitForExit.
                                    psi.RedirectStandardOutput = true;
                                    psi.RedirectStandardError = true;
                                    psi.UseShellExecute = false;
                                    process.StartInfo = psi;
                                    process.StartInfo.CreateNoWindow = true;
                                    
                                    try
                                    {
                                        process.Start();
                                        // Any output at all counts as a difference. For identical
                                        // input diff prints nothing, so the length is 0, and with
                                        // exit code 0 the result is FileSame.
                                        int fileDiff = process.StandardOutput.ReadToEnd().Length;
                                        process.StandardError.ReadToEnd();
                                        process.WaitForExit();
                                        // diff exits with 2 when it fails; the files then count as
                                        // different, as when it can't be started.
                                        diffresult = (fileDiff > 0 || process.ExitCode > 1) ? "FileDiff" : "FileSame";
                                        if (diffresult == "FileDiff")
                                            ret = true;
                                    }
                                    catch
                                    {
                                        // A failure to start or read the process is reported as a
                                        // difference rather than an error.
                                        diffresult = "FileDiff";
                                        ret = true;
                                    }
                                    finally
                                    {
                                        process.Close();
                                    }
                                }
                                else
                                    diffresult = "FileSame";

                                // A failure to delete a temp copy is ignored so that it does not
                                // turn the result into FileError.
                                try
                                {
                                    File.Delete(filename1);
                                    File.Delete(filename2);
                                }
                                catch {}
                            }
                        }
                    }
                    catch
                    {
                        // Any exception while opening streams or writing the temp copies gives
                        // FileError, which does not set ret.
                        diffresult = "FileError";
                    }
                }
                else
                {
                    diffresult = "FileMissing";
                    ret = true;
                }                    

                // check for tfs file conflict
                if (diffresult == "FileDiff" && repo2.LastItemHasPotentialConflict)
                    diffresult = "FileConflict";

                // The returned index is the next free number, and it must be carried forward to
                // keep indexes unique.
                nodeIndex = AddFileNode(ResultsNode, nodeIndex, shortname, diffresult);

                // On cancel this returns at once, skipping the remaining files, the added-file
                // pass and all subfolders.
                if (ProgressClick != null)
                {
                    ProgressIndicatorEventArgs pie = new ProgressIndicatorEventArgs(shortname);
                    ProgressClick(this, pie);
                    cancel = pie.Cancel;
                    if (cancel)
                        return ret;
                }
                
                if (_counter++ == 10)
                {
                    _counter = 0;
                    if (DiffAnotherTen != null)
                    {
                        DiffAnotherTen(this, new EventArgs());
                    }
                }

                // Records first-side names so the second-side pass can skip files already handled.
                checkStack.Add(Path.GetFileName(file1));
            }

            // in case there are files in the second folder not present in the first
            // folder, check them here...
            string shortname2 = path.Substring(path1.Length);
            // This is the folder in the second tree that mirrors the current one, reached by the
            // same relative path.
            string folder2b = path2 + shortname2;

            if (repo2.FolderExists(folder2b))
            {
                IEnumerator<string> i2 = repo2.GetFolderItems(folder2b, DifItemType.File).GetEnumerator();
                while (i2.MoveNext())
                {
                    string file2 = i2.Current;
                    // Matching is by file name only, within the mirrored folder.
                    if (checkStack.Contains(Path.GetFileName(file2)) || !conn.Settings.IsFilePathIncluded(file2))
                        continue;

                    string diffresult = "FileAdded";
                    ret = true;
                    // Added files are made relative to path2, because they have no counterpart
                    // under path1.
                    string shortname = file2.Substring(path2.Length);

                    nodeIndex = AddFileNode(ResultsNode, nodeIndex, shortname, diffresult);
                }
            }

            // Holds the subfolder names of the first tree, used as checkStack is for files.
            List<string> checkStack2 = new List<string>();

            // now check dirs recursively, however create a new node per dir & put the dir diff info node
            // and diff info in attributes
            i1 = repo1.GetFolderItems(path, DifItemType.Folder).GetEnumerator();
            while (i1.MoveNext())
            {
                string folder1 = i1.Current;
                string parentFolder = Path.GetDirectoryName(folder1);
				if (!conn.Settings.IsFolderPathIncluded(folder1))
				{
					checkStack2.Add(Path.GetFileName(folder1));
					continue;
				}
                
                // Same root-relative mapping as for files, e.g. "C:\a\sub" becomes path2 + "\sub".
                string shortname = folder1.Substring(path1.Length);
                string folder2 = path2 + shortname;
                string diffresult;

                if (repo2.FolderExists(folder2))
                {
                    diffresult = "DirDiff";
                }
                else
                {
                    diffresult = "DirMissing";
                    ret = true;
                }

                // add a diff path node item
                XmlNode nextnode = ResultsNode.AppendChild(ResultsNode.OwnerDocument.CreateElement("DiffPath"));

				// recurse
				bool diff = RecurseDiff(folder1, nextnode, ref nodeIndex, ref cancel);
				// DirDiff becomes DirSame only when the recursion reported no difference.
				// Otherwise, including for DirMissing, a potential conflict on repo2's last item
				// turns the result into DirConflict.
				if (diffresult == "DirDiff" && !diff)
                    diffresult = "DirSame";
				else if (repo2.LastItemHasPotentialConflict)
					diffresult = "DirConflict";


                // The DiffPath element was appended before recursing, so the child results sit
                // inside it and the attributes are added afterwards.
                nodeIndex = AddDirectoryNode(ResultsNode, nextnode, nodeIndex, folder1, parentFolder, diffresult);

                // The folder's node is written before the cancel check, so a cancelled run still
                // shows the folder it stopped in.
                if (cancel)
                    return ret;

                checkStack2.Add(Path.GetFileName(folder1));
            }

            if (repo2.FolderExists(folder2b))
            {
                // folders present in folder2 but not folder1
                IEnumerator<string> i2 = repo2.GetFolderItems(folder2b, DifItemType.Folder).GetEnumerator();
                while (i2.MoveNext())
                {
                    string folder = i2.Current;
                    // Folders skipped by the settings in the first pass are also in checkStack2,
                    // so they are never reported as added.
                    if (!checkStack2.Contains(Path.GetFileName(folder)) && conn.Settings.IsFolderPathIncluded(folder))
                    {
                        string diffresult = "DirAdded";
                        ret = true;

                        // add a diff path node item
                        XmlNode nextnode = ResultsNode.AppendChild(ResultsNode.OwnerDocument.CreateElement("DiffPath"));
                        // A DirAdded element gets attributes but no children, because the
                        // second-side folder is not walked.
                        nodeIndex = AddDirectoryNode(ResultsNode, nextnode, nodeIndex, folder, Path.GetDirectoryName(folder), diffresult);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Sets DirName, DirFullName, NodeIndex and DirDiff on an element that the caller has
        /// already appended, and returns the next free index.
        /// </summary>
        private int AddDirectoryNode(XmlNode ResultsNode, XmlNode nextnode, int nodeIndex, string fn, string folder, string nodename)
        {
            XmlAttribute item = ResultsNode.OwnerDocument.CreateAttribute("DirName");
            item.Value = Path.GetFileName(fn);
            nextnode.Attributes.Append(item);
            
            item = ResultsNode.OwnerDocument.CreateAttribute("DirFullName");
            item.Value = fn;
            nextnode.Attributes.Append(item);
            
            item = ResultsNode.OwnerDocument.CreateAttribute("NodeIndex");
            item.Value = nodeIndex++.ToString();
            nextnode.Attributes.Append(item);
            
            item = ResultsNode.OwnerDocument.CreateAttribute("DirDiff");
            item.Value = nodename;
            nextnode.Attributes.Append(item);
            
            return nodeIndex;
        }

        /// <summary>
        /// The element name is the result itself, e.g. FileDiff with FileName "x.cs", FileFullName
        /// "\sub\x.cs" and NodeIndex "5".
        /// </summary>
        private static int AddFileNode(XmlNode ResultsNode, int NodeIndex, string fpn, string nodename)
        {
            string fn = Path.GetFileName(fpn);
            
            XmlNode newnode = ResultsNode.OwnerDocument.CreateElement(nodename);

            XmlAttribute item = ResultsNode.OwnerDocument.CreateAttribute("FileName");
            item.Value = fn;
            newnode.Attributes.Append(item);
            
            item = ResultsNode.OwnerDocument.CreateAttribute("FileFullName");
            item.Value = fpn;
            newnode.Attributes.Append(item);

            item = ResultsNode.OwnerDocument.CreateAttribute("NodeIndex");
            item.Value = NodeIndex++.ToString();
            newnode.Attributes.Append(item);

            ResultsNode.AppendChild(newnode);

            return NodeIndex;
        }

        /// <summary>
        /// Null before the first run and after a run that found a root folder missing.
        /// </summary>
        public XmlDocument Results
        {
            get
            {
                return result;
            }
        }

        /// <summary>
        /// Null until GoDiffs has run once.
        /// </summary>
        public ArrayList Errors
        {
            get
            {
                return errors;
            }
        }
    }
}
