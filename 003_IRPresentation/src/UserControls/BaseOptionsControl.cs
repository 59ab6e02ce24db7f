/*
 * The combo box holds the screen and widgets that ProjectModel returns for the current screen. A
 * choice made in it is written back into that screen's CurrentWidgetModels.
 */
using System;
using System.Windows.Forms;
using ZalbeDor;
using ZalbeDor.Widget;

namespace IRPresentation.UserControls
{
	/// <summary>
	/// A panel with a list above it of the current screen and its widgets; choosing one there
	/// selects it, and the list follows the selection.
	/// </summary>
	public class BaseOptionsControl : BaseControl
	{
		protected ComboBox cboOptions;
		private bool isLoadingOptions;

		public BaseOptionsControl(ApplicationSettings applicationSettings) : base(applicationSettings)
		{
			InitializeComponent();
		}

		protected override void RefreshFromModel()
		{
			base.RefreshFromModel();
			LoadOptions();
		}

		private void LoadOptions()
		{
			// The flag is raised while the list refills because clearing the items and setting
			// SelectedItem raise SelectedIndexChanged. Without it, the handler would rewrite the
			// screen's selection.
			isLoadingOptions = true;
			try
			{
				cboOptions.BeginUpdate();
				cboOptions.Items.Clear();
				if (ProjectModel != null)
				{
					foreach (BaseModel model in ProjectModel.GetCurrentScreenAndAllWidgetModels())
					{
						cboOptions.Items.Add(model);
					}
				}
				BaseModelCollection selectedModels = GetLowestLevelCurrentModels();
				// The box shows the selection only when exactly one model is selected; with none
				// or several it is left blank.
				cboOptions.SelectedItem = selectedModels.Count == 1 ? selectedModels[0] : null;
				cboOptions.EndUpdate();
			}
			finally
			{
				isLoadingOptions = false;
			}
		}

		private void cboOptions_SelectedIndexChanged(object sender, EventArgs e)
		{
			ScreenModel screenModel = ProjectModel == null ? null : ProjectModel.CurrentModel as ScreenModel;
			if (isLoadingOptions || screenModel == null)
			{
				return;
			}
			using (new SuspendManager(screenModel.CurrentWidgetModels))
			{
				screenModel.CurrentWidgetModels.Clear();
				// Picking the screen itself, which is not a WidgetModel, leaves the widget
				// selection empty.
				WidgetModel widgetModel = cboOptions.SelectedItem as WidgetModel;
				if (widgetModel != null)
				{
					screenModel.CurrentWidgetModels.Add(widgetModel);
				}
			}
		}

		private void InitializeComponent()
		{
			this.cboOptions = new ComboBox();
			this.SuspendLayout();
			this.cboOptions.Dock = DockStyle.Top;
			this.cboOptions.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cboOptions.Size = new System.Drawing.Size(150, 21);
			this.cboOptions.TabIndex = 0;
			this.cboOptions.SelectedIndexChanged += new EventHandler(this.cboOptions_SelectedIndexChanged);
			this.Controls.Add(this.cboOptions);
			this.Name = "BaseOptionsControl";
			this.ResumeLayout(false);
		}
	}
}
