/*
 * Shows a radio-button model as a chart widget hosted in a control host, either as a real WinForms
 * RadioButton or painted by hand. PaintControlHost and the picture-box paint handler paint the
 * same model values through ManuallyPaintButton. LoadRealControl creates or reuses the RadioButton
 * and copies the model state into it on every call. With AutoCheck off, the button's checked state
 * comes only from the model. Focusing the button checks the model and, unless loading is in
 * progress, triggers the model's screen jump.
 */
using System;
using Crownwood.DotNetMagic.Common;
using System.Windows.Forms;
using Drawing = System.Drawing;
using MindFusion.FlowChartX;
using ZalbeDor;

namespace IRPresentation.Widget
{
	using Widget = ZalbeDor.Widget;

	public class RadioWidget : BaseControlHostWidget
	{
		#region Private members
		private Widget.RadioWidgetModel radioWidgetModel = null;
		#endregion
		
		/// <summary>
		/// Passes the InplaceTextBox design-edit style to the base host widget.
		/// </summary>
		protected RadioWidget(Widget.RadioWidgetModel radioWidgetModel) : base( radioWidgetModel, DesignEditStyleEnum.InplaceTextBox )
		{
			this.radioWidgetModel = radioWidgetModel;
		}

		public RadioWidget() : this(null){ }

		public override BaseWidget CreateNew(Widget.WidgetModel widgetModel)
		{
			return new RadioWidget( widgetModel as Widget.RadioWidgetModel );
		}

		public override bool PaintControlHost(Drawing.Graphics graphics, Drawing.RectangleF paintRect)
		{
			ManuallyPaintButton(ButtonTypeEnum.Radio
				, radioWidgetModel.Text
				, radioWidgetModel.Checked
				, radioWidgetModel.Enabled
				, radioWidgetModel.Font
				, radioWidgetModel.TextColor
				, graphics
				, paintRect);
			return true;
		}

		protected override Control LoadRealControl(ControlHost controlHost, bool makingPicture)
		{
			bool isNewControl = false;
			// An existing RadioButton on the host is reused; otherwise a new one is created and
			// attached.
			RadioButton radioButton = controlHost.Control as RadioButton;
			if (radioButton == null)
			{
				radioButton = new RadioButton();
				controlHost.Control = radioButton;
				isNewControl = true;
				radioButton.BackColor = Drawing.Color.Transparent;
			}

			//We need to set this each time as apparently a RadioButton only has its BackColor set the first time you put it on a form
			radioButton.BackColor = Drawing.Color.Transparent;
			// Model values are copied on every load, so a reused button reflects the current
			// model.
			radioButton.Checked = radioWidgetModel.Checked;
			radioButton.Enabled = radioWidgetModel.Enabled;
			radioButton.Text = radioWidgetModel.Text;
			radioButton.Font = radioWidgetModel.Font;
			radioButton.ForeColor = radioWidgetModel.TextColor;
			// With AutoCheck off, clicking does not toggle the button itself; checked state comes
			// from the model, which radioButton_GotFocus sets.
			radioButton.AutoCheck = false;
			// The focus handler is attached only when the control is new, so repeated loads do not
			// add duplicate subscriptions.
			if (isNewControl)
				radioButton.GotFocus +=new EventHandler(radioButton_GotFocus);
			return radioButton;
		}
		
		protected override void LoadPictureBox(ControlHost controlHost)
		{
			// The picture box is owner-drawn with the same manual painting used by
			// PaintControlHost.
			PaintEventHandler paintHandler = new PaintEventHandler(pictureBox_Paint);
			LoadOwnerDrawPictureBox(controlHost, paintHandler);
		}

		private void pictureBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			ManuallyPaintButton(ButtonTypeEnum.Radio
				, radioWidgetModel.Text
				, radioWidgetModel.Checked
				, radioWidgetModel.Enabled
				, radioWidgetModel.Font
				, radioWidgetModel.TextColor
				, e.Graphics
				, GetOwnerDrawPaintRect());
		}

		private void radioButton_GotFocus(object sender, EventArgs e)
		{
			// Any focus, including keyboard focus, marks the model checked.
			radioWidgetModel.Checked = true;
			// Focus gained while the real control is being loaded must not navigate; only focus
			// during use jumps screens.
			if (!this.IsRealControlLoading)
				radioWidgetModel.SetCurrentScreenToJumpTo();
		}
	}
}
