using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZalbeDor;
using ZalbeDor.Widget;
using IxteTor;
using IxteTor.Change;
using MindFusion.FlowChartX;

namespace IRPresentation.Widget
{
	/// <summary>
	/// Represents a widget that is drawn on the flow chart.
	/// Each concrete widget class should extend this class.
	/// </summary>
	public abstract class BaseWidget: IDisposable
	{
        /// <summary>
        /// Event args that are sent to focus change handlers.
        /// </summary>
        public class FocusEventArgs : EventArgs
        {
            /// <summary>
            /// Whether the widget is receiving focus.
            /// </summary>
            public readonly bool IsGainingFocus;

            /// <summary>
            /// Constructor for FocusEventArgs.
            /// </summary>
            /// <param name="isGainingFocus">Whether the widget is receiving focus.</param>
            public FocusEventArgs(bool isGainingFocus)
            {
                IsGainingFocus = isGainingFocus;
            }
        }

        /// <summary>
        /// Event handler type that handles widget focus changes.
        /// </summary>
        public delegate void FocusChangeHandler(BaseWidget baseWidget, FocusEventArgs eventArgs);

		private          WidgetModel widgetModel;
		private          ChartObject chartObject;
		private          FlowChart flowChart;
		private          bool ignoreModelChanges;
		private          bool footnoteVisible;
		private			 bool isDisposed;
		private			 InteractionEnum interaction;
        private          BaseModel.ModelChangeHandler widgetModelChangeHandler;
		protected        int orderPriority;

        /// <summary>
        /// Event handler for when the widget changes focus.
        /// </summary>
        public event FocusChangeHandler OnFocusChange;


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="widgetModel">The model that this widget represents.</param>
		protected BaseWidget(WidgetModel widgetModel) : 
			base()
		{
			isDisposed = false;

			chartObject = null;
			flowChart = null;
			this.widgetModel = widgetModel;
			footnoteVisible  = true;

            widgetModelChangeHandler = null;
			if (this.widgetModel != null)
			{
                widgetModelChangeHandler = new BaseModel.ModelChangeHandler(widgetModel_OnModelChange);
				this.widgetModel.AddModelChangeEventHandler(this.widgetModelChangeHandler);
			}

			ignoreModelChanges = false;
			interaction        = InteractionEnum.All;

			// Widgets default to draw priority 2; subclasses can set orderPriority to be drawn
			// before or after the others.
			orderPriority = 2;
		}


		/// <summary>
		/// Constructor.
		/// </summary>
		public BaseWidget() : this(null)
		{
		}


        /// <summary>
        /// Creates a new widget that is a copy of this widget.
        /// </summary>
        /// <param name="widgetModel"></param>
        /// <returns></returns>
        public abstract BaseWidget CreateNew(WidgetModel widgetModel);


		/// <summary>
		/// Creates the chart object that represents this widget on the flow chart.
		/// </summary>
		/// <param name="flowChart">FlowChart that the chart object is created in.</param>
		/// <returns>The new chart object.</returns>
		protected abstract ChartObject CreateChartObject(FlowChart flowChart);


		/// <summary>
		/// Gets an int that represents the draw order for the widget.  All widgets of
        /// a given priority are drawn before any widget of a higher priority.
		/// </summary>
		public int OrderPriority 
		{
			get 
			{
				return orderPriority;
			}
		}


		/// <summary>
		/// Gets and sets whether the footnote box should be visible.
		/// </summary>
		public bool FootnoteVisible 
		{
			get 
			{
				return footnoteVisible;
			}
			set 
			{
                footnoteVisible = value;
                // The footnote is refreshed immediately, which requires the widget to be on a flow
                // chart already, because chartObject is dereferenced.
                UpdateFootnote();
			}
		}


        /// <summary>
        /// Gets and sets the interaction mode used to determine 
        /// whether a widget reacts to clicks and drags.
        /// </summary>
        public InteractionEnum Interaction
        {
            get
            {
                return interaction;
            }
            set
            {
                // Setting the same mode again does nothing; AdjustForInteractionMode also needs a
                // chart object, so the mode should only change after AddToFlowChart.
                if (interaction != value)
                {
                    interaction = value;
                    AdjustForInteractionMode();
                }
            }
        }


        /// <summary>
        /// Gets the cursor that should appear when the mouse is over this widget in Simulation mode or null.
        /// </summary>
        public Cursor SimulationCursor
        {
            get
            {
                IJumpToProperty jumpToProperty = widgetModel as IJumpToProperty;
                if (jumpToProperty != null && jumpToProperty.JumpTo != null)
                {
                    return Cursors.Hand;
                }
                else
                {
                    return null;
                }
            }
        }


