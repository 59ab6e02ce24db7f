/*
 * Shows an ImageWidgetModel's picture in a transparent FlowChartX box without visible handles.
 * RefreshFromModel first puts the image into the box, stretched or at the top-left, or puts the
 * model's name as text when there is no image, and then runs the base refresh. Chart box clicks
 * are passed to JumpToScreen, and BeginEdit hands the model and its Image property name to
 * EditCollection.
 */
using System.Drawing;
using System.Windows.Forms;
using ZalbeDor;
using ZalbeDor.Widget;
using MindFusion.FlowChartX;
using System;

namespace IRPresentation.Widget
{
    /// <summary>
    /// See MindFusion HTML Documentation.
    /// </summary>
    public class ImageWidget : BaseWidget
    {
        private ImageWidgetModel imageWidgetModel;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="imageWidgetModel"></param>
        protected ImageWidget(ImageWidgetModel imageWidgetModel) : base(imageWidgetModel)
        {
            this.imageWidgetModel = imageWidgetModel;
        }

        /// <summary>
        /// 
        /// </summary>
        public ImageWidget() : this(null)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetModel"></param>
        /// <returns></returns>
        public override BaseWidget CreateNew(WidgetModel widgetModel)
        {
            return new ImageWidget(widgetModel as ImageWidgetModel);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="flowChart"></param>
        /// <returns></returns>
        protected override ChartObject CreateChartObject(FlowChart flowChart)
        {
            Box box = flowChart.CreateBox(imageWidgetModel.Location.X, imageWidgetModel.Location.Y, imageWidgetModel.Size.Width, imageWidgetModel.Size.Height);            
            box.Transparent = true;
            box.Style = BoxStyle.Rectangle;
            // BoxClicked is raised by the chart and is subscribed each time CreateChartObject
            // runs. The handler passes the event arguments to JumpToScreen as they are.
            flowChart.BoxClicked += new BoxMouseEvent(flowChart_BoxClicked);
            box.HandlesStyle = HandlesStyle.InvisibleHandles;

            return box;
        }

        /// <summary>
        /// See MindFusion HTML documentation.
        /// </summary>
        public override void BeginEdit()
        {
            base.BeginEdit();
            EditCollection(imageWidgetModel, "Image");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="box"></param>
        private void UpdateBoxFromModel(Box box)
        {
            Image image = imageWidgetModel.Image;
            box.Picture = image;
            
            // Without an image, the widget's name is shown as the box text. With an image, the
            // text is cleared so it does not overlay the picture, and StretchImage chooses between
            // stretching and top-left placement.
            if (image == null)
            {
                box.Text = WidgetModel.Name;
            }
            else
            {
                box.Text = "";
                box.PicturePos = imageWidgetModel.StretchImage ? ImageAlign.Stretch : ImageAlign.TopLeft;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        protected override void RefreshFromModel()
        {
            UpdateBoxFromModel(ChartObject as Box);
            base.RefreshFromModel();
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
