/*
 * A tree node that keeps some children apart so they can be detached and reattached as a group,
 * passing both operations down to nested nodes of the same type. AddSwitchableNode only records a
 * child, so it appears under the node after ShowAll. HideAll removes it again.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Albevan.MonitorLizard.Controls.BufferedTreeView
{
    public class HiddenChildrenNode : TreeNode
    {
        public Dictionary<int, TreeNode> SwitchableNodes = new Dictionary<int, TreeNode>();
        private bool isHidden = true;

        public HiddenChildrenNode(string text)
        {
            Text = text;
        }

        public void AddSwitchableNode(TreeNode node)
        {
            // The key is the index the node should take when everything is shown. For example,
            // with 2 plain children and 1 earlier switchable node, the key is 3.
            SwitchableNodes.Add(Nodes.Count + SwitchableNodes.Count, node);
        }

        public void ShowAll()
        {
            foreach (var kv in SwitchableNodes)
            {
                var node = kv.Value;
                // The Contains check skips nodes that are already shown, so ShowAll can be called
                // repeatedly.
                if (!Nodes.Contains(node))
                {
                    if (Nodes.Count == 0) Nodes.Add(node); else Nodes.Insert(kv.Key, node);
                }
            }
            foreach (var node in Nodes)
            {
                if (node is HiddenChildrenNode)
                {
                    (node as HiddenChildrenNode).ShowAll();
                }
            }
            isHidden = false;
        }

        public void HideAll()
        {
            foreach (var kv in SwitchableNodes)
            {
                var node = kv.Value;
                // The Contains check likewise makes repeated HideAll calls harmless.
                if (Nodes.Contains(node))
                {
                    Nodes.Remove(node);
                }
            }
            foreach (var node in Nodes)
            {
                if (node is HiddenChildrenNode)
                {
                    (node as HiddenChildrenNode).HideAll();
                }
            }
            isHidden = true;
        }

        public bool IsHidden
        {
            get { return isHidden; }
        }
    }
}
