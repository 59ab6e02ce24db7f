/*
 * Hosts a Windows Forms ListBox in a FlowChartX control host and mirrors a ListBoxWidgetModel into
 * it. LoadRealControl creates or reuses the list box and refills its items, selection, enabled
 * state, font and colour from the model. The model's SelectedIndex is one-based, and 0 means no
 * selection. The Dialog edit style goes with DisplayEditDialog, which edits the model's Items
 * collection. A selection change writes the index back and, outside control loading, requests the
 * model's screen jump.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZalbeDor;
using ZalbeDor.Widget;
using MindFusion.FlowChartX;

namespace IRPresentation.Widget
{
    /// <summary>
    /// See MindFusion HTML Documentation
    /// </summary>
    public class ListBoxWidget : BaseControlHostWidget
    {
        /// <summary>
        /// 
        /// </summary>
        private ListBoxWidgetModel listBoxWidgetModel;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="listBoxWidgetModel"></param>
        protected ListBoxWidget(ListBoxWidgetModel listBoxWidgetModel) : base(listBoxWidgetModel, DesignEditStyleEnum.Dialog)
        {
            this.listBoxWidgetModel = listBoxWidgetModel;
        }

        /// <summary>
        /// 
        /// </summary>
        public ListBoxWidget() : this(null)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetModel"></param>
        /// <returns></returns>
        public override BaseWidget CreateNew(WidgetModel widgetModel)
        {
            return new ListBoxWidget(widgetModel as ListBoxWidgetModel);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="paintRect"></param>
        /// <returns></returns>
        public override bool PaintControlHost(Graphics graphics, RectangleF paintRect)
        {
            ManuallyPaintControl(graphics, paintRect);
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="controlHost"></param>
        /// <param name="makingPicture"></param>
        /// <returns></returns>
        protected override Control LoadRealControl(ControlHost controlHost, bool makingPicture)
        {
            // Handlers are attached only to a newly created list box, so reuse does not subscribe
            // twice. On the first load the handler is attached after the model is applied, so that
            // initial selection does not reach listBox_SelectedIndexChanged.
            bool added = false;
            ListBox listBox = controlHost.Control as ListBox;

            // Load the control if there isn't one.
            if (listBox == null)
            {
                listBox = new ListBox();
                listBox.Visible = false;
                controlHost.Control = listBox;
                added = true;
                listBox.ScrollAlwaysVisible = true;
                listBox.Visible = true;
            }

            UpdateListBoxFromModel(listBox);

            // Add event handlers.
            if (added)
            {
                listBox.SelectedIndexChanged += new EventHandler(listBox_SelectedIndexChanged);
            }

            return listBox;
        }

        /// <summary>
        /// 
        /// </summary>
        protected override void DisplayEditDialog()
        {
            EditCollection(listBoxWidgetModel, "Items");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="listBox"></param>
        private void UpdateListBoxFromModel(ListBox listBox)
        {
            // Items are rebuilt from scratch on every load.
            listBox.Items.Clear();
            foreach (string item in listBoxWidgetModel.Items)
            {
                listBox.Items.Add(item);
            }

            // The model index is one-based and clamped to the last item. With 3 items, model 2
            // selects index 1, model 9 selects 2, and model 0 gives -1, which means no selection.
            // With no items, the result is -1 for any model value of 0 or more.
            int index = listBoxWidgetModel.SelectedIndex - 1;
            index = Math.Min(index, listBoxWidgetModel.Items.Length - 1);
            listBox.SelectedIndex = index;
            listBox.Enabled = listBoxWidgetModel.Enabled;
            listBox.Font = listBoxWidgetModel.Font;
            listBox.ForeColor = listBoxWidgetModel.TextColor;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private ListBox GetListBox()
        {
            ControlHost controlHost = ChartObject as ControlHost;
            ListBox listBox = controlHost.Control as ListBox;
            return listBox;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The index is stored back one-based, so a cleared selection of -1 becomes 0. On a
            // reload the handler is already attached, so setting SelectedIndex in
            // UpdateListBoxFromModel also lands here. The jump is skipped while
            // IsRealControlLoading is true, and the index is written back either way.
            listBoxWidgetModel.SelectedIndex = GetListBox().SelectedIndex + 1;

            if (!IsRealControlLoading)
            {
                listBoxWidgetModel.SetCurrentScreenToJumpTo();
            }
        }
    } 
}
