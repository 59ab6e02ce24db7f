/*
 * Shows one screen model as a flow chart: a locked background box for the screen, plus one chart
 * object per widget model. It keeps chart and model in step in both directions. Model changes
 * rebuild the chart through UpdateControlFromModel, which reconciles the existing widgets against
 * the model list by reference. Chart edits (move, resize, delete, arrow keys) write back into the
 * widget models. Application settings set grid snapping and grid size. Focusing the chart starts
 * the command connectors and stores a JPEG snapshot of the chart as the screen's image.
 * NestedIgnoringSelectionChange is a counter raised around rebuilds and snapshots and exposed to
 * subclasses.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using ZalbeDor;
using ZalbeDor.Widget;
using IRPresentation.Widget;
using IRPresentation.CommandManagement;

namespace IRPresentation.UserControls {
    public class BaseFlowControl : UserControl, IPrintable {
        /// <summary>
        /// this() builds the designer components first. The initial load then runs before both
        /// subscriptions are added, so changes made while loading cannot re-enter the control.
        /// screenModel and applicationSettings are dereferenced here and must not be null.
        /// </summary>
        public BaseFlowControl(ScreenModel screenModel, ApplicationSettings applicationSettings, WidgetFactory widgetFactory, GuiBuilder guiBuilder, InteractionEnum interaction) : this()
        {
            this.nestedIgnoringSelectionChange = 0;
            this.screenModel = screenModel;
            this.applicationSettings = applicationSettings;
            this.widgetFactory = widgetFactory;
            this.guiBuilder = guiBuilder;
            this.interaction = interaction;
            this.screenBox = null;
            this.screenBoxImage = null;
            this.ignoreScreenModelChange = false;
            this.baseWidgets = new ArrayList();
            this.commandConnectors = null;
            this.flowChart.BackColor = this.BackColor;
            this.flowChart.Behavior = MindFusion.FlowChartX.BehaviorType.FlowChart;
            this.flowChart.Selection.AllowMultiSel = true;
            this.flowChart.Selection.IncludeItemsIfIntersect = false;
            
            // While this is true, LoadImageProperties does not fit the box to the picture or
            // rewrite ScreenSize. The first display therefore keeps the stored screen size.
            this.isFirstLoad=true;
            this.UpdateControlFromModel();
            this.UpdateControlFromApplicationSettings();
            this.isFirstLoad=false;
            
            this.screenModelChangeHandler = new BaseModel.ModelChangeHandler(ScreenModel_OnModelChange);
            this.screenModel.AddModelChangeEventHandler(this.screenModelChangeHandler);

            this.applicationSettingsChangeHandler = new BaseModel.ModelChangeHandler(ApplicationSettings_OnModelChange);
            this.applicationSettings.AddModelChangeEventHandler(this.applicationSettingsChangeHandler);
        }
        /// <summary>
        /// Only builds the components. Fields such as screenModel and baseWidgets stay null, so the
        /// model-driven members need the other constructor.
        /// </summary>
        public BaseFlowControl() {
            InitializeComponent();
        }
        /// <summary>
        /// Added to both dimensions of the document extents. For example, a 320x240 screen gives
        /// 325x245 extents.
        /// </summary>
        private readonly int screenBorderPadding=5;

        /// <summary>
        /// The counter is decremented in finally, so it returns to its previous value even if
        /// loading throws.
        /// </summary>
        protected virtual void UpdateControlFromModel() {
            try {
                ++this.NestedIgnoringSelectionChange;
                this.LoadProperties();
                this.LoadWidgets();
            } finally {
                --this.NestedIgnoringSelectionChange;
            }
        }

        /// <summary>
        /// After this runs, baseWidgets holds one widget per widget model, in the same order.
        /// Existing widgets are reused and moved into place, new ones are created, and leftovers
        /// are removed from the tail.
        /// </summary>
        private void LoadWidgets() {
            int lastInheritedWidgetModelIndex;
            WidgetModel[] widgetModels = this.GetWidgetModels(out lastInheritedWidgetModelIndex);
            // Priority-2 widgets get ZIndex values counting up from 1, and all others count down
            // from the total. For example, four widgets with priorities [2, other, 2, other] get
            // 1, 4, 2, 3, so the values are always a permutation of 1..n.
            int foregroundICompleteZIndex = 1;
            int backgroundICompleteZIndex = widgetModels.Length;
            for (int widgetModelIndex = 0; widgetModelIndex < widgetModels.Length; widgetModelIndex++) {
                WidgetModel widgetModel = widgetModels[widgetModelIndex];
                BaseWidget widget = null;
                int widgetIndex = this.FindWidgetIndexWithWidgetModel(widgetModel);
                if (widgetIndex == -1) {
                    widget = CreateWidget(widgetModel);
                    // Earlier iterations have already filled slots 0..widgetModelIndex-1, so this
                    // insert index never exceeds Count.
                    this.baseWidgets.Insert(widgetModelIndex, widget);
                } else {
                    widget = this.baseWidgets[widgetIndex] as BaseWidget;
                    // Earlier slots already hold earlier models, so a match lies at or after
                    // widgetModelIndex. Removing it and inserting it again moves it into place.
                    if (widgetIndex != widgetModelIndex) {
                        this.baseWidgets.RemoveAt(widgetIndex);
                        this.baseWidgets.Insert(widgetModelIndex, widget);
                    }
                }
                MindFusion.FlowChartX.ChartObject widgetChartObject = widget.ChartObject;
                // Inherited models come first in the array, so any index up to
                // lastInheritedWidgetModelIndex marks an inherited widget, which is locked with
                // its footnote hidden.
                if (widgetModelIndex <= lastInheritedWidgetModelIndex) {
                    widgetChartObject.Locked = true;
                    widget.FootnoteVisible = false;
                }
                if (widget.OrderPriority == 2) {
                    widgetChartObject.ZIndex = foregroundICompleteZIndex;
                    ++foregroundICompleteZIndex;
                } else {
                    widgetChartObject.ZIndex = backgroundICompleteZIndex;
                    --backgroundICompleteZIndex;
                }
            }
            // Anything past widgetModels.Length belongs to a model that is no longer listed. Each
            // such widget is taken off the chart, removed from the list and then disposed.
            while (this.baseWidgets.Count > widgetModels.Length) {
                int widgetIndex = this.baseWidgets.Count - 1; 
                BaseWidget widget = this.baseWidgets[widgetIndex] as BaseWidget;
                widget.RemoveFromFlowChart();
                this.baseWidgets.RemoveAt(widgetIndex);
                widget.Dispose();
            }
        }
        /// <summary>
        /// Inherited models come first, followed by the screen's own. With no inherited models the
        /// out value is -1, so LoadWidgets locks nothing.
        /// </summary>
        private WidgetModel[] GetWidgetModels(out int lastInheritedWidgetModelIndex) {
            WidgetModel[] inheritedWidgetModels = this.screenModel.InheritedWidgetModels;
            lastInheritedWidgetModelIndex = inheritedWidgetModels.Length - 1;

            ArrayList widgetModels = new ArrayList(inheritedWidgetModels);
            widgetModels.AddRange(this.screenModel.WidgetModels);
            return widgetModels.ToArray(typeof(WidgetModel)) as WidgetModel[];
        }

        /// <summary>
        /// The widget is added to the chart before its Interaction is set. Overrides must return a
        /// widget whose ChartObject is usable, because LoadWidgets reads it immediately.
        /// </summary>
        protected virtual BaseWidget CreateWidget(WidgetModel widgetModel) {
            BaseWidget widget = this.widgetFactory.CreateGUI(widgetModel);
            widget.AddToFlowChart(this.flowChart);
            widget.Interaction = this.interaction;
            return widget;
        }

        protected BaseWidget FindWidgetWithWidgetModel(WidgetModel widgetModel) {
            int widgetIndex = this.FindWidgetIndexWithWidgetModel(widgetModel);
            if (widgetIndex == -1) {
                return null;
            }
            return this.baseWidgets[widgetIndex] as BaseWidget;
		}
        protected int NestedIgnoringSelectionChange {
            get { return this.nestedIgnoringSelectionChange; }
            set { this.nestedIgnoringSelectionChange = value; }
        }
        /// <summary>
        /// A linear scan by reference equality that returns the first match or -1. Calling it once
        /// per model makes LoadWidgets quadratic in the number of widgets.
        /// </summary>
        private int FindWidgetIndexWithWidgetModel(WidgetModel widgetModel) {
            for (int widgetIndex=0; widgetIndex < this.baseWidgets.Count; widgetIndex++) {
                BaseWidget widget = this.baseWidgets[widgetIndex] as BaseWidget;
                if (widget.WidgetModel == widgetModel) {
                    return widgetIndex;
                }
            }
            return -1;
        }
        /// <summary>
        /// Looks up through BaseWidget's static lookup rather than scanning baseWidgets.
        /// </summary>
        protected BaseWidget FindWidgetWithChartObject(MindFusion.FlowChartX.ChartObject chartObject) {
            return BaseWidget.GetWidgetFromChartObject(chartObject);
        }
        /// <summary>
        /// The screen box is created only once. Later loads recolour it, update its picture and
        /// resize it, and then widen the document extents by the padding.
        /// </summary>
        private void LoadProperties() {
            ScreenPropertiesModel props = this.screenModel.ScreenProperties;
            this.CreateScreenBox(props);
            this.screenBox.FillColor = props.BackgroundColor;
            this.LoadImageProperties(props);
            this.screenBox.Resize(props.ScreenSize.Width,props.ScreenSize.Height);
            this.LoadScreenSizeWithPadding(props);
        }
        private void LoadScreenSizeWithPadding(ScreenPropertiesModel properties) {
            Size screenSizeWithPadding=properties.ScreenSize;
            screenSizeWithPadding.Height=screenSizeWithPadding.Height + this.screenBorderPadding;
            screenSizeWithPadding.Width=screenSizeWithPadding.Width + this.screenBorderPadding;
            this.flowChart.DocExtents=new RectangleF(this.flowChart.DocExtents.Location,screenSizeWithPadding);
        }
        private void LoadImageProperties(ScreenPropertiesModel properties) {
            if (properties.UseImage && properties.Image != null) {
                this.screenBox.Picture = properties.Image;
                this.screenBox.PicturePos = MindFusion.FlowChartX.ImageAlign.Stretch;
                // This runs only when the image differs from the last one loaded and the
                // constructor has finished. The box is fitted to the picture, and unless BasedOn
                // is valid, ScreenSize takes the fitted size truncated to whole pixels. The flag
                // makes ScreenModel_OnModelChange ignore any change event that this write raises.
                if ((this.screenBoxImage != properties.Image) && ! (this.isFirstLoad)) {
                    this.screenBox.FitSizeToPicture();
                    RectangleF rect = this.screenBox.BoundingRect;
                    this.ignoreScreenModelChange = true;
                    if (! properties.IsValidBasedOn(properties.BasedOn)) {
                        properties.ScreenSize = new Size((int)rect.Width, (int)rect.Height);
                    }
                    this.ignoreScreenModelChange = false;
                }
            } else {
                this.screenBox.Picture	= null;
            }
            // Records the image even when UseImage is off. Turning UseImage back on with the same
            // image therefore does not refit the box.
            this.screenBoxImage = properties.Image;        
        }

        private void CreateScreenBox(ScreenPropertiesModel properties) {
            if (this.screenBox == null) {
                // Placed at the origin with the screen's size and locked, so the user cannot drag
                // the background.
                this.screenBox = this.flowChart.CreateBox(0.0f, 0.0f, properties.ScreenSize.Width, properties.ScreenSize.Height);
                this.screenBox.FrameColor = Color.Black;
                this.screenBox.Style = MindFusion.FlowChartX.BoxStyle.Rectangle;
                this.screenBox.Locked = true;
            }
        }
        /// <summary>
        /// Removes both subscriptions and disposes every widget. The baseWidgets check covers the
        /// parameterless constructor, which leaves the list null.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (this.components != null) {
                    this.components.Dispose();
                }
                if (this.screenModelChangeHandler != null) {
                    this.screenModel.RemoveModelChangeEventHandler(this.screenModelChangeHandler);
                }
                if (this.applicationSettingsChangeHandler != null) {
                    this.applicationSettings.RemoveModelChangeEventHandler(applicationSettingsChangeHandler);
                }
                if (this.baseWidgets != null) {
                    foreach (BaseWidget widget in this.baseWidgets) {
                        widget.Dispose();
                    }
                }
            }
            base.Dispose( disposing );
        }
        /// <summary>
        /// Takes a snapshot of the chart without visible selection handles: the selection is saved,
        /// cleared and restored afterwards. The extents are set to the unpadded screen size so the
        /// bitmap covers just the screen, and quality 80 is passed to the JPEG conversion.
        /// </summary>
        public void UpdateScreenModelBitmap() {
            try {
                ++this.NestedIgnoringSelectionChange;
                MindFusion.FlowChartX.ChartObjectCollection savedSelection = this.flowChart.Selection.Objects.Clone();
                this.flowChart.Selection.Clear();
                // This is just for making a bitmap - so lower the mod level temporarily
                this.flowChart.ModificationStart = MindFusion.FlowChartX.ModificationStyle.SelectedOnly;
                
                Size size = this.screenModel.ScreenProperties.ScreenSize;
                this.flowChart.DocExtents = new RectangleF(flowChart.DocExtents.Location,size);

                Bitmap bitmap = this.flowChart.CreateBmpFromChart();
                Image image = IxteTor.BitmapManipulator.ConvertBitmapToJpeg(bitmap, 80);
                // The using block ends the IgnoringChangeManager scope even if the ScreenImage
                // setter throws.
                using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
                {
                    this.screenModel.ScreenImage = image;
                }
                // The bitmap is released once converted; only the JPEG image is kept, by the
                // model.
                bitmap.Dispose();

                // This gets turned off by the above setting call
                this.LoadScreenSizeWithPadding(this.screenModel.ScreenProperties);

                foreach (MindFusion.FlowChartX.ChartObject chartObject in savedSelection) {
                    this.flowChart.Selection.AddObject(chartObject);
                }
            } finally {
                --this.NestedIgnoringSelectionChange;
                // Always resets to AutoHandles, whatever the value was before the call.
                this.flowChart.ModificationStart = MindFusion.FlowChartX.ModificationStyle.AutoHandles;
            }
        }
        /// <summary>
        /// Removes only the widget's model from the screen's list. The chart object itself is
        /// handled by the chart's own delete.
        /// </summary>
        private void DeleteWidgetModel(MindFusion.FlowChartX.Node node) {
            BaseWidget widget = this.FindWidgetWithChartObject(node);
            this.screenModel.WidgetModels.Remove(widget.WidgetModel);
        }
        /// <summary>
        /// Writes the node's bounds back, rounded to integers. For example, (10.4, 20.6, 50.2,
        /// 30.7) becomes location (10, 21) and size (50, 31).
        /// </summary>
        protected void UpdateWidgetModelData(MindFusion.FlowChartX.Node node) {
            BaseWidget widget = this.FindWidgetWithChartObject(node);
            Rectangle bounds = Rectangle.Round(node.BoundingRect);
            widget.WidgetModel.Location=bounds.Location;
            widget.WidgetModel.Size=bounds.Size; 
        }

        private void UpdateControlFromApplicationSettings() {
            this.flowChart.AlignToGrid = this.applicationSettings.SnapToGrid;
            this.flowChart.GridSizeX = this.applicationSettings.GridWidth;
            this.flowChart.GridSizeY = this.applicationSettings.GridHeight;
        }
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BaseFlowControl));
            this.flowChart = new MyFlowChart();
            this.officeExtender = new Crownwood.DotNetMagic.Controls.OfficeExtender(this.components);
            this.SuspendLayout();
            // 
            // flowChart
            // 
            this.flowChart.ActiveMnpColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.flowChart.AlignToGrid = false;
            this.flowChart.AllowDrop = true;
            this.flowChart.AllowInplaceEdit = true;
            this.flowChart.ArrowBrush = new MindFusion.FlowChartX.SolidBrush("#FF78DCFF");
            this.flowChart.ArrowColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.flowChart.ArrowPen = new MindFusion.FlowChartX.Pen("0;#FF000000;0;0;0;");
            this.flowChart.BackBrush = new MindFusion.FlowChartX.SolidBrush("#FFF1EFE2");
            this.flowChart.BoxBrush = new MindFusion.FlowChartX.SolidBrush("#FFDCDCFF");
            this.flowChart.BoxFrameColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.flowChart.BoxPen = new MindFusion.FlowChartX.Pen("0;#FF000000;0;0;0;");
            this.flowChart.CurArrowCannotCreate = System.Windows.Forms.Cursors.No;
            this.flowChart.CurArrowEnd = System.Windows.Forms.Cursors.Hand;
            this.flowChart.CurArrowStart = System.Windows.Forms.Cursors.Hand;
            this.flowChart.CurCannotCreate = System.Windows.Forms.Cursors.No;
            this.flowChart.CurHorzResize = System.Windows.Forms.Cursors.SizeWE;
            this.flowChart.CurMainDgnlResize = System.Windows.Forms.Cursors.SizeNWSE;
            this.flowChart.CurModify = System.Windows.Forms.Cursors.SizeAll;
            this.flowChart.CurPointer = System.Windows.Forms.Cursors.Arrow;
            this.flowChart.CurSecDgnlResize = System.Windows.Forms.Cursors.SizeNESW;
            this.flowChart.CurVertResize = System.Windows.Forms.Cursors.SizeNS;
            this.flowChart.DefaultControlType = typeof(System.Windows.Forms.Button);
            this.flowChart.DocExtents = ((System.Drawing.RectangleF)(resources.GetObject("flowChart.DocExtents")));
            this.flowChart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowChart.ExteriorBrush = null;
            this.flowChart.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.flowChart.InplaceEditCancelOnEsc = false;
            this.flowChart.InplaceEditFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.flowChart.Location = new System.Drawing.Point(0, 0);
            this.flowChart.Name = "flowChart";
            this.officeExtender.SetOffice2003BackColor(this.flowChart, Crownwood.DotNetMagic.Controls.Office2003Color.Normal);
            this.flowChart.RestrObjsToDoc = MindFusion.FlowChartX.RestrictToDoc.NoRestriction;
            this.flowChart.SelectAfterCreate = false;
            this.flowChart.ShadowsStyle = MindFusion.FlowChartX.ShadowsStyle.None;
            this.flowChart.Size = new System.Drawing.Size(272, 240);
            this.flowChart.TabIndex = 0;
            this.flowChart.TableBrush = new MindFusion.FlowChartX.SolidBrush("#FFB4A0A0");
            this.flowChart.TableFrameColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.flowChart.TablePen = new MindFusion.FlowChartX.Pen("0;#FF000000;0;0;0;");
            this.flowChart.TextFormat.Alignment = System.Drawing.StringAlignment.Center;
            this.flowChart.TextFormat.FormatFlags = System.Drawing.StringFormatFlags.NoFontFallback;
            this.flowChart.TextFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
            this.flowChart.TextFormat.LineAlignment = System.Drawing.StringAlignment.Center;
            this.flowChart.TextFormat.Trimming = System.Drawing.StringTrimming.Character;
            this.flowChart.Leave += new System.EventHandler(this.flowChart_Leave);
            this.flowChart.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.flowChart_KeyPress);
            this.flowChart.DrawBox += new MindFusion.FlowChartX.BoxCustomDraw(this.flowChart_DrawBox);
            this.flowChart.BoxDeleting += new MindFusion.FlowChartX.BoxConfirmation(this.flowChart_BoxDeleting);
            this.flowChart.PaintControlHost += new MindFusion.FlowChartX.ControlHostPaint(this.flowChart_PaintControlHost);
            this.flowChart.ControlHostDeleting += new MindFusion.FlowChartX.ControlHostConfirmation(this.flowChart_ControlHostDeleting);
            this.flowChart.BoxModified += new MindFusion.FlowChartX.BoxMouseEvent(this.flowChart_BoxModified);
            this.flowChart.KeyDown += new System.Windows.Forms.KeyEventHandler(this.flowChart_KeyDown);
            this.flowChart.Enter += new System.EventHandler(this.flowChart_Enter);
            this.flowChart.ControlHostModified += new MindFusion.FlowChartX.ControlHostMouseEvent(this.flowChart_ControlHostModified);
            // 
            // BaseFlowControl
            // 
            this.Controls.Add(this.flowChart);
            this.Name = "BaseFlowControl";
            this.officeExtender.SetOffice2003BackColor(this, Crownwood.DotNetMagic.Controls.Office2003Color.Normal);
            this.Size = new System.Drawing.Size(272, 240);
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Returns an empty array rather than null, because flowChart_Enter and flowChart_Leave
        /// pass the connectors on without a null check.
        /// </summary>
        protected virtual CommandConnector[] CreateCommandConnectors() {return new CommandConnector[0];}

        public void Print() {
            // The screen's name becomes the print job's document name.
            this.flowChart.PrintOptions.DocumentName = this.screenModel.Name;
            this.flowChart.PrintOptions.HeaderFormat = "%D (Page %P)";
            flowChart.Print();
        }
#region EVENTS
        /// <summary>
        /// Besides the focus test, changes are skipped while LoadImageProperties has
        /// ignoreScreenModelChange set.
        /// </summary>
        private void ScreenModel_OnModelChange(object model, EventArgs eventArgs) {
            bool focused = this.Focused;
            // Focused is this control's own focus, not its chart's, so edits made in the chart
            // still rebuild it; drops, deletes, pastes and undos need that rebuild to show.
            if ((! focused) && (! this.ignoreScreenModelChange)) {
                UpdateControlFromModel();
            }
        }	

        private void flowChart_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
            char keyChar = e.KeyChar;
        }
        private void flowChart_ControlHostDeleting(object sender, MindFusion.FlowChartX.ControlHostConfirmArgs e) {
            e.Confirm = false; // Don't show WinForm confirm window
            DeleteWidgetModel(e.ControlHost);
        }

        private void flowChart_ControlHostModified(object sender, MindFusion.FlowChartX.ControlHostMouseArgs e) {
            UpdateWidgetModelData(e.ControlHost);
        }
        private void flowChart_BoxDeleting(object sender, MindFusion.FlowChartX.BoxConfirmArgs e) {
            e.Confirm = false; // Don't show WinForm confirm window
            DeleteWidgetModel(e.Box);
        }	
        private void flowChart_BoxModified(object sender, MindFusion.FlowChartX.BoxMouseArgs e) {
            UpdateWidgetModelData(e.Box);
        }	

        /// <summary>
        /// Connectors are created once, on the first entry, and started on every entry. Each entry
        /// also refreshes the screen's snapshot image.
        /// </summary>
        private void flowChart_Enter(object sender, System.EventArgs e) {
            if (this.commandConnectors == null) {
                this.commandConnectors = this.CreateCommandConnectors();
            }
            CommandConnector.StartHandlingAllCommands(this.commandConnectors);
            this.UpdateScreenModelBitmap();
        }

        private void flowChart_Leave(object sender, System.EventArgs e) {
            CommandConnector.StopHandlingAllCommands(this.commandConnectors);
        }
        private void ApplicationSettings_OnModelChange(object model, EventArgs eventArgs) {
            this.UpdateControlFromApplicationSettings();
        }
        //
        // Callback for BaseWidget
        //
        private void flowChart_PaintControlHost(object sender, MindFusion.FlowChartX.ControlPaintArgs e) {
            // Every painted control host must map to a widget. The widget paints it, and its
            // return value tells the chart whether painting was handled.
            BaseWidget widget = FindWidgetWithChartObject(e.ControlHost);
            e.Handled = widget.PaintControlHost(e.Graphics, e.PaintRect);
        }

        /// <summary>
        /// Arrow keys move the current widget models, but only in Design interaction and only when
        /// there is a current widget model. Holding Ctrl moves by 1; otherwise the step is the grid
        /// size. For example, with an 8x8 grid, Right moves by (8, 0) and Ctrl+Right by (1, 0).
        /// Other keys leave both offsets at 0, and Handled stays false.
        /// </summary>
        private void flowChart_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            e.Handled = false;
            WidgetModelCollection widgets = this.screenModel.CurrentWidgetModels;
            if ((this.screenModel.Interaction == InteractionEnum.Design) &&
                (widgets.Count > 0)) {
                int offsetX = 1;
                int offsetY = 1;
                if (! e.Control) {
                    offsetX = (int)this.applicationSettings.GridWidth;
                    offsetY = (int)this.applicationSettings.GridHeight;
                }
                int xDir = 0;
                int yDir = 0;
                switch (e.KeyCode) {
                case Keys.Left:
                    xDir -= offsetX;
                    break;
                case Keys.Right:
                    xDir += offsetX;
                    break;
                case Keys.Up:
                    yDir -= offsetY;
                    break;
                case Keys.Down:
                    yDir += offsetY;
                    break;
                }
                if ((xDir != 0) || (yDir != 0)) {
                    this.screenModel.OffsetWidgetModels(widgets,xDir, yDir);
                    e.Handled = true;
                }
            }
        }
        private void flowChart_DrawBox(object sender, MindFusion.FlowChartX.BoxDrawArgs e) {
            // Box drawing is left to the widget that owns the box.
            BaseWidget widget = this.FindWidgetWithChartObject(e.Box);
            widget.DrawBox(e.Graphics, e.Bounds, e.Shadow);
        }
#endregion
        private CommandConnector[] commandConnectors;
        private WidgetFactory widgetFactory;
        private Image screenBoxImage;
        private BaseModel.ModelChangeHandler screenModelChangeHandler;
        private BaseModel.ModelChangeHandler applicationSettingsChangeHandler;
        /// <summary>
        /// True only around the ScreenSize write in LoadImageProperties.
        /// </summary>
        private bool ignoreScreenModelChange;
        private readonly ZalbeDor.InteractionEnum interaction;
        protected int nestedIgnoringSelectionChange;
        /// <summary>
        /// Parallel to the array from GetWidgetModels after each LoadWidgets: inherited widgets
        /// first, then the screen's own.
        /// </summary>
        protected ArrayList baseWidgets;
        protected MyFlowChart flowChart;
        protected ScreenModel screenModel;
        protected ApplicationSettings applicationSettings;
        protected GuiBuilder guiBuilder;
        protected MindFusion.FlowChartX.Box screenBox;
        private bool isFirstLoad;
        private Crownwood.DotNetMagic.Controls.OfficeExtender officeExtender;
        private System.ComponentModel.IContainer components;

    }
}
