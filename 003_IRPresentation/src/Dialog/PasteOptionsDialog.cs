/*
 * The answer follows the child radio button, which starts checked, so it is AsChild unless the
 * sibling option is picked. Cancel still leaves UserChoice readable, so callers go by
 * DialogResult.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IRPresentation.Dialog
{
	/// <summary>
	/// Asks whether a pasted model goes in as a child or as a sibling of the selected one.
	/// </summary>
	public class PasteOptionsDialog : Form
	{
		public enum UserChoiceEnum
		{
			AsChild,
			AsSibling
		}

		private RadioButton radioAsChild;
		private RadioButton radioAsSibling;

		public PasteOptionsDialog()
		{
			InitializeComponent();
		}

		public UserChoiceEnum UserChoice
		{
			get { return radioAsChild.Checked ? UserChoiceEnum.AsChild : UserChoiceEnum.AsSibling; }
		}

		private void InitializeComponent()
		{
			this.radioAsChild = new RadioButton();
			this.radioAsSibling = new RadioButton();
			Button buttonOk = new Button();
			Button buttonCancel = new Button();
			this.radioAsChild.Text = "Paste as a &child of the selected item";
			this.radioAsChild.Location = new Point(12, 12);
			this.radioAsChild.Size = new Size(260, 20);
			this.radioAsChild.Checked = true;
			this.radioAsSibling.Text = "Paste as a &sibling of the selected item";
			this.radioAsSibling.Location = new Point(12, 36);
			this.radioAsSibling.Size = new Size(260, 20);
			buttonOk.Text = "OK";
			buttonOk.DialogResult = DialogResult.OK;
			buttonOk.Location = new Point(116, 68);
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Location = new Point(197, 68);
			this.AcceptButton = buttonOk;
			this.CancelButton = buttonCancel;
			this.ClientSize = new Size(284, 102);
			this.Controls.AddRange(new Control[] { radioAsChild, radioAsSibling, buttonOk, buttonCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Paste";
		}
	}
}
