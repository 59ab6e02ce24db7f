/*
 * Models a tab strip widget: its TabItemModelCollection, the colors for selected and unselected
 * tabs, the font, spacing and selection state. The name constructor sets defaults and adds three
 * tabs, and the copy constructor clones the tab collection and copies the settings. Most setters
 * go through UpdateValue, and SelectedIndex and Spacing are range-checked first. SelectedIndex is
 * bounded by the current number of tabs, so its valid range depends on the collection's contents.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using IxteTor;

namespace ZalbeDor.Widget
{
	/// <summary>
	/// Summary description for TabWidgetModel.
	/// </summary>
	[Serializable()]
	public class TabWidgetModel : WidgetModel
	{
		public TabWidgetModel() : this("Tab")
		{
		}

		/// <summary>
		/// This constructor is protected, so outside code creates a tab widget through the
		/// parameterless constructor while subclasses can pass another name.
		/// </summary>
		protected TabWidgetModel(string name) : base (name)
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				this.font = new Font("Arial", 10);
				this.Size = new Size(100, 50);
				this.textColor = Color.Black;
				this.frameColor = Color.Black;
				this.fillColor = Color.Silver;
				this.unSelectedFillColor = Color.WhiteSmoke;
				this.unSelectedTextColor = Color.Gray;
				// Both indexes start at 1, the first of the three default tabs, because the
				// SelectedIndex description reserves 0 for no selection.
				this.selectedIndex = 1;
				this.focusedTabIndex = 1;
				this.tabItems = new TabItemModelCollection();
				this.multiLine = false;
				this.backColor = Color.Gray;
				// This call must come after tabItems is created.
				AddDefaultTabItems();
			}
		}

		/// <summary>
		/// Adds Tab 1, Tab 2 and Tab 3: the loop runs for i equal to 1, 2 and 3 and stops when i
		/// reaches 4.
		/// </summary>
		private void AddDefaultTabItems()
		{
			for (int i = 1; i < 4; i++)
			{
				this.tabItems.Add(new TabItemModel("Tab " + i));
			}
		}

		protected TabWidgetModel(TabWidgetModel tabWidgetModel) : base (tabWidgetModel)
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				// The tab list is cloned, so the copy and the source never share tab items.
				this.tabItems = tabWidgetModel.tabItems.Clone() as TabItemModelCollection;
				this.frameColor = tabWidgetModel.frameColor;
				this.fillColor = tabWidgetModel.fillColor;
				this.HasFootnote = tabWidgetModel.HasFootnote;
				this.unSelectedFillColor = tabWidgetModel.unSelectedFillColor;
				this.unSelectedTextColor = tabWidgetModel.unSelectedTextColor;
				this.selectedIndex = tabWidgetModel.selectedIndex;
				this.spacing = tabWidgetModel.spacing;
				this.multiLine = tabWidgetModel.multiLine;
				this.backColor = tabWidgetModel.backColor;
				this.focusedTabIndex = tabWidgetModel.focusedTabIndex;
			}
		}
		
		public override Object Clone()
		{
			return new TabWidgetModel(this);
		}
		
		[DescriptionAttribute("The color for selected tab.")]
		public Color FillColor
		{
			get
			{
				return this.fillColor;
			}
			set
			{
				this.UpdateValue("FillColor", ref this.fillColor, value);
			}
		}
		
		[DescriptionAttribute("The color for tab frame.")]
		public Color FrameColor
		{
			get
			{
				return this.frameColor;
			}
			set
			{
				this.UpdateValue("FrameColor", ref this.frameColor, value);
			}
		}
		
		[DescriptionAttribute("The text color when tab is unselected.")]
		public Color UnSelectedTextColor
		{
			get
			{
				return this.unSelectedTextColor;
			}
			set
			{
				this.UpdateValue("UnSelectedTextColor", ref this.unSelectedTextColor, value);
			}
		}
		
		[DescriptionAttribute("The color of tab when unselected.")]
		public Color UnSelectedFillColor
		{
			get
			{
				return this.unSelectedFillColor;
			}
			set
			{
				this.UpdateValue("UnSelectedFillColor", ref this.unSelectedFillColor, value);
			}
		}
		
		[DescriptionAttribute("The font for the tab.")]
		public Font Font
		{
			get
			{
				return this.font;
			}
			set
			{
				this.UpdateValue("Font", ref this.font, value);
			}
		}

		[DescriptionAttribute("The color for tab text.")]
		public Color TextColor
		{
			get
			{
				return this.textColor;
			}
			set
			{
				this.UpdateValue("TextColor", ref this.textColor, value);
			}
		}

		[DescriptionAttribute("The index of the selected item. Enter 0 to have nothing selected.")]
		public int SelectedIndex
		{
			get
			{
				return this.selectedIndex;
			}
			set
			{
				// The upper bound is the live tab count. With the three default tabs the bounds
				// are 0 and 3. Removing a tab lowers the bound for later sets but does not change
				// a value already stored.
				this.ValidateRange("SelectedIndex", 0, this.tabItems.Count, value);
				this.UpdateValue("SelectedIndex", ref this.selectedIndex, value);
			}
		}
		
		[DescriptionAttribute("The spacing between tabs. Value should be between 0 and 50.")]
		public int Spacing
		{
			get
			{
				return this.spacing;
			}
			set
			{
				// The value is checked against the fixed bounds 0 and 50 before the field is
				// updated.
				this.ValidateRange("Spacing", 0, 50, value);
				this.UpdateValue("Spacing", ref this.spacing, value);
			}
		}

		[DescriptionAttribute("Indicates if more than one row of tabs is allowed.")]
		[Browsable(false)]
		public bool MultiLine
		{
			get
			{
				return this.multiLine;
			}
			set
			{
				this.UpdateValue("MultiLine", ref this.multiLine, value);
			}
		}
		
		[DescriptionAttribute("The tab items.")]
		public TabItemModelCollection TabItems
		{
			get
			{
				return this.tabItems;
			}
		}
		
		[DescriptionAttribute("Tab background color.")]
		public Color BackColor
		{
			get
			{
				return this.backColor;
			}
			set
			{
				this.UpdateValue("BackColor", ref this.backColor, value);
			}
		}
		
		[Browsable(false)]
		public int FocusedTabIndex
		{
			get
			{
				return this.focusedTabIndex;
			}
			// Assigns the field directly and skips UpdateValue, and Browsable(false) keeps this
			// property out of the property grid.
			set
			{
				this.focusedTabIndex = value;
			}
		}

		private Color fillColor;
		private Color frameColor;
		private Color unSelectedTextColor;
		private Color unSelectedFillColor;
		private int selectedIndex;
		private int spacing;
		private bool multiLine;
		private TabItemModelCollection tabItems;
		private Color backColor;
		private int focusedTabIndex;
	}
}
