/*
 * Hosts a MonthCalendar limited to a single selected date, edited in design as the real control.
 * Each load copies the model's date and display settings into the calendar, and painting draws the
 * hosted control as an image. A user date change is written back to the model and, outside Design
 * mode and loading, triggers the model's jump to a screen.
 */
using System.Windows.Forms;
using System.Drawing;
using FarPoint.Win.Spread;
using MindFusion.FlowChartX;
using ZalbeDor;
using ZalbeDor.Widget;

namespace IRPresentation.Widget
{
	public class CalendarWidget:BaseControlHostWidget
	{
		protected CalendarWidget(CalendarWidgetModel calendarWidgetModel):base(calendarWidgetModel,DesignEditStyleEnum.RealControl)
		{
			this.calendarWidgetModel = calendarWidgetModel;
		}
		public CalendarWidget():this(null)
		{}
		public override BaseWidget CreateNew(WidgetModel widgetModel)
		{
			return new CalendarWidget(widgetModel as CalendarWidgetModel);
		}

		public override bool  PaintControlHost(Graphics graphics, RectangleF paintRect)
		{
			this.ManuallyPaintControl(graphics,paintRect);
			
			return true;
		}

		/// <summary>
		/// A new calendar stays hidden while it is attached and configured, then is shown.
		/// DateChanged is attached only on the first load.
		/// </summary>
		protected override Control LoadRealControl(ControlHost controlHost,bool makingPicture)
		{
			bool firstLoad = false;
			MonthCalendar calendar = controlHost.Control as MonthCalendar;
			if (calendar == null)
			{
				calendar = new MonthCalendar();
				calendar.Visible = false;
				controlHost.Control = calendar;
				calendar.MaxSelectionCount = 1;				
				firstLoad = true;		
				calendar.Visible = true;
			}			
			UpdateCalendarFromModel(calendar);
			if (firstLoad)
			{
				calendar.DateChanged+=new DateRangeEventHandler(calendar_DateChanged);				
			}
			return calendar;
		}

		private void UpdateCalendarFromModel(MonthCalendar calendar)
		{
			calendar.Enabled = calendarWidgetModel.Enabled;
			calendar.BackColor = calendarWidgetModel.BackColor;
			calendar.ForeColor = calendarWidgetModel.TextColor;
			calendar.TrailingForeColor = calendarWidgetModel.TrailingTextColor;
			calendar.TitleBackColor = calendarWidgetModel.TitleBackColor;
			calendar.TitleForeColor = calendarWidgetModel.TitleTextColor;
			calendar.Font = calendarWidgetModel.Font;
			// SetDate can raise DateChanged during loading; the handler then stores the date, but
			// the loading flag keeps it from jumping.
			calendar.SetDate(calendarWidgetModel.SelectedDate);
			calendar.ShowToday = calendarWidgetModel.ShowToday;
			calendar.ShowTodayCircle = calendarWidgetModel.ShowTodayCircle;
			calendar.ShowWeekNumbers = calendarWidgetModel.ShowWeekNumbers;
		}
		private void calendar_DateChanged(object sender, System.Windows.Forms.DateRangeEventArgs e)
		{
			// With MaxSelectionCount set to 1, e.Start is the whole selection. The date is saved
			// to the model even in Design mode; only the jump is suppressed there.
			this.calendarWidgetModel.SelectedDate = e.Start;
			if (!IsRealControlLoading && this.Interaction != InteractionEnum.Design)
			{
				this.calendarWidgetModel.SetCurrentScreenToJumpTo();
			}
		}
		private CalendarWidgetModel calendarWidgetModel;
	}
}
