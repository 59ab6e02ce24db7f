/*
 * Draws a group-box frame on a FlowChartX box: a rectangle whose top edge sits half a text line
 * down and is broken where the caption is written. CreateChartObject makes the box from the
 * model's location and size. RefreshFromModel copies caption, colours and font onto the box and
 * switches it to replaced custom drawing, and DrawBox then paints both frame and caption itself.
 * BeginEdit and EndEdit wrap the box's in-place text editing.
 */
using System;
using System.Drawing;
using MindFusion.FlowChartX;
using Pen = System.Drawing.Pen;
using SolidBrush = System.Drawing.SolidBrush;
using ZalbeDor.Widget;

namespace IRPresentation.Widget
{
    /// <summary>
    /// 
    /// </summary>
    public class GroupBoxWidget : BaseWidget
    {
        private GroupBoxWidgetModel groupBoxWidgetModel;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="groupBoxWidgetModel"></param>
        protected GroupBoxWidget(GroupBoxWidgetModel groupBoxWidgetModel) : base(groupBoxWidgetModel)
        {
            this.groupBoxWidgetModel = groupBoxWidgetModel;
        }

        /// <summary>
        /// 
        /// </summary>
        public GroupBoxWidget() : this(null)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetModel"></param>
        /// <returns></returns>
        public override BaseWidget CreateNew(WidgetModel widgetModel)
        {
            return new GroupBoxWidget(widgetModel as GroupBoxWidgetModel);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="flowChart"></param>
        /// <returns></returns>
        protected override ChartObject CreateChartObject(FlowChart flowChart)
        {
            Box box = flowChart.CreateBox(groupBoxWidgetModel.Location.X, groupBoxWidgetModel.Location.Y, groupBoxWidgetModel.Size.Width, groupBoxWidgetModel.Size.Height);

            return box;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="box"></param>
        private void UpdateBoxFromModel(Box box)
        {
            box.TextFormat.Alignment = StringAlignment.Near;
            box.HandlesStyle = HandlesStyle.InvisibleHandles;
            SetBoxText(box);
            box.FrameColor = groupBoxWidgetModel.Color;
            box.Font = groupBoxWidgetModel.Font;
            box.TextColor = groupBoxWidgetModel.TextColor;
            box.Style = BoxStyle.Rectangle;
            // With CustomDraw.Replace, the box's standard drawing gives way to custom drawing,
            // which this class supplies in DrawBox using the box's pen, font, text and text
            // colour.
            box.CustomDraw = CustomDraw.Replace;
        }

        /// <summary>
        /// See MindFusion HTML documentation.
        /// </summary>
        public override void BeginEdit()
        {
            base.BeginEdit();
            Box box = ChartObject as Box;
            box.BeginInplaceEdit();
        }

        /// <summary>
        /// See MindFusion HTML documentation.
        /// </summary>
        public override void EndEdit()
        {
            base.EndEdit();
            Box box = ChartObject as Box;
            box.EndInplaceEdit(true);
        }

        /// <summary>
        /// The frame starts cornerHeight, half the caption height, below the top. Its top edge runs
        /// from cutOffX around the right, bottom and left sides back to one pen offset past the
        /// left corner, which leaves a gap for the caption. Example: rect (0,0,200,100) and a 50×16
        /// caption give cornerHeight 8 and cutOffX min(199, 51) = 51, so the top line is missing
        /// between x 1 and 51 at y 8. A caption wider than the box clamps cutOffX to Right−1.
        /// </summary>
        public override void DrawBox(Graphics graphics, RectangleF rect, bool shadow)
        {
            Box box = ChartObject as Box;
            SizeF size = graphics.MeasureString(box.Text, box.Font);
            float cornerHeight = size.Height / 2;
            Pen pen = box.Pen.CreateGDIPen();
            int penOffset = 1;
            RectangleF temp = new RectangleF(rect.X, rect.Y + cornerHeight, rect.Width, rect.Height - cornerHeight);
            float cutOffX = Math.Min(
                temp.Right - penOffset,
                temp.Left + penOffset + size.Width
                );
            PointF[] pts = new PointF[] {
                    new PointF(cutOffX, temp.Top),
                    new PointF(temp.Right, temp.Top),
                    new PointF(temp.Right, temp.Bottom),
                    new PointF(temp.Left, temp.Bottom),
                    new PointF(temp.Left, temp.Top),
                    new PointF(temp.Left + penOffset, temp.Top)
                };

            graphics.DrawLines(pen, pts);
            pen.Dispose();
            // The caption area is inset one pixel on each side and limited to the box height. Text
            // is drawn only when that area is non-empty, so it is skipped for a box 2 or fewer
            // pixels wide.
            RectangleF topRect = new RectangleF(rect.X + penOffset, rect.Y, Math.Max(rect.Width - penOffset * 2, 0), Math.Min(size.Height, rect.Height));
            if (topRect.Width > 0 && topRect.Height > 0)
            {
                Brush textBrush = new SolidBrush(box.TextColor);
                graphics.DrawString(box.Text, box.Font, textBrush, topRect);
                textBrush.Dispose();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        protected override void RefreshFromModel()
        {
            base.RefreshFromModel();
            UpdateBoxFromModel(ChartObject as Box);            
        }
    }
}
