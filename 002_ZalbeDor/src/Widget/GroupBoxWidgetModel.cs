/*
 * A text widget drawn as a group box with one extra setting, its color. The color is black by
 * default, the size is 30 by 10, and Clone goes through the copy constructor.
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
	public class GroupBoxWidgetModel : TextBaseWidgetModel
	{
		protected Color color;

		public GroupBoxWidgetModel() : this("Groupbox")
		{
		}

		/// <summary>
		/// The named constructor is protected, so outside code creates a group box only through the
		/// parameterless form.
		/// </summary>
		protected GroupBoxWidgetModel(string name)
			: base(name)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				color = Color.Black;
				Size = new Size(30, 10);
			}
		}

		protected GroupBoxWidgetModel(GroupBoxWidgetModel groupBoxWidgetModel)
			: base(groupBoxWidgetModel)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				color = groupBoxWidgetModel.color;
			}
		}

		public override object Clone()
		{
			return new GroupBoxWidgetModel(this);
		}

		[Description("The color for Groupbox.")]
		public Color Color
		{
			get { return color; }
			set { UpdateValue("Color", ref color, value); }
		}
	}
}
