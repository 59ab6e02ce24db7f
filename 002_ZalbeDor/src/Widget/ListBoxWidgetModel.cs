/*
 * Defines the list box widget model, which leaves all list behavior to ListBaseWidgetModel and
 * adds only the name "Listbox", a 50 by 50 default size, and a Clone that uses the copy
 * constructor.
 */
using System;
using IxteTor;

namespace ZalbeDor.Widget
{
	/// <summary>
	/// Summary description for ListBoxWidgetModel.
	/// </summary>
	[Serializable()]
	public class ListBoxWidgetModel : ListBaseWidgetModel
	{
		public ListBoxWidgetModel() : base("Listbox")
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				this.Size = new System.Drawing.Size(50, 50);
			}
		}

		protected ListBoxWidgetModel(ListBoxWidgetModel listBoxWidgetModel) : base(listBoxWidgetModel)
		{
		}

		public override Object Clone()
		{
  			return new ListBoxWidgetModel(this);
		}
	}
}
