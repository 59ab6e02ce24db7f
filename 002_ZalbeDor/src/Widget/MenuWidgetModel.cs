/*
 * Models a menu bar widget: its nested MenuItemModelCollection tree, colors, font, orientation,
 * and the spacing between top-level options. A new widget gets system menu colors and a sample
 * three-menu tree, and then its item collection is watched with WatchChildModelChange. The same
 * watch is set up again after cloning and after deserialization. Property setters pass through
 * UpdateValue, Spacing is range-checked before its update, and Upgrade is forwarded to the item
 * tree.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using IxteTor;

namespace ZalbeDor.Widget
{
	/// <summary>
	/// Summary description for MenuWidgetModel.
	/// </summary>
	[Serializable()]
	public class MenuWidgetModel : WidgetModel, IFontProperty
	{
		/// <summary>
		/// New widgets get Horizontal, even though Vertical is the enum's zero value and therefore
		/// the field's value before the constructor runs.
		/// </summary>
		public enum OrientationEnum
		{
			Vertical,
			Horizontal
		}

		protected MenuWidgetModel(MenuWidgetModel menuWidgetModel) : base (menuWidgetModel)
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				// The item tree is cloned rather than shared, so editing a copy's menus leaves the
				// source untouched.
				this.menuItems = menuWidgetModel.menuItems.Clone() as MenuItemModelCollection;
				this.orientation = menuWidgetModel.orientation;
				this.frameColor = menuWidgetModel.frameColor;
				this.fillColor = menuWidgetModel.fillColor;
				this.highlightFillColor = menuWidgetModel.highlightFillColor;
				this.highlightTextColor = menuWidgetModel.highlightTextColor;
				this.spacing = menuWidgetModel.spacing;
				AddAllWatches();
			}
		}

		public MenuWidgetModel() : base("Menu")
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				this.Size = new Size(100, 10);
				this.orientation = OrientationEnum.Horizontal;
				this.menuItems = new MenuItemModelCollection();
				this.frameColor = SystemColors.Control;
				// Fill starts equal to the frame color, both SystemColors.Control, so a new menu
				// draws its frame and background in one color.
				this.fillColor = this.frameColor;
				this.highlightFillColor = SystemColors.Highlight;
				this.highlightTextColor = SystemColors.HighlightText;
				this.textColor = SystemColors.MenuText;
				// A new Font is built from the family and point size, so the widget does not hold
				// the system menu font object itself, which is disposed.
				Font tempFont = SystemInformation.MenuFont;
				this.font = new Font(tempFont.FontFamily, tempFont.SizeInPoints);
				tempFont.Dispose();
				this.spacing = 10;
				// The default items are added before AddAllWatches runs, and menuItems must
				// already exist here because AddDefaultMenuItems adds into it.
				AddDefaultMenuItems();
				AddAllWatches();
			}
		}
		
		/// <summary>
		/// Builds the sample tree: Menu 1 holds Option A, Option B, Option C (with Sub-option 1 to
		/// 3) and Option D; Menu 2 holds Option D and Option E; Menu 3 is empty. Each parent is
		/// added to its collection before its children are added, and the repeated name Option D is
		/// accepted.
		/// </summary>
		private void AddDefaultMenuItems()
		{
			MenuItemModel tempParentMenu;
			tempParentMenu = new MenuItemModel("Menu 1");
			this.menuItems.Add(tempParentMenu);
			tempParentMenu.MenuItems.Add(new MenuItemModel("Option A"));
			tempParentMenu.MenuItems.Add(new MenuItemModel("Option B"));
			MenuItemModel tempSubMenu;
			tempSubMenu = new MenuItemModel("Option C");
			tempParentMenu.MenuItems.Add(tempSubMenu);
			tempSubMenu.MenuItems.Add(new MenuItemModel("Sub-option 1"));
			tempSubMenu.MenuItems.Add(new MenuItemModel("Sub-option 2"));
			tempSubMenu.MenuItems.Add(new MenuItemModel("Sub-option 3"));
			tempParentMenu.MenuItems.Add(new MenuItemModel("Option D"));

			tempParentMenu = new MenuItemModel("Menu 2");
			this.menuItems.Add(tempParentMenu);
			tempParentMenu.MenuItems.Add(new MenuItemModel("Option D"));
			tempParentMenu.MenuItems.Add(new MenuItemModel("Option E"));
			
			tempParentMenu = new MenuItemModel("Menu 3");
			this.menuItems.Add(tempParentMenu);
		}

		public override Object Clone()
		{
  			return new MenuWidgetModel(this);
		}
		
		internal override void Upgrade()
		{
			base.Upgrade();
			this.menuItems.Upgrade();
		}

		[DescriptionAttribute("The menu items for this menu.")]
		[Editor(typeof(ReentrantCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public MenuItemModelCollection MenuItems
		{
			get
			{ 
				return this.menuItems;
			}
		}
		
		[DescriptionAttribute("The color for the border.")]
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
		
		[DescriptionAttribute("The color for filling the background.")]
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
		
		[DescriptionAttribute("The fill color for highlighting the selected menu option.")]
		public Color HighlightFillColor
		{
			get
			{
				return this.highlightFillColor;
			}
			set
			{
				this.UpdateValue("HighlightFillColor", ref this.highlightFillColor, value);
			}
		}
		
		[DescriptionAttribute("The text color when highlighting the selected menu option.")]
		public Color HighlightTextColor
		{
			get
			{
				return this.highlightTextColor;
			}
			set
			{
				this.UpdateValue("HighlightTextColor", ref this.highlightTextColor, value);
			}
		}
		
		[DescriptionAttribute("Determines whether the top level menu goes across or down the screen.")]
		public OrientationEnum Orientation
		{
			get
			{
				return this.orientation;
			}
			set
			{
				this.UpdateValue("Orientation", ref this.orientation, value);
			}
		}
		
		[DescriptionAttribute("The spacing in millimeters between top-level menu options.")]
		public int Spacing
		{
			get
			{
				return this.spacing;
			}
			set
			{
				// Validation runs before UpdateValue, so the incoming value is checked against the
				// bounds 0 and 200 before the field is touched.
				this.ValidateRange("Spacing", 0, 200, value);
				this.UpdateValue("Spacing", ref this.spacing, value);
			}
		}
		
		private void AddAllWatches()
		{
			WatchChildModelChange(this.menuItems);
		}
		
		/// <summary>
		/// The base class restores its own state first. The watch on the item collection is then
		/// registered again, because no constructor runs during deserialization.
		/// </summary>
		public override void OnDeserialization(Object sender)
		{
			base.OnDeserialization(sender);
			AddAllWatches();
		}
		[DescriptionAttribute("The font, size, and style for the text. Click on '+' to access individual values, or click on ... for editor, or type valid values.")]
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

		[DescriptionAttribute("The color for text. Click on arrow to select color, or type valid color name.")]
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
		
		/// <summary>
		/// The owned child tree is assigned only in the constructors, which is why the MenuItems
		/// property has no setter.
		/// </summary>
		private MenuItemModelCollection menuItems;
		private OrientationEnum orientation;
		private Color frameColor;
		private Color fillColor;
		private Color highlightFillColor;
		private Color highlightTextColor;
		private int spacing;
	}
}
