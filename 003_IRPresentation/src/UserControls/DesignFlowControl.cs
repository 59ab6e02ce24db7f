/*
 * Runs the design-mode flow chart editor, keeping the chart's selection and the screen model's
 * current widgets in step in both directions. SelectCurrentWidgets pushes model to chart while
 * NestedIgnoringSelectionChange is raised, and flowChart_SelectionChanged pulls chart to model
 * only while that counter is zero, so neither side echoes back. Commands such as clipboard, align,
 * size, spacing, centering and ordering work on the current widgets through the screen model, and
 * each update handler disables its command during in-place editing as reported by IsInEditMode.
 * Paste and drag-drop both go through AddWidgetModelsToFlowChart, which moves a group so its
 * top-left lands at a given screen point.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Crownwood.DotNetMagic.Menus;
using Crownwood.DotNetMagic.Controls;
using MindFusion.FlowChartX;

using CommandManagement;
using ZalbeDor;
using ZalbeDor.Widget;
using IRPresentation.CommandManagement;
using IRPresentation.Widget;
using IxteTor;


namespace IRPresentation.UserControls {

/// <summary>
/// In-place editing starts only on a double-click when exactly one object is selected, and it ends
/// when that object is deselected or when more than one object becomes selected.
/// </summary>
public class DesignFlowControl : BaseFlowControl {

	/// <summary>
	/// Step passed to AdjustSpacing by the Increase spacing handlers; the Decrease handlers pass it
	/// negated, so with 2 each gap grows or shrinks by 2.
	/// </summary>
	private readonly int spacingDelta = 2;

	// explicit internal flowChartInEditMode, needed because OnActiveWidgetChanged
	// is called before everything is set when EditBox is clicked on.
	private bool flowChartInEditMode;


	// FlowChartX bug -- values set in code are only reflected after repaint
	private bool firstPaint;

	private Container components = null;

	 
	/// <summary>
	/// flowChart comes from the base, which must have created it before InitializeComponent sets
	/// its properties and subscribes its events here.
	/// </summary>
	public DesignFlowControl(ScreenModel screenModel,
		ApplicationSettings applicationSettings,
                WidgetFactory widgetFactory, GuiBuilder guiBuilder)
		: base(screenModel, applicationSettings, widgetFactory,
                guiBuilder, InteractionEnum.Design) {

		InitializeComponent();

		flowChartInEditMode = false;
		flowChart.ModificationStart = MindFusion.FlowChartX.ModificationStyle.AutoHandles;

		// FlowChartX bug -- values set in code are only reflected on resize
		firstPaint = true;
	}


	/// <summary>
	/// Disposes the designer container only on explicit disposal, then defers to the base in both
	/// cases.
	/// </summary>
	protected override void Dispose(bool disposing) {
		if (disposing) {
			if (components != null) {
				components.Dispose();
			}
		}
		base.Dispose(disposing);
	}


	#region Private Methods


	// this method used rather than just the protected flowChartInEditMode variable
	// since the flowChartInEditMode variable is always false after an AIC
	// is double clicked during the BoxDblClicked event
	private bool IsInEditMode() {

		// When the flag is false and exactly one widget is current, the code checks focus instead:
		// if that widget's chart object hosts a control and the control or a child has keyboard
		// focus, it counts as editing. With zero or several current widgets, the flag alone
		// decides.
		bool inEditMode = flowChartInEditMode;

		if (!inEditMode && screenModel != null && screenModel.CurrentWidgetModels.Count == 1) {
			WidgetModel wm = screenModel.CurrentWidgetModels[0];
			if (wm != null) {
				BaseWidget bw = FindWidgetWithWidgetModel(wm);
				if (bw != null) {
					ControlHost ch = bw.ChartObject as ControlHost;
					if (ch != null && ch.Control != null) {
						inEditMode = ch.Control.ContainsFocus;
					}
				}
			}
		}
		return inEditMode;
	}


	/// <summary>
	/// After the base refreshes the chart from the model, the selection highlights are rebuilt from
	/// the model's current widgets.
	/// </summary>
	protected override void UpdateControlFromModel() {
		base.UpdateControlFromModel();
		SelectCurrentWidgets();
	}


	private void SelectCurrentWidgets() {

		// used so that we don't trigger a selection change event
		try {
			// This is a counter rather than a bool, so nested suppressed sections each undo only
			// their own increment. The finally keeps it balanced if a lookup throws; otherwise
			// flowChart_SelectionChanged would stop syncing for good.
			NestedIgnoringSelectionChange++;
			WidgetModelCollection currentWidgets = screenModel.CurrentWidgetModels;
			Selection selection = flowChart.Selection;

			// An empty current list clears the chart selection, and Clear is called only when
			// something is actually selected.
			if (currentWidgets.Count == 0) {

				if (selection.Objects.Count > 0) {
					selection.Clear();
				}

			} else {
				// remove widgets from selection
				// which are not in currentWidgets
				for (int i = selection.Objects.Count - 1; i >= 0; i--) {
					// The index runs from the end, so removing the current item leaves the lower
					// indices still to visit unchanged. Chart objects that match no widget stay
					// selected.
					ChartObject chartObject = selection.Objects[i];
					BaseWidget bw = FindWidgetWithChartObject(chartObject);
					if (bw != null && !currentWidgets.Contains(bw.WidgetModel)) {
						selection.RemoveObject(chartObject);
					}
				}

				// The ObjectInSelection check keeps a widget from being added twice, and models
				// with no widget on the chart are skipped.
				foreach (WidgetModel wm in currentWidgets) {
					BaseWidget bw = FindWidgetWithWidgetModel(wm);
					if (bw != null) {
						if (!selection.ObjectInSelection(bw.ChartObject)) {
							selection.AddObject(bw.ChartObject);
						}
					}
				}
			}

		} finally {
			NestedIgnoringSelectionChange--;
		}
	}


	// returns null if collection is not stored in data object
	private static WidgetModelCollection GetWidgetModelsFromDataObject(IDataObject dataObject) {

		// Drag data is read as a Crownwood Node whose Tag carries the collection. A Node whose Tag
		// holds some other type also yields null through the as cast.
		Type dataType = typeof(Crownwood.DotNetMagic.Controls.Node);
		WidgetModelCollection widgetModels = null;

		if (dataObject.GetDataPresent(dataType)) {
			Crownwood.DotNetMagic.Controls.Node node = (Crownwood.DotNetMagic.Controls.Node) dataObject.GetData(dataType);
			widgetModels = node.Tag as WidgetModelCollection;
		}
		return widgetModels;
	}


	// fixes the bug where copy and paste using the menu item puts
	// the widget in the wrong location
	// uses current active widget, which is the widget that the
	// right mouse button was clicked on
	private WidgetModel GetActiveWidgetModel() {
		// The chart's active object is passed to the screen model as the reference widget for the
		// align and same-size commands.
		ChartObject activeObject = flowChart.ActiveObject;
		BaseWidget activeWidget = FindWidgetWithChartObject(activeObject);
		return activeWidget.WidgetModel;
	}


	private void AddWidgetModelsToFlowChart(Point screenUpperLeft,
				WidgetModelCollection widgetModels) {

		// Converts screen coordinates to client coordinates, then to chart document coordinates.
		// Only the group origin is snapped, so the widgets keep their spacing relative to each
		// other.
		Point clientPosition = PointToClient(screenUpperLeft);
		PointF docOrigin = flowChart.ClientToDoc(clientPosition);

		if (applicationSettings.SnapToGrid) {
			docOrigin = flowChart.AlignPointToGrid(docOrigin);
		}

		// Starting at int.MaxValue lets any location lower both minimums. Example: widgets at
		// (40,30) and (70,50) give minimums (40,30); with the origin at (100,100) they land at
		// (100,100) and (130,120). An empty collection adds nothing, so the unchanged values are
		// never used.
		int originalMinX = int.MaxValue;
		int originalMinY = int.MaxValue;
		// find the widget that has the minimum x and y
		foreach (WidgetModel wm in widgetModels) {
			originalMinX = Math.Min(wm.Location.X, originalMinX);
			originalMinY = Math.Min(wm.Location.Y, originalMinY);
		}

		// notify screenmodel loading for the duration of this method
		// everything should be added before the events are fired
		using (new SuspendManager(screenModel.CurrentWidgetModels)) {
			using (new SuspendManager(screenModel.WidgetModels)) {

				// clear selected on the flowchart
				screenModel.CurrentWidgetModels.Clear();

				foreach (WidgetModel wm in widgetModels) {
					int x = (int) docOrigin.X + (wm.Location.X - originalMinX);
					int y = (int) docOrigin.Y + (wm.Location.Y - originalMinY);
					// Location is overwritten on the passed models themselves; flowChart_DragDrop
					// passes a clone, so the dragged collection keeps its own positions.
					wm.Location = new Point(x, y);
					screenModel.WidgetModels.Add(wm);
					// Each placed model is added to both the screen and the current list, so the
					// pasted group is what ends up selected once suspension ends.
					screenModel.CurrentWidgetModels.Add(wm);
				}
			}
		}
		// Moves keyboard focus to the chart, so IsInEditMode's focus check no longer finds a
		// focused hosted control.
		flowChart.Focus();
	}


	/// <summary>
	/// Editing is tied to a single selection, so once two or more objects are selected every object
	/// except screenBox is told to end its edit. With zero or one object selected, nothing changes
	/// here.
	/// </summary>
	private void AdjustEditing() {
		if(flowChart.Selection.Objects.Count > 1) {
			foreach(ChartObject obj in flowChart.Objects) {
				if(obj != screenBox) {
					EndChartObjectEdit(obj);
				}
			}
		}
	}


	/// <summary>
	/// A double-click on one of several selected objects does nothing. The flag is set before
	/// BeginEdit, so IsInEditMode already reports true during it.
	/// </summary>
	private void BeginChartObjectEdit(ChartObject chartObject) {
		if(flowChart.Selection.Objects.Count == 1) {
			BaseWidget bw = FindWidgetWithChartObject(chartObject);
			if (bw != null) {
				flowChartInEditMode = true;
				bw.BeginEdit();
			}
		}
	}


	/// <summary>
	/// Objects without a widget leave the flag untouched. Ending any widget's edit clears the flag,
	/// even if a different widget was the one being edited.
	/// </summary>
	private void EndChartObjectEdit(ChartObject chartObject) {
		BaseWidget bw = FindWidgetWithChartObject(chartObject);
		if (bw != null) {
			bw.EndEdit();
			flowChartInEditMode = false;
		}
	}
	#endregion Private Methods


	#region Event Wireups
	// this class is responsible for implementing the abstract
	// property, which adds the connectors
	// this prevents events from being wired up twice
	// instead of sending commandconnector array to the base class,
	// the array is returned to the base and stored

	protected override CommandConnector[] CreateCommandConnectors() {

		// Each entry pairs a command name with an execute handler and an update handler that sets
		// Enabled; commands with the same enabling rule share one update handler.
		CommandConnector[] commandConnectors = {
			new CommandConnector("Cut",
				new Command.ExecuteHandler(OnCut),
				new Command.UpdateHandler(OnCutCopyDeleteUpdate)),
			new CommandConnector("Copy",
				new Command.ExecuteHandler(OnCopy),
				new Command.UpdateHandler(OnCutCopyDeleteUpdate)),
			new CommandConnector("Paste",
				new Command.ExecuteHandler(OnPaste),
				new Command.UpdateHandler(OnPasteUpdate)),
			new CommandConnector("Delete",
				new Command.ExecuteHandler(OnDelete),
				new Command.UpdateHandler(OnCutCopyDeleteUpdate)),
			new CommandConnector("SelectAll",
				new Command.ExecuteHandler(OnSelectAll),
				new Command.UpdateHandler(OnSelectAllUpdate)),
			new CommandConnector("AddCustomWidget",
				new Command.ExecuteHandler(OnAddCustomWidget),
				new Command.UpdateHandler(OnAddCustomWidgetUpdate)),
			new CommandConnector("AlignLefts",
				new Command.ExecuteHandler(OnAlignLefts),
				new Command.UpdateHandler(OnAlignXUpdate)),
			new CommandConnector("AlignCenters",
				new Command.ExecuteHandler(OnAlignCenters),
				new Command.UpdateHandler(OnAlignXUpdate)),
			new CommandConnector("AlignRights",
				new Command.ExecuteHandler(OnAlignRights),
				new Command.UpdateHandler(OnAlignXUpdate)),
			new CommandConnector("AlignTops",
				new Command.ExecuteHandler(OnAlignTops),
				new Command.UpdateHandler(OnAlignXUpdate)),
			new CommandConnector("AlignMiddles",
				new Command.ExecuteHandler(OnAlignMiddles),
				new Command.UpdateHandler(OnAlignXUpdate)),
			new CommandConnector("AlignBottoms",
				new Command.ExecuteHandler(OnAlignBottoms),
				new Command.UpdateHandler(OnAlignXUpdate)),
			new CommandConnector("AlignToGrid",
				new Command.ExecuteHandler(OnAlignToGrid),
				new Command.UpdateHandler(OnAlignToGridUpdate)),
			new CommandConnector("SameSizeWidth",
				new Command.ExecuteHandler(OnSameSizeWidth),
				new Command.UpdateHandler(OnSameSizeUpdate)),
			new CommandConnector("SameSizeHeight",
				new Command.ExecuteHandler(OnSameSizeHeight),
				new Command.UpdateHandler(OnSameSizeUpdate)),
			new CommandConnector("SameSizeBoth",
				new Command.ExecuteHandler(OnSameSizeBoth),
				new Command.UpdateHandler(OnSameSizeUpdate)),
			new CommandConnector("HorizontalMakeEqual",
				new Command.ExecuteHandler(OnHorizontalMakeEqual),
				new Command.UpdateHandler(OnHorizontalXUpdate)),
			new CommandConnector("HorizontalIncrease",
				new Command.ExecuteHandler(OnHorizontalIncrease),
				new Command.UpdateHandler(OnHorizontalXUpdate)),
			new CommandConnector("HorizontalDecrease",
				new Command.ExecuteHandler(OnHorizontalDecrease),
				new Command.UpdateHandler(OnHorizontalXUpdate)),
			new CommandConnector("HorizontalRemove",
				new Command.ExecuteHandler(OnHorizontalRemove),
				new Command.UpdateHandler(OnHorizontalXUpdate)),
			new CommandConnector("VerticalMakeEqual",
				new Command.ExecuteHandler(OnVerticalMakeEqual),
				new Command.UpdateHandler(OnVerticalXUpdate)),
			new CommandConnector("VerticalIncrease",
				new Command.ExecuteHandler(OnVerticalIncrease),
				new Command.UpdateHandler(OnVerticalXUpdate)),
			new CommandConnector("VerticalDecrease",
				new Command.ExecuteHandler(OnVerticalDecrease),
				new Command.UpdateHandler(OnVerticalXUpdate)),
			new CommandConnector("VerticalRemove",
				new Command.ExecuteHandler(OnVerticalRemove),
				new Command.UpdateHandler(OnVerticalXUpdate)),
			new CommandConnector("CenterHorizontally",
				new Command.ExecuteHandler(OnCenterHorizontally),
				new Command.UpdateHandler(OnCenterXUpdate)),
			new CommandConnector("CenterVertically",
				new Command.ExecuteHandler(OnCenterVertically),
				new Command.UpdateHandler(OnCenterXUpdate)),
			new CommandConnector("OrderBringToFront",
				new Command.ExecuteHandler(OnOrderBringToFront),
				new Command.UpdateHandler(OnOrderXUpdate)),
			new CommandConnector("OrderSendToBack",
				new Command.ExecuteHandler(OnOrderSendToBack),
				new Command.UpdateHandler(OnOrderXUpdate)),
				};


		// Base connectors come first and these follow. ToArray with the element type builds a
		// typed array, so the as cast succeeds.
		ArrayList allCommandConnectors = new ArrayList(base.CreateCommandConnectors());
		allCommandConnectors.AddRange(commandConnectors);
		return allCommandConnectors.ToArray(typeof(CommandConnector)) as CommandConnector[];
	}


	/// <summary>
	/// Copy runs before Delete, so the clipboard receives the models before the screen model
	/// removes them.
	/// </summary>
	public void OnCut(Command cmd) {
		OnCopy(cmd);
		OnDelete(cmd);
	}


	public void OnCopy(Command cmd) {
		// The collection's clone, not the live current list, is placed on the clipboard.
		WidgetModelCollection paste = screenModel.CurrentWidgetModels.Clone() as WidgetModelCollection;
		SafeClipboard.SetDataObject(paste);
	}


	public void OnDelete(Command cmd) {
		screenModel.DeleteAllCurrentWidgets();
	}


	/// <summary>
	/// Shared by Cut, Copy and Delete: enabled only with at least one current widget and no
	/// in-place edit under way.
	/// </summary>
	public void OnCutCopyDeleteUpdate(Command cmd) {
		cmd.Enabled = screenModel.CurrentWidgetModels.Count > 0 && !IsInEditMode();
	}


	public void OnPaste(Command cmd) {
		IDataObject dataObject = SafeClipboard.GetDataObject();
		Type dataType = typeof(WidgetModelCollection);

		if (dataObject != null && dataObject.GetDataPresent(dataType)) {

			WidgetModelCollection paste = (WidgetModelCollection)dataObject.GetData(dataType);

			// Holds screen coordinates of the pointer. If the pointer lies outside the chart's
			// client area, the chart's top-left corner on screen is used instead, so the paste
			// stays visible.
			Point clientPosition = Control.MousePosition;

			Point clientRelative = flowChart.PointToClient(clientPosition);
			if (!flowChart.ClientRectangle.Contains(clientRelative)) {
				clientPosition = flowChart.PointToScreen(new Point(0, 0));
			}

			AddWidgetModelsToFlowChart(clientPosition, paste);


		}
	}


	/// <summary>
	/// Enabled only when the clipboard holds a WidgetModelCollection; any other clipboard content,
	/// or none, leaves Paste disabled.
	/// </summary>
	public void OnPasteUpdate(Command cmd) {
		IDataObject dataObject = SafeClipboard.GetDataObject();

		if (dataObject != null) {
			cmd.Enabled = dataObject.GetDataPresent(typeof(WidgetModelCollection));
		} else {
			cmd.Enabled = false;
		}
	}


	/// <summary>
	/// Stores a clone of the current widgets as a custom widget in the application settings, with a
	/// name derived from that collection.
	/// </summary>
	public void OnAddCustomWidget(Command cmd) {
		WidgetModelCollection widgetModels = (screenModel.CurrentWidgetModels.Clone() as WidgetModelCollection);
		widgetModels.Name = applicationSettings.CreateCustomWidgetName(widgetModels);
		applicationSettings.CustomWidgets.Add(widgetModels);
	}


	public void OnAddCustomWidgetUpdate(Command cmd) {
		cmd.Enabled = screenModel.CurrentWidgetModels.Count > 0 && !IsInEditMode();
	}


	public void OnSelectAll(Command cmd) {
		screenModel.MakeAllWidgetsCurrent();
	}


	public void OnSelectAllUpdate(Command cmd) {
		cmd.Enabled = screenModel.WidgetModels.Count > 0 && !IsInEditMode();
	}


	/// <summary>
	/// Each of the six align handlers takes the chart's active object as the reference that the
	/// other current widgets are aligned to.
	/// </summary>
	private void OnAlignLefts(Command cmd) {
		WidgetModel activeModel = GetActiveWidgetModel();
		screenModel.AlignLefts(activeModel);
	}


	private void OnAlignCenters(Command cmd) {
		WidgetModel activeModel = GetActiveWidgetModel();
		screenModel.AlignCenters(activeModel);
	}


	private void OnAlignRights(Command cmd) {
		WidgetModel activeModel = GetActiveWidgetModel();
		screenModel.AlignRights(activeModel);
	}


	private void OnAlignTops(Command cmd) {
		WidgetModel activeModel = GetActiveWidgetModel();
		screenModel.AlignTops(activeModel);
	}


	private void OnAlignMiddles(Command cmd) {
		WidgetModel activeModel = GetActiveWidgetModel();
		screenModel.AlignMiddles(activeModel);
	}


	private void OnAlignBottoms(Command cmd) {
		WidgetModel activeModel = GetActiveWidgetModel();
		screenModel.AlignBottoms(activeModel);
	}


	private void OnAlignXUpdate(Command cmd) {
		// two or more to align
		cmd.Enabled = screenModel.CurrentWidgetModels.Count > 1 && !IsInEditMode();
	}


	/// <summary>
	/// Snaps each current widget's top-left to the grid and truncates the float result to int.
	/// Suspension holds change notifications until every widget has moved.
	/// </summary>
	private void OnAlignToGrid(Command cmd) {

		using (new SuspendManager(screenModel.CurrentWidgetModels)) {
			foreach (WidgetModel wm in screenModel.CurrentWidgetModels) {
				PointF position = new PointF(wm.Location.X, wm.Location.Y);
				PointF alignedPosition = flowChart.AlignPointToGrid(position);
				wm.Location = new Point((int)alignedPosition.X, (int)alignedPosition.Y);
			}
		}
	}


	/// <summary>
	/// Requires snap-to-grid, the same setting under which AddWidgetModelsToFlowChart snaps; unlike
	/// the align commands, one widget is enough.
	/// </summary>
	private void OnAlignToGridUpdate(Command cmd) {
		cmd.Enabled = screenModel.CurrentWidgetModels.Count >= 1 &&
				applicationSettings.SnapToGrid && !IsInEditMode();
	}


	private void OnSameSizeHeight(Command cmd) {
		WidgetModel activeModel = GetActiveWidgetModel();
		screenModel.MakeSameHeight(activeModel);
	}


	private void OnSameSizeWidth(Command cmd) {
		WidgetModel activeModel = GetActiveWidgetModel();
		screenModel.MakeSameWidth(activeModel);
	}


	/// <summary>
	/// Applies height and then width, both against the same reference widget.
	/// </summary>
	private void OnSameSizeBoth(Command cmd) {
		WidgetModel activeModel = GetActiveWidgetModel();
		screenModel.MakeSameHeight(activeModel);
		screenModel.MakeSameWidth(activeModel);
	}


	private void OnSameSizeUpdate(Command cmd) {
		cmd.Enabled = screenModel.CurrentWidgetModels.Count > 1 && !IsInEditMode();
	}


	/// <summary>
	/// The spacing commands act on the screen model's current widgets and take no reference widget;
	/// all of them need at least two current widgets.
	/// </summary>
	private void OnHorizontalMakeEqual(Command cmd) {
		screenModel.MakeSpacingEqual(ScreenModel.DirectionEnum.Horizontal);
	}


	private void OnHorizontalIncrease(Command cmd) {
		screenModel.AdjustSpacing(ScreenModel.DirectionEnum.Horizontal, spacingDelta);
	}


	private void OnHorizontalDecrease(Command cmd) {
		screenModel.AdjustSpacing(ScreenModel.DirectionEnum.Horizontal, -spacingDelta);
	}


	private void OnHorizontalRemove(Command cmd) {
		screenModel.RemoveSpacing(ScreenModel.DirectionEnum.Horizontal);
	}


	private void OnHorizontalXUpdate(Command cmd) {
		cmd.Enabled = screenModel.CurrentWidgetModels.Count > 1 && !IsInEditMode();
	}


	private void OnVerticalMakeEqual(Command cmd) {
		screenModel.MakeSpacingEqual(ScreenModel.DirectionEnum.Vertical);
	}


	private void OnVerticalIncrease(Command cmd) {
		screenModel.AdjustSpacing(ScreenModel.DirectionEnum.Vertical, spacingDelta);
	}


	private void OnVerticalDecrease(Command cmd) {
		screenModel.AdjustSpacing(ScreenModel.DirectionEnum.Vertical, -spacingDelta);
	}


	private void OnVerticalRemove(Command cmd) {
		screenModel.RemoveSpacing(ScreenModel.DirectionEnum.Vertical);
	}


	private void OnVerticalXUpdate(Command cmd) {
		cmd.Enabled = screenModel.CurrentWidgetModels.Count > 1 && !IsInEditMode();
	}


	/// <summary>
	/// Centering needs no second widget, so these commands are enabled with a single current
	/// widget.
	/// </summary>
	private void OnCenterHorizontally(Command cmd) {
		screenModel.CenterInScreen(ScreenModel.DirectionEnum.Horizontal);
	}


	private void OnCenterVertically(Command cmd) {
		screenModel.CenterInScreen(ScreenModel.DirectionEnum.Vertical);
	}


	private void OnCenterXUpdate(Command cmd) {
		cmd.Enabled = screenModel.CurrentWidgetModels.Count > 0 && !IsInEditMode();
	}


	/// <summary>
	/// Ordering applies to the current widgets through the screen model; the shown code does not
	/// restack chart objects here.
	/// </summary>
	private void OnOrderBringToFront(Command cmd) {
		screenModel.BringToFront();
	}


	private void OnOrderSendToBack(Command cmd) {
		screenModel.SendToBack();
	}


	private void OnOrderXUpdate(Command cmd) {
		cmd.Enabled = screenModel.CurrentWidgetModels.Count > 0 && !IsInEditMode();
	}
	#endregion Event Wireups


	#region Windows Form Designer generated code

	/// <summary>
	/// Turns off the chart's built-in in-place editing, shows the grid, sets centered,
	/// character-trimmed text without a hotkey prefix, and subscribes the handlers below.
	/// </summary>
	private void InitializeComponent() {
		this.flowChart.AllowInplaceEdit = false;
		this.flowChart.Name = "flowChart";
		this.flowChart.ShowGrid = true;
		this.flowChart.TextFormat.Alignment = StringAlignment.Center;
		this.flowChart.TextFormat.FormatFlags = StringFormatFlags.NoFontFallback;
		this.flowChart.TextFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
		this.flowChart.TextFormat.LineAlignment = StringAlignment.Center;
		this.flowChart.TextFormat.Trimming = StringTrimming.Character;
		this.flowChart.DragDrop += new DragEventHandler(flowChart_DragDrop);
		this.flowChart.BoxDeselected += new MindFusion.FlowChartX.BoxEvent(flowChart_BoxDeselected);
		this.flowChart.DragOver += new DragEventHandler(flowChart_DragOver);
		this.flowChart.Paint += new PaintEventHandler(flowChart_Paint);
		this.flowChart.ControlHostDblClicked += new MindFusion.FlowChartX.ControlHostMouseEvent(flowChart_ControlHostDblClicked);
		this.flowChart.SelectionMoved += new MindFusion.FlowChartX.SelectionEvent(flowChart_SelectionMoved);
		this.flowChart.BoxDblClicked += new MindFusion.FlowChartX.BoxMouseEvent(flowChart_BoxDblClicked);
		this.flowChart.SelectionChanged += new MindFusion.FlowChartX.SelectionEvent(flowChart_SelectionChanged);
		this.flowChart.ControlHostDeselected += new MindFusion.FlowChartX.ControlHostEvent(flowChart_ControlHostDeselected);
		this.flowChart.BoxTextEdited += new MindFusion.FlowChartX.BoxTextEditedEvent(flowChart_BoxTextEdited);
		this.flowChart.MouseUp += new MouseEventHandler(flowChart_MouseUp);
		this.Name = "DesignFlowControl";

	}
	#endregion


	#region Event Handling Methods
	/// <summary>
	/// e.X and e.Y are screen coordinates, which is what AddWidgetModelsToFlowChart expects. The
	/// clone is what gets moved and added to the screen.
	/// </summary>
	private void flowChart_DragDrop(object sender, DragEventArgs e) {
		WidgetModelCollection widgetModels = GetWidgetModelsFromDataObject(e.Data);
		widgetModels = (WidgetModelCollection) widgetModels.Clone();
		AddWidgetModelsToFlowChart(new Point(e.X, e.Y), widgetModels);
	}


	private void flowChart_DragOver(object sender, DragEventArgs e) {
		//necessary in case we decide not to accept this drop
		e.Effect = DragDropEffects.None;

		// Data that carries a widget collection is accepted. Anything else keeps None, so the drop
		// is refused and DragDrop is not raised for it.
		WidgetModelCollection widgetModels = GetWidgetModelsFromDataObject(e.Data);

		if (widgetModels != null) {
			e.Effect = DragDropEffects.Copy | DragDropEffects.Move;
		}
	}


	private void flowChart_MouseUp(object sender, MouseEventArgs e) {

		// A right-button release opens the shared flow context menu at the release point,
		// converted to screen coordinates.
		if (e.Button == MouseButtons.Right) {
			PopupMenu menuPopup = guiBuilder.FlowContextMenu;
			menuPopup.TrackPopup(PointToScreen(new Point(e.X, e.Y)));
		}
	}


	private void flowChart_SelectionChanged(object sender, EventArgs e) {

		// AdjustEditing runs even while selection changes are being ignored, so a multi-selection
		// ends editing however it arose.
		AdjustEditing();

		if (NestedIgnoringSelectionChange == 0) {
			// Both the screen model and its current list are suspended, so listeners see one
			// change after both passes rather than one for each add or remove.
			using (new SuspendManager(screenModel)) {

				WidgetModelCollection currentWidgets = screenModel.CurrentWidgetModels;

				using (new SuspendManager(currentWidgets)) {
					Selection selection = flowChart.Selection;

					// Copies the selection into an ArrayList so that Contains can test membership.
					ArrayList selected = new ArrayList(selection.Objects);
					// remove widgets from currentWidgets
					// which are not in selection
					for (int i = currentWidgets.Count - 1; i >= 0; i--) {
						// Walking backwards keeps Remove from shifting the entries still to visit.
						// Current models that have no widget on the chart stay current.
						WidgetModel wm = currentWidgets[i];
						BaseWidget bw = FindWidgetWithWidgetModel(wm);
						if (bw != null && !selected.Contains(bw.ChartObject)) {
							currentWidgets.Remove(wm);
						}
					}

					// Adds the model of each newly selected widget; the Contains check prevents
					// duplicates, and chart objects with no widget are ignored.
					foreach (ChartObject chartObject in selected) {
						BaseWidget bw = FindWidgetWithChartObject(chartObject);
						if (bw != null && !currentWidgets.Contains(bw.WidgetModel)) {
							currentWidgets.Add(bw.WidgetModel);
						}
					}
				}
			}
		}
	}


	// any time a non widget is clicked, the text box should not be editable
	private void flowChart_BoxDeselected(object sender, BoxEventArgs e) {
		// deselect inplace text editing
		EndChartObjectEdit(e.Box);
	}


	// may or may not be a widget
	private void flowChart_ControlHostDeselected(object sender, ControlHostEventArgs e) {
		// deselect inplace text editing
		ChartObject obj = e.ControlHost;
		// A deselected control host with no widget behind it leaves edit mode unchanged, as
		// EndChartObjectEdit ignores it.
		EndChartObjectEdit(obj);
	}


	private void flowChart_BoxDblClicked(object sender, BoxMouseArgs e) {
		// enable in place text editing, if possible
		BeginChartObjectEdit(e.Box);
	}


	private void flowChart_ControlHostDblClicked(object sender, ControlHostMouseArgs e) {
		// enable in place text editing, if possible
		ChartObject obj = e.ControlHost;
		// Starts editing only when this host is the sole selected object and belongs to a widget.
		BeginChartObjectEdit(obj);
	}


	private void flowChart_BoxTextEdited(object sender, MindFusion.FlowChartX.BoxTextArgs e) {
		// Committing the chart's text edit ends edit mode and writes the new text into the
		// widget's model through ITextProperty.
		flowChartInEditMode = false;

		BaseWidget bw = FindWidgetWithChartObject(e.Box);
		ITextProperty textProperty = bw.WidgetModel as ITextProperty;

		textProperty.Text = e.NewText;

	}


	// FlowChartX bug
	// values are not updated correctly in control hosts the first time
	// a resize is attempted
	private void flowChart_Paint(object sender, PaintEventArgs e) {

		// The flag is cleared before the loop, so a paint raised during Refresh does not run the
		// refresh again; later paints do nothing here.
		if (firstPaint) {
			firstPaint = false;
			foreach (BaseWidget bw in baseWidgets) {
				bw.Refresh();
			}
		}
	}


	/// <summary>
	/// After a drag moves the selection, each moved node's data is written back to its widget
	/// model. screenModel is suspended so its listeners see the whole move as one batch.
	/// </summary>
	private void flowChart_SelectionMoved(object sender, EventArgs e) {
		Selection selection = flowChart.Selection;

		using (new SuspendManager(screenModel)) {
			foreach (ChartObject obj in selection.Objects) {
				MindFusion.FlowChartX.Node node = obj as MindFusion.FlowChartX.Node;
				UpdateWidgetModelData(node);
			}
		}
	}
	#endregion Event Handling Methods

}}
