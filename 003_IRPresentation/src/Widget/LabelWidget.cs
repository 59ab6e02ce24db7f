/*
 * Shows a LabelWidgetModel as a FlowChartX box with text. CreateChartObject places the box at the
 * model's location and size and hooks chart box clicks to JumpToScreen. RefreshFromModel runs the
 * base refresh and then copies transparency, text, colours, font and alignment from the model onto
 * the box. BeginEdit and EndEdit wrap the box's in-place text editing.
 */
using System.Drawing;
using ZalbeDor;
using ZalbeDor.Widget;
using MindFusion.FlowChartX;
using System;

namespace IRPresentation.Widget
{
    /// <summary>
    /// See MindFusion HTML Documentation.
    /// </summary>
    public class LabelWidget : BaseWidget
    {
        private LabelWidgetModel labelWidgetModel;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="labelWidgetModel"></param>
        protected LabelWidget(LabelWidgetModel labelWidgetModel) : base(labelWidgetModel)
        {
            this.labelWidgetModel = labelWidgetModel;
        }

        /// <summary>
        /// 
        /// </summary>
        public LabelWidget() : this(null)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetModel"></param>
        /// <returns></returns>
        public override BaseWidget CreateNew(WidgetModel widgetModel)
        {
            return new LabelWidget(widgetModel as LabelWidgetModel);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="flowChart"></param>
        /// <returns></returns>
        protected override ChartObject CreateChartObject(FlowChart flowChart)
        {
            Box box = flowChart.CreateBox(labelWidgetModel.Location.X, labelWidgetModel.Location.Y, labelWidgetModel.Size.Width, labelWidgetModel.Size.Height);
            // BoxClicked is raised by the chart for box clicks. The handler forwards its arguments
            // to JumpToScreen without checking which box was hit.
            flowChart.BoxClicked += new BoxMouseEvent(flowChart_BoxClicked);

            return box;
        }

        /// <summary>
        /// See MindFusion HTML documentation.
        /// </summary>
        public override void BeginEdit()
        {
            base.BeginEdit();
            Box box = ChartObject as Box;
            // The box's text is edited in place until EndEdit closes the edit through
            // EndInplaceEdit.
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
        /// 
        /// </summary>
        /// <param name="box"></param>
        private void UpdateBoxFromModel(Box box)
        {
            // Near is set first as the fallback. The switch below overrides it for Left, Center
            // and Right, and any other TextAlignment value leaves it at Near.
            box.TextFormat.Alignment = StringAlignment.Near;
            box.HandlesStyle = HandlesStyle.InvisibleHandles;
            box.Style = BoxStyle.Rectangle;
            box.Transparent = labelWidgetModel.Transparent;
            SetBoxText(box);            
            box.FrameColor = labelWidgetModel.FrameColor;
            box.FillColor = labelWidgetModel.FillColor;
            box.Font = labelWidgetModel.Font;
            box.TextColor = labelWidgetModel.TextColor;

            // Model Left, Center and Right map to Near, Center and Far in the box's StringFormat.
            switch (labelWidgetModel.TextAlignment)
            {
                case LabelWidgetModel.Alignment.Left:
                    box.TextFormat.Alignment = StringAlignment.Near;
                    break;
                case LabelWidgetModel.Alignment.Center:
                    box.TextFormat.Alignment = StringAlignment.Center;
                    break;
                case LabelWidgetModel.Alignment.Right:
                    box.TextFormat.Alignment = StringAlignment.Far;
                    break;

            }
        }

        /// <summary>
        /// 
        /// </summary>
        protected override void RefreshFromModel()
        {
            // The base refresh runs first, so the model values written by UpdateBoxFromModel take
            // precedence over anything the base set on the same box properties.
            base.RefreshFromModel();
            UpdateBoxFromModel(ChartObject as Box);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void flowChart_BoxClicked(Object sender, BoxMouseArgs e)
        {
            JumpToScreen(e);
        }
    }
}
