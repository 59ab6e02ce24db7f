/*
 * Models a clickable widget that adds a background color, an enabled flag and a target screen
 * name. Construction and copying set fields inside an IgnoringChangeManager so they leave no undo
 * entries, while each property setter goes through the named UpdateValue, which records a
 * PropertyChange and fires a model change only when the value differs. A version field lets
 * Upgrade, run after a file is loaded, fill in values a stored button lacks.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Runtime.Serialization.Formatters.Binary;

using ZalbeDor.Change;
using ZalbeDor.Field;
using IxteTor;
using IxteTor.Serialize;
using IxteTor.Change;

namespace ZalbeDor.Widget
{
	#region Description
	/// <summary>
	/// ButtonWidgetModel models the different types of Button, Bullet and Text.
	/// </summary>
	#endregion
	[Serializable()]
	public class ButtonWidgetModel : TextBaseWidgetModel, IJumpToProperty, IEnabledProperty
	{
		[DeserializationDefaultValue (true)]
		private bool enabled;

		private Color backColor;
		private int version;

		#region Contructors/Destructors
		public ButtonWidgetModel () : this("Button")
		{
		}

		#region Description
		/// <summary>
		/// Public Constructor
		/// </summary>
		/// <param name="name">Name of the ButtonWidgetModel</param>
		#endregion
		public ButtonWidgetModel (string name) : base(name)
		{
			using (new IgnoringChangeManager (ChangeHistory.Instance))
			{
				this.Size = new Size (30, 10);
				this.enabled = true;
				this.backColor = defaultBackColor;
				// Marks a newly built button as already upgraded, so Upgrade leaves its color
				// alone.
				version = 1;
			}
		}

		protected ButtonWidgetModel (ButtonWidgetModel buttonWidgetModel)
			: base (buttonWidgetModel)
		{
			using (new IgnoringChangeManager (ChangeHistory.Instance))
			{
				enabled = buttonWidgetModel.enabled;
				backColor = buttonWidgetModel.backColor;
				version = buttonWidgetModel.version;
			}
		}
		#endregion

		#region Internal Methods
		internal override void Upgrade ()
		{
			base.Upgrade ();
			// A button read from a file without this field comes back with version 0; it gets
			// LightGray and is raised to 1, so a second Upgrade changes nothing.
			if (version == 0)
			{
				backColor = defaultBackColor;
				version = 1;
			}
		}
		#endregion

		#region Properties

        /// <summary>
        /// This clones the entire tree of objects rooted at this object
        /// </summary>
        /// <returns></returns>
		public override object Clone ()
		{
			return new ButtonWidgetModel (this);
		}

		[DescriptionAttribute ("The background color for the button.")]
		public Color BackColor
		{
			get
			{
				return backColor;
			}
			set
			{
				UpdateValue ("BackColor", ref backColor, value);
			}
		}

		[TypeConverter (typeof (ScreenModelConverter))]
		[DescriptionAttribute ("The screen to go to when the button is clicked.")]
		public string JumpTo
		{
			get
			{
				return jumpToScreenName;
			}
			set
			{
				// Stores into the base field that SetCurrentScreenToJumpTo resolves to a screen
				// model.
				UpdateValue ("JumpTo", ref jumpToScreenName, value);
			}
		}

		[DescriptionAttribute ("Indicates whether the control is enabled.")]
		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				UpdateValue ("Enabled", ref enabled, value);
			}
		}

		#endregion

		static readonly Color defaultBackColor = Color.LightGray;
	}
}