		/// <summary>
		/// Draw the background box on the flow chart.
		/// </summary>
		/// <param name="graphics">Graphics object for the chart.</param>
		/// <param name="rect">Rectangle of the box to draw.</param>
        /// <param name="shadow">Whether to draw the shadow or not.</param>
		public virtual void DrawBox(Graphics graphics, RectangleF rect, bool shadow)
		{
		}


        /// <summary>
        /// Called on every paint for ControlHost widgets.
        /// </summary>
        /// <param name="graphics">Graphics object for the chart.</param>
        /// <param name="paintRect">Rectangle that the ControlHost was painted into.</param>
        /// <returns>True, if the widget has handled the paint for this ControlHost widget.</returns>
        public virtual bool PaintControlHost(Graphics graphics, RectangleF paintRect)
        {
            return false;
        }


        /// <summary>
        /// Do the jump if appropriate.
        /// </summary>
        protected void JumpToScreen(BoxMouseArgs e)
        {
            // The jump happens only for this widget's own box and only in Simulate mode; clicks in
            // design mode never change the current screen.
            if (ChartObject == e.Box && Interaction == InteractionEnum.Simulate)
            {
                widgetModel.SetCurrentScreenToJumpTo();
            }
        }


		/// <summary>
		/// Adjusts the widget based on the interaction mode.  Called when widget created or the mode changed.
		/// </summary>
		protected virtual void AdjustForInteractionMode()
		{
			bool lockWidget = false;
			if (interaction == InteractionEnum.Simulate)
			{
				// Lock the widget in simulate mode.
				lockWidget = true;
			}
			// Every mode other than Simulate unlocks the object, so leaving Simulate makes the
			// widget editable again.
			ChartObject.Locked = lockWidget;
		}


        /// <summary>
        /// Called to indicate that the widget has gotten the focus.
        /// </summary>
        public virtual void BeginEdit()
        {
        }


        /// <summary>
        /// Called to indicate that the widget has lost the focus.
        /// </summary>
        public virtual void EndEdit()
        {
        }


		/// <summary>
		/// Gets the flow chart that contains this widget.
		/// </summary>
		protected FlowChart FlowChart 
		{
			get 
			{
				return flowChart;
			}
		}

        /// <summary>
        /// Fire the focus changed event.
        /// </summary>
        /// <param name="isGainingFocus">True if gaining focus; false if losing focus.</param>
        private void FireFocusChange(bool isGainingFocus)
        {
            if (OnFocusChange != null)
            {
                FocusEventArgs eventArgs = new FocusEventArgs(isGainingFocus);
                OnFocusChange(this, eventArgs);
            }
        }

		/// <summary>
		/// Gets the appropriate widget from a ChartObject.
		/// </summary>
		/// <param name="chartObject">ChartObject that represents the widget.</param>
		/// <returns>Widget that represents the ChartObject.</returns>
		public static BaseWidget GetWidgetFromChartObject(ChartObject chartObject)
		{
			// This relies on AddToFlowChart storing the widget in the chart object's Tag; any
			// other kind of Tag value throws an invalid cast exception.
			return (BaseWidget) chartObject.Tag;
		}


		/// <summary>
		/// Adds the widget to a flow chart.
		/// </summary>
		/// <param name="flowChart">FlowChart to add the widget to.</param>
		public virtual void AddToFlowChart(FlowChart flowChart)
		{
			this.flowChart = flowChart;

			// The Tag must be set before any chart callback tries to map the object back to its
			// widget.
			this.chartObject = CreateChartObject(flowChart);
			this.chartObject.Tag = this;
            WatchFocusEvents();

			// The group is created before RefreshFromModel and UpdateFootnote, because both read
			// chartObject.SubordinateGroup.
			flowChart.CreateGroup(this.chartObject);

			RefreshFromModel();
			AdjustForInteractionMode();
            UpdateFootnote();
		}


        /// <summary>
        /// Sets whether we are trying to watch focus events.
        /// </summary>
        private void WatchFocusEvents()
        {
            ControlHost controlHost = chartObject as ControlHost;
            if (controlHost != null)
            {
                Control control = controlHost.Control;
                // These handlers are never detached here; focus events are raised only for
                // ControlHost objects.
                control.Enter += new EventHandler(control_Enter);
                control.Leave += new EventHandler(control_Leave);
            }
        }


        /// <summary>
        /// Get whether the box is the footnote box.
        /// </summary>
        /// <param name="box">The potential footnote box.</param>
        /// <returns>True if the box is a footnote box.</returns>
        public bool IsFootnoteBox(Box box)
        {
            Group group = chartObject.SubordinateGroup;
            if (group.AttachedObjects.Count > 0)
            {
                // The footnote is always the first attached object, because AddFootnote attaches
                // only that one box.
                Box footnoteBox = group.AttachedObjects[0] as Box;
                return footnoteBox == box;
            }
            return false;
        }


