/*
 * Builds a Team Foundation Server connection from TFSettings and hands out the server, its version
 * control service, and workspace lookups for local paths. The constructor chooses either explicit
 * credentials or the factory's default server, and later lookups reuse that server object. It also
 * maps local folders to metadata directories keyed by a hash of the path.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using Albevan.Remoting.Settings;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.Client;

using System.Security.Cryptography;

namespace Albevan.Remoting.TeamFoundation
{
	/// <summary>
	/// Summary description for TFServerConnection.
	/// </summary>
	public class TFServerConnection
	{
		private TFSettings tfSettings;
		private TeamFoundationServer teamFoundationServer;
		private VersionControlServer versionControlServer;

		public TFServerConnection(TFSettings settings)
		{
			tfSettings=settings;

			// Any User other than an empty string, including null, selects explicit credentials.
			// If Server is then null, the constructor returns early and both server fields stay
			// null.
			if (tfSettings.User!=string.Empty)
			{ 
				NetworkCredential credentials;
				if (!string.IsNullOrEmpty(tfSettings.Domain))
					credentials=new NetworkCredential(tfSettings.User, tfSettings.Password, tfSettings.Domain);
				else
					credentials=new NetworkCredential(tfSettings.User, tfSettings.Password);
				if (tfSettings.Server!=null)
					teamFoundationServer=new TeamFoundationServer(tfSettings.Server, credentials);
				else
					return;
			}
			else //Use  workspace credentials
			{
				teamFoundationServer=TeamFoundationServerFactory.GetServer(tfSettings.Server);
			}
				
			versionControlServer=(VersionControlServer)teamFoundationServer.GetService(typeof(VersionControlServer));
		}

		public TeamFoundationServer TeamFoundationServer
		{
			get {return teamFoundationServer;}
		}

		public VersionControlServer VersionControlServer
		{
			get {return versionControlServer;}
		}

		public Workspace GetWorkspace(string path)
		{
			WorkspaceInfo info=Workstation.Current.GetLocalWorkspaceInfo(path);
			// The empty-path check runs only after the lookup. If either check fails the result is
			// null, and GetWorkingFolder passes that null on.
			if (info!=null && path!=string.Empty)
				return info.GetWorkspace(teamFoundationServer);
			else 
				return null;
		}

        public WorkingFolder GetWorkingFolder(string path)
		{
            // Null when the path is not in a workspace, as GetWorkspace then returns null.
            Workspace workspace = GetWorkspace(path);
            return workspace == null ? null : workspace.GetWorkingFolderForLocalItem(path);
		}

		public TFSettings Settings
		{
			get {return tfSettings;}
		}

        public string GetMetaFolder(string folderPath)
        {
            return this.GetMetaFolder(folderPath, false);
        }
        /// <summary>
        /// Maps a folder, or a file's folder, to a subfolder of AlbevanMetaFolderName. The subfolder is
        /// named from an MD5 hash of the normalized path.
        /// </summary>
        public string GetMetaFolder(string folderPath, bool createIfNotExisting)
        {
        
            // Normalizes the path so that different spellings of one folder hash alike: one
            // trailing backslash is dropped, a file path becomes its folder, and the first
            // character is upper-cased. For example, c:\src\ and C:\src give the same name. An
            // empty path throws at the Substring call.
            if (folderPath.EndsWith("\\"))
                folderPath = folderPath.Substring(0, folderPath.Length - 1);
            if (File.Exists(folderPath))    //you can also backup per file
                folderPath = Path.GetDirectoryName(folderPath);
            folderPath = folderPath.Substring(0, 1).ToUpper()+folderPath.Substring(1);

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // The 16-byte MD5 digest becomes a 24-character Base64 string. '/' is replaced by '-'
            // because it cannot appear in a folder name, while '+' and '=' are kept.
            string filename = Convert.ToBase64String(md5.ComputeHash(Encoding.ASCII.GetBytes(folderPath))).Replace('/', '-');


            string folderPathMetaFolder = Path.Combine(Settings.AlbevanMetaFolderName, filename);
            if (!Directory.Exists(folderPathMetaFolder) && createIfNotExisting)
                Directory.CreateDirectory(folderPathMetaFolder);

            return folderPathMetaFolder;
        }
	}
}
