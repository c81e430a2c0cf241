/*
 * Holds one file's version-control state as a plain serializable record: status and overlay kind,
 * local and server version numbers, lock and change details, checksums, length and file
 * timestamps. Each property reads and writes a private field with no checks, so callers can set
 * any combination of values. The class only carries data between the code that fills it and the
 * code that reads it.
 */
using System;

namespace Albevan.Remoting
{
    /// <summary>
    /// The whole object is marked for binary serialization, so every field is written, including
    /// the ones declared below the properties. Any field type added here must itself be
    /// serializable, or serializing an instance fails.
    /// </summary>
    [Serializable]
    public class LizardFileInfo
    {
        LizardFileStatus status;

        public LizardOverLayStatus OverlayType
        {
            get { return this.overlayType; }
            set { this.overlayType = value; }
        }

        public LizardFileStatus Status
        {
            get { return this.status; }
            set { this.status = value; }
        }

        /// <summary>
        /// Version numbers and the item id start at 0 and the strings start at null until they are
        /// set. Nothing here tells an unset value apart from a real 0.
        /// </summary>
        int localVersion;
        int serverVersion;
        string lockowner; 
        string lockStatus;
        string changeType;
        int itemId;
        string serverPath;
        bool hasOtherPendingChange;
        string otherUsers;

        #region Properties

        public int LocalVersion
        {
            get { return this.localVersion; }
            set { this.localVersion = value; }
        }

        public int ServerVersion
        {
            get { return this.serverVersion; }
            set { this.serverVersion = value; }
        }

        public string LockOwner
        {
            get { return this.lockowner; }
            set { this.lockowner = value; }
        }

        public string LockStatus
        {
            get { return this.lockStatus; }
            set { this.lockStatus = value; }
        }

        public string ChangeType
        {
            get { return this.changeType; }
            set { this.changeType = value; }
        }

        public int Itemid
        {
            get { return this.itemId; }
            set { this.itemId = value; }
        }

        public string ServerPath
        {
            get { return this.serverPath; }
            set { this.serverPath = value; }
        }

        /// <summary>
        /// These two properties are independent: setting OtherUsers does not change
        /// HasOtherPendingChange, so a caller has to keep them consistent.
        /// </summary>
        public bool HasOtherPendingChange { get { return this.hasOtherPendingChange; } set { this.hasOtherPendingChange = value; } }
        public string OtherUsers { get { return this.otherUsers; } set { this.otherUsers = value; } }

        /// <summary>
        /// CheckSum of local version
        /// </summary>
        public int LocalVersionChecksum
        {
            get { return this.localVersionChecksum; }
            set { this.localVersionChecksum = value; }
        }

        /// <summary>
        /// Length of local version in bytes
        /// </summary>
        public long LocalVersionLength
        {
            get { return this.localVersionLength; }
            set { this.localVersionLength = value; }
        }

        /// <summary>
        /// CheckSum of checked out version the local version is based on
        /// </summary>
        public int WorkspaceVersionChecksum
        {
            get { return this.workspaceVersionChecksum; }
            set { this.workspaceVersionChecksum = value; }
        }

        /// <summary>
        /// date of the checkout
        /// </summary>
        public DateTime WorkspaceVersionChecksumDate
        {
            get { return this.workspaceVersionChecksumDate; }
            set { this.workspaceVersionChecksumDate = value; }
        }
        public DateTime FileCreatedDate
        {
            get { return this.fileCreatedDate; }
            set { this.fileCreatedDate = value; }
        }

        public DateTime FileWrittenDate
        {
            get { return this.fileWrittenDate; }
            set { this.fileWrittenDate = value; }
        }

        /// <summary>
        /// Is readonly?
        /// </summary>
        public bool ReadOnly
        {
            get { return this.readOnly; }
            set { this.readOnly = value; }
        }

        #endregion Properties

        /// <summary>
        /// A newly constructed instance starts with a zero checksum and length, is not read-only,
        /// and has the same fixed date in all three date fields. Code that checks whether a date
        /// was set must compare against that value, not default(DateTime).
        /// </summary>
        int localVersionChecksum=0;
        long localVersionLength=0;
        int workspaceVersionChecksum=0;
        DateTime workspaceVersionChecksumDate=new DateTime(1900,1,1);
        DateTime fileCreatedDate=new DateTime(1900,1,1);
        DateTime fileWrittenDate=new DateTime(1900,1,1);
        bool readOnly=false;
        LizardOverLayStatus overlayType;
    }
}
