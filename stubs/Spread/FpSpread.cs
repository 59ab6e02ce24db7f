// Stand-in for FarPoint Spread written for this project (from the project's callers, not the vendor's code).
// FpSpread: a Control showing its first sheet through a DataGridView in virtual mode. The SheetView keeps the
// settings and values; the Sync* methods copy them onto the grid.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;

namespace FarPoint.Win.Spread
{
    /// <summary>
    /// Shows the first sheet through a virtual-mode grid and carries changes both ways. The grid
    /// asks OnCellValueNeeded for each visible value and hands edited values back through
    /// CellValuePushed to Sheet.Values.Set. A real change calls CellChanged, which invalidates the
    /// cell and raises the sheet's Changed event. Check boxes and radio lists change in
    /// OnCellMouseClick, which hit-tests the same CellLayout rectangles used to paint them. Events
    /// caused by the user go through Post, which defers them with BeginInvoke once the handle
    /// exists, so their handlers can rebuild the sheet after the grid is done. The syncing counter
    /// keeps widths copied by SyncColumn from being reported as user resizes.
    /// </summary>
    public delegate void ColumnWidthChangedEventHandler(object sender, ColumnWidthChangedEventArgs e);
    public delegate void EditorNotifyEventHandler(object sender, EditorNotifyEventArgs e);
    public delegate void CellClickEventHandler(object sender, CellClickEventArgs e);

    /// <summary>An inclusive range of columns whose width changed.</summary>
    public class ColumnWidthChangeExtents
    {
        public ColumnWidthChangeExtents(int firstColumn, int lastColumn) { FirstColumn = firstColumn; LastColumn = lastColumn; }
        public int FirstColumn { get; private set; }
        public int LastColumn { get; private set; }
    }

    public class ColumnWidthChangedEventArgs : EventArgs
    {
        public ColumnWidthChangedEventArgs(FpSpread view, ColumnWidthChangeExtents[] columnList) { View = view; ColumnList = columnList; }
        public FpSpread View { get; private set; }
        public ColumnWidthChangeExtents[] ColumnList { get; private set; }
    }

    public class EditorNotifyEventArgs : EventArgs
    {
        public EditorNotifyEventArgs(int column) { Column = column; }
        public int Column { get; private set; }
    }

    public class CellClickEventArgs : EventArgs
    {
        public CellClickEventArgs(int column) { Column = column; }
        public int Column { get; private set; }
    }

    public class SpreadSheets
    {
        readonly FpSpread owner;
        readonly List<SheetView> list = new List<SheetView>();
        internal SpreadSheets(FpSpread owner) { this.owner = owner; }
        public SheetView this[int index] { get { return list[index]; } }
        internal int Count { get { return list.Count; } }

        /// <summary>The first sheet added is the one shown.</summary>
        public void Add(SheetView sheet)
        {
            list.Add(sheet);
            if (list.Count == 1) { sheet.Owner = owner; owner.SyncSheet(); owner.SyncShape(); }
        }
    }

    public class FpSpread : Control
    {
        readonly DataGridView grid = new DataGridView();
        int syncing;   // > 0 while a width is copied onto the grid
        BorderStyle borderStyle;

        public FpSpread()
        {
            Sheets = new SpreadSheets(this);
            grid.VirtualMode = true;
            grid.AllowUserToAddRows = grid.AllowUserToDeleteRows = grid.AllowUserToOrderColumns = false;
            grid.EnableHeadersVisualStyles = grid.MultiSelect = false;
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            grid.RowHeadersWidth = 30;
            grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            grid.BorderStyle = BorderStyle.None;
            grid.CellValueNeeded += OnCellValueNeeded;
            grid.CellValuePushed += (s, e) =>
            {
                if (Sheet.Values.Set(e.RowIndex, e.ColumnIndex, e.Value, true) && Sheet.Columns[e.ColumnIndex].CellType is ComboBoxCellType)
                    Notify(ComboSelChange, e.ColumnIndex);
            };
            grid.CellFormatting += (s, e) =>
            {   // The current cell shows a focus frame, not a selection colour (also in pictures).
                e.CellStyle.SelectionBackColor = e.CellStyle.BackColor;
                e.CellStyle.SelectionForeColor = e.CellStyle.ForeColor;
            };
            grid.DataError += (s, e) => e.ThrowException = false;   // e.g. a combo value not among the items
            grid.ColumnWidthChanged += OnColumnWidthChanged;
            grid.CellContentClick += (s, e) =>
            {
                if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && Sheet.Columns[e.ColumnIndex].CellType is ButtonCellType)
                    Notify(ButtonClicked, e.ColumnIndex);
            };
            grid.CellMouseClick += OnCellMouseClick;
            grid.EditingControlShowing += (s, e) =>
            {   // A choice from the list is committed at once (and reported when the grid pushes it).
                ComboBox combo = e.Control as ComboBox;
                if (combo == null) return;
                combo.SelectionChangeCommitted -= OnComboCommitted;
                combo.SelectionChangeCommitted += OnComboCommitted;
            };
            Controls.Add(grid);
        }

