/*
 * Words the trial state from the two counts it is given. Continue is both the accept and the
 * cancel button, so Enter and Escape both close the form with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IxteTor;

namespace IRPresentation.Dialog
{
	/// <summary>
	/// Tells a trial user which run this is out of how many, or that the trial is over.
	/// </summary>
	public class TrialCounter : Form
	{
		private Label labelCount;

		public TrialCounter(int trialCount, int useCount)
		{
			InitializeComponent();
			// Only a count past the limit ends the trial: with 10 trial runs, run 10 reads "run 10
			// of your 10" and run 11 reads as over.
			if (useCount > trialCount)
			{
				labelCount.Text = string.Format("Your trial of {0} runs is over.", trialCount);
			}
			else
			{
				labelCount.Text = string.Format("This is run {0} of your {1} trial runs.", useCount, trialCount);
			}
		}

		private void buttonBuy_Click(object sender, EventArgs e)
		{
			TechSupport.DisplayBuyNow();
		}

		private void InitializeComponent()
		{
			this.labelCount = new Label();
			Label labelBuy = new Label();
			Button buttonBuy = new Button();
			Button buttonContinue = new Button();
			this.labelCount.Location = new Point(12, 12);
			this.labelCount.Size = new Size(300, 20);
			labelBuy.Text = "To go on using " + Application.ProductName + " after the trial, buy the full version.";
			labelBuy.Location = new Point(12, 36);
			labelBuy.Size = new Size(300, 32);
			buttonBuy.Text = "&Buy Now";
			buttonBuy.Location = new Point(156, 76);
			buttonBuy.Click += new EventHandler(buttonBuy_Click);
			buttonContinue.Text = "&Continue";
			buttonContinue.DialogResult = DialogResult.OK;
			buttonContinue.Location = new Point(237, 76);
			this.AcceptButton = buttonContinue;
			this.CancelButton = buttonContinue;
			this.ClientSize = new Size(324, 110);
			this.Controls.AddRange(new Control[] { labelCount, labelBuy, buttonBuy, buttonContinue });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = Application.ProductName + " Trial";
		}
	}
}
