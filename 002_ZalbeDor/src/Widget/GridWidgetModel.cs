/*
 * Models a grid widget: a row count, header and body colors, an enabled flag, a heading flag and a
 * collection of GridColumnModel columns, each holding one string per row. The grid keeps every
 * column's row list at rowCount in two ways. The RowCount setter resizes the columns right after
 * storing the new count. Because the grid watches its column collection, OnChildModelChange
 * resizes them again whenever the collection reports a change. The watch is registered by both
 * constructors and again after deserialization.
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
	public class GridWidgetModel : WidgetModel, IEnabledProperty, IFontProperty
	{
		/// <summary>
		/// A new grid gets three columns. Each is built with 10 rows, which matches the default
		/// rowCount of 10.
		/// </summary>
		private const int startingColumnCount = 3;

		private int rowCount;
		[DeserializationDefaultValue(true)]
		private bool enabled;
		private GridColumnModelCollection columns;
		private Font headerTextFont;
		private Color headerTextColor;
		private Color headerBackColor;
		private Color gridLineColor;
		private Color backColor;
		private Color evenRowBackColor;
		[DeserializationDefaultValue(true)]
		private bool hasHeading;
		private int version;

		/// <summary>
		/// Font is a reference type and is assigned here, not cloned, so both grids hold the same
		/// header Font object. The columns are cloned through the collection's Clone. AddAllWatches
		/// makes the copy watch its own collection.
		/// </summary>
		protected GridWidgetModel(GridWidgetModel gridWidgetModel)
			: base(gridWidgetModel)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				rowCount = gridWidgetModel.rowCount;
				enabled = gridWidgetModel.enabled;
				headerTextFont = gridWidgetModel.headerTextFont;
				headerTextColor = gridWidgetModel.headerTextColor;
				headerBackColor = gridWidgetModel.headerBackColor;
				gridLineColor = gridWidgetModel.gridLineColor;
				backColor = gridWidgetModel.backColor;
				evenRowBackColor = gridWidgetModel.evenRowBackColor;
				hasHeading = gridWidgetModel.hasHeading;
				version = gridWidgetModel.version;
				columns = gridWidgetModel.columns.Clone() as GridColumnModelCollection;
				AddAllWatches();
			}
		}

		/// <summary>
		/// InitializeVersion1 copies the inherited font and textColor as they stand after the base
		/// constructor. The columns are created after that, and the watch is added only once the
		/// collection exists.
		/// </summary>
		public GridWidgetModel()
			: base("Grid")
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				Size = new Size(50, 50);
				rowCount = 10;
				enabled = true;
				InitializeVersion1();
				columns = new GridColumnModelCollection();
				for (int index = 0; index < startingColumnCount; index++)
				{
					GridColumnModel column = new GridColumnModel();
					columns.Add(column);
				}
				AddAllWatches();
			}
		}

		public override object Clone()
		{
			return new GridWidgetModel(this);
		}

		/// <summary>
		/// The base and every column are upgraded before the grid's own version check. A grid still
		/// at version 0 then gets the header and color defaults.
		/// </summary>
		internal override void Upgrade()
		{
			base.Upgrade();
			columns.Upgrade();
			if (version == 0)
			{
				InitializeVersion1();
			}
		}

		#region Properties

		[Description("The number of rows in the grid.")]
		public int RowCount
		{
			get { return rowCount; }
			set
			{
				// Setting the current value returns early, so no validation, recording or resizing
				// happens. Inside the SuspendManager scope on this grid, ValidateRange (1 to 1000)
				// runs first, then UpdateValue, then the column resize. For example, going from 10
				// to 25 stores 25 and appends 15 null rows to each column.
				if (rowCount != value)
				{
					using (new SuspendManager(this))
					{
						ValidateRange("RowCount", 1, 1000, value);
						UpdateValue("RowCount", ref rowCount, value);
						UpdateColumnModelRowCount();
					}
				}
			}
		}

		[Description("The color for header texts.")]
		public Color HeaderTextColor
		{
			get { return headerTextColor; }
			set { UpdateValue("HeaderTextColor", ref headerTextColor, value); }
		}

		[Description("The Font for header texts.")]
		public Font HeaderTextFont
		{
			get { return headerTextFont; }
			set { UpdateValue("HeaderTextFont", ref headerTextFont, value); }
		}

		[Description("The color for header background.")]
		public Color HeaderBackColor
		{
			get { return headerBackColor; }
			set { UpdateValue("HeaderBackColor", ref headerBackColor, value); }
		}

		[Description("The color for grid lines.")]
		public Color GridLineColor
		{
			get { return gridLineColor; }
			set { UpdateValue("GridLineColor", ref gridLineColor, value); }
		}

		[Description("The color for grid back color.")]
		public Color BackColor
		{
			get { return backColor; }
			set { UpdateValue("BackColor", ref backColor, value); }
		}

		[Description("The color for even rows.")]
		public Color EvenRowBackColor
		{
			get { return evenRowBackColor; }
			set { UpdateValue("EvenRowBackColor", ref evenRowBackColor, value); }
		}

		[Description("Indicates whether the grid has heading.")]
		public bool HasHeading
		{
			get { return hasHeading; }
			set { UpdateValue("HasHeading", ref hasHeading, value); }
		}

		private void InitializeVersion1()
		{
			// The header values are copies taken at this moment, so later changes to Font or
			// TextColor do not change HeaderTextFont or HeaderTextColor.
			headerTextFont = font;
			headerTextColor = textColor;
			headerBackColor = Color.Silver;
			gridLineColor = Color.Black;
			backColor = Color.White;
			evenRowBackColor = Color.White;
			hasHeading = true;
			version = 1;
		}

		/// <summary>
		/// The property is read-only: callers change the column set through the collection itself.
		/// ReentrantCollectionEditor is the editor attached to it.
		/// </summary>
		[Description("The properties for each column."), Editor(typeof(ReentrantCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public GridColumnModelCollection Columns
		{
			get { return columns; }
		}

		/// <summary>
		/// Runs SetRowCount on every column inside a SuspendManager scope on the collection.
		/// </summary>
		private void UpdateColumnModelRowCount()
		{
			using (new SuspendManager(columns))
			{
				foreach (GridColumnModel column in columns)
				{
					column.SetRowCount(rowCount);
				}
			}
		}

		/// <summary>
		/// Any change the column collection reports triggers a resize. For example, a column built
		/// with 10 rows and added to a 25-row grid is brought to 25 rows here.
		/// </summary>
		protected override void OnChildModelChange()
		{
			base.OnChildModelChange();
			UpdateColumnModelRowCount();
		}

		private void AddAllWatches()
		{
			WatchChildModelChange(columns);
		}

		/// <summary>
		/// The watch is registered again on the restored collection, so a deserialized grid reacts
		/// to column changes just as a newly built one does.
		/// </summary>
		public override void OnDeserialization(Object sender)
		{
			base.OnDeserialization(sender);
			AddAllWatches();
		}

		#region IEnabledProperty Members

		[Description("Indicates whether the control is enabled.")]
		public bool Enabled
		{
			get { return enabled; }
			set { UpdateValue("Enabled", ref enabled, value); }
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
