// Stand-in for DevExpress (a commercial WinForms suite that no registry serves): the tree list,
// built on a WinForms TreeView. A node holds the values it was appended with and shows the first.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    public class TreeListOptionsBehavior
    {
        internal TreeList Owner;
        /// <summary>Whether a node's text can be edited in place.</summary>
        public bool Editable { get { return Owner.LabelEdit; } set { Owner.LabelEdit = value; } }
    }

    public class TreeList : TreeView, ISupportInitialize
    {
        public TreeList()
        {
            Columns = new List<TreeListColumn>();
            OptionsBehavior = new TreeListOptionsBehavior { Owner = this };
        }

        /// <summary>The columns; a node shows the value of the first.</summary>
        public List<TreeListColumn> Columns { get; private set; }
        public TreeListOptionsBehavior OptionsBehavior { get; private set; }

        /// <summary>The top-level nodes.</summary>
        public new TreeListNodes Nodes { get { return new TreeListNodes(base.Nodes); } }

        public TreeListNode FocusedNode
        {
            get { return SelectedNode as TreeListNode; }
            set { SelectedNode = value; }
        }

        /// <summary>Adds a node with these values under parentNode, or at the top when it is null.</summary>
        public TreeListNode AppendNode(object nodeData, TreeListNode parentNode)
        {
            var n = new TreeListNode(nodeData as object[] ?? new[] { nodeData });
            if (parentNode == null)
                base.Nodes.Add(n);
            else
                parentNode.TreeNodes.Add(n);
            return n;
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListColumn
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; }
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode : TreeNode
    {
        readonly object[] values;

        internal TreeListNode(object[] values)
        {
            this.values = values;
            Text = values.Length > 0 ? System.Convert.ToString(values[0]) : "";
        }

        internal TreeNodeCollection TreeNodes { get { return base.Nodes; } }

        /// <summary>The child nodes.</summary>
        public new TreeListNodes Nodes { get { return new TreeListNodes(base.Nodes); } }

        public TreeListNode ParentNode { get { return Parent as TreeListNode; } }

        public bool Expanded
        {
            get { return IsExpanded; }
            set { if (value) Expand(); else Collapse(); }
        }

        /// <summary>The value of the column at this index.</summary>
        public object GetValue(int column) { return values[column]; }
    }

    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        readonly TreeNodeCollection nodes;
        internal TreeListNodes(TreeNodeCollection nodes) { this.nodes = nodes; }

        public int Count { get { return nodes.Count; } }
        public TreeListNode this[int index] { get { return (TreeListNode)nodes[index]; } }
        public void Clear() { nodes.Clear(); }

        public IEnumerator<TreeListNode> GetEnumerator()
        {
            foreach (TreeNode n in nodes)
                yield return (TreeListNode)n;
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
