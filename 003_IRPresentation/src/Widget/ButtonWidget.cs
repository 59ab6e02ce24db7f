/*
 * Hosts a WinForms Button whose back color, enabled state, text, font and text color are copied
 * from a ButtonWidgetModel. Its text is edited in place, and a click asks the model to set the
 * screen to jump to.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using FarPoint.Win.Spread;
using MindFusion.FlowChartX;
using ZalbeDor;
using ZalbeDor.Widget;


namespace IRPresentation.Widget
{
	public class ButtonWidget:BaseControlHostWidget
	{
		protected ButtonWidget(ButtonWidgetModel buttonWidgetModel):base(buttonWidgetModel,DesignEditStyleEnum.InplaceTextBox)
		{
			this.buttonWidgetModel = buttonWidgetModel;
		}
		public ButtonWidget():this(null)
		{}
		public override BaseWidget CreateNew(WidgetModel widgetModel)
		{
			return new ButtonWidget(widgetModel as ButtonWidgetModel);
		}
		/// <summary>
		/// The button is created once and reused, and each later load only copies the model
		/// properties again. Click is attached only on the first load, so reloading never adds
		/// duplicate handlers.
		/// </summary>
		protected override Control LoadRealControl(ControlHost controlHost,bool makingPicture)
		{
			bool firstLoad = false;
			Button winButton = controlHost.Control as Button;
			if (winButton == null)
			{
				winButton = new Button();
				controlHost.Control = winButton;
				firstLoad = true;
			}	
			winButton.BackColor = buttonWidgetModel.BackColor;			
			winButton.Enabled = this.buttonWidgetModel.Enabled;
			winButton.Text = this.buttonWidgetModel.Text;
			winButton.Font = this.buttonWidgetModel.Font;
			winButton.ForeColor = this.buttonWidgetModel.TextColor;

			if (firstLoad)
			{
				winButton.Click += new EventHandler(button_Click);
			}
			return winButton;
		}
		private void button_Click(object sender, System.EventArgs e)
		{			
			this.buttonWidgetModel.SetCurrentScreenToJumpTo();
		}
		private ButtonWidgetModel buttonWidgetModel;
	}
}
