/*
 * Shows the error text passed in, read-only. Copy puts that text on the clipboard through
 * SafeClipboard; E-mail calls TechSupport with no arguments, so the text is not passed there.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IxteTor;

namespace IRPresentation.Dialog
{
	/// <summary>
	/// Shows the error that ended the program, which can be copied or mailed to support.
	/// </summary>
	public class CrashError : Form
	{
		private TextBox textError;

		public CrashError(string text)
		{
			InitializeComponent();
			textError.Text = text;
		}

		private void buttonCopy_Click(object sender, EventArgs e)
		{
			SafeClipboard.SetDataObject(textError.Text, true);
		}

		private void buttonEmail_Click(object sender, EventArgs e)
		{
			TechSupport.DisplaySupportEmail();
		}

		private void InitializeComponent()
		{
			Label labelMessage = new Label();
			this.textError = new TextBox();
			Button buttonCopy = new Button();
			Button buttonEmail = new Button();
			Button buttonClose = new Button();
			labelMessage.Text = "We're sorry, but " + Application.ProductName +
				" has run into a problem and has to close. Please send the details below to support.";
			labelMessage.Location = new Point(12, 9);
			labelMessage.Size = new Size(456, 32);
			this.textError.Multiline = true;
			this.textError.ReadOnly = true;
			this.textError.ScrollBars = ScrollBars.Both;
			this.textError.Location = new Point(12, 44);
			this.textError.Size = new Size(456, 200);
			this.textError.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			buttonCopy.Text = "&Copy";
			buttonCopy.Location = new Point(231, 254);
			buttonCopy.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonCopy.Click += new EventHandler(buttonCopy_Click);
			buttonEmail.Text = "&E-mail";
			buttonEmail.Location = new Point(312, 254);
			buttonEmail.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonEmail.Click += new EventHandler(buttonEmail_Click);
			buttonClose.Text = "Close";
			buttonClose.DialogResult = DialogResult.OK;
			buttonClose.Location = new Point(393, 254);
			buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.AcceptButton = buttonClose;
			this.CancelButton = buttonClose;
			this.ClientSize = new Size(480, 288);
			this.Controls.AddRange(new Control[] { labelMessage, textError, buttonCopy, buttonEmail, buttonClose });
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = Application.ProductName + " Error";
		}
	}
}
