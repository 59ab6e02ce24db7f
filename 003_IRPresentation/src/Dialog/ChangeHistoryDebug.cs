/*
 * Read-only window over ChangeHistory.Instance.ToString(). The text is a snapshot taken when the
 * form opens and on each Refresh, so later changes show only after refreshing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IxteTor.Change;

namespace IRPresentation.Dialog
{
	/// <summary>
	/// Shows the undo and redo stacks of the change history, refreshed on demand.
	/// </summary>
	public class ChangeHistoryDebug : Form
	{
		private TextBox textHistory;

		public ChangeHistoryDebug()
		{
			InitializeComponent();
			RefreshHistory();
		}

		private void RefreshHistory()
		{
			textHistory.Text = ChangeHistory.Instance.ToString();
		}

		private void buttonRefresh_Click(object sender, EventArgs e)
		{
			RefreshHistory();
		}

		private void InitializeComponent()
		{
			this.textHistory = new TextBox();
			Button buttonRefresh = new Button();
			this.textHistory.Multiline = true;
			this.textHistory.ReadOnly = true;
			this.textHistory.ScrollBars = ScrollBars.Both;
			this.textHistory.WordWrap = false;
			this.textHistory.Dock = DockStyle.Fill;
			buttonRefresh.Text = "&Refresh";
			buttonRefresh.Dock = DockStyle.Bottom;
			buttonRefresh.Click += new EventHandler(buttonRefresh_Click);
			this.ClientSize = new Size(480, 360);
			this.Controls.AddRange(new Control[] { textHistory, buttonRefresh });
			this.Text = "Change History";
		}
	}
}
