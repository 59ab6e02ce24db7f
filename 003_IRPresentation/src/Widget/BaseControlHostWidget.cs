/*
 * Base class for widgets that put a WinForms control inside a flowchart ControlHost and switch it
 * between a live control and a static picture of it. In Simulate interaction the derived
 * LoadRealControl supplies the live control. In every other mode the host holds a disabled
 * PictureBox, either filled with a captured bitmap of the control or painted by a handler.
 * BeginEdit and EndEdit behave according to the design edit style fixed at construction. A model
 * refresh made while the picture is hidden is deferred through pendingModelChanges and applied
 * when the picture becomes visible again.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MindFusion.FlowChartX;
using FarPoint.Win.Spread;
using ZalbeDor;
using ZalbeDor.Widget;
using IxteTor;
using SolidBrush = System.Drawing.SolidBrush;

namespace IRPresentation.Widget
{
	public abstract class BaseControlHostWidget:BaseWidget
	{
		protected BaseControlHostWidget(WidgetModel widgetModel,DesignEditStyleEnum designEditStyle)
			:base(widgetModel)
		{
			pendingModelChanges = false;
			this.designEditStyle = designEditStyle;
			this.isRealControlLoading = false;
			this.orderPriority = 1;
		}
		/// <summary>
		/// Creates a widget with no model; derived classes build model-bound instances through
		/// CreateNew.
		/// </summary>
		protected BaseControlHostWidget():this(null,DesignEditStyleEnum.RealControl)
		{}
		/// <summary>
		/// True only while SafeLoadRealControl is running LoadRealControl, so derived event
		/// handlers can tell events raised by loading from events raised by the user.
		/// </summary>
		protected bool IsRealControlLoading
		{
			get
			{
				return isRealControlLoading;
			}
		}
		/// <summary>
		/// Raises the loading flag around LoadRealControl and clears it in finally, so an exception
		/// still resets the flag before it propagates.
		/// </summary>
		private Control SafeLoadRealControl(ControlHost controlHost,bool makingPicture)
		{
			Control result = null;
			try
			{
				isRealControlLoading = true;
				result = LoadRealControl(controlHost,makingPicture);
			}
			finally
			{
				isRealControlLoading = false;
			}
			return result;
		}
		/// <summary>
		/// Implementations install or update their control in controlHost.Control and return it;
		/// makingPicture is true when the control is loaded only to be captured or refreshed for
		/// painting.
		/// </summary>
		abstract protected Control LoadRealControl(ControlHost controlHost,bool makingPicture);

		/// <summary>
		/// The host takes the model's location and size, so WidgetModel must be set before the
		/// chart object is created.
		/// </summary>
		protected override ChartObject CreateChartObject(FlowChart flowChart)
		{
			ControlHost controlHost = flowChart.CreateControlHost(WidgetModel.Location.X,WidgetModel.Location.Y,WidgetModel.Size.Width,WidgetModel.Size.Height);
			return controlHost;
		}
		public override void BeginEdit()
		{
			base.BeginEdit();
			ControlHost controlHost = ChartObject as ControlHost;
			switch (designEditStyle)
			{
				case DesignEditStyleEnum.RealControl:
					// The live control replaces whatever the host held, and the host's mouse
					// action becomes Nothing, the same setting used in Simulate.
					Control control = SafeLoadRealControl(controlHost,false);
					controlHost.CtrlMouseAction = HostMouseAction.Nothing;
					control.Focus();
					break;
				case DesignEditStyleEnum.InplaceTextBox:
					// The text box is a temporary editor; its text reaches the model only in
					// EndEdit, and the model must implement ITextProperty.
					TextBox textbox = new TextBox();
					textbox.Multiline = true;
					textbox.AcceptsReturn = true;
					textbox.Visible = true;
					textbox.Font = FlowChart.InplaceEditFont;
					ITextProperty textProperty = this.WidgetModel as ITextProperty;
					textbox.Text = textProperty.Text;
					controlHost.Control = textbox;
					controlHost.CtrlMouseAction = HostMouseAction.Nothing;
					textbox.Focus();
					break;
				case DesignEditStyleEnum.Dialog:
					DisplayEditDialog();
					break;
			}
		}
		public override void EndEdit()
		{
			ControlHost controlHost = ChartObject as ControlHost;
			switch (designEditStyle)
			{
				case DesignEditStyleEnum.RealControl:
					// Editing ends by replacing the live control with a freshly captured picture,
					// unless a picture is already in place.
					if (!(controlHost.Control is PictureBox))
					{
						LoadPictureBox(controlHost);
					}
					break;
				case DesignEditStyleEnum.InplaceTextBox:
					// Text is written back only if the host still holds the TextBox; otherwise the
					// model and host are left as they are.
					if (controlHost.Control is TextBox)
					{
						string text = controlHost.Control.Text;
						ITextProperty textProperty = this.WidgetModel as ITextProperty;
						textProperty.Text = text;
						LoadPictureBox(controlHost);
					}
					break;
				case DesignEditStyleEnum.Dialog:
					// The dialog already ran inside BeginEdit, so nothing is restored here.
					break;
			}
			base.EndEdit();
		}
		/// <summary>
		/// Placeholder used unless a Dialog-style widget overrides it.
		/// </summary>
		protected virtual void DisplayEditDialog()
		{
			MessageBox.Show("Edit dialog!");
		}
		protected override void AdjustForInteractionMode()
		{
			ControlHost controlHost = ChartObject as ControlHost;

			// The picture-or-live decision reads the host control before the base adjustment, and
			// the choice below swaps between the two states. Simulate shows the live
			// control; every other mode shows a picture with KeepTogether mouse handling.
			base.AdjustForInteractionMode();
			HostMouseAction hostMouseAction;
			// Example: going from Design to Simulate with a picture loaded reloads the real
			// control into the host; going back captures a new picture.
			bool pictureBoxLoaded = controlHost.Control is PictureBox;
			if (Interaction == InteractionEnum.Simulate)
			{
				if (pictureBoxLoaded)
				{
					SafeLoadRealControl(controlHost,false);
				}
				hostMouseAction = HostMouseAction.Nothing;								
			}
			else
			{
				if (!pictureBoxLoaded)
				{
					LoadPictureBox(controlHost);
				}
				hostMouseAction = HostMouseAction.KeepTogether;				
			}
			controlHost.CtrlMouseAction = hostMouseAction;
		}
		/// <summary>
		/// The real control is loaded into the host and captured while it is still there; only then
		/// does CreatePictureBox replace it, so reversing the order would capture the picture box
		/// instead. The flag is cleared first because the capture reflects the current model.
		/// </summary>
		protected virtual void LoadPictureBox(ControlHost controlHost)
		{
			pendingModelChanges = false;
			Control control = SafeLoadRealControl(controlHost,true);
			Bitmap bitmap = CreateControlBitmap(control);
			PictureBox pictureBox = CreatePictureBox(controlHost);			
			pictureBox.Image = bitmap;
		}
		/// <summary>
		/// An already hosted picture box is only invalidated so its handler redraws from the model;
		/// the handler is attached only when a new picture box is made, so repeated calls don't
		/// stack handlers.
		/// </summary>
		protected void LoadOwnerDrawPictureBox(ControlHost controlHost,PaintEventHandler paintEventHandler)
		{
			pendingModelChanges = false;
			if (controlHost.Control is PictureBox)
			{
				controlHost.Control.Invalidate();
			}
			else
			{				
				PictureBox pictureBox = CreatePictureBox(controlHost);
				pictureBox.Paint += paintEventHandler;
			}
		}
		/// <summary>
		/// Covers the whole hosted control in its own coordinates, with the origin at 0,0.
		/// </summary>
		protected Rectangle GetOwnerDrawPaintRect()
		{
			ControlHost controlHost = ChartObject as ControlHost;
			Control control = controlHost.Control;
			return new Rectangle(new Point(0,0),control.Size);
		}
		/// <summary>
		/// The new picture box replaces the host's control, takes KeepTogether mouse handling, and
		/// applies deferred model changes from its VisibleChanged handler.
		/// </summary>
		private PictureBox CreatePictureBox(ControlHost controlHost)				
		{
			PictureBox pictureBox = new PictureBox();
			pictureBox.SizeMode = PictureBoxSizeMode.Normal;
			pictureBox.BackColor = Color.Transparent;			
			pictureBox.BorderStyle = BorderStyle.None;
			pictureBox.Enabled = false;
			controlHost.Control = pictureBox;
			controlHost.CtrlMouseAction = HostMouseAction.KeepTogether;			
			pictureBox.VisibleChanged += new EventHandler(pictureBox_VisibleChanged);
			return pictureBox;
		}
		protected enum ButtonTypeEnum{Radio,CheckBox}
		/// <summary>
		/// Draws a check box or radio glyph and its label with no live control. The glyph uses the
		/// system menu check size in device pixels, sits at the left edge and is centred
		/// vertically; for example, a 100-pixel-high rectangle and a 13-pixel glyph put its top at
		/// Top + 43.5. The position is then converted back to page units for drawing.
		/// </summary>
		protected void ManuallyPaintButton(ButtonTypeEnum buttonType,string text,bool isChecked,bool isEnabled,Font textfont,Color textColor,Graphics graphics,RectangleF paintRect)
		{
			RectangleF deviceRect = PageToDevice(graphics,paintRect);
			RectangleF boundBox = paintRect;
			Size buttonSize = SystemInformation.MenuCheckSize;
			RectangleF buttonRectF = new RectangleF(new PointF(deviceRect.Left,deviceRect.Top + (deviceRect.Height - buttonSize.Height) / 2),buttonSize);
			RectangleF buttonPageRectF = this.DeviceToPage(graphics,buttonRectF);
			Point buttonLocation = Point.Round(buttonPageRectF.Location);

			switch (buttonType)
			{
				case ButtonTypeEnum.CheckBox:
					ControlPaint.DrawCheckBox(graphics,buttonLocation.X,buttonLocation.Y,buttonSize.Width,buttonSize.Height,CalculateButtonState(isChecked,isEnabled));
					break;
				case ButtonTypeEnum.Radio:
					ControlPaint.DrawRadioButton(graphics,buttonLocation.X,buttonLocation.Y,buttonSize.Width,buttonSize.Height,CalculateButtonState(isChecked,isEnabled));
					break;
			}

			// The label fills the rest of the rectangle to the right of the glyph, is centred
			// vertically and uses the host's shadow color when disabled.
			RectangleF textRect = new RectangleF(buttonPageRectF.Right,boundBox.Top,boundBox.Width-buttonPageRectF.Width,boundBox.Height);
			StringFormat sf = new StringFormat();
			sf.LineAlignment = StringAlignment.Center;
			ControlHost controlHost = ChartObject as ControlHost;
			Font textFont = textfont;
			Color fontColor = isEnabled?textColor:controlHost.ShadowColor;
			SolidBrush textBrush = new SolidBrush(fontColor);
			graphics.DrawString(text,textFont,textBrush,textRect,sf);
			textBrush.Dispose();
			sf.Dispose();
		}
		/// <summary>
		/// Enabled gives Checked or Normal; disabled gives Inactive, combined with Checked when
		/// checked.
		/// </summary>
		private ButtonState CalculateButtonState(bool isChecked,bool isEnabled)
		{
			ButtonState result;

			if (isEnabled)
			{
				result = isChecked?ButtonState.Checked:ButtonState.Normal;
			}
			else
			{
				result = isChecked?ButtonState.Checked|ButtonState.Inactive:ButtonState.Inactive;
			}
			return result;
		}
		/// <summary>
		/// Paints whatever control the host holds at this moment, whether that is a picture or the
		/// live control.
		/// </summary>
		protected void ManuallyPaintControl(Graphics graphics,RectangleF paintRect)
		{
			ControlHost controlHost = ChartObject as ControlHost;
			Control control = controlHost.Control;
			ManuallyPaintControl(control,graphics,paintRect);
		}
		/// <summary>
		/// Uses the picture box's bitmap if it has one; otherwise it captures the control. The
		/// drawn size keeps one bitmap pixel per device pixel by moving the rectangle's corner to
		/// device space, offsetting it by the bitmap size and converting back. For example, a
		/// 200x150 bitmap in millimetre page units at 96 dpi comes out about 52.9 by 39.7 mm.
		/// </summary>
		private void ManuallyPaintControl(Control control,Graphics graphics,RectangleF paintRect)
		{
			Bitmap bitmap = null;
			PictureBox pictureBox = control as PictureBox;
			if (pictureBox != null && pictureBox.Image != null)
			{
				bitmap = pictureBox.Image as Bitmap;
			}
			// A captured bitmap is this paint's own and is disposed after drawing.
			bool captured = (bitmap == null);
			if (captured)
			{
				bitmap = new Bitmap(control.Width,control.Height);			
				win32.CaptureWindow(control, ref bitmap);
			}
			
			PointF [] dp = new PointF[1];
			dp[0] = new PointF(paintRect.Location.X,paintRect.Location.Y);
			graphics.TransformPoints(CoordinateSpace.Device, CoordinateSpace.Page, dp);
			dp[0].X += bitmap.Width;
			dp[0].Y += bitmap.Height;
			graphics.TransformPoints(CoordinateSpace.Page, CoordinateSpace.Device, dp);

			RectangleF r = new RectangleF(paintRect.Location,paintRect.Size);

			r.Height = dp[0].Y - paintRect.Top;			
			r.Width = dp[0].X - paintRect.Left;

			graphics.DrawImage(bitmap,r);
			if (captured)
			{
				bitmap.Dispose();
			}
		}		
		#region Utility
		/// <summary>
		/// Captures the control at its current size into a new bitmap that the caller owns.
		/// </summary>
		private Bitmap CreateControlBitmap(Control control)
		{
			Bitmap bitmap = new Bitmap(control.Width,control.Height);		
			win32.CaptureWindow(control, ref bitmap);
			return bitmap;
		}
		#endregion
		protected override void RefreshFromModel()
		{
			base.RefreshFromModel();
			ControlHost controlHost = ChartObject as ControlHost;			
			// Simulate reloads the live control directly. Otherwise a visible picture is
			// recaptured, and a hidden one only marks the change as pending.
			if (Interaction == InteractionEnum.Simulate)
			{
				this.SafeLoadRealControl(controlHost,false);
				controlHost.CtrlMouseAction = HostMouseAction.Nothing;
				return;
			}
			else if (controlHost.Control is PictureBox)
			{
				if (controlHost.Control.Visible)
				{
					LoadPictureBox(controlHost);
				}
				else
				{
					pendingModelChanges = true;
				}
			}
			// A hosted FpSpread is not a PictureBox, so it gets its own branch; a hidden spread
			// defers its refresh the same way.
			if (controlHost.Control is FpSpread)
			{
				if (controlHost.Control.Visible)
				{
					// An FpSpread host is refreshed in place by reloading with makingPicture true,
					// under the loading flag.
					SafeLoadRealControl(controlHost,true);
				}
				else
				{
					pendingModelChanges = true;
				}
			}
		}
		/// <summary>
		/// Reloads only when a deferred change is pending and the control is now visible.
		/// LoadPictureBox clears the flag, so showing it again later with no new changes does
		/// nothing.
		/// </summary>
		private void pictureBox_VisibleChanged(object sender, System.EventArgs e)
		{
			ControlHost controlHost = ChartObject as ControlHost;
			if (controlHost != null && controlHost.Control != null
				&& controlHost.Control.Visible && pendingModelChanges)
			{
				LoadPictureBox(controlHost);
			}
		}
		private DesignEditStyleEnum designEditStyle;
		protected enum DesignEditStyleEnum{RealControl,InplaceTextBox,Dialog};
		/// <summary>
		/// Set when a refresh arrives while the picture is hidden; cleared by LoadPictureBox and
		/// LoadOwnerDrawPictureBox.
		/// </summary>
		private bool pendingModelChanges;
		private bool isRealControlLoading = false;
	}
}
