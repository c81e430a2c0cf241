/*
 * Checks two custom controls. In a HiddenChildrenNode tree, HideAll takes the switchable children
 * out and ShowAll puts them back. A BufferedListView's selected row is read back from the screen
 * as light blue.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Albevan.MonitorLizard.Controls.BufferedListView;
using Albevan.MonitorLizard.Controls.BufferedTreeView;
using Xunit;

namespace AlbevanTools.Tests
{
    public class MonitorControlTests
    {
        static string[] Names(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        [Fact]
        public void HiddenChildrenNode_PutsSwitchableNodesBackInPlace()
        {
            HiddenChildrenNode root = new HiddenChildrenNode("root");
            root.Nodes.Add("A");
            // Switchable nodes sit between ordinary ones so the test can see that they return to
            // their own places and not to the end.
            root.AddSwitchableNode(new TreeNode("S1"));
            root.Nodes.Add("B");
            root.AddSwitchableNode(new TreeNode("S2"));
            HiddenChildrenNode nested = new HiddenChildrenNode("N");
            nested.Nodes.Add("X");
            nested.AddSwitchableNode(new TreeNode("Y"));
            // The nested node is added as an ordinary child, yet root's HideAll and ShowAll still
            // reach its switchable child and set its IsHidden.
            root.Nodes.Add(nested);

            root.ShowAll();
            Assert.Equal(new[] { "A", "S1", "B", "S2", "N" }, Names(root.Nodes));
            Assert.Equal(new[] { "X", "Y" }, Names(nested.Nodes));
            Assert.False(root.IsHidden);
            Assert.False(nested.IsHidden);

            root.HideAll();
            Assert.Equal(new[] { "A", "B", "N" }, Names(root.Nodes));
            Assert.Equal(new[] { "X" }, Names(nested.Nodes));
            Assert.True(root.IsHidden);
            Assert.True(nested.IsHidden);

            root.ShowAll();
            Assert.Equal(new[] { "A", "S1", "B", "S2", "N" }, Names(root.Nodes));
            Assert.Equal(new[] { "X", "Y" }, Names(nested.Nodes));
        }

        [Fact]
        public void BufferedListView_PaintsTheSelectedRowLightBlue()
        {
            Files.Ui(delegate
            {
                using (Form form = new Form())
                {
                    BufferedListView list = new BufferedListView();
                    list.View = View.Details;
                    list.Dock = DockStyle.Fill;
                    list.Columns.Add("Name", 120);
                    list.Columns.Add("State", 120);
                    list.Items.Add(new ListViewItem(new[] { "a", "x" }));
                    list.Items.Add(new ListViewItem(new[] { "b", "y" }));
                    form.Controls.Add(list);
                    form.Show();
                    // The row is selected after Show, and the pump then gives the list time to
                    // paint before the screen is read.
                    list.Items[0].Selected = true;
                    Files.Pump();

                    // What the list drew on the screen, read back into a bitmap.
                    Rectangle screen = list.RectangleToScreen(list.ClientRectangle);
                    using (Bitmap bitmap = new Bitmap(screen.Width, screen.Height))
                    {
                        // Copying from the screen needs the form shown and uncovered on a real
                        // display.
                        using (Graphics g = Graphics.FromImage(bitmap))
                            g.CopyFromScreen(screen.Location, Point.Empty, screen.Size);
                        foreach (int row in new[] { 0, 1 })
                        {
                            Rectangle cell = list.Items[row].SubItems[1].Bounds;
                            // The pixel lies 5 from the right and 3 from the bottom of the second
                            // column's cell, away from its short text.
                            Color colour = bitmap.GetPixel(cell.Right - 5, cell.Bottom - 3);
                            // Colours are compared by ToArgb because Color equality also compares
                            // names, and a colour read from a pixel has none.
                            Assert.Equal((row == 0 ? Color.LightBlue : Color.White).ToArgb(), colour.ToArgb());
                        }
                    }
                }
            });
        }
    }
}
