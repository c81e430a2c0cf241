using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using Albevan.Remoting.TeamFoundation;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Albevan.Remoting.Server
{
    /// <summary>
    /// What the command server answers: the shell menus and each file's status.
    /// </summary>
    public class ServerFunctions
    {
        /// <summary>
        /// The one menu, Edit, opens the selected file with the settings' edit tool. It is disabled
        /// unless the selection is one existing file and the edit tool exists.
        /// </summary>
        public Dictionary<string, ContextMenuAttribute> GetMenus(string paths)
        {
            string[] selected = paths.Split('|');
            ContextMenuAttribute edit = new ContextMenuAttribute();
            edit.Text = "Edit";
            edit.Disabled = !(selected.Length == 1 && File.Exists(selected[0]) && File.Exists(EditTool(selected[0])));

            Dictionary<string, ContextMenuAttribute> menus = new Dictionary<string, ContextMenuAttribute>();
            menus.Add(edit.Text, edit);
            return menus;
        }

        /// <summary>
        /// Runs the menu at the index GETMENUS listed it, for the selection it was given.
        /// </summary>
        public void RunMenuCommand(int index, string usage, ContextMenuUsage menuUsage)
        {
            if (index == 0 && !GetMenus(usage)["Edit"].Disabled)
                Process.Start(EditTool(usage), "\"" + usage + "\"");
        }

        private static string EditTool(string path)
        {
            return ServerConnections.GetConnectionForPath(path).Settings.EditTool ?? string.Empty;
        }

        /// <summary>
        /// What is known of a file here: its local facts and, inside a workspace, its server path.
        /// </summary>
        private LizardFileInfo GetFileInfo(string filename)
        {
            LizardFileInfo info = new LizardFileInfo();
            FileInfo file = new FileInfo(filename);
            if (file.Exists)
            {
                int headerSum = 0, checkSum = 0;
                Commands.Differ.MapFileAndCheckSumA(filename, ref headerSum, ref checkSum);
                info.LocalVersionChecksum = checkSum;
                info.LocalVersionLength = file.Length;
                info.ReadOnly = file.IsReadOnly;
                info.FileCreatedDate = file.CreationTime;
                info.FileWrittenDate = file.LastWriteTime;
            }

            TFServerConnection connection = ServerConnections.GetConnectionForPath(filename);
            WorkingFolder folder = connection.GetWorkspace(filename) == null ? null : connection.GetWorkingFolder(filename);
            if (folder == null)
                info.OverlayType = LizardOverLayStatus.UnknownStatus;
            else
            {
                info.ServerPath = folder.ServerItem + filename.Substring(folder.LocalItem.TrimEnd('/', '\\').Length).Replace('\\', '/');
                info.OverlayType = info.ReadOnly ? LizardOverLayStatus.NotCheckedOut : LizardOverLayStatus.CheckedInWritable;
            }
            return info;
        }

        /// <summary>
        /// The file's fields, in the order of LizardFileInfo's properties; the column index of
        /// GETCOLDATA counts in the same order.
        /// </summary>
        private string[] GetFields(string filename)
        {
            LizardFileInfo info = GetFileInfo(filename);
            PropertyInfo[] properties = typeof(LizardFileInfo).GetProperties();
            string[] fields = new string[properties.Length];
            for (int i = 0; i < properties.Length; i++)
                fields[i] = Convert.ToString(properties[i].GetValue(info, null), CultureInfo.InvariantCulture);
            return fields;
        }

        public string GetFileInfos(string filename)
        {
            return string.Join("|", GetFields(filename));
        }

        public string GetColData(int column, string filename)
        {
            string[] fields = GetFields(filename);
            return column >= 0 && column < fields.Length ? fields[column] : string.Empty;
        }

        /// <summary>
        /// The names of the folder's files that show the overlay.
        /// </summary>
        public string GetFilesForOverlayType(string path, string overlayType)
        {
            LizardOverLayStatus overlay = (LizardOverLayStatus)Enum.Parse(typeof(LizardOverLayStatus), overlayType, true);
            List<string> names = new List<string>();
            foreach (string file in Directory.GetFiles(path))
                if (GetFileInfo(file).OverlayType == overlay)
                    names.Add(Path.GetFileName(file));
            return string.Join("|", names.ToArray());
        }
    }
}
