using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Docking;
using Crownwood.DotNetMagic.Menus;
using Crownwood.DotNetMagic.Common;
using IxteTor;
using ZalbeDor;
using CommandManagement;
using IRPresentation.CommandManagement;
using IRPresentation.Dialog;
using LabelEditEventArgs = Crownwood.DotNetMagic.Controls.LabelEditEventArgs;
namespace IRPresentation.UserControls
{
	/// <summary>
	/// Tree view of the project's requirements.
	/// </summary>
	public class RequirementsControl : BaseControl
	{
        #region Ivars and Properties

		/// <summary>
		/// The Requirements <Node/> in the treeview
		/// </summary>
		private TreeControl tree;
        /// <summary>
        /// Only these exact types are accepted for paste and drop; the check compares types
        /// exactly, so a derived type does not match.
        /// </summary>
        private Type[] validPasteTypes;
        // Key state flag for the Ctrl key during drag and drop
        private const int copyKey = 8;
        /// <summary>
        /// Set on every NodeDragOver and read by tree_GiveFeedback, so the cursor shows whether the
        /// drop will go in as a child or as a sibling.
        /// </summary>
        private bool dropAsChild;

 		/// <summary>
		/// The gui builder.  For creating our gui.
		/// </summary>
		private GuiBuilder guiBuilder;


		private ProjectModel oldProjectModel;
        private System.Windows.Forms.Cursor dragMoveDownCursor;
        private System.Windows.Forms.Cursor dragCopyDownCursor;
        private System.Windows.Forms.Cursor dragMoveRightCursor;
        private System.Windows.Forms.Cursor dragCopyRightCursor;


        private int projectImageIndex;
        private int screenImageIndex;
        private int simpleTextImageIndex;

        
        /// <summary>
        /// if true we're in edit mode, so no need to enable commands like Cut, Copy, Paste ...
        /// </summary>
        private bool treeInEditMode;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #endregion         
        //***********************************************************
        #region Constructors

		/// <summary>
		/// The default constructor
		/// </summary>
        public RequirementsControl( ApplicationSettings applicationSettings, 
                                        GuiBuilder guiBuilder) 
                                        : base( applicationSettings )
        {
			// Required for Windows Form Designer support
			InitializeComponent();

            // Do not allow pasting of different types of models.
            this.validPasteTypes = new Type[] {
                                                typeof(ScreenModel),
                                                typeof(SimpleTextModel),
                                                typeof(GroupModel)
                                                };

            this.guiBuilder = guiBuilder;
            this.oldProjectModel = null;

            this.treeInEditMode = false;
            tree.LabelEdit = true;

            // Convenience "known" ints for the ImageList
            this.projectImageIndex = 0;
            // Placeholders only; BuildImageList below assigns the real indices returned by the
            // builder.
            this.simpleTextImageIndex = 0;
            this.screenImageIndex = 0;

            // Assign our ImageList
            tree.ImageList = BuildImageList();


            // Cursors are loaded from resources embedded next to MainForm; tree_GiveFeedback picks
            // one of these four from the drop effect and dropAsChild.
            this.dragMoveDownCursor = new Cursor(typeof(MainForm), "Resources.Cursors.DragMoveDown.cur");
            this.dragCopyDownCursor = new Cursor(typeof(MainForm), "Resources.Cursors.DragCopyDown.cur");
            this.dragMoveRightCursor = new Cursor(typeof(MainForm), "Resources.Cursors.DragMoveRight.cur");
            this.dragCopyRightCursor = new Cursor(typeof(MainForm), "Resources.Cursors.DragCopyRight.cur");

		}

        #endregion
        //***********************************************************

        #region Abstract protected member implementations.

        /// <summary>
        /// Rebuilds the UI to keep it in synch with the underlying Model.
        /// </summary>
        protected override void RefreshFromModel()
        {
            base.RefreshFromModel();

            // The tree has to be rebuilt before selecting, because SelectCurrentModel looks up the
            // node whose Tag is the current model.
            LoadProject();
            SelectCurrentModel();

        }

