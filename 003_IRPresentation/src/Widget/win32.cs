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
		/// Draws the control as it looks now into the bitmap, which is already sized to it.
		/// </summary>
		public static void CaptureWindow(Control control, ref Bitmap bitmap)
		{
			control.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
		}
	}
}
