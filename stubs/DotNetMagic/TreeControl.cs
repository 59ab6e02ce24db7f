// Stand-in for Crownwood.DotNetMagic written for this project: tree control, nodes and their events,
// built on System.Windows.Forms.TreeView (each Node owns a TreeNode kept in step with it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Controls
{
    public enum SelectMode { SingleSelect }
    public enum TreeControlStyles { GroupOfficeLight }
    public enum LineBoxVisibility { Nowhere }

    public delegate void NodeEventHandler(TreeControl tc, NodeEventArgs e);
    public delegate void LabelEditEventHandler(TreeControl tc, LabelEditEventArgs e);
    public delegate void StartDragEventHandler(TreeControl tc, StartDragEventArgs e);
    public delegate void NodeDragDropEventHandler(TreeControl tc, Node n, DragEventArgs e);

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(Node node) { Node = node; }
        public Node Node { get; private set; }
    }

    public class LabelEditEventArgs : EventArgs
    {
        public LabelEditEventArgs(Node node, string label) { Node = node; Label = label; }
        public Node Node { get; private set; }
        public string Label { get; set; }
        public bool Cancel { get; set; }
    }

    public class StartDragEventArgs : EventArgs
    {
        public StartDragEventArgs(Node node) { Node = node; }
        public Node Node { get; private set; }
        public bool Cancel { get; set; }
    }

    /// <summary>A tree item; its TreeNode mirrors text, image and children at once.</summary>
    public class Node
    {
        internal readonly TreeNode Item = new TreeNode();
        internal NodeCollection Owner;
        private readonly NodeCollection nodes;

        public Node() : this("") { }

        public Node(string text)
        {
            Item.Tag = this;
            Item.Text = text;
            nodes = new NodeCollection(this, null);
        }

        public string Text { get { return Item.Text; } set { Item.Text = value; } }
        public object Tag { get; set; }
        public NodeCollection Nodes { get { return nodes; } }
        public Node Parent { get { return Owner == null ? null : Owner.ParentNode; } }
        public Rectangle Bounds { get { return Item.Bounds; } }

        public int ImageIndex
        {
            get { return Item.ImageIndex; }
            set { Item.ImageIndex = value; Item.SelectedImageIndex = value; }
        }

        /// <summary>Starts in-place editing of the label (raises BeforeLabelEdit, later AfterLabelEdit).</summary>
        public void BeginEdit()
        {
            TreeControl tree = Tree;
            if (tree != null) tree.BeginEdit(this);
        }

        public void Select()
        {
            TreeControl tree = Tree;
            if (tree != null) tree.SelectedNode = this;
        }

        private TreeControl Tree
        {
            get
            {
                Node node = this;
                while (node.Parent != null) node = node.Parent;
                return node.Owner == null ? null : node.Owner.Tree;
            }
        }
    }

    /// <summary>Ordered child list of a node or of the tree; changes show in the tree at once.</summary>
    public class NodeCollection : IEnumerable
    {
        private readonly List<Node> list = new List<Node>();
        internal readonly Node ParentNode;
        internal readonly TreeControl Tree;

        internal NodeCollection(Node parent, TreeControl tree) { ParentNode = parent; Tree = tree; }

        private TreeNodeCollection Visual { get { return ParentNode != null ? ParentNode.Item.Nodes : Tree.View.Nodes; } }

        public int Count { get { return list.Count; } }
        public Node this[int index] { get { return list[index]; } }

        public void Add(Node node) { Insert(list.Count, node); }

        public void Insert(int index, Node node)
        {
            if (node.Owner != null) node.Owner.Remove(node);
            list.Insert(index, node);
            node.Owner = this;
            Visual.Insert(index, node.Item);
        }

        public void RemoveAt(int index)
        {
            Node node = list[index];
            list.RemoveAt(index);
            node.Owner = null;
            node.Item.Remove();
        }

        public void Clear()
        {
            foreach (Node node in list) node.Owner = null;
            list.Clear();
            Visual.Clear();
        }

        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }

        private void Remove(Node node) { RemoveAt(list.IndexOf(node)); }
    }

    /// <summary>Tree control: selection, label editing and node drag and drop over a TreeView.</summary>
    public class TreeControl : Control
    {
        internal readonly TreeView View = new TreeView();
        private readonly NodeCollection nodes;
        private bool dragged;   // a drag started since the last press, so the click is no edit
        private TreeNode pressed;   // the node the mouse was pressed on: the one a drag carries
        private bool pressedSelected;   // it was selected before the press, so a click edits its label

        public TreeControl()
        {
            nodes = new NodeCollection(null, this);
            LabelEdit = true;
            AutoEdit = true;
            View.Dock = DockStyle.Fill;
            View.HideSelection = false;
            View.LabelEdit = false;   // labels are edited only through BeginEdit, never on a press
            View.AfterSelect += delegate(object s, TreeViewEventArgs e)
            {
                Node node = NodeOf(e.Node);
                if (node != null && AfterSelect != null) AfterSelect(this, new NodeEventArgs(node));
            };
            View.BeforeLabelEdit += OnViewBeforeLabelEdit;
            View.AfterLabelEdit += OnViewAfterLabelEdit;
            View.ItemDrag += OnViewItemDrag;
            View.DragEnter += delegate(object s, DragEventArgs e) { RaiseNodeDrag(e, NodeDragOver); OnDragEnter(e); };
            View.DragOver += delegate(object s, DragEventArgs e) { RaiseNodeDrag(e, NodeDragOver); OnDragOver(e); };
            View.DragDrop += delegate(object s, DragEventArgs e) { RaiseNodeDrag(e, NodeDragDrop); OnDragDrop(e); };
            View.DragLeave += delegate(object s, EventArgs e) { OnDragLeave(e); };
            View.MouseDown += delegate(object s, MouseEventArgs e)
            {
                dragged = false;
                pressed = View.GetNodeAt(e.X, e.Y);
                pressedSelected = pressed != null && pressed == View.SelectedNode;
                if (pressed != null) View.SelectedNode = pressed;
                OnMouseDown(e);
            };
            View.MouseUp += delegate(object s, MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Left && pressedSelected && !dragged && LabelEdit && AutoEdit &&
                    pressed == View.GetNodeAt(e.X, e.Y))
                    BeginEdit(NodeOf(pressed));
                pressedSelected = false;
                OnMouseUp(e);
            };
            View.Click += delegate(object s, EventArgs e) { OnClick(e); };
            View.DoubleClick += delegate(object s, EventArgs e) { OnDoubleClick(e); };
            View.KeyDown += delegate(object s, KeyEventArgs e) { OnKeyDown(e); };
            Controls.Add(View);
        }

        public event NodeEventHandler AfterSelect;
        public event LabelEditEventHandler BeforeLabelEdit;
        public event LabelEditEventHandler AfterLabelEdit;
        public event StartDragEventHandler NodeDrag;
        public event NodeDragDropEventHandler NodeDragOver;
        public event NodeDragDropEventHandler NodeDragDrop;

        public NodeCollection Nodes { get { return nodes; } }
        public ImageList ImageList { get { return View.ImageList; } set { View.ImageList = value; } }
        /// <summary>Allows editing a label by clicking the selected node (with AutoEdit); BeginEdit works regardless.</summary>
        public bool LabelEdit { get; set; }
        public bool AutoEdit { get; set; }
        /// <summary>
        /// FocusNode, GroupFont, the hot and no-focus colours and SelectMode are only stored in
        /// this stub and reach neither the TreeView's look nor its behaviour, whereas in
        /// DotNetMagic they take effect on the control.
        /// </summary>
        public Node FocusNode { get; set; }
        public Font GroupFont { get; set; }
        public Color HotBackColor { get; set; }
        public Color HotForeColor { get; set; }
        public Color SelectedNoFocusBackColor { get; set; }
        public SelectMode SelectMode { get; set; }

        public LineBoxVisibility LineVisibility
        {
            // The getter always gives Nowhere and the setter ignores its value and only hides the
            // TreeView's lines, unlike DotNetMagic, which keeps and applies the chosen visibility.
            get { return LineBoxVisibility.Nowhere; }
            set { View.ShowLines = false; }
        }

        public override bool AllowDrop
        {
            get { return base.AllowDrop; }
            set { base.AllowDrop = value; View.AllowDrop = value; }
        }

        public Node SelectedNode
        {
            get { return NodeOf(View.SelectedNode); }
            set { View.SelectedNode = value == null ? null : value.Item; }
        }

        /// <summary>
        /// The style argument is ignored in this stub, while DotNetMagic applies the named preset
        /// of colours and fonts to the tree.
        /// </summary>
        public void SetTreeControlStyle(TreeControlStyles style) { }
        public void ExpandAll() { View.ExpandAll(); }
        public void DeselectAll() { View.SelectedNode = null; }

        public void EnsureDisplayed(Node node)
        {
            if (node != null) node.Item.EnsureVisible();
        }

        internal void BeginEdit(Node node)
        {
            View.Focus();
            node.Item.BeginEdit();
        }

        private static Node NodeOf(TreeNode item) { return item == null ? null : item.Tag as Node; }

        private void OnViewBeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            Node node = NodeOf(e.Node);
            if (node == null) { e.CancelEdit = true; return; }
            LabelEditEventArgs args = new LabelEditEventArgs(node, node.Text);
            if (BeforeLabelEdit != null) BeforeLabelEdit(this, args);
            e.CancelEdit = args.Cancel;
        }

        /// <summary>The handler may rewrite Label and set Cancel; the node text is set here, not by the TreeView.</summary>
        private void OnViewAfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            e.CancelEdit = true;
            Node node = NodeOf(e.Node);
            if (node == null) return;
            LabelEditEventArgs args = new LabelEditEventArgs(node, e.Label ?? node.Text);
            if (AfterLabelEdit != null) AfterLabelEdit(this, args);
            if (args.Cancel || args.Label == null) return;
            string label = args.Label;
            node.Text = label;
            if (IsHandleCreated)
                BeginInvoke((MethodInvoker)delegate { if (node.Text == label) node.Item.Text = label; });
        }

        private void OnViewItemDrag(object sender, ItemDragEventArgs e)
        {
            Node node = NodeOf(pressed);
            if (node == null) return;
            StartDragEventArgs args = new StartDragEventArgs(node);
            if (NodeDrag != null) NodeDrag(this, args);
            if (args.Cancel) return;
            dragged = true;
            DataObject data = new DataObject();
            data.SetData(typeof(Node), node);
            DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move);
        }

        /// <summary>Raises a node drag event for the node under the (screen) point; no node, no drop.
        /// Mono hands a key state of 0, so the handler gets the buttons and modifiers as Windows reports them.</summary>
        private void RaiseNodeDrag(DragEventArgs e, NodeDragDropEventHandler handler)
        {
            Node node = NodeOf(View.GetNodeAt(View.PointToClient(new Point(e.X, e.Y))));
            if (node == null) { e.Effect = DragDropEffects.None; return; }
            if (handler == null) return;
            MouseButtons buttons = Control.MouseButtons;
            Keys keys = Control.ModifierKeys;
            int keyState = ((buttons & MouseButtons.Left) != 0 ? 1 : 0) | ((buttons & MouseButtons.Right) != 0 ? 2 : 0)
                | ((buttons & MouseButtons.Middle) != 0 ? 16 : 0) | ((keys & Keys.Shift) != 0 ? 4 : 0)
                | ((keys & Keys.Control) != 0 ? 8 : 0) | ((keys & Keys.Alt) != 0 ? 32 : 0);
            DragEventArgs args = new DragEventArgs(e.Data, keyState, e.X, e.Y, e.AllowedEffect, e.Effect);
            handler(this, node, args);
            e.Effect = args.Effect;
        }
    }
}
