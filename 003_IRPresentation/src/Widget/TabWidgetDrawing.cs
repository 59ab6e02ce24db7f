using System.Drawing;

namespace IRPresentation.Widget
{
	/// <summary>
	/// The drawing half of TabWidget: the selected tab with its page, and the scroll arrows.
	/// </summary>
	public partial class TabWidget
	{
		/// <summary>
		/// Draws the page below the headings, then the selected heading filled like the page and
		/// framed on three sides, so that it stays open towards the page.
		/// </summary>
		private void DrawSelectedTabPage(Graphics graphics, Rectangle selectedTabRect, RectangleF boxRect)
		{
			DrawSelectedTabPageRect(boxRect, graphics);

			SolidBrush fillBrush = new SolidBrush(tabWidgetModel.FillColor);
			graphics.FillRectangle(fillBrush, selectedTabRect.X, selectedTabRect.Y, selectedTabRect.Width, selectedTabRect.Height + 1);
			fillBrush.Dispose();

			Pen frame = new Pen(tabWidgetModel.FrameColor, 0.1f);
			graphics.DrawLine(frame, selectedTabRect.Left, selectedTabRect.Bottom, selectedTabRect.Left, selectedTabRect.Top);
			graphics.DrawLine(frame, selectedTabRect.Left, selectedTabRect.Top, selectedTabRect.Right, selectedTabRect.Top);
			graphics.DrawLine(frame, selectedTabRect.Right, selectedTabRect.Top, selectedTabRect.Right, selectedTabRect.Bottom);
			frame.Dispose();
		}

		private void DrawLeftArrow(Graphics graphics, Rectangle button, Color color)
		{
			int middle = button.Top + button.Height / 2;
			DrawArrow(graphics, color, new Point[] {
				new Point(button.Left, middle),
				new Point(button.Right, middle - button.Width),
				new Point(button.Right, middle + button.Width) });
		}

		private void DrawRightArrow(Graphics graphics, Rectangle button, Color color)
		{
			int middle = button.Top + button.Height / 2;
			DrawArrow(graphics, color, new Point[] {
				new Point(button.Right, middle),
				new Point(button.Left, middle - button.Width),
				new Point(button.Left, middle + button.Width) });
		}

		private static void DrawArrow(Graphics graphics, Color color, Point[] triangle)
		{
			SolidBrush arrowBrush = new SolidBrush(color);
			graphics.FillPolygon(arrowBrush, triangle);
			arrowBrush.Dispose();
		}
	}
}
