// Stands in for FairyGUI's (older) TreeView and TreeNode: a node tree shown as cells of a GList, children listed while their folder is expanded.
using System.Collections.Generic;

namespace FairyGUI
{
    public class TreeView : EventDispatcher
    {
        public delegate void TreeNodeRenderDelegate(TreeNode node);

        public GList list { get; private set; }
        public TreeNode root { get; private set; }
        public TreeNodeRenderDelegate treeNodeRender;

        public TreeView(GList list)
        {
            this.list = list;
            root = new TreeNode(true);
            root.tree = this;
            root.expanded = true;
        }

        public void ExpandAll(TreeNode folder)
        {
            folder.expanded = true;
            for (int i = 0; i < folder.numChildren; i++)
            {
                TreeNode n = folder.GetChildAt(i);
                if (n.isFolder)
                    ExpandAll(n);
            }
        }

        protected virtual void AfterExpanded(TreeNode node)
        {
        }

        internal void OnExpandedChanged(TreeNode node)
        {
            if (node.expanded)
            {
                if (node == root || node.cell != null)
                {
                    for (int i = 0; i < node.numChildren; i++)
                        CreateCell(node.GetChildAt(i));
                    SortCells();
                }
                AfterExpanded(node);
            }
            else
            {
                for (int i = 0; i < node.numChildren; i++)
                    RemoveCell(node.GetChildAt(i));
            }
        }

        internal void OnChildAdded(TreeNode node)
        {
            TreeNode p = node.parent;
            if (p.expanded && (p == root || p.cell != null))
            {
                CreateCell(node);
                SortCells();
            }
        }

        void CreateCell(TreeNode node)
        {
            if (node.cell == null)
            {
                node.cell = list.AddItemFromPool() as GComponent;
                treeNodeRender?.Invoke(node);
            }
            if (node.expanded)
            {
                for (int i = 0; i < node.numChildren; i++)
                    CreateCell(node.GetChildAt(i));
            }
        }

        internal void RemoveCell(TreeNode node)
        {
            for (int i = 0; i < node.numChildren; i++)
                RemoveCell(node.GetChildAt(i));
            if (node.cell != null)
            {
                list.RemoveChildToPool(node.cell);
                node.cell = null;
            }
        }

        void SortCells()
        {
            int index = 0;
            SortCells(root, ref index);
        }

        void SortCells(TreeNode node, ref int index)
        {
            for (int i = 0; i < node.numChildren; i++)
            {
                TreeNode n = node.GetChildAt(i);
                if (n.cell == null)
                    continue;
                list.SetChildIndex(n.cell, index++);
                SortCells(n, ref index);
            }
        }
    }

    public class TreeNode
    {
        List<TreeNode> _children;
        bool _expanded;
        TreeView _tree;

        public object data;
        public object data2;
        public int ndata;

        public TreeNode(bool hasChild)
        {
            if (hasChild)
                _children = new List<TreeNode>();
        }

        public TreeNode parent { get; private set; }
        public GComponent cell { get; internal set; }
        public bool isFolder { get { return _children != null; } }
        public int numChildren { get { return _children == null ? 0 : _children.Count; } }

        public TreeView tree
        {
            get { return _tree; }
            internal set
            {
                _tree = value;
                if (_children != null)
                {
                    foreach (TreeNode c in _children)
                        c.tree = value;
                }
            }
        }

        public bool expanded
        {
            get { return _expanded; }
            set
            {
                if (_children == null || _expanded == value)
                    return;
                _expanded = value;
                if (_tree != null)
                    _tree.OnExpandedChanged(this);
            }
        }

        public void SetHasChild(bool value)
        {
            if (value && _children == null)
                _children = new List<TreeNode>();
        }

        public TreeNode AddChild(TreeNode child)
        {
            return AddChildAt(child, numChildren);
        }

        public TreeNode AddChildAt(TreeNode child, int index)
        {
            if (child.parent != null)
                child.parent.RemoveChild(child);
            SetHasChild(true);
            _children.Insert(index, child);
            child.parent = this;
            child.tree = _tree;
            if (_tree != null)
                _tree.OnChildAdded(child);
            return child;
        }

        public TreeNode RemoveChild(TreeNode child)
        {
            int i = _children == null ? -1 : _children.IndexOf(child);
            if (i != -1)
                RemoveChildAt(i);
            return child;
        }

        public TreeNode RemoveChildAt(int index)
        {
            TreeNode child = _children[index];
            _children.RemoveAt(index);
            if (_tree != null)
                _tree.RemoveCell(child);
            child.parent = null;
            child.tree = null;
            return child;
        }

        public void RemoveChildren(int beginIndex = 0, int endIndex = -1)
        {
            if (endIndex < 0 || endIndex >= numChildren)
                endIndex = numChildren - 1;
            for (int i = beginIndex; i <= endIndex; i++)
                RemoveChildAt(beginIndex);
        }

        public TreeNode GetChildAt(int index)
        {
            return _children[index];
        }

        public int GetChildIndex(TreeNode child)
        {
            return _children == null ? -1 : _children.IndexOf(child);
        }
    }
}
