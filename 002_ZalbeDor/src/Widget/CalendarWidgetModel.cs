/*
 * Holds the editable settings of a month-calendar widget: colors for the body, the title and the
 * days shown from adjacent months, the selected date, three display flags, an enabled flag, a jump
 * target and the font. Each public setter passes its new value to UpdateValue under the property's
 * own name. The constructors instead assign fields directly inside an IgnoringChangeManager scope
 * on ChangeHistory.Instance. Clone goes through the protected copy constructor, which lets the
 * base copy its state first and then copies this class's fields one by one.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using IxteTor;
using IxteTor.Change;
using IxteTor.Serialize;

namespace ZalbeDor.Widget
{
	[Serializable]
	public class CalendarWidgetModel : WidgetModel, IEnabledProperty, IJumpToProperty, IFontProperty
	{
		private bool enabled;
		private Color backColor;
		private Color trailingTextColor;
		private Color titleBackColor;
		private Color titleTextColor;
		private DateTime selectedDate;
		private bool showToday;
		private bool showTodayCircle;
		private bool showWeekNumbers;

		/// <summary>
		/// The parameterless form only supplies the default name "Calendar" and runs the named
		/// constructor.
		/// </summary>
		public CalendarWidgetModel() : this("Calendar")
		{
		}

		public CalendarWidgetModel(string name)
			: base(name)
		{
			// The IgnoringChangeManager scope stays open until the using block ends. Defaults are
			// written straight into the fields rather than through the setters, so no UpdateValue
			// call is made for them.
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				// Size goes through its inherited property, which is why it sits inside the same
				// scope as the field defaults.
				Size = new Size(60, 55);
				enabled = true;
                backColor = Color.Gainsboro;
				// textColor is an inherited field, exposed here as TextColor. Its green default
				// matches the title background.
				textColor = Color.Green;
				titleBackColor = Color.Green;
				titleTextColor = Color.White;
                trailingTextColor = Color.Silver;
				// DateTime.Today carries only the date, with the time at midnight, taken when the
				// model is built. Calendars created on different days therefore start with
				// different selections.
				selectedDate = DateTime.Today;
				showToday = true;
				showTodayCircle = true;
				showWeekNumbers = false;
			}
		}

		/// <summary>
		/// base(calendarWidgetModel) copies the inherited state before this body runs. All fields
		/// copied here are bool, Color or DateTime values, so the clone does not share them with
		/// the source.
		/// </summary>
		protected CalendarWidgetModel(CalendarWidgetModel calendarWidgetModel)
			: base(calendarWidgetModel)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				enabled = calendarWidgetModel.enabled;
				backColor = calendarWidgetModel.backColor;
				titleBackColor = calendarWidgetModel.titleBackColor;
				titleTextColor = calendarWidgetModel.titleTextColor;
				trailingTextColor = calendarWidgetModel.trailingTextColor;
				selectedDate = calendarWidgetModel.selectedDate;
				showToday = calendarWidgetModel.showToday;
				showTodayCircle = calendarWidgetModel.showTodayCircle;
				showWeekNumbers = calendarWidgetModel.showWeekNumbers;
			}
		}

		#region Properties

		[Description("The background displayed within the month.")]
		public Color BackColor
		{
			get { return backColor; }
			set { UpdateValue("BackColor", ref backColor, value); }
		}

		[Description("The color used to display the previous and following months that appear on the month calendar.")]
		public Color TrailingTextColor
		{
			get { return trailingTextColor; }
			set { UpdateValue("TrailingTextColor", ref trailingTextColor, value); }
		}

		[Description("The background color displayed in the calendar's title.")]
		public Color TitleBackColor
		{
			get { return titleBackColor; }
			set { UpdateValue("TitleBackColor", ref titleBackColor, value); }
		}

		[Description("The color used to display text within the calendar title.")]
		public Color TitleTextColor
		{
			get { return titleTextColor; }
			set { UpdateValue("TitleTextColor", ref titleTextColor, value); }
		}

		[Description("The selected date in the calendar.")]
		public DateTime SelectedDate
		{
			get { return selectedDate; }
			set { UpdateValue("SelectedDate", ref selectedDate, value); }
		}

		[Description("Do you want to display today's date at the bottom of the calendar?")]
		public bool ShowToday
		{
			get { return showToday; }
			set { UpdateValue("ShowToday", ref showToday, value); }
		}

		[Description("Do you want to circle today's date in the calendar?")]
		public bool ShowTodayCircle
		{
			get { return showTodayCircle; }
			set { UpdateValue("ShowTodayCircle", ref showTodayCircle, value); }
		}

		[Description("Do you want to display the week number (1-52) to the left of each row of days?")]
		public bool ShowWeekNumbers
		{
			get { return showWeekNumbers; }
			set { UpdateValue("ShowWeekNumbers", ref showWeekNumbers, value); }
		}

		#region IEnabledProperty Members

		[Description("Indicates whether the control is enabled.")]
		public bool Enabled
		{
			get { return enabled; }
			set { UpdateValue("Enabled", ref enabled, value); }
		}

		#endregion

		#region IJumpToProperty Members

		[Description("The screen to go to when an item is selected."), TypeConverter(typeof(ScreenModelConverter))]
		public string JumpTo
		{
			// The screen name is kept in the inherited jumpToScreenName field.
			// ScreenModelConverter is the type converter attached to this property.
			get { return jumpToScreenName; }
			set { UpdateValue("JumpTo", ref jumpToScreenName, value); }
		}

		#endregion

		#region IFontProperty Members

		[Description("The font for the text.")]
		public Font Font
		{
			get { return font; }
			set { UpdateValue("Font", ref font, value); }
		}

		[Description("The color used to display text within a month.")]
		public Color TextColor
		{
			get { return textColor; }
			set { UpdateValue("TextColor", ref textColor, value); }
		}

		#endregion

		#endregion

		/// <summary>
		/// Returns a separate instance built by the copy constructor, so later setter calls on
		/// either model do not affect the other.
		/// </summary>
		public override object Clone()
		{
			return new CalendarWidgetModel(this);
		}
	}
}
