using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZalbeDor.Widget;
using IRPresentation.CommandManagement;
using IRPresentation.Dialog;
using IRPresentation.Widget;
using IxteTor;
using ZalbeDor;
using IxteTor.Change;
using CommandManagement;
using Crownwood.DotNetMagic.Controls;
using LabelEditEventArgs = Crownwood.DotNetMagic.Controls.LabelEditEventArgs;

namespace IRPresentation.UserControls
{
	/// <summary>
	/// User control for viewing, editing, and using widgets.
	/// </summary>
	public class WidgetsControl : BaseControl
	{
		private Crownwood.DotNetMagic.Controls.TreeControl tree;
		private readonly WidgetFactory widgetFactory;
		private System.Windows.Forms.OpenFileDialog openImageFileDialog;
		private Crownwood.DotNetMagic.Controls.Node customNode;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Constructor for WidgetsControl.
		/// </summary>
		public WidgetsControl(WidgetFactory widgetFactory, ApplicationSettings applicationSettings) : 
			base(applicationSettings)
		{
			InitializeComponent();

			tree.SetTreeControlStyle(TreeControlStyles.GroupOfficeLight);
			tree.LineVisibility = LineBoxVisibility.Nowhere;

			this.widgetFactory = widgetFactory;
			tree.ImageList = this.widgetFactory.WidgetImageList;

			Node standardNode = new Node("Standard");
			tree.Nodes.Add(standardNode);

			customNode = new Node("Custom");
			tree.Nodes.Add(customNode);

			LoadStandardWidgets(standardNode);
			tree.ExpandAll();
		}


		/// <summary>
		/// Loads the standard widgets into the tree.
		/// </summary>
		/// <param name="standardNode">The parent node for the standard widgets.</param>
		private void LoadStandardWidgets(Node standardNode)
		{
			int imageIndex = 0;
			foreach (WidgetFactory.WidgetBuilder factoryBuilder in widgetFactory.WidgetBuilders)
			{
				WidgetModelCollection widgetModelCollection = new WidgetModelCollection();
				widgetModelCollection.Name = factoryBuilder.Name;
				widgetModelCollection.Add(factoryBuilder.CreateModel());

				Node node = new Node(factoryBuilder.Name);
				node.Tag = widgetModelCollection;
				node.ImageIndex = imageIndex++;

				standardNode.Nodes.Add(node);
			}
		}


		/// <summary>
		/// Clean up any resources being used
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// Refreshes the UI from ApplicationSettings.
		/// </summary>
		protected override void RefreshFromApplicationSettings()
		{
			base.RefreshFromApplicationSettings();

			LoadCustomWidgets();
		}


		/// <summary>
		/// Reloads the UI from the model.
		/// </summary>
		protected override void RefreshFromModel()
		{
			base.RefreshFromModel();

			// We change the enabled, forecolor, and image list
			// based on whether the design view is active or not.

			if (IsDesignViewActive()) 
			{
				tree.Enabled      = true;
				tree.ForeColor    = SystemColors.ControlText;
				tree.ImageList    = widgetFactory.WidgetImageList;
			}
			else
			{
				tree.Enabled      = false;
				tree.ForeColor    = SystemColors.GrayText;
				tree.ImageList    = widgetFactory.GrayWidgetImageList;
			}
		}


		/// <summary>
		/// Creates an array of CommandConnectors that this control will support.
		/// </summary>
		/// <returns>The CommandConnectors for this control.</returns>
		protected override CommandConnector[] CreateCommandConnectors()
		{
			CommandConnector[] connectors = new CommandConnector[]
				{
					new CommandConnector("Delete", new Command.ExecuteHandler(OnDelete), new Command.UpdateHandler(OnDeleteUpdate)),
					new CommandConnector("Rename", new Command.ExecuteHandler(OnRename), new Command.UpdateHandler(OnRenameUpdate))
				};

			return connectors;  
		}


