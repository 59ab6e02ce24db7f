/*
 * Modal form that reads the licence state from the SecurityManager when it opens. On Activate it
 * checks the typed number before storing it, and Buy Now passes control to
 * TechSupport.DisplayBuyNow.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IxteTor;

namespace IRPresentation.Dialog
{
	/// <summary>
	/// Takes the serial number of the full version. Only a number the SecurityManager accepts is
	/// stored; closing the dialog otherwise leaves the licence as it was.
	/// </summary>
	internal class Activate : Form
	{
		private readonly SecurityManager securityManager;
		private Label labelState;
		private TextBox textSerialNumber;

		public Activate(SecurityManager securityManager)
		{
			this.securityManager = securityManager;
			InitializeComponent();
			if (securityManager.SerialType == SerialNumber.SerialType.Full)
			{
				labelState.Text = "This copy is activated.";
			}
			else
			{
				labelState.Text = string.Format("This is a trial copy: {0} of {1} runs used.",
					securityManager.UseCounter - 1, securityManager.TrialCount);
			}
		}

		private void buttonActivate_Click(object sender, EventArgs e)
		{
			// The number is trimmed and upper-cased before it is both checked and stored, so " abc
			// " is checked and saved as "ABC".
			string serialNumber = textSerialNumber.Text.Trim().ToUpper();
			if (!securityManager.IsValidSerialNumber(serialNumber))
			{
				SimpleMessageBox.ShowError("We're sorry, but this serial number is not valid.");
				return;
			}
			securityManager.SerialNumber = serialNumber;
			// Setting DialogResult closes the modal form with OK. An invalid number returns
			// earlier, which leaves the dialog open for another try.
			DialogResult = DialogResult.OK;
		}

		private void buttonBuy_Click(object sender, EventArgs e)
		{
			TechSupport.DisplayBuyNow();
		}

		private void InitializeComponent()
		{
			this.labelState = new Label();
			Label labelSerialNumber = new Label();
			this.textSerialNumber = new TextBox();
			Button buttonActivate = new Button();
			Button buttonBuy = new Button();
			Button buttonCancel = new Button();
			this.labelState.Location = new Point(12, 12);
			this.labelState.Size = new Size(336, 20);
			labelSerialNumber.Text = "&Serial number:";
			labelSerialNumber.Location = new Point(12, 43);
			labelSerialNumber.Size = new Size(90, 20);
			this.textSerialNumber.Location = new Point(104, 40);
			this.textSerialNumber.Size = new Size(244, 20);
			this.textSerialNumber.MaxLength = 18;
			buttonActivate.Text = "&Activate";
			buttonActivate.Location = new Point(111, 76);
			buttonActivate.Click += new EventHandler(buttonActivate_Click);
			buttonBuy.Text = "&Buy Now";
			buttonBuy.Location = new Point(192, 76);
			buttonBuy.Click += new EventHandler(buttonBuy_Click);
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Location = new Point(273, 76);
			this.AcceptButton = buttonActivate;
			this.CancelButton = buttonCancel;
			this.ClientSize = new Size(360, 110);
			this.Controls.AddRange(new Control[] { labelState, labelSerialNumber, textSerialNumber, buttonActivate, buttonBuy, buttonCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Activate " + Application.ProductName;
		}
	}
}