        /// <summary>
        /// Creates the command connectors for the editing commands.
        /// </summary>
        protected override CommandConnector[] CreateCommandConnectors()
        {
            CommandConnector[] commandConnectors = new CommandConnector[] 
            {
			    new CommandConnector( "Cut", 
									    new Command.ExecuteHandler( this.OnCut ),
									    new Command.UpdateHandler(  this.OnCutCopyDeleteUpdate) ),
			    new CommandConnector( "Copy", 
									    new Command.ExecuteHandler( this.OnCopy ),
									    new Command.UpdateHandler(  this.OnCutCopyDeleteUpdate) ),
			    new CommandConnector( "Paste", 
									    new Command.ExecuteHandler( this.OnPaste ),
									    new Command.UpdateHandler(  this.OnPasteUpdate) ),
			    new CommandConnector( "Delete", 
									    new Command.ExecuteHandler( this.OnDelete ),
									    new Command.UpdateHandler(  this.OnCutCopyDeleteUpdate) ),

			    new CommandConnector( "Rename", 
									    new Command.ExecuteHandler( this.OnRename ),
									    new Command.UpdateHandler(  this.OnRenameUpdate) )
            };

            // Return our command connectors
            return commandConnectors;
        }

        #endregion
        //***********************************************************

        #region Initialize

        /// <summary>
        /// Builds the ImageList for our TreeControl.
        /// </summary>
        private System.Windows.Forms.ImageList BuildImageList()
        {
            ImageListBuilder imageListBuilder = new ImageListBuilder();

            string bitmapDirectory = "IRPresentation.Resources.SpecificationTreeBitmaps.";

            // Add the project image
            this.projectImageIndex 
                = imageListBuilder.AddFromResource( bitmapDirectory + "Project.bmp",
                                                    System.Reflection.Assembly.GetExecutingAssembly() );

            // Add the screen image
            this.screenImageIndex 
                = imageListBuilder.AddFromResource( bitmapDirectory + "Screen.bmp",
                                                    System.Reflection.Assembly.GetExecutingAssembly() );

            // Add the simple text image
            this.simpleTextImageIndex
                = imageListBuilder.AddFromResource( bitmapDirectory + "TextSection.bmp",
                                                    System.Reflection.Assembly.GetExecutingAssembly() );

            // Return our image list
            return imageListBuilder.ImageList;
        }

        /// <summary>
        /// Select the tree node representing the Current <see cref="BaseModel"/>
        /// </summary>
        private void SelectCurrentModel()
        {
            // Get the current model
            BaseModel currentModel = null;
            
            if (null != this.ProjectModel)
            {
                    currentModel = ProjectModel.CurrentModel;
            }

            // If there is not current model, deselect everyone then leave
            if ( null == currentModel )
            {
                // With no current model, nothing may stay selected, otherwise a stale node would
                // keep driving the command state.
                tree.DeselectAll();
                return;
            }
            
            // Find the node in the tree with the same tag as our model
            Node foundNode = FindNodeWithTag(tree.Nodes, currentModel);

            // Select it!
            tree.SelectedNode = foundNode;
        }

        /// <summary>
        /// Finds the first node in the collection with the given tag
        /// </summary>
        /// <param name="nodes">The collection of <see cref="Node"/>s we search.</param>
        /// <param name="tag">The tag for which we search.</param>
        /// <returns>Null, if the tag was not found.</returns>
        private Node FindNodeWithTag(NodeCollection nodes, object tag)
        {
            // Go thru each node in the collection
            foreach( Node node in nodes )
            {
                // if the nodes tag is what we're looking for, then return the node
                if ( node.Tag == tag )
                {
                    // Tags are compared by reference, so a clone of a model is never matched; only
                    // the exact instance loaded by ConfigureNode is found.
                    return node;
                }

                // check children
                Node childNode = FindNodeWithTag( node.Nodes, tag );

                // if we find it in the child, then return it
                if ( null != childNode )
                {
                    return childNode;
                }
            }

            // we did not find it
            return null;
        }

