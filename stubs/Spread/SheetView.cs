// Stand-in for FarPoint Spread written for this project (from the project's callers, not the vendor's code).
// The sheet: its columns, rows, header objects and values. FpSpread shows the first sheet added to it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;

namespace FarPoint.Win.Spread
{
    public enum SplitBoxPolicy { Never }
    public enum ScrollBarPolicy { AsNeeded }
    public enum VerticalPosition { Top }
    public enum HorizontalPosition { Left }
    // The order of these two matters: FpSpread maps them onto DataGridViewContentAlignment bits.
    public enum CellHorizontalAlignment { Left, Center, Right }
    public enum CellVerticalAlignment { Top, Center, Bottom }
    public enum GridLineType { Flat }

    /// <summary>A grid-line style; only its colour is used.</summary>
    public class GridLine
    {
        internal readonly Color Color;
        /// <summary>
        /// The line type, highlight colour, shadow colour and width passed here are dropped;
        /// FarPoint Spread's GridLine keeps all of them and draws with them.
        /// </summary>
        public GridLine(GridLineType type, Color color, Color highlightColor, Color shadowColor, int width) { Color = color; }
    }

    public class SheetView
    {
        internal FpSpread Owner;   // set when this is the sheet an FpSpread shows
        internal readonly SheetValues Values;
        readonly List<Column> columns = new List<Column>(), headerColumns = new List<Column>();
        readonly List<Row> rows = new List<Row>();
        bool columnHeaderVisible = true;
        Color grayAreaBackColor = SystemColors.AppWorkspace;
        GridLine horizontalGridLine, verticalGridLine;

        public SheetView()
        {
            Values = new SheetValues(this);
            Models = new SheetModels(Values);
            Columns = new SheetList<Column>(columns);
            Rows = new SheetList<Row>(rows);
            ColumnHeader = new SheetColumnHeader(headerColumns, new Row(this, -1));
            RowHeader = new SheetRowHeader(this);
            ColumnCount = RowCount = 5;
        }

        public SheetList<Column> Columns { get; private set; }
        public SheetList<Row> Rows { get; private set; }
        public SheetColumnHeader ColumnHeader { get; private set; }
        public SheetRowHeader RowHeader { get; private set; }
        public SheetModels Models { get; private set; }

        /// <summary>Existing columns keep their settings; new ones get the defaults.</summary>
        public int ColumnCount
        {
            get { return columns.Count; }
            set { Fit(columns, value, i => new Column(this, i)); Fit(headerColumns, value, i => new Column(this, i)); Resized(); }
        }

        public int RowCount { get { return rows.Count; } set { Fit(rows, value, i => new Row(this, i)); Resized(); } }
        public bool ColumnHeaderVisible { get { return columnHeaderVisible; } set { columnHeaderVisible = value; Touch(); } }
        public Color GrayAreaBackColor { get { return grayAreaBackColor; } set { grayAreaBackColor = value; Touch(); } }
        public GridLine HorizontalGridLine { get { return horizontalGridLine; } set { horizontalGridLine = value; Touch(); } }
        public GridLine VerticalGridLine { get { return verticalGridLine; } set { verticalGridLine = value; Touch(); } }

        public void SetValue(int row, int column, object value) { Values.Set(row, column, value, false); }
        public object GetValue(int row, int column) { return Values.Get(row, column); }

        internal void Touch() { Owner?.SyncSheet(); }

        void Resized() { Values.Trim(); Owner?.SyncShape(); }

        static void Fit<T>(List<T> list, int count, Func<int, T> make)
        {
            if (count < 0) throw new ArgumentOutOfRangeException("value");
            if (list.Count > count) list.RemoveRange(count, list.Count - count);
            while (list.Count < count) list.Add(make(list.Count));
        }

