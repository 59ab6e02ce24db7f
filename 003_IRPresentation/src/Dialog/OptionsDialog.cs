/*
 * The grid edits the ApplicationSettings object directly, so there is no apply or cancel step. The
 * Closed handler saves the settings however the form is closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZalbeDor;

namespace IRPresentation.Dialog
{
	/// <summary>
	/// Edits the application settings in a property grid; the changes reach the views through
	/// the settings' change events and are saved on closing.
	/// </summary>
	public class OptionsDialog : Form
	{
		private readonly ApplicationSettings applicationSettings;
		private PropertyGrid propertyGrid;

		public OptionsDialog(ApplicationSettings applicationSettings)
		{
			this.applicationSettings = applicationSettings;
			InitializeComponent();
			propertyGrid.SelectedObject = applicationSettings;
		}

		private void buttonReset_Click(object sender, EventArgs e)
		{
			applicationSettings.Reset();
			// Reset changes the object without going through the grid, so the grid is refreshed to
			// show the new values.
			propertyGrid.Refresh();
		}

		private void OptionsDialog_Closed(object sender, EventArgs e)
		{
			applicationSettings.Save();
		}

		private void InitializeComponent()
		{
			this.propertyGrid = new PropertyGrid();
			Button buttonReset = new Button();
			Button buttonClose = new Button();
			this.propertyGrid.Location = new Point(12, 12);
			this.propertyGrid.Size = new Size(376, 360);
			this.propertyGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			buttonReset.Text = "&Reset";
			buttonReset.Location = new Point(232, 382);
			buttonReset.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonReset.Click += new EventHandler(buttonReset_Click);
			buttonClose.Text = "Close";
			buttonClose.DialogResult = DialogResult.OK;
			buttonClose.Location = new Point(313, 382);
			buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.CancelButton = buttonClose;
			this.ClientSize = new Size(400, 416);
			this.Controls.AddRange(new Control[] { propertyGrid, buttonReset, buttonClose });
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Options";
			this.Closed += new EventHandler(OptionsDialog_Closed);
		}
	}
}
