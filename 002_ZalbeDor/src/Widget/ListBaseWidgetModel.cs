/*
 * The abstract base for list widgets. It holds an item array, a selected index, an enabled flag, a
 * jump target, and the font and text color. Items are handed out as copies and replaced only
 * through the setter. SelectedIndex is checked to be 0 or more, and 0 is described as no
 * selection. Upgrade moves the index of a model still at version 0 up by one and marks it as
 * version 1.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using IxteTor;
using IxteTor.Change;
using IxteTor.Serialize;

namespace ZalbeDor.Widget
{
	[Serializable]
	public abstract class ListBaseWidgetModel : WidgetModel, IEnabledProperty, IJumpToProperty, IFontProperty
	{
		/// <summary>
		/// The Items setter replaces this array. The getter never returns it directly.
		/// </summary>
		private string[] items;
		private int selectedIndex;
		private int version;
		[DeserializationDefaultValue(true)]
		private bool enabled;

		public ListBaseWidgetModel() : this("Listbox")
		{
		}

		public ListBaseWidgetModel(string name)
			: base(name)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				// The defaults are seven items with index 1, which is the first item if 0 means no
				// selection. Version starts at 1, so new models skip the shift in Upgrade.
				items = new String[] { "Item 1", "Item 2", "Item 3", "Item 4", "Item 5", "Item 6", "Item 7" };
				selectedIndex = 1;
				version = 1;
				enabled = true;
			}
		}

		protected ListBaseWidgetModel(ListBaseWidgetModel listBaseWidgetModel)
			: base(listBaseWidgetModel)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				// The array is cloned so that replacing items on one model leaves the other's
				// array untouched.
				items = listBaseWidgetModel.items.Clone() as String[];
				version = listBaseWidgetModel.version;
				enabled = listBaseWidgetModel.enabled;
				selectedIndex = listBaseWidgetModel.selectedIndex;
			}
		}

		/// <summary>
		/// For a model still at version 0, a stored index of 0 becomes 1 and 3 becomes 4. Version
		/// is then set to 1, so a second Upgrade call does not shift the index again.
		/// </summary>
		internal override void Upgrade()
		{
			base.Upgrade();
			if (version == 0)
			{
				this.selectedIndex++;
				version = 1;
			}
		}

		#region Properties

		[Description("The list of item displayed.")]
		public string[] Items
		{
			// Each read builds a fresh string array through a read-only ArrayList wrapper, so
			// editing the result does not change the model.
			get
			{
				ArrayList arrayList = new ArrayList(items);

				return ArrayList.ReadOnly(arrayList).ToArray(typeof(string)) as String[];
			}
			set { UpdateValue("Items", ref items, value); }
		}

		[Description("The index of the selected item. Enter 0 to have nothing selected.")]
		public int SelectedIndex
		{
			get { return selectedIndex; }
			set
			{
				// The upper bound is Int32.MaxValue, so the check does not tie the index to the
				// number of items. It runs before UpdateValue.
				ValidateRange("SelectedIndex", 0, Int32.MaxValue, value);
				UpdateValue("SelectedIndex", ref selectedIndex, value);
			}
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
			get { return jumpToScreenName; }
			set { UpdateValue("JumpTo", ref jumpToScreenName, value); }
		}

		#endregion

		#region IFontProperty Members

		[Description("The font, size, and style for the text. Click on '+' to access individual values, or click on ... for editor, or type valid values.")]
		public Font Font
		{
			get { return font; }
			set { UpdateValue("Font", ref font, value); }
		}

		[Description("The color for text. Click on arrow to select color, or type valid color name.")]
		public Color TextColor
		{
			get { return textColor; }
			set { UpdateValue("TextColor", ref textColor, value); }
		}

		#endregion

		#endregion
	}
}
