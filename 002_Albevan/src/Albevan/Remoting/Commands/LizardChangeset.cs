/*
 * Holds one version-control changeset's id, creation date, committer, comment, check-in note and
 * work item ids as public fields of a serializable struct.
 */
using System;
using System.Xml.Serialization;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Albevan.Remoting.Commands
{
    [Serializable]
    public struct LizardChangeset
    {
        public int    ChangesetId;
        public DateTime CreationDate;
        public string Commiter;
        public string Comment;
        public string CheckinNote;        
        public string WorkItemIds;
    };
}
