/*
 * Runs a screen's flow chart in Simulate mode and turns mouse and focus activity into the screen
 * model's current-widget selection. Each created widget gets a focus handler. Gaining focus, or
 * clicking a widget's box or its footnote box, replaces CurrentWidgetModels with that one widget.
 * Clicking the screen box or empty chart space clears the selection. Mouse movement shows the
 * hovered widget's SimulationCursor, or an arrow where there is none.
 */
using System.Drawing;

using ZalbeDor;
using ZalbeDor.Widget;
using IRPresentation.Widget;
using IRPresentation.CommandManagement;

using MindFusion.FlowChartX;


namespace IRPresentation.UserControls
{
	public class SimulateFlowControl : BaseFlowControl
	{
		private System.ComponentModel.Container components = null;

		public SimulateFlowControl
			(ScreenModel screenModel,
			ApplicationSettings applicationSettings,
			WidgetFactory widgetFactory,
			GuiBuilder guiBuilder) :
		base(screenModel, applicationSettings, widgetFactory, guiBuilder, InteractionEnum.Simulate)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Every widget made by the base factory gets the focus handler before it is returned.
		/// </summary>
		protected override BaseWidget CreateWidget(WidgetModel widgetModel)
		{
			BaseWidget widget = base.CreateWidget(widgetModel);
			widget.OnFocusChange +=
			  new BaseWidget.FocusChangeHandler(this.baseWidget_OnFocusChange);
			return widget;
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.flowChart.BackBrush = new MindFusion.FlowChartX.SolidBrush("#FF000000");
			this.flowChart.Name = "flowChart";
			this.flowChart.TextFormat.Alignment = StringAlignment.Center;
			this.flowChart.TextFormat.FormatFlags = StringFormatFlags.NoFontFallback;
			this.flowChart.TextFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			this.flowChart.TextFormat.LineAlignment = StringAlignment.Center;
			this.flowChart.TextFormat.Trimming = StringTrimming.Character;
			this.flowChart.DocClicked +=
				new MindFusion.FlowChartX.DocMouseEvent(this.flowChart_DocClicked);
			this.flowChart.MouseMove +=
				new System.Windows.Forms.MouseEventHandler(this.flowChart_MouseMove);
			this.flowChart.BoxClicked +=
				new MindFusion.FlowChartX.BoxMouseEvent(this.flowChart_BoxClicked);
			this.Name = "SimulateFlowControl";
		}
		#endregion
		
		private void flowChart_MouseMove
			(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			System.Windows.Forms.Cursor outsideCursor = System.Windows.Forms.Cursors.Arrow;
			// The mouse position is converted from client to chart coordinates before the hit
			// test.
			PointF pos = this.flowChart.ClientToDoc(new Point(e.X, e.Y));
			ChartObject chartObject = this.flowChart.GetObjectAt(pos, false);
			if (chartObject != null)
			{
				BaseWidget widget =
					FindWidgetWithChartObject(chartObject);
				if (widget != null)
				{
					if (widget.SimulationCursor != null)
						outsideCursor = widget.SimulationCursor;
				}
			}
			this.flowChart.CurPointer = outsideCursor;
		}

		private void flowChart_BoxClicked
			(object sender, MindFusion.FlowChartX.BoxMouseArgs e)
		{
			// Clearing and re-adding happen inside one SuspendManager scope on
			// CurrentWidgetModels.
			using (new SuspendManager(this.screenModel.CurrentWidgetModels))
			{
				if (this.screenBox == e.Box)
				{
					this.screenModel.CurrentWidgetModels.Clear();
				}
				else
				{
					BaseWidget baseWidget = FindWidgetWithChartObject(e.Box);
					if (baseWidget == null)
					{
						// If no widget owns the clicked box, the box may be a widget's footnote
						// box. The first widget that claims it is used.
						foreach (BaseWidget widget in baseWidgets)
						{
							if (widget.IsFootnoteBox(e.Box))
							{
								baseWidget = widget;
								break;
							}
						}
					}
					// A box that belongs to no widget leaves the selection unchanged.
					if (baseWidget != null)
					{
						WidgetModel widgetModel = baseWidget.WidgetModel;
						this.screenModel.CurrentWidgetModels.Clear();
						this.screenModel.CurrentWidgetModels.Add(widgetModel);
					}
				}
			}
		}

		private void flowChart_DocClicked
			(object sender, MindFusion.FlowChartX.MousePosArgs e)
		{
			this.screenModel.CurrentWidgetModels.Clear();
		}

		private void baseWidget_OnFocusChange
			(BaseWidget baseWidget, BaseWidget.FocusEventArgs eventArgs)
		{
			// Losing focus does nothing. Only gaining focus replaces the selection with this
			// widget.
			if (eventArgs.IsGainingFocus)
			{
				this.screenModel.CurrentWidgetModels.Clear();
				WidgetModel widgetModel = baseWidget.WidgetModel;
				this.screenModel.CurrentWidgetModels.Add(widgetModel);
			}
		}
	}
}
