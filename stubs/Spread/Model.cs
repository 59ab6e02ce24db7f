// Stand-in for FarPoint Spread written for this project (from the project's callers, not the vendor's code).
// Namespace FarPoint.Win.Spread.Model: the sheet's cell values and their change event.
using System;
using System.Collections.Generic;

namespace FarPoint.Win.Spread.Model
{
    public enum SheetDataModelEventType { DataChanged }

    public delegate void SheetDataModelEventHandler(object sender, SheetDataModelEventArgs e);

    public class SheetDataModelEventArgs : EventArgs
    {
        public SheetDataModelEventArgs(SheetDataModelEventType type, int row, int rowCount, int column, int columnCount)
        {
            Type = type; Row = row; RowCount = rowCount; Column = column; ColumnCount = columnCount;
        }
        public SheetDataModelEventType Type { get; private set; }
        public int Row { get; private set; }
        public int RowCount { get; private set; }
        public int Column { get; private set; }
        public int ColumnCount { get; private set; }
    }

    public interface ISheetDataModel
    {
        /// <summary>Raised when a cell value really changes (by code or by the user).</summary>
        event SheetDataModelEventHandler Changed;
    }

    /// <summary>The values of one sheet, keyed by cell.</summary>
    internal class SheetValues : ISheetDataModel
    {
        readonly SheetView sheet;
        readonly Dictionary<long, object> cells = new Dictionary<long, object>();

        internal SheetValues(SheetView sheet) { this.sheet = sheet; }

        public event SheetDataModelEventHandler Changed;

        static long Key(int row, int column) { return ((long)row << 32) | (uint)column; }

        internal object Get(int row, int column)
        {
            object value;
            cells.TryGetValue(Key(row, column), out value);
            return value;
        }

        /// <summary>Stores a value and tells whether it changed; an equal value raises nothing.</summary>
        internal bool Set(int row, int column, object value, bool byUser)
        {
            if (row < 0 || row >= sheet.RowCount) throw new ArgumentOutOfRangeException("row");
            if (column < 0 || column >= sheet.ColumnCount) throw new ArgumentOutOfRangeException("column");
            if (value is DBNull) value = null;
            object old = Get(row, column);
            // A value read back as text (bool true vs "True", 2 vs "2") counts as unchanged.
            if (Equals(old, value) || (old != null && value != null && old.ToString() == value.ToString())) return false;
            if (value == null) cells.Remove(Key(row, column)); else cells[Key(row, column)] = value;
            if (sheet.Owner != null) sheet.Owner.CellChanged(row, column, byUser);
            else Raise(row, column);
            return true;
        }

        internal void Raise(int row, int column)
        {
            Changed?.Invoke(this, new SheetDataModelEventArgs(SheetDataModelEventType.DataChanged, row, 1, column, 1));
        }

        /// <summary>Forgets values outside the sheet after it shrank.</summary>
        internal void Trim()
        {
            List<long> gone = new List<long>();
            foreach (long key in cells.Keys)
                if ((int)(key >> 32) >= sheet.RowCount || (int)(key & 0xffffffff) >= sheet.ColumnCount) gone.Add(key);
            foreach (long key in gone) cells.Remove(key);
        }
    }
}
