/*
 * The concrete combobox widget: it reuses the list base with the name "Combobox", sets a 30 by 10
 * size and clones through the copy constructor.
 */
using System;
using System.Drawing;
using IxteTor;
using IxteTor.Change;
using IxteTor.Serialize;

namespace ZalbeDor.Widget
{
	[Serializable]
	public class ComboBoxWidgetModel : ListBaseWidgetModel
	{
		public ComboBoxWidgetModel() : base("Combobox")
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				// This size replaces whatever size the base constructors set.
				Size = new Size(30, 10);
			}
		}
		
		protected ComboBoxWidgetModel(ComboBoxWidgetModel comboBoxWidgetModel) : base(comboBoxWidgetModel)
		{
		}

		public override object Clone()
		{
			return new ComboBoxWidgetModel(this);
		}
	}
}
