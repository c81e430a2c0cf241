/*
 * Builds a small demo window in code. A buffered list sits at the top with one row selected, a
 * tree fills the middle, and a bottom button switches the tree's switchable nodes between hidden
 * and shown. Main runs it.
 */
using System;
using System.Windows.Forms;
using Albevan.MonitorLizard.Controls.BufferedListView;
using Albevan.MonitorLizard.Controls.BufferedTreeView;

namespace Albevan.MonitorLizard.Example
{
    /// <summary>
    /// Shows the controls: a BufferedListView with one row selected, and a tree whose switchable
    /// nodes a button hides and shows.
    /// </summary>
    public class ExampleForm : Form
    {
        public ExampleForm()
        {
            BufferedListView list = new BufferedListView();
            list.View = View.Details;
            list.Dock = DockStyle.Top;
            list.Height = 150;
            list.Columns.Add("File", 200);
            list.Columns.Add("Status", 150);
            list.Items.Add(new ListViewItem(new string[] { "Program.cs", "Checked out" }));
            list.Items.Add(new ListViewItem(new string[] { "README.md", "Changed" }));
            list.Items.Add(new ListViewItem(new string[] { "Settings.xml", "Same" }));
            list.Items[1].Selected = true;

            HiddenChildrenNode root = new HiddenChildrenNode("src");
            root.Nodes.Add("always shown");
            root.AddSwitchableNode(new TreeNode("switchable"));
            root.Nodes.Add("also shown");
            // The button's first label says Hide, so the root is put in its ShowAll state before
            // the tree is shown.
            root.ShowAll();
            TreeView tree = new TreeView();
            tree.Dock = DockStyle.Fill;
            tree.Nodes.Add(root);
            root.Expand();

            Button toggle = new Button();
            toggle.Dock = DockStyle.Bottom;
            toggle.Text = "Hide switchable nodes";
            toggle.Click += delegate
            {
                // The label is worked out from IsHidden after the switch, so it always offers the
                // opposite of the new state.
                if (root.IsHidden) root.ShowAll(); else root.HideAll();
                toggle.Text = (root.IsHidden ? "Show" : "Hide") + " switchable nodes";
            };

            Text = "Monitor controls";
            ClientSize = new System.Drawing.Size(400, 350);
            // WinForms lays out docked controls from the end of the collection back. Adding the
            // Fill tree first lets the list and the button take their edges before the tree fills
            // what is left.
            Controls.Add(tree);
            Controls.Add(toggle);
            Controls.Add(list);
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new ExampleForm());
        }
    }
}
