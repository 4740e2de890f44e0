/*
 * Carries one tree node to event handlers; the node is fixed at construction and is read-only
 * afterwards.
 */
using System.Windows.Forms;

namespace Quest.LogReader.SqlServer.UI
{
    public class NodeChangedEventArgs : System.EventArgs
    {
        private TreeNode m_node;

        public NodeChangedEventArgs(TreeNode node)
        {
            m_node = node;
        }

        public TreeNode Node
        {
            get { return m_node; }
        }
    }
}
