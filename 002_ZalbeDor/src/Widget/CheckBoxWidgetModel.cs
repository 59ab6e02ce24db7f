/*
 * The concrete checkbox widget: it adds nothing to its base beyond the default name "Checkbox", a
 * 30 by 10 size and a Clone built on the copy constructor.
 */
using System;
using System.Drawing;
using IxteTor;
using IxteTor.Change;
using IxteTor.Serialize;

namespace ZalbeDor.Widget
{
	[Serializable]
	public class CheckBoxWidgetModel : CheckBaseWidgetModel
	{
		public CheckBoxWidgetModel() : this("Checkbox")
		{
		}

		public CheckBoxWidgetModel(string name)
			: base(name)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				Size = new Size(30, 10);
			}
		}

		protected CheckBoxWidgetModel(CheckBoxWidgetModel checkBoxWidgetModel) : base(checkBoxWidgetModel)
		{
		}

		/// <summary>
		/// Clone returns a CheckBoxWidgetModel, not the abstract base type.
		/// </summary>
		public override object Clone()
		{
			return new CheckBoxWidgetModel(this);
		}
	}
}
