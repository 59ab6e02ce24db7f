/*
 * Hosts a drop-down-list ComboBox filled from the model's Items array. In design, editing opens a
 * collection editor for that property, and painting draws the hosted control as an image. The
 * model's SelectedIndex is one-based with 0 meaning no selection, while the control's is
 * zero-based. A selection change outside loading triggers the model's jump to a screen.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using FarPoint.Win.Spread;
using MindFusion.FlowChartX;
using ZalbeDor;
using ZalbeDor.Widget;

namespace IRPresentation.Widget
{
	public class ComboBoxWidget:BaseControlHostWidget
	{
		protected ComboBoxWidget(ComboBoxWidgetModel comboBoxWidgetModel):base(comboBoxWidgetModel,DesignEditStyleEnum.Dialog)
		{
			this.comboBoxWidgetModel = comboBoxWidgetModel;
		}
		public ComboBoxWidget():this(null)
		{}
		public override BaseWidget CreateNew(WidgetModel widgetModel)
		{
			return new ComboBoxWidget(widgetModel as ComboBoxWidgetModel);
		}
		protected override void DisplayEditDialog()
		{
			// Opens the inherited collection editor on the model's property named Items.
			EditCollection(this.comboBoxWidgetModel,"Items");
		}
		public override bool PaintControlHost(Graphics graphics,RectangleF paintRect)
		{
			this.ManuallyPaintControl(graphics,paintRect);
			return true;
		}
		protected override Control LoadRealControl(ControlHost controlHost,bool makingPicture)
		{
			bool firstLoad = false;
			ComboBox comboBox = controlHost.Control as ComboBox;
			if (comboBox == null)
			{
				comboBox = new ComboBox();
				comboBox.Visible = false;
				controlHost.Control = comboBox;
				firstLoad = true;				
				// DropDownList limits the choice to the listed items.
				comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
				comboBox.Visible = true;
			}			
			UpdateComboBoxFromModel(comboBox);
			if (firstLoad)
			{
				comboBox.SelectedIndexChanged+=new EventHandler(comboBox_SelectedIndexChanged);				
			}
			return comboBox;
		}

		private void UpdateComboBoxFromModel(ComboBox comboBox)
		{
			// The list is rebuilt on every load, and the change handler may fire while the loading
			// flag is raised.
			comboBox.Items.Clear();
			foreach(string item in comboBoxWidgetModel.Items)
			{
				comboBox.Items.Add(item);
			}
			// Examples: model index 0 gives -1, no selection; 3 with five items gives 2; 7 with
			// three items is clamped to 2, the last item; any index with an empty array gives -1.
			int selectedIndex = comboBoxWidgetModel.SelectedIndex-1;
			selectedIndex = Math.Min(selectedIndex,comboBoxWidgetModel.Items.Length-1);
			comboBox.SelectedIndex = selectedIndex;
			comboBox.Enabled = comboBoxWidgetModel.Enabled;
			comboBox.Font = comboBoxWidgetModel.Font;
			comboBox.ForeColor = comboBoxWidgetModel.TextColor;
		}
		private ComboBox GetComboBox()
		{
			ControlHost controlHost = ChartObject as ControlHost;
			ComboBox comboBox = controlHost.Control as ComboBox;
			return comboBox;
		}
		private void comboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{			
			// Converts back to one-based, so a cleared selection (-1) stores 0. The loading check
			// keeps the SelectedIndex set during UpdateComboBoxFromModel from causing a jump.
			comboBoxWidgetModel.SelectedIndex = this.GetComboBox().SelectedIndex+1;
			if (!IsRealControlLoading)
			{
				comboBoxWidgetModel.SetCurrentScreenToJumpTo();
			}
		}
		private ComboBoxWidgetModel comboBoxWidgetModel;
	}
}