        /// <summary>
        /// Load our project model.
        /// </summary>
		private void LoadProject()
		{
            // A different ProjectModel instance, including a change to or from null, means the
            // whole tree is rebuilt and expanded. The same instance is updated in place so
            // expansion and selection survive a refresh.
            bool reExpandTree = (this.oldProjectModel != this.ProjectModel);

            if (reExpandTree)
            {
                this.oldProjectModel = this.ProjectModel;
                tree.Nodes.Clear();
            }

            NodeCollection nodes = tree.Nodes;

            // If we don't have a project model
            if (null == ProjectModel)
            {
                // Clear all nodes
                nodes.Clear();
            }
            else
            {
                // If the root collection ever holds more than one node, projectNode stays null and
                // ConfigureNode would throw; LoadProject keeps the root at exactly one node.
                Node projectNode = null;

                // If our project does not exist, create it
                if (nodes.Count == 0)
                {
                    projectNode = new Node();
                    nodes.Add(projectNode);
                }
                // If our project already exists, use it
                else if (nodes.Count == 1)
                {
                    projectNode = nodes[0];
                }

                ConfigureNode(projectNode, ProjectModel);
                LoadGroup(projectNode.Nodes, ProjectModel);
            }
            
            if (reExpandTree)
            {
                tree.ExpandAll();
            }

		}

        /// <summary>
        /// Loads a group model and all the children into the specified <see cref="NodeCollection"/>
        /// </summary>
        /// <param name="nodes">The <see cref="NodeCollection"/> in which we load our <see cref="GroupModel"/>.</param>
        /// <param name="groupModel">The <see cref="GroupModel"/> we're loading</param>
        private void LoadGroup(NodeCollection nodes, GroupModel groupModel)
        {
            // load and or maintain our current children
            for(int i = 0; i < groupModel.Count; i++)
            {
                // get the child
                BaseModel model = groupModel[i];

                Node node = null;

                // If the node exists at this position
                if (i < nodes.Count)
                {
                    // get the node
                    node = nodes[i];

                    // if the wrong model is in this "slot", try and find the right one
                    if (node.Tag != model)
                    {
                        // If we're not at the end, check if the model is where it's supposed to be
                        if ((i + 1) < nodes.Count && nodes[i + 1].Tag == model)
                        {
                            // If it is where it's supposed to be, remove
                            // the model that's in the slot so it
                            // will be removed when we "clean out the extras"
                            node = nodes[i + 1];
                            // The node holding model i sits one slot late, so the stale node at i
                            // is removed and the next node slides into i; without this every later
                            // node would be rebuilt from scratch.
                            nodes.RemoveAt(i);
                        }
                        // If we're not at the end and we might have already
                        // added a new model to the end (so the lists are out
                        // of sync)...
                        else if ((i + 1) < groupModel.Count &&
                                        nodes[i].Tag == groupModel[i + 1])
                        {
                            // create our node...
                            node = new Node();

                            // and insert it in this "slot".
                            nodes.Insert(i, node);
                        }
                    }
                }
                else
                {
                    // create a node
                    node = new Node();

                    // and insert it in the last "slot".
                    nodes.Add(node);
                }

                // configure the node
                ConfigureNode(node, model);
                                
                // recurse into child lists
                if (model is GroupModel)
                {
                    // Recursion keeps the same slot-by-slot matching for each nested group, so
                    // unchanged subtrees keep their nodes and expansion state.
                    LoadGroup(node.Nodes, (GroupModel)model);
                }
            }

            // pull out any child models beyond the current child models
            for (int j = nodes.Count - 1; j > (groupModel.Count - 1); j--)
            {
                // Counting down keeps the indices still to be removed valid. With 5 nodes and 3
                // models, nodes 4 and 3 are removed, leaving 0..2. With an empty group every node
                // is removed.
                nodes.RemoveAt(j);
            }
        }

        /// <summary>
        /// Configures a <see cref="Node"/> to reflect the data in a <see cref="BaseModel"/>
        /// </summary>
        /// <param name="node">The <see cref="Node"/> we want to lay pipe for.  Node 'n' diggin, 'n' diggin...'</param>
        /// <param name="baseModel">The <see cref="BaseModel"/> containing the data we want to display.</param>
        private void ConfigureNode(Node node, BaseModel baseModel)
        {
            // Bind the model to the node
            node.Tag = baseModel;

            // Set the default text
            node.Text = baseModel.Name;

            // Set the image for the model
            if (baseModel is ProjectModel)
            {
                node.ImageIndex = this.projectImageIndex;
            }
            else if (baseModel is ScreenModel)
            {
                node.ImageIndex = this.screenImageIndex;
            }
            else if (baseModel is SimpleTextModel)
            {
                node.ImageIndex = this.simpleTextImageIndex;
            }
        }

