using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Security;
using Lizard.Remoting.Settings;

namespace Albevan.Remoting.Settings
{
    [Serializable]
    public class TFSettings : ISettings
    {
        #region Variables...

        #region Private...

        string user;
        string password;
        string domain;
        string server;
        string editTool;
        string tempPath;
        string metaPath = @"c:\LizardMetaData";
        string defaultWorkingPath;
        string x64InstallPath;

        string albevanMetaFolderName;
        string includedDrives;
        List<string> includedDrivesList;
        string excludedfolders;
        List<string> excludedfoldersList;
        string excludedfiles;
        List<string> excludedfilesList;
        List<TFSecondarySettings> alternativeServerSettings = new List<TFSecondarySettings>();
        bool autoCheckoutChangedFiles;

        #endregion

        #endregion

        #region Construction/destruction...

        #region .Ctor...

        /// <summary>
        /// The defaults go through the setters, so the lists the Is*Included checks read exist
        /// from the start.
        /// </summary>
        public TFSettings()
        {
            // These are the default settings
            tempPath = System.Environment.GetEnvironmentVariable("Temp");
            albevanMetaFolderName = "_albevan";
            this.IncludedDrives = "C";
            this.Excludedfolders = "bin obj Debug Release x86 x64";
            this.Excludedfiles = "exe dll ncb pdb suo";
            // Notepad++ is preferred, in the 32-bit and then the 64-bit location, with system
            // Notepad as the fallback. editTool stays null if none of these exist.
            if (File.Exists(@"C:\Program Files (x86)\Notepad++\Notepad++.exe"))
                this.editTool = @"C:\Program Files (x86)\Notepad++\Notepad++.exe";
            else if (File.Exists(@"C:\Program Files\Notepad++\Notepad++.exe"))
                this.editTool = @"C:\Program Files\Notepad++\Notepad++.exe";
            else if (File.Exists(Path.Combine(Environment.SystemDirectory, "Notepad.exe")))
                this.editTool = Path.Combine(Environment.SystemDirectory, "Notepad.exe");
        }

        #endregion

        #endregion

        #region Methods...

        public string User
        {
            get { return user; }
            set { user = value; }
        }

        public string GetTFSUserName()
        {
            if (!string.IsNullOrEmpty(user))
                return user;
            else
                return System.Environment.UserDomainName + "\\" + System.Environment.UserName;
        }

        /// <summary>
        /// Not saved as it is: the settings file holds EncryptedPassword instead. A Password
        /// element in an older file is still read.
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public bool ShouldSerializePassword()
        {
            return false;
        }

        /// <summary>
        /// The password as the settings file holds it: encrypted for the current user with
        /// ProtectedData, in base 64.
        /// </summary>
        public string EncryptedPassword
        {
            get { return password == null ? null : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser)); }
            set { password = value == null ? null : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser)); }
        }

        public string Domain
        {
            get { return domain; }
            set { domain = value; }
        }

        public string Server
        {
            get { return server; }
            set { server = value; }
        }

        public virtual string EditTool
        {
            get { return editTool; }
            set { editTool = value; }
        }

        public virtual string TempPath
        {
            get { return tempPath; }
            set { tempPath = value; }
        }

        public virtual string MetaPath
        {
            get { return metaPath; }
            set { metaPath = value; }

        }

        public virtual string DefaultWorkingPath
        {
            get { return defaultWorkingPath; }
            set { defaultWorkingPath = value; }
        }

        public virtual string X64InstallPath
        {
            get { return x64InstallPath; }
            set { x64InstallPath = value; }
        }

        public virtual string AlbevanMetaFolderName
        {
            get { return albevanMetaFolderName; }
            // Keeps the meta folder name, upper-cased like the other entries, in the exclusion
            // list. The old name is removed and the new one added, but only once the list exists.
            set 
            {
                if (excludedfoldersList != null && excludedfoldersList.Contains(albevanMetaFolderName.ToUpper()))
                    excludedfoldersList.Remove(albevanMetaFolderName.ToUpper());

                albevanMetaFolderName = value;

                if (excludedfoldersList != null && !excludedfoldersList.Contains(albevanMetaFolderName.ToUpper()))
                    excludedfoldersList.Add(albevanMetaFolderName.ToUpper());
            }
        }

        public virtual string IncludedDrives
        {
            get { return includedDrives; }
            set 
            {
                includedDrives = value;
                // Drive letters are split on single spaces, so repeated spaces add empty entries.
                // "$" is always added so that server paths pass the drive check.
                this.includedDrivesList = new List<string>(includedDrives.ToUpper().Split(' '));
                if (!includedDrivesList.Contains("$"))
                    includedDrivesList.Add("$"); // Always include TFS repositories
            }
        }

        public virtual string Excludedfolders
        {
            get { return excludedfolders; }
            set 
            {
                excludedfolders = value;
                this.excludedfoldersList = new List<string>(excludedfolders.ToUpper().Split(' '));
                // Adds the meta folder name; lookups compare upper-case names.
                excludedfoldersList.Add(albevanMetaFolderName.ToUpper());
            }
        }

        public virtual string Excludedfiles
        {
            get { return excludedfiles; }
            set 
            {
                excludedfiles = value;
                // Entries have no leading dot, while Path.GetExtension returns one, as in ".EXE";
                // the checks drop that dot before they look an extension up.
                this.excludedfilesList = new List<string>(excludedfiles.ToUpper().Split(' ')); 
            }
        }

        public virtual bool IsFilePathIncluded(string path)
        {
            // Make sure that an item path is included according to the specifications
            if (!includedDrivesList.Contains(path.Substring(0, 1).ToUpper()))
                return false;
            if (excludedfilesList.Contains(Path.GetExtension(path).Trim().TrimStart('.').ToUpper()))
                return false;
            return true;
        }

        public virtual bool IsFolderPathIncluded(string path)
        {
            // Make sure that an item path is included according to the specifications
            if (!includedDrivesList.Contains(path.Substring(0, 1).ToUpper()))
                return false;
            if (excludedfoldersList.Contains(Path.GetFileName(path).ToUpper().Trim()))
                return false;
            return true;
        }

        public virtual bool IsFullFilePathIncluded(string path)
        {
            // Make sure that an item path is included according to the specifications
            if (!includedDrivesList.Contains(path.Substring(0, 1).ToUpper()))
                return false;
            
            string directoryName = Path.GetDirectoryName(path).Trim();
            if (excludedfoldersList.Contains(Path.GetFileName(directoryName).ToUpper()))
                return false;

            if (excludedfilesList.Contains(Path.GetExtension(path).ToUpper().Trim().TrimStart('.')))
                return false;

            // Checks every folder level, so an excluded name anywhere in the path excludes the
            // file. The split is only on backslashes, so server paths using "/" are checked just
            // by their parent folder above.
            foreach (string folder in directoryName.Split(new char[] { '\\' })) // This is for Excluedes like between the folders like x64/temp/shomehing
                if (excludedfoldersList.Contains(folder.ToUpper()))
                    return false;
            
            return true;
        }

        public bool AutoCheckoutChangedFiles
        {
            get { return autoCheckoutChangedFiles; }
            set { autoCheckoutChangedFiles = value; }
        }

        public virtual List<TFSecondarySettings> AlternativeServerSettings
        {
            get { return alternativeServerSettings; }
            set { alternativeServerSettings = value; }
        }

        #endregion
    }

  
}