		/// <summary>
		/// Updates the footnote for the widget.
		/// </summary>
		private void UpdateFootnote()
		{
			Group group = chartObject.SubordinateGroup;

			// With no footnote, every attached object is deleted, including an existing footnote
			// box.
			if (!widgetModel.HasFootnote) 
			{
				DeleteAllGroupSubordinates(group);
				return;
			}

			Box footnoteBox = AddFootnote(group);
			footnoteBox.Visible = footnoteVisible;
			footnoteBox.Text = this.WidgetModel.FootnoteNumber.ToString();
		}


		/// <summary>
		/// Adds the footnote to the chart.
		/// </summary>
		/// <param name="group">Group to add the footnote to.</param>
		/// <returns>Footnote box.</returns>
		private Box AddFootnote(Group group)
		{
			Box footnoteBox = null;

			if (group.AttachedObjects.Count == 0) 
			{
				Node node = group.MainObject as Node;
				RectangleF boundingRect = node.BoundingRect;

				// The 5x5 box is placed 1 unit to the right of the node and 1 unit above it; for
				// example, bounds (10,20,30,40) give a box at (41,19).
				float x = boundingRect.Right + (float) 1.0;
				float y = boundingRect.Top  - (float) 1.0;
				footnoteBox = flowChart.CreateBox(x, y, (float) 5.0, (float) 5.0);
				Font defaultFont = footnoteBox.Font;
				footnoteBox.Font = new Font(defaultFont.FontFamily, 8, FontStyle.Bold);
				footnoteBox.Style = BoxStyle.Rectangle;
				footnoteBox.HandlesStyle = HandlesStyle.SquareHandles;

				// The box is locked, so the user cannot move it; attaching it to corner 1 makes it
				// follow the node.
				footnoteBox.Locked = true;

				group.AttachToCorner(footnoteBox, 1);
			}
			else 
			{
				footnoteBox = group.AttachedObjects[0] as Box;
			}

			return footnoteBox;
		}


		/// <summary>
		/// Removes the widget from a flow chart.
		/// </summary>
		public virtual void RemoveFromFlowChart()
		{
			Group group = chartObject.SubordinateGroup;
			// Attached objects are deleted before the group is destroyed and the main object is
			// deleted, so no footnote box is left behind.
			DeleteAllGroupSubordinates(group);
			flowChart.DestroyGroup(group);

			flowChart.DeleteObject(chartObject);
			// After removal chartObject is null, so Refresh, FootnoteVisible and Interaction must
			// not be used until the widget is added again.
			chartObject = null;
		}


		/// <summary>
		/// Deletes all subordinate objects of a group.
		/// </summary>
		/// <param name="group">Group to delete subordinates from.</param>
		private void DeleteAllGroupSubordinates(Group group)
		{
			// Iterate through attached objects backwards,
			// deleting objects as we go.
			for (int i = group.AttachedObjects.Count - 1; i >= 0 ; i--)
			{
				ChartObject chartObject = group.AttachedObjects.GetAt(i);
				flowChart.DeleteObject(chartObject);
			}
		}


		/// <summary>
		/// Gets the widget model being presented by this widget.
		/// </summary>
		public WidgetModel WidgetModel 
		{
			get 
			{
				return widgetModel;
			}
		}


		/// <summary>
		/// Gets the chart for this widget.
		/// </summary>
		public ChartObject ChartObject
		{
			get 
			{
				return chartObject;
			}
		}


		/// <summary>
		/// Gets or sets whether model changes should be ignored.
		/// </summary>
		protected bool IgnoreModelChanges 
		{
			get 
			{
				return ignoreModelChanges;
			}
			set 
			{
				ignoreModelChanges = value;
			}
		}


		/// <summary>
		/// Public alias for the protected RefreshFromModel.
		/// </summary>
		public void Refresh()
		{
			RefreshFromModel();
		}


		/// <summary>
		/// Refreshes the widget from the model.
		/// </summary>
		protected virtual void RefreshFromModel()
		{
            UpdateFootnote();

			Node node = chartObject as Node;
			RectangleF rect = new RectangleF(widgetModel.Location.X, widgetModel.Location.Y, widgetModel.Size.Width, widgetModel.Size.Height);
			// Assignment happens only when the bounds differ, which avoids redundant chart updates
			// and the change events they could cause.
			if (node.BoundingRect != rect)
			{
				node.BoundingRect = rect;
			}
		}


