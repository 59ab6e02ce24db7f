/*
 * Hosts a WinForms TextBox for a text-box model, or paints it by hand through
 * ManuallyPaintControl. LoadRealControl creates or reuses the TextBox and copies the model's
 * settings into it on every call. When a picture is being made, it also scrolls the box back to
 * its start. On Leave, the edited text is written back to the model with IgnoreModelChanges raised
 * for the duration; the finally block resets the flag even if the write throws.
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

	public class TextBoxWidget : BaseControlHostWidget
	{
		#region Private members
		private Widget.TextBoxWidgetModel textBoxWidgetModel = null;
		#endregion
		
		/// <summary>
		/// Uses the RealControl design-edit style, so the real TextBox is used while designing too.
		/// </summary>
		protected TextBoxWidget(Widget.TextBoxWidgetModel textBoxWidgetModel) : base( textBoxWidgetModel, DesignEditStyleEnum.RealControl )
		{
			this.textBoxWidgetModel = textBoxWidgetModel;
		}

		public TextBoxWidget() : this(null){ }

		public override BaseWidget CreateNew(Widget.WidgetModel widgetModel)
		{
			return new TextBoxWidget( widgetModel as Widget.TextBoxWidgetModel );
		}

		public override bool PaintControlHost(Drawing.Graphics graphics, Drawing.RectangleF paintRect)
		{
			ManuallyPaintControl(graphics, paintRect);
			return true;
		}

		protected override Control LoadRealControl(ControlHost controlHost, bool makingPicture)
		{
			bool isNewControl = false;
			TextBox textbox = controlHost.Control as TextBox;
			if (textbox == null)
			{
				textbox = new TextBox();
				// The new box is kept invisible while it is attached to the host, then shown.
				textbox.Visible = false;
				controlHost.Control = textbox;
				isNewControl = true;
				textbox.Visible = true;
			}
			
			textbox.Enabled = textBoxWidgetModel.Enabled;
			textbox.Multiline = textBoxWidgetModel.Multiline;
			// A vertical scrollbar is shown only for multi-line boxes.
			textbox.ScrollBars = textBoxWidgetModel.Multiline ? ScrollBars.Vertical : ScrollBars.None;
			textbox.Text=textBoxWidgetModel.Text;
			textbox.Font = textBoxWidgetModel.Font;
			textbox.ForeColor = textBoxWidgetModel.TextColor;
			// For a picture, the caret moves to position 0 with no selection and scrolls into
			// view, so the image shows the start of the text.
			if (makingPicture)
			{
				//When we display a screenshot of a TextBox then we start it at its left hand side
				textbox.SelectionStart = 0;
				textbox.SelectionLength = 0;
				textbox.ScrollToCaret();
			}

			// Leave is subscribed only for a newly created box, avoiding duplicate handlers on
			// reloads.
			if (isNewControl)
				textbox.Leave +=new EventHandler(textBox_Leave);
			return textbox;
		}

		private TextBox GetTextBox()
		{
			// Expects ChartObject to be the ControlHost whose Control was set in LoadRealControl.
			ControlHost chartObject = ChartObject as ControlHost;

			TextBox textbox = chartObject.Control as TextBox;
			return textbox;
		}

		private void textBox_Leave(object sender, EventArgs e)
		{
			try
			{
				// The flag is raised only around this write back to the model.
				IgnoreModelChanges = true;
				textBoxWidgetModel.Text = GetTextBox().Text;
			}
			finally
			{
				IgnoreModelChanges = false;
			}
		}
	}
}
