/*
 * Describes one column of a grid widget: its heading text, width, alignments, cell type, item
 * list, image, hyperlink color and a per-row list of strings. The owning grid keeps that list's
 * length in step through SetRowCount. New columns get their defaults from InitializeVersion1.
 * Upgrade runs InitializeVersion1 again for a column whose version is still 0, which overwrites
 * those defaults and sets version 1. The three enum-typed UpdateValue overloads share one pattern:
 * when the value differs, they record it with AddPropertyChange, store it, then call
 * FireModelChange.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Design;
using IxteTor;
using IxteTor.Change;
using IxteTor.Serialize;

namespace ZalbeDor.Widget
{
	[Serializable]
	public class GridColumnModel : BaseModel, IJumpToProperty, ITextProperty
	{
		#region Enumerations

		/// <summary>
		/// Selects what kind of cell the column holds. InitializeVersion1 sets it to Text.
		/// </summary>
		public enum ColumnType
		{
			Button,
			Checkbox,
			Combobox,
			HorizontalRadiobutton,
			Hyperlink,
			Image,
			Text,
			VerticalRadiobutton
		}

		public enum HorizontalTextAlignment
		{
			Left,
			Center,
			Right
		}

		public enum VerticalTextAlignment
		{
			Top,
			Middle,
			Bottom
		}

		#endregion
		
		/// <summary>
		/// The Width setter limits this to 1.0 through 1000.0. The named constructor starts it at
		/// 100.
		/// </summary>
		private float width;
		private VerticalTextAlignment verticalAlignment;
		private HorizontalTextAlignment horizontalAlignment;
		private ColumnType type;
		private String[] items;
		private Image image;
		[DeserializationDefaultValue(true)]
		private bool multiline;
		private String text;
		/// <summary>
		/// Holds one entry per grid row. Entries start as null, and SetRowCount sets the length.
		/// </summary>
		private ArrayList rows;
		private Color hyperlinkTextColor;

		/// <summary>
		/// The default column has the heading name "Heading" and 10 rows.
		/// </summary>
		public GridColumnModel() : this("Heading", 10)
		{
		}

		/// <summary>
		/// Stays 0 until InitializeVersion1 runs. Upgrade reads it to decide whether the defaults
		/// still need filling.
		/// </summary>
		private int version = 0;

		/// <summary>
		/// items and image are cloned, and rows gets a new ArrayList holding the same string
		/// references. Because strings are immutable, row edits on the copy do not reach the
		/// source. This constructor relies on items and rows being non-null, which the named
		/// constructor ensures.
		/// </summary>
		protected GridColumnModel(GridColumnModel gridColumnModel)
			: base(gridColumnModel)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				text = gridColumnModel.text;
				width = gridColumnModel.width;
				width = gridColumnModel.width;
				horizontalAlignment = gridColumnModel.horizontalAlignment;
				verticalAlignment = gridColumnModel.verticalAlignment;
				type = gridColumnModel.type;
				version = gridColumnModel.version;
				items = gridColumnModel.items.Clone() as String[];
				multiline = gridColumnModel.multiline;
				hyperlinkTextColor = gridColumnModel.hyperlinkTextColor;
				image = (gridColumnModel.image == null) ? null : gridColumnModel.image.Clone() as Image;
				rows = gridColumnModel.rows.Clone() as ArrayList;
				rows = gridColumnModel.rows.Clone() as ArrayList;
			}
		}

		/// <summary>
		/// rows must exist before SetRowCount, which reads rows.Count. InitializeVersion1 then sets
		/// version to 1, so a freshly built column never needs Upgrade.
		/// </summary>
		public GridColumnModel(String name, int rowCount) : base(name)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				width = 100.0f;
				rows = new ArrayList();
				SetRowCount(rowCount);
				InitializeVersion1();
			}
		}

		public override object Clone()
		{
			return new GridColumnModel(this);
		}

		/// <summary>
		/// A value equal to the current one records no change and fires no model change.
		/// </summary>
		protected void UpdateValue(string propertyName, ref HorizontalTextAlignment oldValue, HorizontalTextAlignment newValue)
		{
			if (oldValue != newValue)
			{
				AddPropertyChange(propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange();
			}
		}

		protected void UpdateValue(string propertyName, ref VerticalTextAlignment oldValue, VerticalTextAlignment newValue)
		{
			if (oldValue != newValue)
			{
				AddPropertyChange(propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange();
			}
		}

		protected void UpdateValue(string propertyName, ref ColumnType oldValue, ColumnType newValue)
		{
			if (oldValue != newValue)
			{
				AddPropertyChange(propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange();
			}
		}

		/// <summary>
		/// Browsable(false) keeps this indexer out of the property grid. The getter converts the
		/// entry with "as String", so an empty row reads as null. An index outside the row list
		/// makes ArrayList throw ArgumentOutOfRangeException.
		/// </summary>
		[Browsable(false)]
		public String this[int rowIndex]
		{
			get { return rows[rowIndex] as String; }
			set { UpdateValue("Item", rowIndex, rows, value); }
		}

		/// <summary>
		/// The base upgrades first. After that, a column still at version 0 gets the version 1
		/// defaults.
		/// </summary>
		internal override void Upgrade()
		{
			base.Upgrade();
			if (version == 0)
			{
				InitializeVersion1();
			}
		}

		/// <summary>
		/// This is called from both the constructor and Upgrade. When called from Upgrade, it
		/// overwrites the existing text, items, colors, alignments and type. It assigns fields
		/// directly, so no UpdateValue call is made.
		/// </summary>
		private void InitializeVersion1()
		{
			items = new String[] { "Item 1", "Item 2", "Item 3", "Item 4", "Item 5" };
			hyperlinkTextColor = Color.Blue;
			text = "String";
			image = image;
			multiline = true;
			horizontalAlignment = HorizontalTextAlignment.Left;
			verticalAlignment = VerticalTextAlignment.Middle;
			type = ColumnType.Text;
			version = 1;
		}

		/// <summary>
		/// For example, going from 10 rows to 12 appends two null entries, and going from 10 to 7
		/// removes the entries at indexes 7 through 9. Existing entries below the new count are
		/// kept. A negative count reaches RemoveRange with a negative index, which ArrayList
		/// rejects with ArgumentOutOfRangeException.
		/// </summary>
		internal void SetRowCount(int newCount)
		{
			if (newCount > rows.Count)
			{
				for (int i = rows.Count; i < newCount; i++)
				{
					rows.Add(null);
				}
			}
			else if (newCount < rows.Count)
			{
				rows.RemoveRange(newCount, rows.Count - newCount);
			}
		}

		#region Properties

		[Description("The width of the column.")]
		public float Width
		{
			get { return width; }
			set
			{
				// The check runs before UpdateValue, so the range is tested before any change is
				// recorded. For example, 0.5 or 1200 falls outside 1.0 to 1000.0.
				ValidateRange("Width", 1.0f, 1000.0f, value);
				UpdateValue("Width", ref width, value);
			}
		}

		[Description("The horizontal text alignment for Grid Column.")]
		public HorizontalTextAlignment HorizontalAlignment
		{
			get { return horizontalAlignment; }
			set { UpdateValue("HorizontalAlignment", ref horizontalAlignment, value); }
		}

		[Description("The vertical text alignment for Grid Column.")]
		public VerticalTextAlignment VerticalAlignment
		{
			get { return verticalAlignment; }
			set { UpdateValue("VerticalAlignment", ref verticalAlignment, value); }
		}

		[Description("The type of grid column.")]
		public ColumnType Type
		{
			get { return type; }
			set { UpdateValue("Type", ref type, value); }
		}

		[Description("The list of item displayed.")]
		public string[] Items
		{
			// Each read builds a new array from the stored one, so changing the returned array
			// leaves the column untouched. Only the setter replaces the list.
			get
			{
				ArrayList arrayList = new ArrayList(items);

				return ArrayList.ReadOnly(arrayList).ToArray(typeof(string)) as String[];
			}
			set { UpdateValue("Items", ref items, value); }
		}

		[Description("The color for hyperlink text.")]
		public Color HyperlinkTextColor
		{
			get { return hyperlinkTextColor; }
			set { UpdateValue("HyperlinkTextColor", ref hyperlinkTextColor, value); }
		}

		[Description("The image to display.")]
		public Image Image
		{
			get { return image; }
			set
			{
				// Each image side must be 0 to 1000 pixels; null clears the image. Assigning the same
				// image again causes no change.
				if (image != value)
				{
					if (value != null)
					{
						ValidateRange("Image Height", 0, 1000, value.Height);
						ValidateRange("Image Width", 0, 1000, value.Width);
					}
					UpdateValue("Image", ref image, value);
				}
			}
		}

		[Description("Do you want to display and edit multiple lines of text?")]
		public bool Multiline
		{
			get { return multiline; }
			set { UpdateValue("Multiline", ref multiline, value); }
		}

		#region IJumpToProperty Members

		[Description("The screen to go to when an item is selected."), TypeConverter(typeof(ScreenModelConverter))]
		public string JumpTo
		{
			get { return jumpToScreenName; }
			set { UpdateValue("JumpTo", ref jumpToScreenName, value); }
		}

		#endregion

		#region ITextProperty Members

		[Description("The text to display in the widget.")]
		public string Text
		{
			get { return text; }
			set { UpdateValue("Text", ref text, value); }
		}

		#endregion

		#endregion
	}
}
