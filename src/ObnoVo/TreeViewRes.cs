using System;
using FairyGUI;

namespace ObnoVo
{
	/// <summary>
	/// The resource tree: a TreeView that tells when a node has been expanded.
	/// </summary>
	public class TreeViewRes : TreeView
	{
		public event Action<TreeNode> OnAfterExpanded;

		public TreeViewRes(GList list) : base(list)
		{
		}

		protected override void AfterExpanded(TreeNode node)
		{
			base.AfterExpanded(node);
			if (OnAfterExpanded != null)
			{
				OnAfterExpanded(node);
			}
		}
	}
}
