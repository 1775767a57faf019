using System;
using System.Windows.Forms;

namespace Brabefen.SharePoint.Widgets
{
	/// <summary>
	/// A node of the explorer tree holding a web, list or folder. Until it is first expanded it holds
	/// one empty placeholder node, so that the tree shows it as expandable.
	/// </summary>
	public class SPTreeNode : TreeNode
	{
		private SPNode m_node;

		public SPTreeNode(SPNode node)
		{
			m_node = node;
			Nodes.Add(new TreeNode());
		}

		public SPNode SPNode
		{
			get { return m_node; }
		}

		/// <summary>Whether the children have been read (the placeholder is gone).</summary>
		internal bool Filled
		{
			get { return Nodes.Count == 0 || Nodes[0] is SPTreeNode; }
		}

		/// <summary>The node's name, with a web's address or a list's internal (URL) name when asked.</summary>
		internal void UpdateText(bool bShowSiteUrl, bool bShowListInternalNames)
		{
			string sText = m_node.Name;
			if (bShowSiteUrl && m_node is SPWeb)
			{
				sText += " (" + m_node.Address + ")";
			}
			else if (bShowListInternalNames && m_node is SPList && !(m_node is IFolder))
			{
				sText += " (" + SPNode.LastSegment(m_node.Address) + ")";
			}
			Text = sText;
		}
	}
}
