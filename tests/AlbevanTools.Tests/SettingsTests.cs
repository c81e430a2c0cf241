/*
 * Tests for saving and loading TFSettings with a secondary server, the include rules of fresh
 * settings, how a path picks a primary or secondary connection, GetMetaFolder, and
 * PersistableHashtable. Tests that touch configuration call TestConfig.Ensure first, so files are
 * written to and read from the folder it sets up.
 */
using System.IO;
using Albevan.Remoting.Settings;
using Albevan.Remoting.TeamFoundation;
using Lizard.Remoting.Settings;
using Xunit;

namespace AlbevanTools.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SaveAndLoad_KeepsTheSecondaryServer()
        {
            TestConfig.Ensure();
            TFSettings settings = new TFSettings();
            settings.Server = "http://primary:8080/tfs";
            settings.TempPath = "/var/tmp";
            settings.Password = "pass word";
            TFSecondarySettings secondary = new TFSecondarySettings(settings);
            secondary.Server = "http://secondary:8080/tfs";
            // Two paths separated by a semicolon and a space; the asserts below expect $/B/src to
            // match through the second entry and $/C to match neither.
            secondary.ServerPaths = "$/A; $/B";
            settings.AlternativeServerSettings.Add(secondary);

            SettingsFactory.SaveSettings("roundtrip.config", settings);
            TFSettings loaded = (TFSettings)SettingsFactory.LoadSettings("roundtrip.config", typeof(TFSettings));

            // The file is looked for under Root/config/Lizard because Ensure points
            // XDG_CONFIG_HOME at Root/config; the password must not appear there as written, yet
            // must load back unchanged.
            Assert.DoesNotContain("pass word", File.ReadAllText(Path.Combine(TestConfig.Root, "config/Lizard/roundtrip.config")));
            Assert.Equal("pass word", loaded.Password);
            Assert.Equal("http://primary:8080/tfs", loaded.Server);
            Assert.Equal("/var/tmp", loaded.TempPath);
            TFSecondarySettings loadedSecondary = Assert.Single(loaded.AlternativeServerSettings);
            Assert.Equal("http://secondary:8080/tfs", loadedSecondary.Server);
            Assert.Equal("$/A; $/B", loadedSecondary.ServerPaths);
            Assert.True(loadedSecondary.AppliesToPath("$/B/src"));
            Assert.False(loadedSecondary.AppliesToPath("$/C"));
        }

        [Fact]
        public void FreshSettings_ApplyTheirInclusionRules()
        {
            TFSettings settings = new TFSettings();

            Assert.True(settings.IsFilePathIncluded("C:/src/a.cs"));
            Assert.False(settings.IsFilePathIncluded("D:/src/a.cs"));
            // An extension in mixed case is still excluded.
            Assert.False(settings.IsFilePathIncluded("C:/src/a.Exe"));
            Assert.False(settings.IsFolderPathIncluded("C:/src/Debug"));
            Assert.False(settings.IsFolderPathIncluded("C:/src/_albevan"));
            Assert.True(settings.IsFolderPathIncluded("C:/src/lib"));
            Assert.False(settings.IsFullFilePathIncluded("C:/src/obj/a.cs"));
            Assert.False(settings.IsFullFilePathIncluded("C:/src/a.pdb"));

            // Renaming the meta folder moves the exclusion: _albevan becomes an ordinary folder
            // and _meta is now left out.
            settings.AlbevanMetaFolderName = "_meta";
            Assert.True(settings.IsFolderPathIncluded("C:/src/_albevan"));
            Assert.False(settings.IsFolderPathIncluded("C:/src/_meta"));
        }

        [Fact]
        public void ServerConnections_GiveASecondaryItsOwnPaths()
        {
            TestConfig.Ensure();
            // SecondaryRoot is the ServerPaths of the one secondary in the configuration Ensure
            // writes, and Workspace is the local folder of the workspace mapped to the primary
            // server.
            TFServerConnection secondary = ServerConnections.GetConnectionForPath(Path.Combine(TestConfig.SecondaryRoot, "a.txt"));
            TFServerConnection primary = ServerConnections.GetConnectionForPath(Path.Combine(TestConfig.Workspace, "a.txt"));

            Assert.NotSame(primary, secondary);
            Assert.IsType<TFSecondarySettings>(secondary.Settings);
            Assert.Same(primary.Settings, ((TFSecondarySettings)secondary.Settings).PrimarySettings);
            // The written configuration sets TempPath only at the top level, so the secondary must
            // take it from its primary.
            Assert.Equal(primary.Settings.TempPath, secondary.Settings.TempPath);
            // A path covered by neither falls back to the primary connection.
            Assert.Same(primary, ServerConnections.GetConnectionForPath("/elsewhere"));
        }

        [Fact]
        public void GetMetaFolder_IsTheSameForOneFolderWrittenTwoWays()
        {
            TestConfig.Ensure();
            string folder = Files.Folder();
            string file = Files.Write(folder, "a.txt", "x");
            TFServerConnection connection = ServerConnections.GetConnectionForPath(folder);

            string meta = connection.GetMetaFolder(folder);
            // A trailing backslash and a file inside the folder must both resolve to the folder's
            // own meta folder.
            Assert.Equal(meta, connection.GetMetaFolder(folder + "\\"));
            Assert.Equal(meta, connection.GetMetaFolder(file));
            // A sibling whose name only starts with the folder's name must not share its meta
            // folder.
            Assert.NotEqual(meta, connection.GetMetaFolder(folder + "x"));
        }

        [Fact]
        public void PersistableHashtable_LoadsWhatWasSaved()
        {
            TestConfig.Ensure();
            PersistableHashtable saved = new PersistableHashtable();
            saved["test key"] = "test value";
            saved.Save();

            // A new instance must read back the value the first one saved.
            Assert.Equal("test value", new PersistableHashtable()["test key"]);
        }
    }
}
