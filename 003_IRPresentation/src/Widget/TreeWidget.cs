/*
 * Hosts a Windows Forms TreeView for a TreeWidgetModel and keeps the two in step in both
 * directions. On each load, LoadRealControl reuses or builds the TreeView, then copies display
 * settings from the model, rebuilds every node from TreeItems and restores the selection from
 * SelectionPath. User actions come back through the AfterSelect, AfterExpand, AfterCollapse and
 * AfterCheck handlers, which write SelectionPath, ExpandChildren and IsChecked into the model
 * while IgnoreModelChanges is true. Each TreeNode carries its TreeItemModel in Tag, and the
 * handlers use it to find what to update.
 */
using System.Windows.Forms;
using System.Drawing;
using IxteTor;
using MindFusion.FlowChartX;
using ZalbeDor;
using ZalbeDor.Widget;

namespace IRPresentation.Widget
{
    public class TreeWidget : BaseControlHostWidget
    {
        /// <summary>
        /// Null when built through the parameterless constructor, or when CreateNew gets a model
        /// that is not a TreeWidgetModel.
        /// </summary>
        private TreeWidgetModel treeWidgetModel;
        /// <summary>
        /// Scrollable as it stood at the last load; LoadRealControl compares against it to decide
        /// whether the hosted TreeView must be replaced.
        /// </summary>
        private bool oldScrollable;

        protected TreeWidget(TreeWidgetModel treeWidgetModel) 
            : base(treeWidgetModel, DesignEditStyleEnum.Dialog)
        {
            this.treeWidgetModel = treeWidgetModel;
            // Seeded from the model so that the first load over an existing TreeView does not
            // count as a Scrollable change; without a model it defaults to true.
            oldScrollable = true;
            if (this.treeWidgetModel != null)
            {
                oldScrollable = this.treeWidgetModel.Scrollable;
            }
        }
        
		public TreeWidget() : this(null)
        {
        }

		/// <summary>
		/// A model of another type reaches the new widget as null through the as cast.
		/// </summary>
		public override BaseWidget CreateNew(WidgetModel widgetModel) 
        {
            return new TreeWidget(widgetModel as TreeWidgetModel);
		}

		public override bool PaintControlHost(Graphics graphics, RectangleF paintRect) 
        {
            ManuallyPaintControl(graphics, paintRect);
			return true;
		}

        /// <summary>
        /// Reuses the hosted TreeView unless there is none or Scrollable changed since the last
        /// load; in either of those cases a new tree is made and installed in controlHost. Handlers
        /// are attached only to a newly made tree, and only after UpdateTreeFromModel, so filling a
        /// new tree for the first time writes nothing back to the model.
        /// </summary>
        protected override Control LoadRealControl(ControlHost controlHost, bool makingPicture)
        {
            bool addHandlers = false;
            TreeView tree = controlHost.Control as TreeView;
            bool scrollableChanged = treeWidgetModel.Scrollable != oldScrollable;
            oldScrollable = treeWidgetModel.Scrollable;

            if (tree == null || scrollableChanged)
            {
                tree = new TreeView();
                tree.Visible = false;
                controlHost.Control = tree;
                tree.HideSelection = false;
                addHandlers = true;

                tree.Visible = true;
                tree.CreateControl();
            }

            UpdateTreeFromModel(tree);

            if (addHandlers)
            {
                tree.AfterSelect +=  new TreeViewEventHandler(tree_AfterSelect);
                tree.AfterExpand += new TreeViewEventHandler(tree_AfterExpand);
                tree.AfterCollapse +=  new TreeViewEventHandler(tree_AfterCollapse);
                tree.AfterCheck +=  new TreeViewEventHandler(tree_AfterCheck);
            }

            return tree;
        }

        protected override void DisplayEditDialog()
        {
            BaseWidget.EditCollection(treeWidgetModel, "TreeItems");
        }
        
        private void UpdateTreeFromModel(TreeView tree)
        {
            tree.CheckBoxes = treeWidgetModel.HasCheckboxes;
            tree.ShowPlusMinus = treeWidgetModel.HasPlusMinus;
            tree.ShowRootLines = treeWidgetModel.HasRootLines;
            tree.Enabled = treeWidgetModel.Enabled;
            tree.Scrollable = treeWidgetModel.Scrollable;
            tree.Font = treeWidgetModel.Font;
            tree.ForeColor = treeWidgetModel.TextColor;
            
            // AddNodes clears and refills the tree, so the selection has to be restored from the
            // stored path afterwards.
            AddNodes(tree.Nodes, treeWidgetModel.TreeItems);
            
            SelectNode(tree, treeWidgetModel.SelectionPath);
        }
        
