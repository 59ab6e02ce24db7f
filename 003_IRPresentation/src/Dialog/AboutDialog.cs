/*
 * Builds a fixed-size About box that shows the product name and version and the licence state. Its
 * two links pass control to TechSupport for the web site and for support mail.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IxteTor;

namespace IRPresentation.Dialog
{
	/// <summary>
	/// The product, its version and the state of its licence.
	/// </summary>
	internal class AboutDialog : Form
	{
		private Label labelProduct;
		private Label labelLicence;

		public AboutDialog(SecurityManager securityManager, bool prerelease)
		{
			InitializeComponent();
			labelProduct.Text = Application.ProductName + " " + Application.ProductVersion +
				(prerelease ? " (prerelease)" : "");
			if (securityManager.SerialType == SerialNumber.SerialType.Full)
			{
				labelLicence.Text = "Full version, serial number " + securityManager.SerialNumber;
			}
			else
			{
				// Runs used are shown as one less than UseCounter: with UseCounter 4 and
				// TrialCount 10 the label reads "3 of 10 runs used".
				labelLicence.Text = string.Format("Trial version: {0} of {1} runs used",
					securityManager.UseCounter - 1, securityManager.TrialCount);
			}
		}

		private void linkWeb_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			TechSupport.DisplayWebHome();
		}

		private void linkSupport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			TechSupport.DisplaySupportEmail();
		}

		private void InitializeComponent()
		{
			this.labelProduct = new Label();
			this.labelLicence = new Label();
			LinkLabel linkWeb = new LinkLabel();
			LinkLabel linkSupport = new LinkLabel();
			Button buttonOk = new Button();
			this.labelProduct.Location = new Point(12, 12);
			this.labelProduct.Size = new Size(300, 20);
			this.labelProduct.Font = new Font(Font, FontStyle.Bold);
			this.labelLicence.Location = new Point(12, 36);
			this.labelLicence.Size = new Size(300, 20);
			linkWeb.Text = "Web site";
			linkWeb.Location = new Point(12, 64);
			linkWeb.Size = new Size(120, 20);
			linkWeb.LinkClicked += new LinkLabelLinkClickedEventHandler(linkWeb_LinkClicked);
			linkSupport.Text = "E-mail support";
			linkSupport.Location = new Point(12, 86);
			linkSupport.Size = new Size(120, 20);
			linkSupport.LinkClicked += new LinkLabelLinkClickedEventHandler(linkSupport_LinkClicked);
			buttonOk.Text = "OK";
			buttonOk.DialogResult = DialogResult.OK;
			buttonOk.Location = new Point(237, 86);
			this.AcceptButton = buttonOk;
			this.CancelButton = buttonOk;
			this.ClientSize = new Size(324, 120);
			this.Controls.AddRange(new Control[] { labelProduct, labelLicence, linkWeb, linkSupport, buttonOk });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "About " + Application.ProductName;
		}
	}
}
