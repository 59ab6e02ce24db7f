/*
 * Shared abstract base for two-state button widgets. It adds a checked flag, an enabled flag and a
 * jump target to the text widget base. New instances start unchecked and enabled at 30 by 10. The
 * copy constructor carries both flags over so that subclasses can clone through it.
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
	public abstract class CheckBaseWidgetModel : TextBaseWidgetModel, IEnabledProperty, IJumpToProperty
	{
		/// <summary>
		/// Stores the value exposed as Checked.
		/// </summary>
		private bool checkedOn;
		[DeserializationDefaultValue(true)]
		private bool enabled;

		public CheckBaseWidgetModel() : this("Checked button")
		{
		}

		public CheckBaseWidgetModel(string name)
			: base(name)
		{
			// Defaults are assigned directly inside the IgnoringChangeManager scope on
			// ChangeHistory.Instance, so none of them passes through UpdateValue.
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				Size = new Size(30, 10);
				checkedOn = false;
				enabled = true;
			}
		}

		/// <summary>
		/// The base copies the inherited text and widget state first, then this body copies the two
		/// flags.
		/// </summary>
		protected CheckBaseWidgetModel(CheckBaseWidgetModel checkBaseWidgetModel)
			: base(checkBaseWidgetModel)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				checkedOn = checkBaseWidgetModel.checkedOn;
				enabled = checkBaseWidgetModel.enabled;
			}
		}

		#region Properties

		[Description("Turns the check on (true) or off (false).")]
		public bool Checked
		{
			get { return checkedOn; }
			set { UpdateValue("Checked", ref checkedOn, value); }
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

		[Description("The screen to go to when the control is checked."), TypeConverter(typeof(ScreenModelConverter))]
		public string JumpTo
		{
			// Shares the inherited jumpToScreenName field that the other widgets' JumpTo
			// properties also use.
			get { return jumpToScreenName; }
			set { UpdateValue("JumpTo", ref jumpToScreenName, value); }
		}

		#endregion

		#endregion
	}
}
