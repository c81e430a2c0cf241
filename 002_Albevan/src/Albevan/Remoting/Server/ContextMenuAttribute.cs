using System;

namespace Albevan.Remoting.Server
{
    /// <summary>
    /// A shell context menu item as GETMENUS sends it: its text, and whether it is greyed out.
    /// </summary>
    public class ContextMenuAttribute : Attribute
    {
        public string Text;
        public bool Disabled;
    }

    /// <summary>
    /// Where a menu command was started from.
    /// </summary>
    public enum ContextMenuUsage
    {
        ExplorerOnly
    }
}
