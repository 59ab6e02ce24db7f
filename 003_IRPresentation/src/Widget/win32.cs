using System.Drawing;
using System.Windows.Forms;

namespace IRPresentation.Widget
{
	/// <summary>
	/// Window captures for the design-time pictures of hosted controls.
	/// </summary>
	internal sealed class win32
	{
		private win32()
		{
		}

		/// <summary>
		/// Draws the control as it looks now into the bitmap, which is already sized to it. Mono
		/// draws neither the background nor the sunken frame of text boxes, lists and trees
		/// itself, so both are added here.
		/// </summary>
		public static void CaptureWindow(Control control, ref Bitmap bitmap)
		{
			Rectangle bounds = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(control.BackColor);
			}
			control.DrawToBitmap(bitmap, bounds);
			if (FrameOf(control) != BorderStyle.None)
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					ControlPaint.DrawBorder3D(graphics, bounds,
						FrameOf(control) == BorderStyle.Fixed3D ? Border3DStyle.Sunken : Border3DStyle.Flat);
				}
			}
		}

		private static BorderStyle FrameOf(Control control)
		{
			if (control is TextBoxBase)
			{
				return ((TextBoxBase)control).BorderStyle;
			}
			if (control is ListBox)
			{
				return ((ListBox)control).BorderStyle;
			}
			if (control is TreeView)
			{
				return ((TreeView)control).BorderStyle;
			}
			return BorderStyle.None;
		}
	}
}