        /// <summary>
        /// A null or empty path clears the selection, and so does a path that matches no node.
        /// </summary>
        private void SelectNode(TreeView tree, string nodePath)
        {
            TreeNode selectedNode = null;
            
            if (nodePath != null && nodePath.Length > 0)
            {
                selectedNode = FindNodeWithPath(tree.Nodes, nodePath);
            }
            
            tree.SelectedNode = selectedNode;
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first node whose FullPath, with a
        /// backslash in front, equals nodePath, or null. For example, with the default separator,
        /// node B under root A matches \A\B. When names repeat under the same parent, the earlier
        /// node wins.
        /// </summary>
        private TreeNode FindNodeWithPath(TreeNodeCollection nodes, string nodePath)
        {
            TreeNode selectedNode = null;
            
            foreach (TreeNode node in nodes)
            {
                string currentPath = "\\" + node.FullPath;

                if (currentPath == nodePath)
                {
                    selectedNode = node;
                }
                else
                {
                    selectedNode = FindNodeWithPath(node.Nodes, nodePath);
                }
                
                if (selectedNode != null)
                {
                    break;
                }
            }
            
            return selectedNode;
        }

        private void AddNodes(TreeNodeCollection nodes, TreeItemModelCollection models)
        {
            // Clearing first makes every call a full rebuild, so nodes removed from the model also
            // disappear from the view.
            nodes.Clear();

            foreach (TreeItemModel treeItemModel in models)
            {
                TreeNode node = nodes.Add(treeItemModel.Name);
                node.Tag = treeItemModel;
                if (treeItemModel.TreeItems.Count > 0)
                {
                    AddNodes(node.Nodes, treeItemModel.TreeItems);
                    // Expansion state is applied only to nodes that have children, and only after
                    // those children are added.
                    if (treeItemModel.ExpandChildren)
                    {
                        node.Expand();
                    }
                    else
                    {
                        node.Collapse();
                    }
                }
                node.Checked = treeItemModel.IsChecked;
            }
        }
        
        /// <summary>
        /// Reads the TreeItemModel that AddNodes stored in Tag.
        /// </summary>
        private TreeItemModel GetTreeItemModel(TreeNode node)
        {
            return node.Tag as TreeItemModel;
        }

        #region Event Handlers

        private void tree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            try
            {
                // Stays true for the model write below and is reset in finally even if that write
                // throws.
                IgnoreModelChanges = true;

                // We're using this nonstandard format so that leading and trailing characters are retained when the path is split into
                // its tokens, resulting in an unambiguous path to work with
                treeWidgetModel.SelectionPath = "\\" + e.Node.FullPath;
                
                TreeView tree = sender as TreeView;
                
                // Only a tree that can take focus, outside a real-control load, asks the model to
                // jump screens; a selection restored during loading updates SelectionPath alone.
                if (tree.CanFocus && ! IsRealControlLoading)
                {
                    treeWidgetModel.SetCurrentScreenToJumpTo();
                }
            }
            finally
            {
                IgnoreModelChanges = false;
            }
        }

        private void tree_AfterExpand(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            try
            {
                IgnoreModelChanges = true;
                
                // Recording ExpandChildren makes the next rebuild in AddNodes expand this node
                // again.
                GetTreeItemModel(e.Node).ExpandChildren = true;
            }
            finally
            {
                IgnoreModelChanges = false;
            }
        }

        private void tree_AfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            try
            {
                IgnoreModelChanges = true;
                
                GetTreeItemModel(e.Node).ExpandChildren = false;
            }
            finally
            {
                IgnoreModelChanges = false;
            }
        }

        private void tree_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            try
            {
                IgnoreModelChanges = true;

                // Copies the node's new checkbox state into its TreeItemModel, which AddNodes
                // reads back on the next load.
                GetTreeItemModel(e.Node).IsChecked = e.Node.Checked;
            }
            finally
            {
                IgnoreModelChanges = false;
            }
        }
		#endregion
    }
}
