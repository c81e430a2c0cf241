/*
 * Builds, once per test run, a temporary configuration folder and workspace for the settings and
 * connection code. It redirects XDG_CONFIG_HOME there, then writes a settings file with one
 * secondary server, a workspace list, and an edit tool that logs its calls.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace AlbevanTools.Tests
{
    /// <summary>
    /// The settings and workspace files the server code reads, made once for the test run under
    /// a configuration folder of its own.
    /// </summary>
    static class TestConfig
    {
        public static readonly string Root = Files.Folder();
        public static readonly string Workspace = Path.Combine(Root, "workspace");
        public static readonly string SecondaryRoot = Path.Combine(Root, "secondary");
        public static readonly string EditLog = Path.Combine(Root, "edit.log");
        static bool made;

        public static void Ensure()
        {
            // Root also serves as the lock object, so concurrent callers wait here until the first
            // one has finished.
            lock (Root)
            {
                if (made)
                    return;
                // Set before the files are written, so any later caller returns at once.
                made = true;
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
                Directory.CreateDirectory(Path.Combine(Root, "config/Lizard"));
                Directory.CreateDirectory(Path.Combine(Root, "config/TeamFoundation"));
                Directory.CreateDirectory(Path.Combine(Root, "temp"));
                Directory.CreateDirectory(Workspace);

                // The script appends its arguments to EditLog, so a test can read which calls were
                // made to the edit tool.
                string editTool = Files.Write(Root, "edit-tool.sh", "#!/bin/sh", "echo \"$@\" >> '" + EditLog + "'");
                Process.Start("chmod", "+x \"" + editTool + "\"").WaitForExit();

                // The single secondary server claims SecondaryRoot as its paths; TempPath is given
                // only here at the top level, for the secondary to inherit.
                Files.Write(Path.Combine(Root, "config/Lizard"), "Albevan.config",
                    "<?xml version=\"1.0\"?>",
                    "<TFSettings>",
                    "  <EditTool>" + editTool + "</EditTool>",
                    "  <TempPath>" + Path.Combine(Root, "temp") + "</TempPath>",
                    "  <IncludedDrives>/</IncludedDrives>",
                    "  <AlternativeServerSettings>",
                    "    <TFSecondarySettings>",
                    "      <Server>http://secondary:8080/tfs</Server>",
                    "      <ServerPaths>" + SecondaryRoot + "</ServerPaths>",
                    "    </TFSecondarySettings>",
                    "  </AlternativeServerSettings>",
                    "</TFSettings>");
                // Tab-separated lines after a header comment; the one workspace maps Workspace to
                // $/Project on the primary server.
                Files.Write(Path.Combine(Root, "config/TeamFoundation"), "workspaces.txt",
                    "# name\tserver\tlocal folder\tserver folder",
                    "main\thttp://primary:8080/tfs\t" + Workspace + "\t$/Project");
            }
        }
    }
}