        /// <summary>Height that fits the content of every cell of a row (row -1: the header labels).</summary>
        internal float PreferredHeight(int row)
        {
            int height = 0;
            for (int c = 0; c < columns.Count; c++)
            {
                Font font = columns[c].Font ?? (Owner != null ? Owner.Font : Control.DefaultFont);
                int width = (int)columns[c].Width;
                height = Math.Max(height, row < 0
                    ? CellLayout.TextHeight(FpSpread.HeaderText(this, c), headerColumns[c].Font ?? font, width, true) + 6
                    : CellLayout.PreferredHeight(columns[c].CellType, Values.Get(row, c), font, width));
            }
            return height;
        }
    }

    /// <summary>One column of the sheet, or (through ColumnHeader.Columns) the header cell above it.</summary>
    public class Column
    {
        readonly SheetView sheet;
        string label;
        float width = 64;
        ICellType cellType;
        CellHorizontalAlignment horizontalAlignment = CellHorizontalAlignment.Left;
        CellVerticalAlignment verticalAlignment = CellVerticalAlignment.Center;
        Color backColor, foreColor;
        Font font;

        internal Column(SheetView sheet, int index) { this.sheet = sheet; Index = index; }

        public int Index { get; private set; }
        public object Tag { get; set; }
        public string Label { get { return label; } set { label = value; Touch(); } }
        /// <summary>Width in pixels.</summary>
        public float Width { get { return width; } set { width = value; Touch(); } }
        public ICellType CellType { get { return cellType; } set { cellType = value; Touch(); } }
        public CellHorizontalAlignment HorizontalAlignment { get { return horizontalAlignment; } set { horizontalAlignment = value; Touch(); } }
        public CellVerticalAlignment VerticalAlignment { get { return verticalAlignment; } set { verticalAlignment = value; Touch(); } }
        public Color BackColor { get { return backColor; } set { backColor = value; Touch(); } }
        public Color ForeColor { get { return foreColor; } set { foreColor = value; Touch(); } }
        public Font Font { get { return font; } set { font = value; Touch(); } }

        internal void SetWidthByUser(float value) { width = value; }

        void Touch() { if (Index < sheet.ColumnCount) sheet.Owner?.SyncColumn(Index); }
    }

    /// <summary>One row of the sheet, or (index -1, through ColumnHeader.Rows[0]) the column-header row.</summary>
    public class Row
    {
        readonly SheetView sheet;
        readonly int index;
        float height = 20;
        Color backColor;

        internal Row(SheetView sheet, int index) { this.sheet = sheet; this.index = index; }

        public float Height { get { return height; } set { height = value; Touch(); } }
        public Color BackColor { get { return backColor; } set { backColor = value; Touch(); } }

        /// <summary>The height the row's content needs (text wrapped to the column widths).</summary>
        public float GetPreferredHeight() { return sheet.PreferredHeight(index); }

        void Touch() { if (index < sheet.RowCount) sheet.Owner?.SyncRow(index); }
    }

    /// <summary>The columns or rows of a sheet or header.</summary>
    public class SheetList<T> : IEnumerable<T>
    {
        readonly List<T> list;
        internal SheetList(List<T> list) { this.list = list; }
        public T this[int index] { get { return list[index]; } }
        public IEnumerator<T> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The column header: a label cell per column and a single header row.</summary>
    public class SheetColumnHeader
    {
        internal SheetColumnHeader(List<Column> columns, Row row) { Columns = new SheetList<Column>(columns); Rows = new SheetList<Row>(new List<Row> { row }); }
        public SheetList<Column> Columns { get; private set; }
        public SheetList<Row> Rows { get; private set; }
    }

    public class SheetRowHeader
    {
        readonly SheetView sheet;
        bool visible = true;
        internal SheetRowHeader(SheetView sheet) { this.sheet = sheet; }
        public bool Visible { get { return visible; } set { visible = value; sheet.Touch(); } }
    }

    public class SheetModels
    {
        internal SheetModels(ISheetDataModel data) { Data = data; }
        public ISheetDataModel Data { get; private set; }
    }
}