		/// <summary>
		/// Loads the custom widgets into the tree.
		/// </summary>
		private void LoadCustomWidgets()
		{
			int numberOfWidgetsAdded = 0;
			BaseModelCollection customWidgets = ApplicationSettings.CustomWidgets;

			for (int i = 0; i < customWidgets.Count; i++)
			{
				WidgetModelCollection customWidget = customWidgets[i] as WidgetModelCollection;
				Node node = null;

				// Existing child nodes are reused by position, so node i always shows
				// CustomWidgets[i]; new nodes are added only when the settings list is longer than
				// the tree.
				if (i < customNode.Nodes.Count) 
				{
					node = customNode.Nodes[i];
				}
				else 
				{
					node = new Node();
					numberOfWidgetsAdded++;
					customNode.Nodes.Add(node);
				}

				node.Text = customWidget.Name;
				node.Tag  = customWidget;
				node.ImageIndex = CalculateCustomWidgetImageIndex(customWidget);

				// Only the first newly appended node is scrolled into view and selected, so a
				// newly saved custom widget becomes the selection; nothing is selected when no
				// node was added.
				if (numberOfWidgetsAdded == 1) 
				{
					tree.EnsureDisplayed(node);
					node.Select();
				}
			}

			// Surplus nodes are removed from the end after a deletion, which keeps the node count
			// equal to CustomWidgets.Count.
			while (customNode.Nodes.Count > customWidgets.Count) 
			{
				int lastNodeIndex = customNode.Nodes.Count - 1;
				customNode.Nodes.RemoveAt(lastNodeIndex);
			}
		}


		/// <summary>
		/// Calculate the index into the widget image list for the custom widget.
		/// </summary>
		/// <param name="customWidget">The custom widget.</param>
		/// <returns>The index for the custom widget.</returns>
		private int CalculateCustomWidgetImageIndex(WidgetModelCollection customWidget)
		{
			int imageIndex = widgetFactory.CustomWidgetImageIndex;
			// A custom widget holding exactly one model uses that model's icon; groups of two or
			// more, and empty groups, use the generic custom icon.
			if (customWidget.Count == 1)
			{
				imageIndex = widgetFactory.FindImageIndexForWidgetModel(customWidget[0]);
			}
			return imageIndex;
		}


		/// <summary>
		/// Adds the selected widget to the model, if a model is selected. 
		/// </summary>
		private void AddSelectedWidgetToModel()
		{
			WidgetModelCollection widgetModelCollection = GetSelectedWidgets();
			if (widgetModelCollection != null && IsDesignViewActive()) 
			{
				// The collection is cloned so that the models placed on the screen are separate
				// from the palette entry, which can then be added again.
				widgetModelCollection = widgetModelCollection.Clone() as WidgetModelCollection;

				ScreenModel screenModel = ProjectModel.CurrentModel as ScreenModel;
				// Clearing and refilling CurrentWidgetModels happens inside the SuspendManager
				// scope, so the added widgets end up as the only current widgets on the screen.
				using (SuspendManager suspendManager = new SuspendManager(screenModel.CurrentWidgetModels))
				{
					screenModel.CurrentWidgetModels.Clear();
					foreach (WidgetModel widgetModel in widgetModelCollection)
					{
						if (widgetModel != null)
						{
							ImageWidgetModel imageWidgetModel = widgetModel as ImageWidgetModel;
							// An image widget with no picture prompts the user; if the dialog is
							// cancelled or the load fails, the widget is still added with a null
							// image.
							if (imageWidgetModel != null && imageWidgetModel.Image == null)
							{
								Image image = GetImageFromUser();
								((ImageWidgetModel)widgetModel).Image = image;
							}

							screenModel.WidgetModels.Add(widgetModel);
							screenModel.CurrentWidgetModels.Add(widgetModel);
						}
					}
				}
			}
		}


		/// <summary>
		/// Gets an image from the user.
		/// </summary>
		/// <returns>Image the user selected, or null if there was none.</returns>
		private Image GetImageFromUser()
		{
			Image image = null;

			if (openImageFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				try 
				{
					string fileName = openImageFileDialog.FileName;
					// Any exception from loading the file is reported as a warning, and null is
					// returned.
					image = new Bitmap(fileName);
				}
				catch 
				{
					SimpleMessageBox.ShowWarning("We're sorry, but we could not load the selected bitmap file.");
				}
			}

			return image;
		}


		/// <summary>
		/// Determines whether the selected node is the custom node.
		/// </summary>
		/// <returns></returns>
		private bool IsCustomNodeSelected()
		{
			Node selectedNode = tree.SelectedNode;
			// Only direct children of the Custom node count, so Delete and Rename stay disabled
			// for standard widgets and for the group headers.
			return selectedNode != null && selectedNode.Parent == customNode; 
		}


