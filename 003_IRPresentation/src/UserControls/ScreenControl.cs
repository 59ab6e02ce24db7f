/*
 * Shows one ScreenModel in three tab pages: Design and Simulate hold flow-chart views, and
 * Describe holds a text view. Each page holds exactly one child control, and its Tag holds the
 * InteractionEnum that page stands for. Tab selection and the model's Interaction value are kept
 * in step in both directions. Changing tabs writes Interaction, and a model change event reselects
 * the matching tab. Model updates are forwarded to the control on the selected page, and so are
 * print and export.
 */
#region Using directives

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using ZalbeDor;
using IxteTor;
using IRPresentation.Widget;
using IRPresentation.CommandManagement;

using Crownwood.DotNetMagic.Common;
using Crownwood.DotNetMagic.Docking;
using Crownwood.DotNetMagic.Controls;

using TabControl = Crownwood.DotNetMagic.Controls.TabControl;
using TabPage = Crownwood.DotNetMagic.Controls.TabPage;

#endregion

namespace IRPresentation.UserControls
{
	/// <summary>
	/// Summary description for ScreenControl.
	/// </summary>
	public class ScreenControl : UserControl, IModelView, IPrintable, IExportable
	{
		#region Private variables
		private ScreenModel screenModel = null;
		private TabControl tabMain;
		private TabPage pageDesign;
		private TabPage pageDescribe;
			/// <summary>
			/// Stays false until the Load event. Tab changes made while the control is being built
			/// do not push view data into the model.
			/// </summary>
			private bool isLoaded = false;
		private int designImageIndex;
		private int simulateImageIndex;
		private int specifyImageIndex;
		/// <summary>
		/// The delegate is kept so that Dispose can remove the same instance from the model. It is
		/// only non-null when a model was supplied.
		/// </summary>
		private BaseModel.ModelChangeHandler screenModelChangeHandler = null;
		private OfficeExtender officeExtender;
		private TabPage pageSimulate;
		private System.ComponentModel.IContainer components;
		#endregion Private variables

		public ScreenControl
			(ScreenModel screenModel,
			ApplicationSettings applicationSettings,
			WidgetFactory widgetFactory,
			GuiBuilder guiBuilder)
		{
			// The InitializeComponent() call is required for Windows Forms designer support.
			InitializeComponent();
			isLoaded = false;
			this.screenModel = screenModel;
			// This must run before the ImageIndex assignments below, because BuildImageList is
			// what sets the three index fields.
			this.tabMain.ImageList = this.BuildImageList();
			DesignFlowControl designFlowControl =
				new DesignFlowControl(screenModel, applicationSettings, widgetFactory, guiBuilder);
			designFlowControl.Dock = DockStyle.Fill;
			this.pageDesign.Controls.Add(designFlowControl);
			// UpdateControlFromModel and tabMain_SelectionChanging cast every page Tag to
			// InteractionEnum. All three pages must be tagged before either can run.
			this.pageDesign.Tag = InteractionEnum.Design;
			pageDesign.ImageIndex = designImageIndex;
			SimulateFlowControl simulateFlowControl =
				new SimulateFlowControl(screenModel, applicationSettings, widgetFactory, guiBuilder);
			simulateFlowControl.Dock = DockStyle.Fill;
			this.pageSimulate.Controls.Add(simulateFlowControl);
			this.pageSimulate.Tag = InteractionEnum.Simulate;
			pageSimulate.ImageIndex = simulateImageIndex;
			ScreenTextControl screenTextControl =
				new ScreenTextControl(screenModel, applicationSettings);
			screenTextControl.Dock = DockStyle.Fill;
			this.pageDescribe.Controls.Add(screenTextControl);
			this.pageDescribe.Tag = InteractionEnum.Specify;
			pageDescribe.ImageIndex = specifyImageIndex;
			// Selects the page that matches the model's current Interaction. Pages are tagged by
			// now and isLoaded is still false, so this selection writes nothing back to the model.
			this.UpdateControlFromModel();
			if (this.screenModel != null)
			{
				this.screenModelChangeHandler =
					new BaseModel.ModelChangeHandler(this.ScreenModel_OnModelChange);
				this.screenModel.AddModelChangeEventHandler(this.screenModelChangeHandler);
			}
		}

