/*
 * Talks to the remoting TcpServer over loopback as the shell extension does: a UTF-8 request ended
 * by NUL, answered with a NUL-ended path of a file that holds the reply. A single server starts on
 * first use, under a lock, and Ask retries refused connections while it comes up. The tests cover
 * menus, calling the edit tool, status columns and icon status, the meta folder check, and unusual
 * requests.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Albevan.Remoting.Server;
using Albevan.Remoting.TeamFoundation;
using Xunit;

namespace AlbevanTools.Tests
{
    public class ServerTests
    {
        /// <summary>
        /// Set once a server is running and read or written only under the lock, so a single server
        /// answers every test.
        /// </summary>
        static bool started;

        /// <summary>
        /// Sends one request as the shell extension does and reads the answer from the temp file
        /// the server names; null when the server names none.
        /// </summary>
        static string Ask(string request)
        {
            lock (typeof(ServerTests))
            {
                TestConfig.Ensure();
                if (!started)
                {
                    new TcpServer().Start();
                    started = true;
                }
            }
            // Up to 51 tries, 100 ms apart (about 5 s), before the SocketException reaches the
            // test.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", 5005))
                    {
                        // A stalled read throws after 5 s, outside the catch below, so the test
                        // fails instead of hanging.
                        client.ReceiveTimeout = 5000;
                        NetworkStream stream = client.GetStream();
                        byte[] bytes = Encoding.UTF8.GetBytes(request + "\0");
                        stream.Write(bytes, 0, bytes.Length);
                        MemoryStream path = new MemoryStream();
                        int b;
                        // Stops at the NUL (0) or at the end of the stream (-1), so a connection
                        // closed without a byte gives an empty path and Ask returns null.
                        while ((b = stream.ReadByte()) > 0)
                            path.WriteByte((byte)b);
                        return path.Length == 0 ? null : File.ReadAllText(Encoding.UTF8.GetString(path.ToArray()));
                    }
                }
                catch (SocketException)
                {
                    if (attempt == 50)
                        throw;
                    Thread.Sleep(100);
                }
            }
        }

        static string InWorkspace(string name, bool readOnly)
        {
            TestConfig.Ensure();
            // Each file holds "ab\n", three bytes.
            string path = Files.Write(Path.Combine(TestConfig.Workspace, "status"), name, "ab");
            if (readOnly)
                File.SetAttributes(path, FileAttributes.ReadOnly);
            return path;
        }

        [Fact]
        public void GetMenus_EnablesEditForOneExistingFile()
        {
            string file = InWorkspace("menu.txt", false);

            // One existing file gives Edit; two files, or a file that does not exist, give _Edit.
            Assert.Equal("Edit", Ask("GETMENUS|" + file));
            Assert.Equal("_Edit", Ask("GETMENUS|" + file + "|" + file));
            Assert.Equal("_Edit", Ask("GETMENUS|" + file + ".gone"));
        }

        [Fact]
        public void CallMenu_OpensTheFileWithTheEditTool()
        {
            string file = InWorkspace("edit me.txt", false);

            Assert.Equal(string.Empty, Ask("CALLMENU|0|" + file));
            // The edit tool starts without being waited for, so the log is polled for up to about
            // 5 s and then given 100 ms more for its text.
            for (int i = 0; i < 50 && !File.Exists(TestConfig.EditLog); i++)
                Thread.Sleep(100);
            Thread.Sleep(100);
            Assert.Contains(file, File.ReadAllText(TestConfig.EditLog));
        }

        [Fact]
        public void FileStatus_InsideAndOutsideAWorkspace()
        {
            string writable = InWorkspace("writable.txt", false);
            string readOnly = InWorkspace("readonly.txt", true);
            string outside = Files.Write(Files.Folder(), "outside.txt", "ab");

            Assert.Equal("CheckedInWritable", Ask("GETCOLDATA|0|" + writable));
            // The server path mirrors the folder below the workspace: status/readonly.txt becomes
            // $/Project/status/readonly.txt.
            Assert.Equal("$/Project/status/readonly.txt", Ask("GETCOLDATA|8|" + readOnly));
            Assert.Equal("True", Ask("GETCOLDATA|17|" + readOnly));

            string[] fields = Ask("GETFILEINFOS|" + outside).Split('|');
            // Outside a workspace, GETFILEINFOS still gives all 18 fields, with UnknownStatus and
            // an empty field 8.
            Assert.Equal(18, fields.Length);
            Assert.Equal("UnknownStatus", fields[0]);
            Assert.Equal(string.Empty, fields[8]);
            // "ab\n" sums as the words 0x6261 and 0x000A, plus the length 3.
            Assert.Equal((0x6261 + 0x0A + 3).ToString(), fields[11]);
            Assert.Equal("3", fields[12]);

            string folder = Path.GetDirectoryName(writable);
            // GETICONSTATUS takes a folder and a status and answers with the name of a file there
            // in that status, or empty when there is none.
            Assert.Equal("readonly.txt", Ask("GETICONSTATUS|" + folder + "|NotCheckedOut"));
            Assert.Equal("outside.txt", Ask("GETICONSTATUS|" + Path.GetDirectoryName(outside) + "|UnknownStatus"));
            Assert.Equal(string.Empty, Ask("GETICONSTATUS|" + Path.GetDirectoryName(outside) + "|CheckedInWritable"));
        }

        [Fact]
        public void GetLizardStatus_FollowsTheMetaFolder()
        {
            string folder = Files.Folder();
            Assert.Equal("FALSE", Ask("GETLIZARDSTATUS|" + folder));

            // Called with true, GetMetaFolder leaves a folder that turns the answer to TRUE; it is
            // deleted in finally even if the check fails.
            string meta = ServerConnections.GetConnectionForPath(folder).GetMetaFolder(folder, true);
            try
            {
                Assert.Equal("TRUE", Ask("GETLIZARDSTATUS|" + folder));
            }
            finally
            {
                Directory.Delete(meta);
            }
        }

        /// <summary>
        /// An unknown command answers empty and one without its parameters nothing, and the
        /// server goes on. A name that is not ASCII is read as sent, and so is a request of 256
        /// bytes, whose NUL comes in a read of its own.
        /// </summary>
        [Fact]
        public void Requests_OfEachForm_AreAnsweredAndTheServerGoesOn()
        {
            Assert.Equal(string.Empty, Ask("NOSUCHCOMMAND|x"));
            Assert.Null(Ask("GETLIZARDSTATUS"));

            string named = Files.Write(Files.Folder(), "na\u00efve \u00e9t\u00e9.txt", "ab");
            Assert.Equal("3", Ask("GETCOLDATA|12|" + named));
            string request = "GETCOLDATA|12|" + Path.GetDirectoryName(named) + "/";
            // The padding counts characters as bytes, which holds while the path is ASCII: a
            // request of 90 characters gets 166 p's. The padding is also the name of a file
            // written next to the first one.
            string padded = new string('p', 256 - request.Length);
            Files.Write(Path.GetDirectoryName(named), padded, "ab");
            Assert.Equal("3", Ask(request + padded));
        }
    }
}
