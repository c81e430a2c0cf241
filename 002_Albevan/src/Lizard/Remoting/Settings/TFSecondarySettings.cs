/*
 * Settings that take most values from a primary TFSettings, and add a list of server path prefixes
 * that decide which paths they cover. The overridden string properties and the inclusion checks
 * read from the primary, and writes to those properties are discarded. A primary must be supplied
 * through the constructor or PrimarySettings before any delegated member is used, otherwise those
 * reads fail on a null reference. The prefixes are exposed to XML as a single semicolon-separated
 * string.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Albevan.Remoting.Settings;

namespace Lizard.Remoting.Settings {
    [System.Serializable]
    public class TFSecondarySettings : TFSettings {
        private TFSettings primarySettings;
        private List<string> serverPaths = new List<string>();

        public TFSecondarySettings() { }

        public TFSecondarySettings(TFSettings primarySettings) {
            this.primarySettings = primarySettings;
        }

        /// <summary>
        /// Not serialized, so after XML deserialization the primary has to be assigned again.
        /// </summary>
        [XmlIgnore]
        public TFSettings PrimarySettings {
            get { return primarySettings; }
            set { primarySettings = value; }
        }

        /// <summary>
        /// Reads always come from the primary, and assigned values are ignored.
        /// </summary>
        [XmlIgnore]
        public override string EditTool {
            // ReSharper disable ValueParameterNotUsed
            get { return primarySettings.EditTool; } set { }
            // ReSharper restore ValueParameterNotUsed
        }

        [XmlIgnore]
        public override string Excludedfiles {
            // ReSharper disable ValueParameterNotUsed
            get { return primarySettings.Excludedfiles; } set { }
            // ReSharper restore ValueParameterNotUsed
        }

        [XmlIgnore]
        public override string Excludedfolders {
            // ReSharper disable ValueParameterNotUsed
            get { return primarySettings.Excludedfolders; } set { }
            // ReSharper restore ValueParameterNotUsed
        }

        [XmlIgnore]
        public override string IncludedDrives {
            // ReSharper disable ValueParameterNotUsed
            get { return primarySettings.IncludedDrives; } set { }
            // ReSharper restore ValueParameterNotUsed
        }

        [XmlIgnore]
        public override string AlbevanMetaFolderName {
            // ReSharper disable ValueParameterNotUsed
            get { return primarySettings.AlbevanMetaFolderName; } set { }
            // ReSharper restore ValueParameterNotUsed
        }

        [XmlIgnore]
        public override string TempPath {
            // ReSharper disable ValueParameterNotUsed
            get { return primarySettings.TempPath; } set { }
            // ReSharper restore ValueParameterNotUsed
        }

        [XmlIgnore]
        public override string X64InstallPath {
            // ReSharper disable ValueParameterNotUsed
            get { return primarySettings.X64InstallPath; } set { }
            // ReSharper restore ValueParameterNotUsed
        }

        public string ServerPaths {
            // Entries are joined with "; ", so ["$/A", "$/B"] becomes "$/A; $/B".
            get { return string.Join("; ", serverPaths.ToArray()); }
            set {
                // Splits on ';' and trims each entry, so "$/A; $/B" round-trips to ["$/A", "$/B"].
                // An empty string yields one empty entry, which makes AppliesToPath match every
                // path.
                serverPaths = new List<string>(value.Split(';'));
                for (int i = 0; i < serverPaths.Count; i++)
                    serverPaths[i] = serverPaths[i].Trim();
            }
        }

        public bool AppliesToPath(string path) {
            // Case-sensitive prefix test that returns on the first prefix that matches.
            foreach (var serverPath in serverPaths)
                if (path.StartsWith(serverPath))
                    return true;
            return false;
        }

        /// <summary>
        /// Sealed and always null, so secondary settings never carry alternatives of their own.
        /// </summary>
        [XmlIgnore]
        public override sealed List<TFSecondarySettings> AlternativeServerSettings {
            // ReSharper disable ValueParameterNotUsed
            get { return null; } set { }
            // ReSharper restore ValueParameterNotUsed
        }

        /// <summary>
        /// File and folder inclusion rules are those of the primary settings.
        /// </summary>
        public override bool IsFilePathIncluded(string path) {
            return primarySettings.IsFilePathIncluded(path);
        }

        public override bool IsFolderPathIncluded(string path) {
            return primarySettings.IsFolderPathIncluded(path);
        }

        public override bool IsFullFilePathIncluded(string path) {
            return primarySettings.IsFullFilePathIncluded(path);
        }
    }
}
