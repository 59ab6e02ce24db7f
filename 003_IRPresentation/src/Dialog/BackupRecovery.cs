/*
 * Dialog that takes back-up paths from its caller and lists them, selecting the first entry at the
 * start and after each removal. Save As and Delete act on the selected path.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZalbeDor;

namespace IRPresentation.Dialog
{
	/// <summary>
	/// Lists the back-up files a previous run left behind; each can be saved elsewhere as a
	/// project, or deleted.
	/// </summary>
	public class BackupRecovery : Form
	{
		private ListBox listFiles;
		private SaveFileDialog saveFileDialog;

		public BackupRecovery(string[] backUpFiles)
		{
			InitializeComponent();
			listFiles.Items.AddRange(backUpFiles);
			if (listFiles.Items.Count > 0)
			{
				listFiles.SelectedIndex = 0;
			}
		}

		private void buttonSaveAs_Click(object sender, EventArgs e)
		{
			string backUpFile = listFiles.SelectedItem as string;
			if (backUpFile != null && saveFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				try
				{
					// The copy overwrites an existing target file. The back-up is deleted only
					// after the copy returns, so a failed copy leaves the file on disk and in the
					// list.
					File.Copy(backUpFile, saveFileDialog.FileName, true);
					DeleteFile(backUpFile);
				}
				catch (Exception ex)
				{
					SimpleMessageBox.ShowError("Unable to save the file: " + ex.Message);
				}
			}
		}

		private void buttonDelete_Click(object sender, EventArgs e)
		{
			string backUpFile = listFiles.SelectedItem as string;
			if (backUpFile != null &&
				SimpleMessageBox.ShowWarning("Delete " + Path.GetFileName(backUpFile) + "?", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				DeleteFile(backUpFile);
			}
		}

		private void DeleteFile(string backUpFile)
		{
			File.Delete(backUpFile);
			listFiles.Items.Remove(backUpFile);
			// Once the list is empty nothing is selected, so SelectedItem is null and both buttons
			// do nothing.
			if (listFiles.Items.Count > 0)
			{
				listFiles.SelectedIndex = 0;
			}
		}

		private void InitializeComponent()
		{
			Label labelMessage = new Label();
			this.listFiles = new ListBox();
			this.saveFileDialog = new SaveFileDialog();
			Button buttonSaveAs = new Button();
			Button buttonDelete = new Button();
			Button buttonClose = new Button();
			labelMessage.Text = "These back-up files were left when " + Application.ProductName +
				" last closed. Save a file as a project to recover it, or delete it.";
			labelMessage.Location = new Point(12, 9);
			labelMessage.Size = new Size(416, 32);
			this.listFiles.Location = new Point(12, 44);
			this.listFiles.Size = new Size(416, 120);
			this.saveFileDialog.DefaultExt = ProjectModel.FileExtension;
			this.saveFileDialog.Filter = string.Format("Project files (*.{0})|*.{0}", ProjectModel.FileExtension);
			buttonSaveAs.Text = "&Save As...";
			buttonSaveAs.Location = new Point(191, 172);
			buttonSaveAs.Click += new EventHandler(buttonSaveAs_Click);
			buttonDelete.Text = "&Delete";
			buttonDelete.Location = new Point(272, 172);
			buttonDelete.Click += new EventHandler(buttonDelete_Click);
			buttonClose.Text = "Close";
			buttonClose.DialogResult = DialogResult.OK;
			buttonClose.Location = new Point(353, 172);
			this.CancelButton = buttonClose;
			this.ClientSize = new Size(440, 206);
			this.Controls.AddRange(new Control[] { labelMessage, listFiles, buttonSaveAs, buttonDelete, buttonClose });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Back-up Recovery";
		}
	}
}
