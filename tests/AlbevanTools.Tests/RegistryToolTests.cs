/*
 * Runs LizardTFx64Registry.exe from beside the test assembly under mono and checks its exit codes
 * against keys the tests create or remove under HKLM. It exits 0 when it acts or finds the key, 1
 * when there is nothing, and 255 for an unknown action.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace AlbevanTools.Tests
{
    public class RegistryToolTests
    {
        const string OverlayRoot = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers\";
        const string Tortoise = @"Software\TortoiseOverlays";

        static int Run(params string[] args)
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(RegistryToolTests).Assembly.Location), "LizardTFx64Registry.exe");
            // The exe path is quoted so that a folder with spaces stays one argument.
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args)) { UseShellExecute = false };
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void RemoveOldOverlays_DeletesListedKeys_ThenFindsNone()
        {
            Registry.LocalMachine.CreateSubKey(OverlayRoot + "_LizardAddOverlay").Close();
            Registry.LocalMachine.CreateSubKey(OverlayRoot + "_UnknownStatusOverLay").Close();

            Assert.Equal(0, Run("removeoldoverlays"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(OverlayRoot + "_LizardAddOverlay"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(OverlayRoot + "_UnknownStatusOverLay"));

            // A second run, with the action name in other case, finds no keys left and exits 1,
            // not 255, so action names match without regard to case.
            Assert.Equal(1, Run("RemoveOldOverlays"));
        }

        [Fact]
        public void TestForTortoiseOverlays_FollowsTheKey()
        {
            Registry.LocalMachine.CreateSubKey(Tortoise).Close();
            try
            {
                Assert.Equal(0, Run("TestForTortoiseOverlays"));
            }
            finally
            {
                // This is in finally so the key is gone even when the first check fails, and the
                // run after it must then exit 1.
                Registry.LocalMachine.DeleteSubKeyTree(Tortoise);
            }
            Assert.Equal(1, Run("TestForTortoiseOverlays"));
        }

        [Fact]
        public void UnknownAction_Exits255()
        {
            Assert.Equal(255, Run("NoSuchAction"));
        }
    }
}
