/*
 * Binds a check box to a CheckBoxWidgetModel, with its text edited in place. Outside Simulate
 * nothing is captured: LoadPictureBox is overridden to an owner-drawn picture box, whose paint
 * handler draws the glyph and label from the model with ManuallyPaintButton, as PaintControlHost
 * does. In Simulate the real CheckBox is loaded, and its CheckedChanged writes the state back to
 * the model. Checking it outside loading also triggers the model's jump to a screen.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using MindFusion.FlowChartX;
using ZalbeDor;
using ZalbeDor.Widget;
namespace IRPresentation.Widget
{
	public class CheckBoxWidget:BaseControlHostWidget
	{
		protected CheckBoxWidget(CheckBoxWidgetModel checkBoxWidgetModel):base(checkBoxWidgetModel,DesignEditStyleEnum.InplaceTextBox)
		{
			this.checkBoxWidgetModel = checkBoxWidgetModel;
		}
		public CheckBoxWidget():this(null)
		{}
		public override BaseWidget CreateNew(WidgetModel widgetModel)
		{
			return new CheckBoxWidget(widgetModel as CheckBoxWidgetModel);
		}
		protected override Control LoadRealControl(ControlHost controlHost,bool makingPicture)
		{
			bool firstLoad = false;
			CheckBox winCheckBox = controlHost.Control as CheckBox;
			if (winCheckBox == null)
			{
				winCheckBox = new CheckBox();
				controlHost.Control = winCheckBox;
				firstLoad = true;
			}	
			// The background is always transparent, whatever the model says.
			winCheckBox.BackColor = Color.Transparent;	
			winCheckBox.Checked = this.checkBoxWidgetModel.Checked;
			winCheckBox.Text = this.checkBoxWidgetModel.Text;
			winCheckBox.Enabled = this.checkBoxWidgetModel.Enabled;
			winCheckBox.Font = this.checkBoxWidgetModel.Font;
			winCheckBox.ForeColor = this.checkBoxWidgetModel.TextColor;

			if (firstLoad)
			{
				winCheckBox.CheckedChanged += new EventHandler(checkBox_CheckedChanged);
			}
			return winCheckBox;
		}
		/// <summary>
		/// Because this replaces the base capture, no real CheckBox is loaded just to make a
		/// picture, and EndEdit ends in this owner-drawn box.
		/// </summary>
		protected override void LoadPictureBox(ControlHost controlHost)
		{
			PaintEventHandler paintEventHandler = new PaintEventHandler(pictureBox_Paint);
			this.LoadOwnerDrawPictureBox(controlHost,paintEventHandler);
		}

		public override bool PaintControlHost(Graphics graphics,RectangleF paintRect)
		{
			this.ManuallyPaintButton(ButtonTypeEnum.CheckBox,checkBoxWidgetModel.Text,checkBoxWidgetModel.Checked,this.checkBoxWidgetModel.Enabled,this.checkBoxWidgetModel.Font,this.checkBoxWidgetModel.TextColor,graphics,paintRect);
			return true;
		}
		/// <summary>
		/// Returns null when the host holds something other than a CheckBox, such as the picture
		/// box.
		/// </summary>
		private CheckBox GetCheckBox()
		{
			ControlHost controlHost = ChartObject as ControlHost;
			CheckBox checkBox = controlHost.Control as CheckBox;
			return checkBox;
		}
		/// <summary>
		/// Unchecking only updates the model; only a check made outside loading triggers the jump.
		/// </summary>
		private void checkBox_CheckedChanged(object sender, EventArgs e)
		{						
			this.checkBoxWidgetModel.Checked = this.GetCheckBox().Checked;
			if (this.checkBoxWidgetModel.Checked && !this.IsRealControlLoading)
			{
				this.checkBoxWidgetModel.SetCurrentScreenToJumpTo();
			}
		}
		/// <summary>
		/// The paint rectangle is the picture box's own client area, starting at 0,0.
		/// </summary>
		private void pictureBox_Paint(object sender, PaintEventArgs e)
		{			
			this.ManuallyPaintButton(ButtonTypeEnum.CheckBox,checkBoxWidgetModel.Text,checkBoxWidgetModel.Checked,this.checkBoxWidgetModel.Enabled,this.checkBoxWidgetModel.Font,this.checkBoxWidgetModel.TextColor,e.Graphics,this.GetOwnerDrawPaintRect());
		}
		private CheckBoxWidgetModel checkBoxWidgetModel;
	}
}