        public SpreadSheets Sheets { get; private set; }
        /// <summary>Painted by FpSpread itself around the grid, so that pictures show it too.</summary>
        public BorderStyle BorderStyle { get { return borderStyle; } set { borderStyle = value; PerformLayout(); Invalidate(); } }
        // Accepted without effect: no split boxes, scroll bars as needed.
        public SplitBoxPolicy RowSplitBoxPolicy { get; set; }
        public SplitBoxPolicy ColumnSplitBoxPolicy { get; set; }
        public ScrollBarPolicy VerticalScrollBarPolicy { get; set; }
        public ScrollBarPolicy HorizontalScrollBarPolicy { get; set; }
        public bool EditModePermanent { get; set; }

        public event ColumnWidthChangedEventHandler ColumnWidthChanged;
        public event EditorNotifyEventHandler ButtonClicked;
        public event EditorNotifyEventHandler ComboSelChange;
        public event CellClickEventHandler CellClick;

        internal SheetView Sheet { get { return Sheets.Count > 0 ? Sheets[0] : null; } }

        /// <summary>Scrolls the cell into view by making it the current cell (Mono's grid does not scroll
        /// through its FirstDisplayedScrolling* properties).</summary>
        public void ShowCell(int viewportRow, int viewportColumn, int row, int column, VerticalPosition verticalPosition, HorizontalPosition horizontalPosition)
        {
            // viewportRow, viewportColumn and both position arguments are ignored, and the grid
            // scrolls only as far as making the cell current needs. Spread's ShowCell instead
            // places the cell at the requested vertical and horizontal position within the given
            // viewport.
            if (row < 0 || row >= grid.RowCount || column < 0 || column >= grid.ColumnCount) return;
            try { grid.CurrentCell = null; grid.CurrentCell = grid[column, row]; }
            catch (InvalidOperationException) { }   // the grid refused to leave the current cell
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            int border = borderStyle == BorderStyle.None ? 0 : borderStyle == BorderStyle.FixedSingle ? 1 : 2;
            grid.SetBounds(border, border, Math.Max(0, Width - 2 * border), Math.Max(0, Height - 2 * border));
        }