		/// <summary>
		/// Gets the current selected widget collection.
		/// </summary>
		/// <returns>WidgetModelCollection the user selected, or null if there was none.</returns>
		private WidgetModelCollection GetSelectedWidgets()
		{
			WidgetModelCollection widgetModelCollection = null;
			Node selectedNode = tree.SelectedNode;

			if (selectedNode != null) 
			{
				widgetModelCollection = selectedNode.Tag as WidgetModelCollection;
			}

			return widgetModelCollection;
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support.  Do not modify the
		/// contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tree = new Crownwood.DotNetMagic.Controls.TreeControl();
			this.openImageFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// tree
			// 
			this.tree.AutoEdit = false;
			this.tree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tree.FocusNode = null;
			this.tree.GroupFont = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.tree.HotBackColor = System.Drawing.Color.Empty;
			this.tree.HotForeColor = System.Drawing.Color.Empty;
			this.tree.Location = new System.Drawing.Point(0, 0);
			this.tree.Name = "tree";
			this.tree.SelectedNode = null;
			this.tree.SelectedNoFocusBackColor = System.Drawing.SystemColors.Control;
			this.tree.Size = new System.Drawing.Size(200, 216);
			this.tree.TabIndex = 1;
			this.tree.Text = "treeControl1";
			this.tree.AfterLabelEdit += new Crownwood.DotNetMagic.Controls.LabelEditEventHandler(this.tree_AfterLabelEdit);
			this.tree.NodeDrag += new Crownwood.DotNetMagic.Controls.StartDragEventHandler(this.tree_NodeDrag);
			this.tree.DoubleClick += new System.EventHandler(this.tree_DoubleClick);
			// 
			// openImageFileDialog
			// 
			this.openImageFileDialog.Filter = "All image files(*.bmp,*.gif,*.jpg,*.png,*.ico,*.emf,*.wmf)|*.bmp;*.gif;*.jpg;*.png;*.ico;*.emf;*.wmf|Bitmap files(*.bmp,*.gif,*.jpg,*.png,*.ico)|*.bmp;*.gif;*.jpg;*.png;*.ico|Metafiles(*.emf,*.wmf)|*.emf;*.wmf";
			this.openImageFileDialog.Title = "Open Image";
			// 
			// WidgetsControl
			// 
			this.Controls.Add(this.tree);
			this.Name = "WidgetsControl";
			this.Size = new System.Drawing.Size(200, 216);
			this.ResumeLayout(false);

		}
		#endregion


		/// <summary>
		/// Action method for the OnDelete command.
		/// </summary>
		/// <param name="command">Command associated with this action.</param>
		private void OnDelete(Command command)
		{
			WidgetModelCollection widgetModelCollection = GetSelectedWidgets();
			ApplicationSettings.CustomWidgets.Remove(widgetModelCollection);
		}


		/// <summary>
		/// Update method for the OnDelete command.
		/// </summary>
		/// <param name="command">Command associated with this action.</param>
		private void OnDeleteUpdate(Command command)
		{
			command.Enabled = IsCustomNodeSelected();
		}


		/// <summary>
		/// Action method for the OnRename command.
		/// </summary>
		/// <param name="command">Command associated with this action.</param>
		private void OnRename(Command command)
		{
			Node selectedNode = tree.SelectedNode;
			// This assumes a node is selected; OnRenameUpdate only enables the command when a
			// custom child node is selected.
			selectedNode.BeginEdit();
		}


		/// <summary>
		/// Update method for the OnRename command.
		/// </summary>
		/// <param name="command">Command associated with this action.</param>
		private void OnRenameUpdate(Command command)
		{
			command.Enabled = IsCustomNodeSelected();
		}


		/// <summary>
		/// Called when a widget is double clicked.  Adds the widget to the model.
		/// </summary>
		private void tree_DoubleClick(object sender, EventArgs e)
		{
			if (IsDesignViewActive()) 
			{
				AddSelectedWidgetToModel();
				// The selection is cleared after adding, so a second double-click on empty space
				// adds nothing.
				tree.DeselectAll();
			}
		}


		/// <summary>
		/// Called after a node has stopped editing its label.
		/// </summary>
		/// <param name="tc">Tree control with the label being edited.</param>
		/// <param name="e">LabelEditEventArgs with info about the label's new value.</param>
		private void tree_AfterLabelEdit(TreeControl tc, LabelEditEventArgs e)
		{
			WidgetModelCollection widgetModelCollection = e.Node.Tag as WidgetModelCollection;
		
			string text = e.Label.Trim();
			// Whitespace-only names are rejected, but an accepted name is stored untrimmed, as the
			// user typed it.
			if (text.Length > 0) 
			{
				widgetModelCollection.Name = e.Label;
				e.Cancel = false;
			}
			else
			{
				// If the name is not valid, cancel the change.
				e.Cancel = true;
			}
		}


		private void tree_NodeDrag(TreeControl tc, Crownwood.DotNetMagic.Controls.StartDragEventArgs e)
		{
			WidgetModelCollection widgetModelCollection = e.Node.Tag as WidgetModelCollection;
			// Only nodes tagged with a widget collection can be dragged; the Standard and Custom
			// group nodes cannot.
			e.Cancel = (widgetModelCollection == null);
		}
	}
}