		/// <summary>
		/// Edits a collection, saving the results of the edit to a ChangeActionManager.
		/// </summary>
		/// <param name="model">The BaseModel that holds the collection.</param>
		/// <param name="collectionPropertyName">The name of the collection to edit.</param>
		protected static void EditCollection(BaseModel model, string collectionPropertyName)
		{
			// Edits made in the editor are grouped into one change transaction, which is committed
			// when the using block disposes it.
			using (ChangeTransactionManager changeManager = new ChangeTransactionManager(ChangeHistory.Instance))
			{
				PropertyEditor editor = new PropertyEditor(model, collectionPropertyName);
				editor.Edit();
			}
		}


		/// <summary>
		/// Converts a rectangle from page to device coordinates.
		/// </summary>
        /// <param name="graphics">Graphics object.</param>
		/// <param name="pageRect">Rectangle to convert.</param>
		/// <returns>New rectangle.</returns>
		protected RectangleF PageToDevice(Graphics graphics, RectangleF pageRect)
		{
			return TransformRectangle(graphics, pageRect, CoordinateSpace.Page, CoordinateSpace.Device);
		}


		/// <summary>
		/// Converts a rectangle from device to page coordinates.
		/// </summary>
        /// <param name="graphics">Graphics object.</param>
		/// <param name="deviceRect">Rectangle to convert.</param>
		/// <returns>New rectangle.</returns>
		protected RectangleF DeviceToPage(Graphics graphics, RectangleF deviceRect)
		{
			return TransformRectangle(graphics, deviceRect, CoordinateSpace.Device, CoordinateSpace.Page);
		}


		/// <summary>
		/// Transforms a rectangle from one coordinate system to another.
		/// </summary>
        /// <param name="graphics">Graphics object.</param>
		/// <param name="sourceRect">Rectangle to transform.</param>
		/// <param name="sourceSpace">Coordinate space that sourceRect is in.</param>
		/// <param name="destSpace">Coordinate space to convert sourceRect to.</param>
		/// <returns>New rectangle.</returns>
		private RectangleF TransformRectangle(
			Graphics			 graphics, 
			RectangleF           sourceRect,
			CoordinateSpace      sourceSpace,
			CoordinateSpace      destSpace)
		{
			PointF[] points = new PointF[2]
								  {
									  new PointF(sourceRect.Location.X, sourceRect.Location.Y),
									  new PointF(sourceRect.Right,      sourceRect.Bottom)
								  };
			// Only two corners are transformed, so the result assumes no rotation or skew; with
			// those, width and height could come out wrong or negative.
			graphics.TransformPoints(destSpace, sourceSpace, points);

			// Convert the points back to a size.
			SizeF size = new SizeF(points[1].X - points[0].X, points[1].Y - points[0].Y);

			RectangleF convertedRect = new RectangleF(points[0], size);
			return convertedRect; 
		}


		/// <summary>
		/// Sets the control host text to equal the text property of the widget model.
		/// </summary>
		protected void SetControlHostText(ControlHost controlHost)
		{
			// The model must implement ITextProperty, otherwise textPropertyModel is null and the
			// next line throws.
			ITextProperty textPropertyModel = widgetModel as ITextProperty;
			// This has to be done via the Control because
			// the flow chart does not fire the text changed event
			// when the control's text is changed using the
			// control.Text property.
			controlHost.Control.Text = textPropertyModel.Text;
		}


		/// <summary>
		/// Sets the box text to equal the text property of the widget model.
		/// </summary>
		protected void SetBoxText(Box box)
		{
			ITextProperty textPropertyModel = widgetModel as ITextProperty;
			box.Text = textPropertyModel.Text;
		}


		/// <summary>
		/// Called when the widget model has been changed.
		/// </summary>
		/// <param name="model">BaseModel that has changed.</param>
        /// <param name="eventArgs">Event args for the event.</param>
		private void widgetModel_OnModelChange(object model, EventArgs eventArgs)
		{
			// Subclasses set IgnoreModelChanges while writing back to the model, so their own
			// edits do not trigger a refresh.
			if (!ignoreModelChanges) 
			{
				RefreshFromModel();
			}
		}


		#region IDisposable Members

		/// <summary>
		/// Implement IDisposable.
		/// </summary>
		public void Dispose()
		{
            if (widgetModelChangeHandler != null)
            {
    			// Detaching the handler lets the model stop calling back into this widget; the
    			// chart object is not removed here.
    			widgetModel.RemoveModelChangeEventHandler(widgetModelChangeHandler);
            }

			isDisposed = true;
		}

		#endregion

        /// <summary>
        /// Called when the control receives focus.
        /// </summary>
        private void control_Enter(object sender, EventArgs e)
        {
            FireFocusChange(true);
        }


        /// <summary>
        /// Called when the control loses focus.
        /// </summary>
        private void control_Leave(object sender, EventArgs e)
        {
            FireFocusChange(false);
        }
	}
}
