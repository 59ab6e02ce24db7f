/*
 * Shows a GridWidgetModel as a FarPoint spreadsheet hosted in a FlowChartX control host, and keeps
 * the two in step both ways. LoadRealControl creates or reuses the FpSpread. UpdateGridFromModel
 * then pushes headings, colours, column cell types, widths and every cell value from the model
 * into the first sheet, and finishes with UpdateRowHeights. Going the other way, the sheet's
 * data-change and column-width events write cell text and widths back into the model; each sheet
 * column carries its GridColumnModel in Tag. Cell clicks, button clicks and combo selections ask
 * the column model for a screen jump only in Simulate interaction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZalbeDor;
using ZalbeDor.Widget;
using MindFusion.FlowChartX;
using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Model;
using FarPoint.Win.Spread.CellType;
using ColumnWidthChangedEventArgs = FarPoint.Win.Spread.ColumnWidthChangedEventArgs;
using ColumnWidthChangedEventHandler = FarPoint.Win.Spread.ColumnWidthChangedEventHandler;

namespace IRPresentation.Widget
{
    /// <summary>
    /// See MindFusion HTML Documentation.
    /// </summary>
    public class GridWidget : BaseControlHostWidget
    {
        /// <summary>
        /// 
        /// </summary>
        private GridWidgetModel gridWidgetModel;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="gridWidgetModel"></param>
        protected GridWidget(GridWidgetModel gridWidgetModel) : base(gridWidgetModel, DesignEditStyleEnum.RealControl)
        {
            // Every other member reads this model, so they need an instance created through
            // CreateNew with a GridWidgetModel; the parameterless constructor leaves it null.
            this.gridWidgetModel = gridWidgetModel;
        }

        /// <summary>
        /// 
        /// </summary>
        public GridWidget() : this(null)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="widgetModel"></param>
        /// <returns></returns>
        public override BaseWidget CreateNew(WidgetModel widgetModel)
        {
            // The as cast gives null for a model of any other type, and the new widget is then
            // built without a grid model.
            return new GridWidget(widgetModel as GridWidgetModel);
        }

        /// <summary>
        /// See MindFusion HTML documentation.
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="paintRect"></param>
        /// <returns></returns>
        public override bool PaintControlHost(Graphics graphics, RectangleF paintRect)
        {
            // The hosted spreadsheet is painted through the base class's ManuallyPaintControl, and
            // this override returns true in every case.
            ManuallyPaintControl(graphics, paintRect);
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="controlHost"></param>
        /// <param name="makingPicture"></param>
        /// <returns></returns>
        protected override Control LoadRealControl(ControlHost controlHost, bool makingPicture)
        {
            // Set only when a new FpSpread is created, so the event handlers are attached once.
            // Later calls reuse the existing control and would otherwise subscribe again, so each
            // handler would run twice.
            bool added = false;
            FpSpread fpSpread = controlHost.Control as FpSpread;
            SheetView sheetView = null;

            // Load the control if there isn't one.
            if (fpSpread == null)
            {
                fpSpread = new FpSpread();
                fpSpread.Visible = false;     // As long as FlowChartX control hosts don't delay painting this can stay the same.
                controlHost.Control = fpSpread;
                added = true;

                // Fixed border, no split boxes, and scroll bars that appear only when the content
                // needs them.
                fpSpread.BorderStyle = BorderStyle.FixedSingle;
                fpSpread.RowSplitBoxPolicy = SplitBoxPolicy.Never;
                fpSpread.ColumnSplitBoxPolicy = SplitBoxPolicy.Never;
                fpSpread.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
                fpSpread.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;


                // A freshly created sheet is kept in sheetView so the GetSheetView lookup below is
                // skipped. It becomes Sheets[0], which is what GetSheetView and the column-width
                // handler read.
                sheetView = new SheetView();
                fpSpread.Sheets.Add(sheetView);

                TextCellType textCellType = new TextCellType();
                textCellType.WordWrap = true;
                textCellType.Multiline = true;
                sheetView.Columns[1].CellType = textCellType;
                sheetView.RowHeader.Visible = false;

                fpSpread.Visible = true;
            }

            // For a picture render, permanent edit mode is switched on and the first viewport is
            // scrolled so that row 0, column 0 is the top-left visible cell. The captured image
            // then starts at the grid's origin.
            if(makingPicture)
            {
                // Don't draw letters momentarily.
                fpSpread.EditModePermanent = true;
                fpSpread.ShowCell(0, 0, 0, 0, VerticalPosition.Top, HorizontalPosition.Left);
            }

            if (sheetView == null)
            {
                // On a reused control, the sheet made on the first load is fetched back as
                // Sheets[0] of the hosted FpSpread.
                sheetView = GetSheetView();
            }

            // Enabled state and font are reapplied on every load, whether the control is new or
            // reused, before the sheet contents are rebuilt.
            fpSpread.Enabled = gridWidgetModel.Enabled;
            fpSpread.Font = gridWidgetModel.Font;
            UpdateGridFromModel(sheetView);

            // Add event handlers.
            if (added)
            {
                // Edits reach the model through the data model's Changed event. ComboSelChange
                // shares the button handler, so a combo selection follows the same Simulate jump
                // rule as a button click.
                ISheetDataModel sheetDataModel = sheetView.Models.Data;
                sheetDataModel.Changed += new SheetDataModelEventHandler(sheetDataModel_Changed);
                fpSpread.ColumnWidthChanged += new ColumnWidthChangedEventHandler(fpSpread_ColumnWidthChanged);
                fpSpread.ButtonClicked += new EditorNotifyEventHandler(fpSpread_ButtonClicked);
                fpSpread.ComboSelChange += new EditorNotifyEventHandler(fpSpread_ButtonClicked);
                fpSpread.CellClick += new CellClickEventHandler(fpSpread_CellClick);
            }

            return fpSpread;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sheetView"></param>
        private void UpdateGridFromModel(SheetView sheetView)
        {
            // Header visibility follows HasHeading. Labels and header styling below are written
            // only when it is true, so a hidden header keeps whatever labels it last had.
            if(gridWidgetModel.HasHeading == false)
            {
                sheetView.ColumnHeaderVisible = false;
            }
            else
            {
                sheetView.ColumnHeaderVisible = true;
            }

            sheetView.GrayAreaBackColor = gridWidgetModel.BackColor;
            // Both grid line directions use the same flat line of width 1 in GridLineColor.
            sheetView.HorizontalGridLine = new GridLine(GridLineType.Flat, gridWidgetModel.GridLineColor, gridWidgetModel.GridLineColor, gridWidgetModel.GridLineColor, 1);
            sheetView.VerticalGridLine = new GridLine(GridLineType.Flat, gridWidgetModel.GridLineColor, gridWidgetModel.GridLineColor, gridWidgetModel.GridLineColor, 1);
            // Column and row counts are set before the loop, so the sheet has exactly one column
            // per GridColumnModel. GetImageHeight relies on this when it indexes model columns by
            // sheet column index.
            sheetView.ColumnCount = gridWidgetModel.Columns.Count;
            sheetView.RowCount = gridWidgetModel.RowCount;
            GridColumnModelCollection columns = gridWidgetModel.Columns;

            for (int index = 0; index < sheetView.ColumnCount; ++index)
            {
                GridColumnModel columnModel = columns[index];

                // Update the column header.
                if (gridWidgetModel.HasHeading)
                {
                    sheetView.ColumnHeader.Columns[index].Label = columnModel.Name;
                    sheetView.ColumnHeader.Columns[index].Font = gridWidgetModel.HeaderTextFont;
                    sheetView.ColumnHeader.Columns[index].ForeColor = gridWidgetModel.HeaderTextColor;
                    sheetView.ColumnHeader.Columns[index].BackColor = gridWidgetModel.HeaderBackColor;

                    sheetView.ColumnHeader.Rows[0].Height = sheetView.ColumnHeader.Rows[0].GetPreferredHeight();
                }

                // Update the column.
                sheetView.Columns[index].BackColor = gridWidgetModel.BackColor;
                Column gridColumn = sheetView.Columns[index];
                // Order matters here. ResetColumnWidth checks the cell type still on the column
                // from the previous update, because the new type is assigned on the next line, and
                // it returns 100 when that type carries a picture. GetCellType may then overwrite
                // columnModel.Width with the image's width, and only after both steps does the
                // column get columnModel.Width. Example: an Image column with a 64-pixel-wide
                // image ends at width 64, whatever ResetColumnWidth returned.
                columnModel.Width = ResetColumnWidth(gridColumn, columnModel);
                gridColumn.CellType = GetCellType(columnModel);
                gridColumn.HorizontalAlignment = GetCellHorizontalAlignment(columnModel);
                gridColumn.VerticalAlignment = GetCellVerticalAlignment(columnModel);
                gridColumn.Width = columnModel.Width;
                // Tag links the sheet column back to its model, and fpSpread_ColumnWidthChanged
                // reads it to store widths the user drags.
                gridColumn.Tag = columnModel;
                gridColumn.ForeColor = gridWidgetModel.TextColor;

                for (int rowIndex = 0; rowIndex < sheetView.RowCount; ++rowIndex)
                {
                    string cellValue = columnModel[rowIndex];


                    // Zero-based odd indices are the 2nd, 4th, 6th and later rows, and these get
                    // EvenRowBackColor. Other rows are not assigned a row colour here.
                    if (rowIndex % 2 == 1)
                    {
                        sheetView.Rows[rowIndex].BackColor = gridWidgetModel.EvenRowBackColor;
                    }

                    // Cell text comes from the column model indexed by row, so each column model
                    // supplies one string per row, up to RowCount.
                    sheetView.SetValue(rowIndex, index, cellValue);
                }
            }

            // Row heights depend on the cell types and images just assigned, so they are fitted
            // only after every column is filled.
            UpdateRowHeights(sheetView);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="columnModel"></param>
        /// <returns></returns>
        private ICellType GetCellType(GridColumnModel columnModel)
        {
            // Builds a new cell type on each call from the column's Type. Any Type value without a
            // case below falls through to EmptyCellType.
            switch (columnModel.Type)
            {
                case GridColumnModel.ColumnType.Button:
                    ButtonCellType columnButton = new ButtonCellType();
                    columnButton.ButtonColor = Color.Transparent;
                    columnButton.TextColor = gridWidgetModel.TextColor;
                    columnButton.Text = columnModel.Text;


                    // Button text wraps only for Multiline columns, and the caption sits below any
                    // picture.
                    if (columnModel.Multiline)
                    {
                        columnButton.WordWrap = true;
                    }
                    else
                    {
                        columnButton.WordWrap = false;
                    }

                    columnButton.TextAlign = ButtonTextAlign.TextBottomPictureTop;
                    return columnButton;
                case GridColumnModel.ColumnType.Checkbox:
                    CheckBoxCellType columnCheckBox = new CheckBoxCellType();
                    columnCheckBox.Caption = columnModel.Text;
                    return columnCheckBox;
                case GridColumnModel.ColumnType.Combobox:
                    ComboBoxCellType columnCombo = new ComboBoxCellType();
                    columnCombo.Items = columnModel.Items;
                    return columnCombo;
                case GridColumnModel.ColumnType.HorizontalRadiobutton:
                    MultiOptionCellType columnRadio = new MultiOptionCellType();
                    columnRadio.Orientation = RadioOrientation.Horizontal;
                    columnRadio.Items = columnModel.Items;
                    return columnRadio;
                case GridColumnModel.ColumnType.Hyperlink:
                    HyperLinkCellType columnHyperlink = new HyperLinkCellType();
                    columnHyperlink.Text = columnModel.Text;
                    columnHyperlink.LinkColor = columnModel.HyperlinkTextColor;
                    return columnHyperlink;
                // Image columns use MultiOptionCellType only to carry the picture as its
                // background. When an image is present, the column model's width is set to the
                // image width, and UpdateGridFromModel then applies that width to the column.
                case GridColumnModel.ColumnType.Image:
                    MultiOptionCellType columnImage = new MultiOptionCellType();
                    if (columnModel.Image != null)
                    {
                        columnImage.BackgroundImage = new Picture(columnModel.Image);
                        columnModel.Width = columnModel.Image.Size.Width;
                    }
                    return columnImage;
                case GridColumnModel.ColumnType.Text:
                    TextCellType columnText = new TextCellType();
                    // Multiline drives both the multiline flag and word wrapping.
                    columnText.Multiline = columnModel.Multiline;

                    if (columnModel.Multiline)
                    {
                        columnText.WordWrap = true;
                    }
                    else
                    {
                        columnText.WordWrap = false;
                    }
                    return columnText;
                case GridColumnModel.ColumnType.VerticalRadiobutton:
                    MultiOptionCellType verticalColumnRadio = new MultiOptionCellType();
                    verticalColumnRadio.Orientation = RadioOrientation.Vertical;
                    verticalColumnRadio.Items = columnModel.Items;                    
                    return verticalColumnRadio;
            }

            return new EmptyCellType();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="columnModel"></param>
        /// <returns></returns>
        private CellHorizontalAlignment GetCellHorizontalAlignment(GridColumnModel columnModel)
        {
            // Any unmatched alignment value defaults to Left.
            switch (columnModel.HorizontalAlignment)
            {
                case GridColumnModel.HorizontalTextAlignment.Left:
                    return CellHorizontalAlignment.Left;
                case GridColumnModel.HorizontalTextAlignment.Right:
                    return CellHorizontalAlignment.Right;
                case GridColumnModel.HorizontalTextAlignment.Center:
                    return CellHorizontalAlignment.Center;
            }

            return CellHorizontalAlignment.Left;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="columnModel"></param>
        /// <returns></returns>
        private CellVerticalAlignment GetCellVerticalAlignment(GridColumnModel columnModel)
        {
            // Model Middle maps to Center, which is also the result for any unmatched value.
            switch (columnModel.VerticalAlignment)
            {
                case GridColumnModel.VerticalTextAlignment.Bottom:
                    return CellVerticalAlignment.Bottom;
                case GridColumnModel.VerticalTextAlignment.Middle:
                    return CellVerticalAlignment.Center;
                case GridColumnModel.VerticalTextAlignment.Top:
                    return CellVerticalAlignment.Top;
            }

            return CellVerticalAlignment.Center;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="columnView"></param>
        /// <param name="columnModel"></param>
        /// <returns></returns>
        private float ResetColumnWidth(Column columnView, GridColumnModel columnModel)
        {
            // Decides from the cell type currently on the sheet column. It returns 100 for a
            // MultiOptionCellType that carries a picture, and otherwise the model's stored width
            // unchanged.
            if (columnView.CellType is MultiOptionCellType)
            {
                MultiOptionCellType multiOptionCellType = columnView.CellType as MultiOptionCellType;
                if (multiOptionCellType.BackgroundImage != null)
                {
                    return 100;
                }
                else
                {
                    return columnModel.Width;
                }
            }
            else
            {
                return columnModel.Width;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sheetView"></param>
        private void UpdateRowHeights(SheetView sheetView)
        {
            // The final row height is the largest of three values: the row's preferred height, the
            // tallest image in a multiline image column, and the tallest multiline vertical radio
            // column. Example: preferred 18, image 40 and radio block 60 give 60. With no such
            // columns, the extra values stay at their floors of 0 and 1.
            float rowHeight = 1;
            float verticalRadioButtonRowHeight = 1;
            foreach (GridColumnModel model in gridWidgetModel.Columns)
            {
                if (model.Type == GridColumnModel.ColumnType.VerticalRadiobutton && model.Multiline)
                {
                    // Only multiline vertical radio columns count, and when there are several the
                    // tallest wins.
                    verticalRadioButtonRowHeight = Math.Max(verticalRadioButtonRowHeight, GetVerticalRadioButtonHeight(model));
                }
            }

            int imageHeight;
            foreach (Row row in sheetView.Rows)
            {
                rowHeight = row.GetPreferredHeight();
                // Recomputed for each row, but the value is the same for all rows, since
                // GetImageHeight scans columns only.
                imageHeight = GetImageHeight(sheetView);

                // Assigned only when different, so an unchanged row is left as it is.
                if (row.Height != rowHeight)
                {
                    row.Height = rowHeight;
                }

                if (imageHeight > row.Height)
                {
                    row.Height = imageHeight;
                }

                if (verticalRadioButtonRowHeight > row.Height)
                {
                    row.Height = verticalRadioButtonRowHeight;
                }

            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="gridColumnModel"></param>
        /// <returns></returns>
        private float GetVerticalRadioButtonHeight(GridColumnModel gridColumnModel)
        {
            float height = 1;
            // A temporary 10x10 bitmap supplies a Graphics to measure text with. The height is one
            // text line times the item count plus one: a 15-high line with 3 items gives 15 × 4 =
            // 60.
            Bitmap bitmap = new Bitmap(10, 10);
            Graphics graphics = Graphics.FromImage(bitmap);

            // Number of Items + 1 for the label.
            height = graphics.MeasureString(gridColumnModel.Text, gridWidgetModel.Font).Height * (gridColumnModel.Items.Length + 1);
            graphics.Dispose();
            bitmap.Dispose();

            return height;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sheetView"></param>
        /// <returns></returns>
        private int GetImageHeight(SheetView sheetView)
        {
            // Returns 0 when no column qualifies. A column counts only if its model is Multiline
            // and its sheet cell type is a MultiOptionCellType carrying a picture, so a
            // non-multiline image column does not make rows taller.
            int imageHeight = 0;
            GridColumnModel gridColumnModel;
            MultiOptionCellType multiOptionCellType;
            foreach (Column gridColumn in sheetView.Columns)
            {
                // The sheet column index doubles as the model column index. This holds because
                // UpdateGridFromModel sets ColumnCount to the model's column count.
                gridColumnModel = gridWidgetModel.Columns[gridColumn.Index];

                if (gridColumnModel.Multiline && gridColumn.CellType is MultiOptionCellType)
                {
                    multiOptionCellType = gridColumn.CellType as MultiOptionCellType;
                    if (multiOptionCellType.BackgroundImage != null)
                    {
                        if (imageHeight < multiOptionCellType.BackgroundImage.Image.Size.Height)
                        {
                            imageHeight = multiOptionCellType.BackgroundImage.Image.Size.Height;
                        }
                    }
                }
            }
            return imageHeight;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private SheetView GetSheetView()
        {
            // Expects the chart object to be a ControlHost holding an FpSpread with at least one
            // sheet, as LoadRealControl sets up; that method adds only one sheet.
            ControlHost controlHost = ChartObject as ControlHost;
            FpSpread fpSpread = controlHost.Control as FpSpread;
            return fpSpread.Sheets[0];
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fpSpread_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            ZalbeDor.Widget.GridColumnModel columnModel;
            // Each extent is an inclusive range of resized columns. For each column, the new sheet
            // width is copied into the GridColumnModel that UpdateGridFromModel stored in its Tag.
            // Example: FirstColumn 2 and LastColumn 3 update the models of columns 2 and 3.
            foreach (ColumnWidthChangeExtents extents in e.ColumnList)
            {
                int startingColumn = extents.FirstColumn;
                int endingColumn = extents.LastColumn;
                for (int index = startingColumn; index <= endingColumn; ++index)
                {
                    Column gridColumn = e.View.Sheets[0].Columns[index];
                    columnModel = gridColumn.Tag as ZalbeDor.Widget.GridColumnModel;
                    columnModel.Width = gridColumn.Width;
                }
            }
        }

        /// <summary>
        /// See FarPoint's HTML documentation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sheetDataModel_Changed(object sender, SheetDataModelEventArgs e)
        {
            // Only DataChanged notifications are copied back, and other sheet data model events
            // are ignored.
            if (e.Type == SheetDataModelEventType.DataChanged)
            {
                SheetView sheetView = GetSheetView();
                try
                {
                    // IgnoreModelChanges stays set for the whole write-back. It is cleared in
                    // finally, after which RefreshFromModel runs once, even if a write throws.
                    IgnoreModelChanges = true;

                    // It has a notification for every cell.
                    using (SuspendManager suspendManager = new SuspendManager(gridWidgetModel))
                    {
                        // The event covers columns Column to Column+ColumnCount-1 and rows Row to
                        // Row+RowCount-1. Sheet values are stored as their ToString text, and a
                        // null cell becomes a null model entry. Example: Column 1, ColumnCount 1,
                        // Row 4 and RowCount 2 copy cells (4,1) and (5,1).
                        for (int column = e.Column; column < e.Column + e.ColumnCount; column++)
                        {
                            GridColumnModel columnModel = gridWidgetModel.Columns[column];
                            for (int row = e.Row; row < e.Row + e.RowCount; row++)
                            {
                                object value = sheetView.GetValue(row, column);
                                string textValue = (value == null) ? null : value.ToString();
                                columnModel[row] = textValue;
                            }
                        }
                    }
                }
                finally
                {
                    IgnoreModelChanges = false;
                    RefreshFromModel();
                }
            }
        }

        /// <summary>
        /// See FarPoint's HTML documentation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fpSpread_CellClick(object sender, CellClickEventArgs e)
        {
            GridColumnModel columnModel = gridWidgetModel.Columns[e.Column];
            // Clicks only lead to a screen jump in Simulate; in design mode they do nothing
            // here.
            if (Interaction == InteractionEnum.Simulate)
            {
                // Only Image and Hyperlink columns jump on a plain cell click. Other column types
                // reach the jump through the editor events wired to fpSpread_ButtonClicked.
                if (columnModel.Type == GridColumnModel.ColumnType.Image || columnModel.Type == GridColumnModel.ColumnType.Hyperlink)
                {
                    columnModel.SetCurrentScreenToJumpTo();
                }
            }
        }

        /// <summary>
        /// See FarPoint's HTML documentation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fpSpread_ButtonClicked(object sender, EditorNotifyEventArgs e)
        {
            // Shared by ButtonClicked and ComboSelChange. In Simulate, every column type except
            // Text triggers the column model's screen jump.
            GridColumnModel columnModel = gridWidgetModel.Columns[e.Column];
            if (Interaction == InteractionEnum.Simulate && columnModel.Type != GridColumnModel.ColumnType.Text)
            {
                columnModel.SetCurrentScreenToJumpTo();
            }
        }
    }
}