        /// <summary>Mono's DrawToBitmap paints a control without its children, so the grid, its scroll bars and
        /// editor are painted here too (on screen they cover this).</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (borderStyle == BorderStyle.FixedSingle) ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.Black, ButtonBorderStyle.Solid);
            if (borderStyle == BorderStyle.Fixed3D) ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken);
            PaintControl(grid, e.Graphics, grid.Location);
        }

        static void PaintControl(Control control, Graphics g, Point at)
        {
            if (control.Width <= 0 || control.Height <= 0) return;
            using (Bitmap bitmap = new Bitmap(control.Width, control.Height))
            {
                control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
                g.DrawImage(bitmap, at.X, at.Y, control.Width, control.Height);
            }
            foreach (Control child in control.Controls)   // not Visible while the form is not shown
                if (child.Visible) PaintControl(child, g, new Point(at.X + child.Left, at.Y + child.Top));
        }

        void OnCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            ICellType type = Sheet.Columns[e.ColumnIndex].CellType;
            ButtonCellType button = type as ButtonCellType;
            HyperLinkCellType link = type as HyperLinkCellType;
            // Buttons and links show their type's text in every row (the cell value when it has none).
            string text = button != null ? button.Text : link != null ? link.Text : null;
            e.Value = string.IsNullOrEmpty(text) ? Sheet.GetValue(e.RowIndex, e.ColumnIndex) : text;
        }

        /// <summary>User actions are reported once the grid has finished with them: the handlers rebuild the sheet.</summary>
        void Post(Action action) { if (IsHandleCreated) BeginInvoke(action); else action(); }

        void Notify(EditorNotifyEventHandler handler, int column)
        {
            if (handler != null) Post(() => handler(this, new EditorNotifyEventArgs(column)));
        }

        void OnComboCommitted(object sender, EventArgs e) { grid.CommitEdit(DataGridViewDataErrorContexts.Commit); }

        void OnColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (syncing > 0 || Sheet == null) return;
            int index = e.Column.Index;
            Sheet.Columns[index].SetWidthByUser(e.Column.Width);
            Post(() => ColumnWidthChanged?.Invoke(this, new ColumnWidthChangedEventArgs(this, new[] { new ColumnWidthChangeExtents(index, index) })));
        }

        /// <summary>Check boxes and radio buttons change here; combo boxes open on the first click.</summary>
        void OnCellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || e.Button != MouseButtons.Left) return;
            int row = e.RowIndex, column = e.ColumnIndex;
            ICellType type = Sheet.Columns[column].CellType;
            MultiOptionCellType options = type as MultiOptionCellType;
            if (type is CheckBoxCellType)
            {
                Sheet.Values.Set(row, column, !CellLayout.IsTrue(Sheet.GetValue(row, column)), true);
                Notify(ButtonClicked, column);
            }
            else if (options != null)
            {
                Rectangle cell = new Rectangle(0, 0, grid.Columns[column].Width - 1, grid.Rows[row].Height - 1);
                Rectangle[] items = CellLayout.Options(options, cell, grid.Columns[column].InheritedStyle.Font ?? Font);
                int chosen = Array.FindIndex(items, r => r.Contains(e.Location));
                if (chosen >= 0) { Sheet.Values.Set(row, column, chosen, true); Notify(ButtonClicked, column); }
            }
            else if (type is ComboBoxCellType && grid.BeginEdit(true) && grid.EditingControl is ComboBox)
                ((ComboBox)grid.EditingControl).DroppedDown = true;
            Post(() => CellClick?.Invoke(this, new CellClickEventArgs(column)));
        }

        internal void CellChanged(int row, int column, bool byUser)
        {
            if (row < grid.RowCount && column < grid.ColumnCount) grid.InvalidateCell(column, row);
            SheetView sheet = Sheet;
            if (byUser) Post(() => sheet.Values.Raise(row, column)); else sheet.Values.Raise(row, column);
        }

        internal static string HeaderText(SheetView sheet, int column)
        {
            // Without labels, columns past Z wrap to a single letter here: index 27 gives 27 % 26
            // = 1, so 'B'. Spread's default letter headers continue as AA, AB, so that column
            // would be AB there.
            return sheet.ColumnHeader.Columns[column].Label ?? sheet.Columns[column].Label ?? ((char)('A' + column % 26)).ToString();
        }

        static Color Opaque(Color color) { return color.A == 255 ? color : Color.Empty; }

        internal void SyncSheet()
        {
            SheetView sheet = Sheet;
            if (sheet == null) return;
            grid.ColumnHeadersVisible = sheet.ColumnHeaderVisible;
            grid.RowHeadersVisible = sheet.RowHeader.Visible;
            grid.BackgroundColor = Opaque(sheet.GrayAreaBackColor).IsEmpty ? SystemColors.AppWorkspace : sheet.GrayAreaBackColor;
            GridLine line = sheet.HorizontalGridLine ?? sheet.VerticalGridLine;   // the grid has one grid-line colour
            if (line != null && !Opaque(line.Color).IsEmpty) grid.GridColor = line.Color;
        }

        /// <summary>Column and row counts, then every column and row.</summary>
        internal void SyncShape()
        {
            SheetView sheet = Sheet;
            if (sheet == null) return;
            while (grid.Columns.Count > sheet.ColumnCount) grid.Columns.RemoveAt(grid.Columns.Count - 1);
            for (int c = 0; c < sheet.ColumnCount; c++) SyncColumn(c);
            grid.RowCount = sheet.ColumnCount > 0 ? sheet.RowCount : 0;   // a grid without columns has no rows
            for (int r = -1; r < grid.RowCount; r++) SyncRow(r);
        }

        static Type GridColumnType(ICellType type)
        {
            if (type is ButtonCellType) return typeof(DataGridViewButtonColumn);
            if (type is ComboBoxCellType) return typeof(DataGridViewComboBoxColumn);
            if (type is HyperLinkCellType) return typeof(DataGridViewLinkColumn);
            if (type is CheckBoxCellType || type is MultiOptionCellType || type is EmptyCellType) return typeof(PaintedColumn);
            return typeof(DataGridViewTextBoxColumn);
        }

        internal void SyncColumn(int index)
        {
            SheetView sheet = Sheet;
            if (sheet == null || index > grid.Columns.Count) return;
            Column column = sheet.Columns[index], header = sheet.ColumnHeader.Columns[index];
            DataGridViewColumn view = index < grid.Columns.Count ? grid.Columns[index] : null;
            Type type = GridColumnType(column.CellType);
            if (view == null || view.GetType() != type)
            {   // Another kind of cell: a new grid column in its place (the values stay in the sheet).
                if (view != null) grid.Columns.RemoveAt(index);
                view = (DataGridViewColumn)Activator.CreateInstance(type);
                view.SortMode = DataGridViewColumnSortMode.NotSortable;
                grid.Columns.Insert(index, view);
            }
            view.Tag = column;
            syncing++;   // not a user's change
            view.Width = Math.Max(view.MinimumWidth, (int)Math.Round(column.Width));
            syncing--;
            view.HeaderText = HeaderText(sheet, index);
            view.HeaderCell.Style.Font = header.Font;
            view.HeaderCell.Style.ForeColor = header.ForeColor;
            view.HeaderCell.Style.BackColor = Opaque(header.BackColor);
            view.HeaderCell.Style.WrapMode = DataGridViewTriState.True;
            DataGridViewCellStyle style = view.DefaultCellStyle;
            style.Font = column.Font;
            style.BackColor = Opaque(column.BackColor);
            style.ForeColor = column.ForeColor;
            // Both alignments count 0..2 (near, centre, far), like the bit groups of DataGridViewContentAlignment.
            style.Alignment = (DataGridViewContentAlignment)(1 << ((int)column.HorizontalAlignment + 4 * (int)column.VerticalAlignment));
            TextCellType text = column.CellType as TextCellType;
            ButtonCellType button = column.CellType as ButtonCellType;
            ComboBoxCellType combo = column.CellType as ComboBoxCellType;
            HyperLinkCellType link = column.CellType as HyperLinkCellType;
            bool wrap = (text != null && text.WordWrap) || (button != null && button.WordWrap);
            style.WrapMode = wrap ? DataGridViewTriState.True : DataGridViewTriState.False;
            view.ReadOnly = view is PaintedColumn || view is DataGridViewLinkColumn;
            if (button != null && !Opaque(button.TextColor).IsEmpty) style.ForeColor = button.TextColor;   // ButtonColor: accepted only
            if (combo != null)
            {
                DataGridViewComboBoxColumn combos = (DataGridViewComboBoxColumn)view;
                string[] items = Array.FindAll(combo.Items ?? new string[0], item => item != null);
                bool same = combos.Items.Count == items.Length;
                for (int i = 0; same && i < items.Length; i++) same = Equals(combos.Items[i], items[i]);
                if (!same) { combos.Items.Clear(); combos.Items.AddRange(items); }   // not while the list is open
                combos.DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton;
            }
            if (link != null && !Opaque(link.LinkColor).IsEmpty)
            {
                DataGridViewLinkColumn links = (DataGridViewLinkColumn)view;
                links.LinkColor = links.ActiveLinkColor = links.VisitedLinkColor = link.LinkColor;
            }
        }

        /// <summary>Height and colour of a row; row -1 is the column-header row.</summary>
        internal void SyncRow(int index)
        {
            SheetView sheet = Sheet;
            if (sheet == null || index >= grid.RowCount) return;
            if (index < 0)
                grid.ColumnHeadersHeight = Math.Min(32768, Math.Max(4, (int)Math.Round(sheet.ColumnHeader.Rows[0].Height)));
            else
            {
                DataGridViewRow view = grid.Rows[index];
                view.Height = Math.Min(65536, Math.Max(view.MinimumHeight, (int)Math.Round(sheet.Rows[index].Height)));
                view.DefaultCellStyle.BackColor = Opaque(sheet.Rows[index].BackColor);
            }
        }
    }
}