		/// <summary>
		/// Update the screen widgets to match the state of the screen model.
		/// </summary>
		private void UpdateControlFromModel()
		{
			if (this.screenModel != null)
			{
				// If no page matches the model's Interaction, the current selection is left
				// unchanged.
				foreach (TabPage page in tabMain.TabPages)
				{
					if (((InteractionEnum)page.Tag) == this.screenModel.Interaction)
					{
						tabMain.SelectedTab = page;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				if (screenModelChangeHandler != null)
				{
					this.screenModel.RemoveModelChangeEventHandler(this.screenModelChangeHandler);
				}
			}
			base.Dispose(disposing);
		}
		
		
		private ImageList BuildImageList()
		{
			ImageListBuilder imageListBuilder = new ImageListBuilder();
			string root = "IRPresentation.Resources.ScreenTabBitmaps.";
			designImageIndex = imageListBuilder.AddFromResource(root + "Design.bmp",
				System.Reflection.Assembly.GetExecutingAssembly());
			simulateImageIndex = imageListBuilder.AddFromResource(root + "Simulate.bmp",
				System.Reflection.Assembly.GetExecutingAssembly());
			specifyImageIndex = imageListBuilder.AddFromResource(root + "Specify.bmp",
				System.Reflection.Assembly.GetExecutingAssembly());
			return imageListBuilder.ImageList;
		}

		/// <summary>
		/// Relies on each page holding exactly one child control, which the constructor adds.
		/// </summary>
		private Control GetCurrentControl()
		{
			TabPage page = tabMain.SelectedTab;
			return page.Controls[0];
		}

		#region Public methods and properties
		public BaseModel Model
		{
			get
			{
				return screenModel;
			}
		}
		
		/// <summary>
		/// Asks each IModelView child of the selected page to write its edits into the model.
		/// Children that are not IModelView are skipped.
		/// </summary>
		public void UpdateModelData()
		{
			TabPage page = tabMain.SelectedTab;
			foreach (Control control in page.Controls)
			{
				IModelView modelView = control as IModelView;
				if (modelView != null)
				{
					modelView.UpdateModelData();
				}
			}
			// When Design is showing, the design page's flow control is also told to call
			// UpdateScreenModelBitmap.
			if (this.pageDesign.Selected)
			{
				BaseFlowControl flowControl = pageDesign.Controls[0] as BaseFlowControl;
				flowControl.UpdateScreenModelBitmap();
			}
		}
		#endregion Public methods and properties

		#region IPrintable Members

		/// <summary>
		/// The control on the current page must implement IPrintable, because the cast result is
		/// used without a check.
		/// </summary>
		public void Print()
		{
			Control control = this.GetCurrentControl();
			IPrintable printableControl = control as IPrintable;
			printableControl.Print();
		}

		#endregion

		#region IExportable Members

		/// <summary>
		/// Returns false when the current page's control is not IExportable, or when that control
		/// reports it cannot export.
		/// </summary>
		public bool CanExport
		{
			get
			{
				IExportable exportableControl = this.GetCurrentControl() as IExportable;
				if (exportableControl != null && exportableControl.CanExport)
				{
					return true;
				}
				return false;
			}
		}

		public void Export(string defaultPath)
		{
			IExportable exportableControl = this.GetCurrentControl() as IExportable;
			if (exportableControl != null && exportableControl.CanExport)
			{
				exportableControl.Export(defaultPath);
			}
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tabMain = new Crownwood.DotNetMagic.Controls.TabControl();
			this.pageDesign = new Crownwood.DotNetMagic.Controls.TabPage();
			this.pageSimulate = new Crownwood.DotNetMagic.Controls.TabPage();
			this.pageDescribe = new Crownwood.DotNetMagic.Controls.TabPage();
			this.officeExtender = new Crownwood.DotNetMagic.Controls.OfficeExtender(this.components);
			this.tabMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabMain
			// 
			this.tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabMain.Location = new System.Drawing.Point(0, 0);
			this.tabMain.Name = "tabMain";
			this.officeExtender.SetOffice2003BackColor(this.tabMain, Crownwood.DotNetMagic.Controls.Office2003Color.Normal);
			this.tabMain.OfficeDockSides = false;
			this.tabMain.OfficeHeaderBorder = true;
			this.tabMain.OfficeStyle = Crownwood.DotNetMagic.Controls.OfficeStyle.Arctic;
			this.tabMain.PositionTop = true;
			this.tabMain.SelectedIndex = 0;
			this.tabMain.ShowDropSelect = false;
			this.tabMain.Size = new System.Drawing.Size(360, 304);
			this.tabMain.TabIndex = 1;
			this.tabMain.TabPages.AddRange(new Crownwood.DotNetMagic.Controls.TabPage[] {
																						   this.pageDesign,
																						   this.pageSimulate,
																						   this.pageDescribe});
			this.tabMain.TextTips = true;
			this.tabMain.SelectionChanging += new Crownwood.DotNetMagic.Controls.SelectTabHandler(this.tabMain_SelectionChanging);
			this.tabMain.SelectionChanged += new Crownwood.DotNetMagic.Controls.SelectTabHandler(this.tabMain_SelectionChanged);
			// 
			// pageDesign
			// 
			this.pageDesign.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(241)), ((System.Byte)(240)), ((System.Byte)(227)));
			this.pageDesign.InactiveBackColor = System.Drawing.Color.Empty;
			this.pageDesign.InactiveTextBackColor = System.Drawing.Color.Empty;
			this.pageDesign.InactiveTextColor = System.Drawing.Color.Empty;
			this.pageDesign.Location = new System.Drawing.Point(1, 24);
			this.pageDesign.Name = "pageDesign";
			this.officeExtender.SetOffice2003BackColor(this.pageDesign, Crownwood.DotNetMagic.Controls.Office2003Color.Normal);
			this.pageDesign.SelectBackColor = System.Drawing.Color.Empty;
			this.pageDesign.SelectTextBackColor = System.Drawing.Color.Empty;
			this.pageDesign.SelectTextColor = System.Drawing.Color.Empty;
			this.pageDesign.Size = new System.Drawing.Size(358, 279);
			this.pageDesign.TabIndex = 4;
			this.pageDesign.Title = "Design";
			this.pageDesign.ToolTip = "Edit the screen layout";
			// 
			// pageSimulate
			// 
			this.pageSimulate.InactiveBackColor = System.Drawing.Color.Empty;
			this.pageSimulate.InactiveTextBackColor = System.Drawing.Color.Empty;
			this.pageSimulate.InactiveTextColor = System.Drawing.Color.Empty;
			this.pageSimulate.Location = new System.Drawing.Point(1, 24);
			this.pageSimulate.Name = "pageSimulate";
			this.officeExtender.SetOffice2003BackColor(this.pageSimulate, Crownwood.DotNetMagic.Controls.Office2003Color.Normal);
			this.pageSimulate.SelectBackColor = System.Drawing.Color.Empty;
			this.pageSimulate.Selected = false;
			this.pageSimulate.SelectTextBackColor = System.Drawing.Color.Empty;
			this.pageSimulate.SelectTextColor = System.Drawing.Color.Empty;
			this.pageSimulate.Size = new System.Drawing.Size(358, 279);
			this.pageSimulate.TabIndex = 5;
			this.pageSimulate.Title = "Simulate";
			this.pageSimulate.ToolTip = "Simulate a running screen";
			// 
			// pageDescribe
			// 
			this.pageDescribe.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(241)), ((System.Byte)(240)), ((System.Byte)(227)));
			this.pageDescribe.InactiveBackColor = System.Drawing.Color.Empty;
			this.pageDescribe.InactiveTextBackColor = System.Drawing.Color.Empty;
			this.pageDescribe.InactiveTextColor = System.Drawing.Color.Empty;
			this.pageDescribe.Location = new System.Drawing.Point(1, 24);
			this.pageDescribe.Name = "pageDescribe";
			this.officeExtender.SetOffice2003BackColor(this.pageDescribe, Crownwood.DotNetMagic.Controls.Office2003Color.Normal);
			this.pageDescribe.SelectBackColor = System.Drawing.Color.Empty;
			this.pageDescribe.Selected = false;
			this.pageDescribe.SelectTextBackColor = System.Drawing.Color.Empty;
			this.pageDescribe.SelectTextColor = System.Drawing.Color.Empty;
			this.pageDescribe.Size = new System.Drawing.Size(358, 279);
			this.pageDescribe.TabIndex = 3;
			this.pageDescribe.Title = "Describe";
			this.pageDescribe.ToolTip = "Edit the screen specification";
			// 
			// ScreenControl
			// 
			this.Controls.Add(this.tabMain);
			this.Name = "ScreenControl";
			this.officeExtender.SetOffice2003BackColor(this, Crownwood.DotNetMagic.Controls.Office2003Color.Normal);
			this.Size = new System.Drawing.Size(360, 304);
			this.Load += new System.EventHandler(this.ScreenControl_Load);
			this.tabMain.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Here SelectedTab still refers to the old page, so UpdateModelData saves the edits from
		/// the page being left. The model's Interaction is then set to the new page's tag.
		/// </summary>
		private void tabMain_SelectionChanging(TabControl sender, TabPage oldPage, TabPage newPage)
		{
			if (this.screenModel != null)
			{
				if (isLoaded)
				{
					this.UpdateModelData();
				}
				screenModel.Interaction = (InteractionEnum) newPage.Tag;

			}
		}

		/// <summary>
		/// Moves keyboard focus to the new page's view. Pages with no child control are skipped.
		/// </summary>
		private void tabMain_SelectionChanged(TabControl sender, TabPage oldPage, TabPage newPage)
		{
			if (newPage.Controls.Count > 0)
			{
				newPage.Controls[0].Focus();
			}
		}
		private void ScreenControl_Load(object sender, System.EventArgs e)
		{
			this.isLoaded = true;
		}

		/// <summary>
		/// Raised by the model when it changes, for example when its Interaction is set elsewhere.
		/// The tab selection then follows it.
		/// </summary>
		private void ScreenModel_OnModelChange(object model, EventArgs eventArgs)
		{
			this.UpdateControlFromModel();
		}
		#endregion Event handlers

	}
}