        #endregion
        //***********************************************************

        #region Utility

        /// <summary>
        /// Get the current selected <see cref="BaseModel"/>
        /// </summary>
        /// <returns></returns>
        private BaseModel GetSelectedModel()
        {
            Node node = this.tree.SelectedNode;

            if (node != null)
            {
                BaseModel model = node.Tag as BaseModel;
                return model;
            }
            return null;
        }

        /// <summary>
        /// Can rename the currently selected model.
        /// </summary>
        /// <returns>Whether or not the cuurrent <see cref="BaseModel"/> can be renamed.</returns>
        private bool CanRename()
        {
            // The project root can't be renamed; it is also excluded from cut, copy and delete in
            // OnCutCopyDeleteUpdate.
            return
                ProjectModel != null &&
                ProjectModel.CurrentModel != null &&
                ProjectModel.CurrentModel != ProjectModel;
        }

        /// <summary>
        /// Determines whether a new model of this type can
        /// be added to an existing model of this type.
        /// </summary>
        /// <param name="currentModel"></param>
        /// <param name="addAsChild">Whether to add as a child, or as a sibling.</param>
        /// <returns></returns>
        private static bool ShouldAdd(BaseModel currentModel, out bool addAsChild)
        {
            addAsChild = false;
            bool ret = true;
            if (currentModel is ProjectModel)
            {
                // The project root has no siblings, so anything pasted on it goes in as a child.
                addAsChild = true;
            }
            else if (currentModel is GroupModel)
            {
                // Ask the user whether to paste as a child or a sibling.
                PasteOptionsDialog dlg = new PasteOptionsDialog();
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    addAsChild =
                        dlg.UserChoice ==
                        PasteOptionsDialog.UserChoiceEnum.AsChild;
                }
                else
                {
                    // Cancelling the dialog cancels the paste. For a screen or text section the
                    // paste goes in as a sibling without asking.
                    ret = false;
                }
                dlg.Dispose();
            }

            return ret;
        }

        #endregion
        //*********************************************************

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                dragMoveDownCursor.Dispose();
                dragCopyDownCursor.Dispose();
                dragMoveRightCursor.Dispose();
                dragCopyRightCursor.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
        //*********************************************************

        #region Drag/Drop and Context Support

