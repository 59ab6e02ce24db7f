// Stand-in for FarPoint Spread written for this project (from the project's callers, not the vendor's code).
// Namespace FarPoint.Win.Spread.CellType: one cell type per column. Text, button, combo box and hyperlink map
// onto DataGridView's own cells; check box (with caption), radio list / background picture and empty cells
// are painted here (PaintedCell) and changed by FpSpread on a click.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FarPoint.Win.Spread.CellType
{
    public interface ICellType { }

    public class TextCellType : ICellType
    {
        public bool WordWrap { get; set; }
        public bool Multiline { get; set; }
    }

    /// <summary>A push button with the same caption in every row; a click raises FpSpread.ButtonClicked.
    /// ButtonColor and TextAlign are accepted without effect (the project asks for Transparent, no picture).</summary>
    public class ButtonCellType : ICellType
    {
        public Color ButtonColor { get; set; }
        public Color TextColor { get; set; }
        public string Text { get; set; }
        public bool WordWrap { get; set; }
        public ButtonTextAlign TextAlign { get; set; }
    }

    /// <summary>A check box with a caption; the cell value is a bool (or its text).</summary>
    public class CheckBoxCellType : ICellType
    {
        public string Caption { get; set; }
    }

    /// <summary>A drop-down list; a choice raises FpSpread.ComboSelChange.</summary>
    public class ComboBoxCellType : ICellType
    {
        public string[] Items { get; set; }
    }

    /// <summary>A radio-button group per cell; the value is the chosen index. Also shows BackgroundImage.</summary>
    public class MultiOptionCellType : ICellType
    {
        public RadioOrientation Orientation { get; set; }
        public string[] Items { get; set; }
        public Picture BackgroundImage { get; set; }
    }

    /// <summary>Link-styled text (Text, or the cell value when Text is empty); a click raises FpSpread.CellClick.</summary>
    public class HyperLinkCellType : ICellType
    {
        public string Text { get; set; }
        public Color LinkColor { get; set; }
    }

    /// <summary>A cell that shows nothing and cannot be edited.</summary>
    public class EmptyCellType : ICellType { }

    /// <summary>Sizes and layout shared by painting, hit-testing and preferred heights.</summary>
    internal static class CellLayout
    {
        internal const int Glyph = 13;

        /// <summary>A check box's value: a bool, or its text as the sheet gets it back from the model.</summary>
        internal static bool IsTrue(object value) { bool b; return value != null && bool.TryParse(value.ToString().Trim(), out b) && b; }

        /// <summary>A radio list's value: the chosen index (or its text), -1 for none.</summary>
        internal static int Index(object value) { int i; return value != null && int.TryParse(value.ToString().Trim(), out i) ? i : -1; }

        static int Line(Font font) { return Math.Max(font.Height, Glyph + 1); }

        /// <summary>The rectangle of each radio item (glyph and text) in a cell.</summary>
        internal static Rectangle[] Options(MultiOptionCellType type, Rectangle cell, Font font)
        {
            string[] items = type.Items ?? new string[0];
            Rectangle[] result = new Rectangle[items.Length];
            int line = Line(font), x = cell.X + 3, y = cell.Y + 2;
            if (type.Orientation == RadioOrientation.Horizontal) y = cell.Y + (cell.Height - line) / 2;
            for (int i = 0; i < items.Length; i++)
            {
                int width = Glyph + 4 + TextRenderer.MeasureText(items[i] ?? "", font).Width;
                result[i] = new Rectangle(x, y, width, line);
                if (type.Orientation == RadioOrientation.Horizontal) x += width + 6; else y += line;
            }
            return result;
        }

        internal static int TextHeight(string text, Font font, int width, bool wrap)
        {
            if (string.IsNullOrEmpty(text)) return font.Height;
            Size size = wrap ? new Size(Math.Max(1, width - 6), int.MaxValue) : new Size(int.MaxValue, int.MaxValue);
            return TextRenderer.MeasureText(text, font, size, wrap ? TextFormatFlags.WordBreak : TextFormatFlags.Default).Height;
        }

        internal static int PreferredHeight(ICellType type, object value, Font font, int width)
        {
            MultiOptionCellType options = type as MultiOptionCellType;
            ButtonCellType button = type as ButtonCellType;
            HyperLinkCellType link = type as HyperLinkCellType;
            string text = button != null && !string.IsNullOrEmpty(button.Text) ? button.Text
                : link != null && !string.IsNullOrEmpty(link.Text) ? link.Text : value == null ? null : value.ToString();
            if (type is EmptyCellType) return 0;
            if (type is CheckBoxCellType) return Line(font) + 6;
            if (options != null)
                return Line(font) * (options.Orientation == RadioOrientation.Vertical && options.Items != null ? Math.Max(1, options.Items.Length) : 1) + 6;
            if (button != null) return TextHeight(text, font, width - 6, button.WordWrap) + 12;
            return TextHeight(text, font, width, type is TextCellType && ((TextCellType)type).WordWrap) + 6;
        }
    }

    /// <summary>Column of PaintedCells: read-only for the grid, FpSpread changes the values on clicks.</summary>
    internal class PaintedColumn : DataGridViewColumn
    {
        public PaintedColumn() : base(new PaintedCell()) { ReadOnly = true; }
    }

    internal class PaintedCell : DataGridViewTextBoxCell
    {
        protected override void Paint(Graphics g, Rectangle clipBounds, Rectangle bounds, int rowIndex,
            DataGridViewElementStates state, object value, object formattedValue, string errorText,
            DataGridViewCellStyle style, DataGridViewAdvancedBorderStyle borderStyle, DataGridViewPaintParts parts)
        {
            // Background, border and focus from the text cell, without its text.
            base.Paint(g, clipBounds, bounds, rowIndex, state, value, "", errorText, style, borderStyle,
                parts & ~DataGridViewPaintParts.ContentForeground);
            Column column = OwningColumn == null ? null : OwningColumn.Tag as Column;
            if (column == null || (parts & DataGridViewPaintParts.ContentForeground) == 0) return;
            ButtonState look = DataGridView != null && DataGridView.Enabled ? ButtonState.Normal : ButtonState.Inactive;
            Color fore = style.ForeColor.IsEmpty ? SystemColors.ControlText : style.ForeColor;
            Font font = style.Font ?? Control.DefaultFont;
            Rectangle cell = new Rectangle(bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            System.Drawing.Drawing2D.GraphicsState saved = g.Save();
            g.IntersectClip(cell);
            CheckBoxCellType check = column.CellType as CheckBoxCellType;
            MultiOptionCellType options = column.CellType as MultiOptionCellType;
            if (check != null)
                DrawItem(g, new Rectangle(cell.X + 3, cell.Y, cell.Width - 3, cell.Height), false, look | (CellLayout.IsTrue(value) ? ButtonState.Checked : 0), check.Caption, font, fore);
            else if (options != null)
            {
                Image image = options.BackgroundImage == null ? null : options.BackgroundImage.Image;
                if (image != null)
                    g.DrawImage(image, cell.X + (cell.Width - image.Width) / 2, cell.Y + (cell.Height - image.Height) / 2, image.Width, image.Height);
                Rectangle[] items = CellLayout.Options(options, cell, font);
                for (int i = 0; i < items.Length; i++)
                    DrawItem(g, items[i], true, look | (i == CellLayout.Index(value) ? ButtonState.Checked : 0), options.Items[i], font, fore);
            }
            g.Restore(saved);
        }

        static void DrawItem(Graphics g, Rectangle r, bool radio, ButtonState state, string text, Font font, Color fore)
        {
            Rectangle glyph = new Rectangle(r.X, r.Y + (r.Height - CellLayout.Glyph) / 2, CellLayout.Glyph, CellLayout.Glyph);
            if (radio) ControlPaint.DrawRadioButton(g, glyph, state); else ControlPaint.DrawCheckBox(g, glyph, state);
            TextRenderer.DrawText(g, text ?? "", font, new Rectangle(glyph.Right + 3, r.Y, Math.Max(0, r.Right - glyph.Right - 3), r.Height),
                fore, TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
        }
    }
}