        /// <summary>
        /// Determines if the dataObject contains
        /// a valid model.  If so, it's returned.
        /// </summary>
        /// <param name="dataObject"></param>
        /// <returns></returns>
        private BaseModel GetValidModelFromDataObject(
                                IDataObject dataObject)
        {
            Type nodeType = typeof(Node);
            BaseModel ret = null;

            // do we have a Node?
            if (dataObject.GetDataPresent(nodeType))
            {
                // is the Node's Tag a valid BaseModel?
                Node d =
                    (Node)dataObject.GetData(nodeType);
                ret = d.Tag as BaseModel;

                // is the object a valid model, maybe it's one
                // we do not want to accept?
                if (ret != null)
                {
                    foreach (Type t in validPasteTypes)
                    {
                        // An exact type comparison, not "is", so subclasses of the listed types
                        // are rejected.
                        if (ret.GetType() == t)
                        {
                            return ret;
                        }
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Determines if we should move the <see cref="BaseModel"/> as a child of
        /// the <paramref name="DropTarget"/>.
        /// </summary>     
        /// <param name="DropTarget">The dropt target.  The object we're interogating.</param>
        /// <param name="e">The data.  The data never lies...</param>
        /// <returns>True, if we should drop the model as a child, False, if we should drop as a sibling.</returns>
        private bool ShouldDropAsChild(Node DropTarget, DragEventArgs e)
        {
            bool retVal = false;

            // make sure the destination is a model man
            BaseModel destinationModel = DropTarget.Tag as BaseModel;

            // anything dropped on the main project goes in as a child
            if (destinationModel is ProjectModel)
            {
                // The project root has no siblings, so a drop on it always goes in as a child.
                retVal = true;
            }
            else if (destinationModel is GroupModel)
            {
                // Compute the location of the drop relative to the control
                Point controlLocation = tree.PointToClient(new Point(e.X, e.Y));

                // Get the location of the DropTarget model
                Rectangle dtBounds = DropTarget.Bounds;

                // Now we'll get the middle of the node, 
                // if we're to the right of the middle we 
                // assume they intend to drop as a child...
                int center = (dtBounds.Left + (dtBounds.Width / 2));

                // We want to Drop as a child irff we're in the right half
                // of the drop target. 
                retVal = (controlLocation.X > center);
            }

            return retVal;
        }

        #endregion
        //*********************************************************

        #region Business Logic (Migrated from ProjectTreeControl)

        #region Editing Support

       /// <summary>
		/// Cut the current selection.
		/// </summary>
		public void OnCut(Command cmd)
		{
            // Copy the current item in the clipboard
			OnCopy(cmd);

            // Delete the current item
            OnDelete(cmd);
		}

		/// <summary>
		/// Copy the current selection.
		/// </summary>
		public void OnCopy(Command cmd)
		{
            // put the current model in the clipboard
            BaseModel model = GetSelectedModel();

            // Copy the model into the clipboard
            SafeClipboard.SetDataObject( model.Clone() as BaseModel );
        }

		public void OnDelete(Command cmd)
		{
            BaseModel modelToDelete = GetSelectedModel();
            string msg = string.Format("Are you sure you want to delete '{0}' ?", modelToDelete.Name);

            DialogResult res = SimpleMessageBox.ShowWarning(msg, MessageBoxButtons.YesNo);

            if (res == DialogResult.Yes)
            {
                ProjectModel.RemoveModel(modelToDelete);
            }
		}
	
		#endregion

        #region Commands
        public void OnCutCopyDeleteUpdate(Command cmd)
        {
            // Enable/Disable button
            cmd.Enabled = ProjectModel != null && ProjectModel.CurrentModel != null && ProjectModel.CurrentModel != ProjectModel && !treeInEditMode;
        }

        public void OnPaste(Command cmd)
        {
            IDataObject dataObject = SafeClipboard.GetDataObject();

            // If data object exists
            if (dataObject != null)
            {
                // we'll be pasting a new model into the
                // currently selected model, assuming there is
                // a currently selected model...
                BaseModel newModel = null;
                // The first listed type found on the clipboard wins; the order of validPasteTypes
                // decides which one.
                foreach (Type t in validPasteTypes)
                {
                    if (dataObject.GetDataPresent(t))
                    {
                        newModel = (BaseModel)dataObject.GetData(t);
                        break;
                    }
                }

                // if we have a model to paste...
                if (newModel != null)
                {
                    // determine if we're to paste into
                    // the current model...
                    BaseModel currentModel =
                        GetSelectedModel();
                    bool addAsChild;
                    // currentModel can be null here if nothing is selected; ShouldAdd then returns
                    // true with addAsChild false.
                    if (ShouldAdd(currentModel, out addAsChild))
                    {
                        // if so...do it... like...
                        ProjectModel.AddModel(currentModel, 
                                                        newModel, 
                                                        addAsChild);
                    }
                }
            }
        }

        public void OnPasteUpdate(Command cmd)
        {
            bool enabled = false;

            IDataObject dataObject = SafeClipboard.GetDataObject();

            if (dataObject != null)
            {
                foreach (Type t in this.validPasteTypes)
                {
                    if (dataObject.GetDataPresent(t))
                    {
                        enabled = true;
                        break;
                    }
                }
            }

            // Enable the command only when there is a current model
            cmd.Enabled = (ProjectModel == null || ProjectModel.CurrentModel == null) ? false : enabled;

        }

        public void OnRename(Command cmd)
        {
            Node node = this.tree.SelectedNode;
            BaseModel model = node.Tag as BaseModel;
            
            node.BeginEdit();
        }

        public void OnRenameUpdate(Command cmd)
        {
            // Enable/Disable button
            cmd.Enabled = CanRename();
        }
        
        #endregion
        //*********************************************************
        #endregion

        #region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.tree = new Crownwood.DotNetMagic.Controls.TreeControl();
            this.SuspendLayout();
            // 
            // tree
            // 
            this.tree.AllowDrop = true;
            this.tree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tree.FocusNode = null;
            this.tree.GroupFont = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
            this.tree.HotBackColor = System.Drawing.Color.Empty;
            this.tree.HotForeColor = System.Drawing.Color.Empty;
            this.tree.Location = new System.Drawing.Point(0, 0);
            this.tree.Name = "tree";
            this.tree.SelectedNode = null;
            this.tree.SelectedNoFocusBackColor = System.Drawing.SystemColors.Control;
            this.tree.SelectMode = Crownwood.DotNetMagic.Controls.SelectMode.SingleSelect;
            this.tree.Size = new System.Drawing.Size(150, 150);
            this.tree.TabIndex = 0;
            this.tree.Text = "tree";
            this.tree.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.tree_GiveFeedback);
            this.tree.AfterLabelEdit += new Crownwood.DotNetMagic.Controls.LabelEditEventHandler(this.tree_AfterLabelEdit);
            this.tree.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tree_MouseUp);
            this.tree.AfterSelect += new Crownwood.DotNetMagic.Controls.NodeEventHandler(this.tree_AfterSelect);
            this.tree.NodeDrag += new Crownwood.DotNetMagic.Controls.StartDragEventHandler(this.tree_NodeDrag);
            this.tree.BeforeLabelEdit += new Crownwood.DotNetMagic.Controls.LabelEditEventHandler(this.tree_BeforeLabelEdit);
            this.tree.NodeDragOver += new Crownwood.DotNetMagic.Controls.NodeDragDropEventHandler(this.tree_NodeDragOver);
            this.tree.NodeDragDrop += new Crownwood.DotNetMagic.Controls.NodeDragDropEventHandler(this.tree_NodeDragDrop);
            // 
            // RequirementsControl
            // 
            this.Controls.Add(this.tree);
            this.Name = "RequirementsControl";
            this.ResumeLayout(false);

        }
        #endregion
        //*********************************************************

        #region Tree Event Handlers
        /// <summary>
        /// Handle the 'AfterSelect' event from the tree view.
        /// </summary>
        private void tree_AfterSelect(TreeControl tc, NodeEventArgs e)
        {
            // Get the model associated with the node
            BaseModel baseModel = e.Node.Tag as BaseModel;

            // Make the model associated with the node the current model, or null if it's not a BaseModel.
            ProjectModel.CurrentModel = baseModel;
        }

        /// <summary>
        /// Handle the 'AfterLabelEdit' event from the tree view.
        /// </summary>
        private void tree_AfterLabelEdit(TreeControl tc, LabelEditEventArgs e)
        {

            // Cleared first so every return path below ends edit mode and re-enables the editing
            // commands.
            treeInEditMode = false;

            Node node = e.Node;
            BaseModel model = node.Tag as BaseModel;

            // Trim the label
            e.Label = e.Label.Trim();

            // If we cancel the edit event, the node will revert to the orginial name
            // if we have the new value just make sure that the node name get's set 
            // and set e.Cancel = false after assingn the model.name = e.label
            string labelName = e.Label;

            // cancel
            e.Cancel = true;

            // Zero length name
            if (labelName.Length == 0)
            {
                // Warn the user
                SimpleMessageBox.ShowWarning("We're sorry, but must be at least one alpha-numeric character.");
                return;
            }

            if (labelName == "None")
            {
                // Warn the user
                SimpleMessageBox.ShowWarning("We're sorry, but the screen name can't be 'None'.");
                return;
            }

            // A renamed screen
            if (model is ScreenModel && model.Name != labelName )
            {
                // Get the project
                ProjectModel project = ProjectModel;

                // If not unique
                if ( !project.IsUniqueScreenModelName(labelName) )
                {
                    // Warn the user
                    SimpleMessageBox.ShowWarning("We're sorry, but the screen name must be unique among all screen names in the project.");
                    return;
                }

            }

            // Set the name on the model  
            model.Name = e.Label;

            e.Cancel = false;
        }

        /// <summary>
        /// Handle the 'BeforeLabelEdit' event from the tree view.
        /// </summary>
		private void tree_BeforeLabelEdit( TreeControl tc, LabelEditEventArgs e)
		{
            bool enabled = CanRename();
            // The edit-mode flag follows the same rule as Rename, so a refused edit never disables
            // the other commands.
            treeInEditMode = enabled;
            e.Cancel = !enabled;
		}

        private void tree_MouseUp(object sender, MouseEventArgs e)
        {
            if ( e.Button == MouseButtons.Right )
            {
                PopupMenu contextMenu = guiBuilder.RequirementContextMenu;

                // The point is mapped from this control's coordinates, not the tree's; this works
                // while the tree is docked to fill at origin (0,0).
                contextMenu.TrackPopup( this.PointToScreen( new Point(e.X, e.Y) ) );
            }
        }

        #endregion
        //*********************************************************

        #region Drag Drop Event Handling

        private void tree_NodeDrag(TreeControl tc,
                                StartDragEventArgs e)
        {
            // Cancel the drag if it is the ProjectModel
            e.Cancel = ((Node)e.Node).Tag is ProjectModel;
        }

        private void tree_NodeDragOver(TreeControl tc, 
                                        Node n, 
                                        DragEventArgs e)
        {
            // Assume we will never drop as child.
            dropAsChild = false;

            // assume that this is an invalid drop location, 
            // and that it is, therefore, a none drop effect:
            e.Effect = DragDropEffects.None;

            // is the data a valid model to drop?
            BaseModel draggedModel =
                GetValidModelFromDataObject(e.Data);

            // is the target model of the appropriate type?
            BaseModel targetModel = n.Tag as BaseModel;

            // should we copy rather that move?
            bool copyModel =
                ((e.KeyState & copyKey) !=
                    0);

            // we want to move top-level to top-level or 
            // copy to top-level...
            bool topToTop =
                (draggedModel == targetModel &&
                    copyModel);

            // if the model is of a valid type and the drop location
            // is of a valid type
            if (draggedModel != null)
            {
                // does the model being dragged accept
                // the target model as compatible data?

                // we want to allow hyper-drag...but not to self...unless
                // we're copying...
                if (draggedModel != targetModel || topToTop)
                {
                    // if the target model is not a child of the model being dragged
                    if (!draggedModel.IsAncestorOf(targetModel))
                    {
                        // determine if we should drop as a child or a sibling
                        dropAsChild = ShouldDropAsChild(n, e);

                        // allow the copy effect.
                        e.Effect =
                            copyModel ? DragDropEffects.Copy : DragDropEffects.Move;
                    }
                }
            }
        }

        private void tree_NodeDragDrop(TreeControl tc,
                                        Node n,
                                        DragEventArgs e)
        {
            // get the model being dragged
            BaseModel under = GetValidModelFromDataObject(e.Data);

            if (under != null)
            {
                BaseModel over =
                    n.Tag as BaseModel;

                // The copy/move decision is read again from the key state at drop time rather than
                // from the effect chosen during drag-over.
                bool copy = ((e.KeyState & copyKey) != 0);
                if (copy)
                {
                    // copy
                    under = under.Clone() as BaseModel;
                }
                else
                {
                    // delete
                    ProjectModel.RemoveModel(under);
                }

                // add as child or sibling
                bool addAsChild = ShouldDropAsChild(n, e);
                // Child or sibling is recomputed from the drop point, using the same rule as the
                // cursor shown during drag-over.
                ProjectModel.AddModel(over, under,
                                            addAsChild);
            }
        }

        private void tree_GiveFeedback(object sender, 
                                                GiveFeedbackEventArgs e)
        {
            e.UseDefaultCursors = true;
            // Move is tested before Copy, so when both bits are set the move cursors are used.
            // With neither set, the system cursors apply.
            if ((e.Effect & DragDropEffects.Move) != 0)
            {
                e.UseDefaultCursors = false;
                Cursor.Current = dropAsChild ? dragMoveRightCursor : dragMoveDownCursor;
            }
            else if ((e.Effect & DragDropEffects.Copy) != 0)
            {
                e.UseDefaultCursors = false;
                Cursor.Current = dropAsChild ? dragCopyRightCursor : dragCopyDownCursor;
            }
        }

        #endregion


    }

}
