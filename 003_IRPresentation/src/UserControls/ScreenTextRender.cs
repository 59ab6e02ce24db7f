/*
 * Builds and refreshes the Describe document for a ScreenModel inside the shared text processor,
 * and reads user edits back into the model. InitializeDocument lays out a fixed skeleton: a
 * heading, a tagged description block, a one-cell picture table, and a tagged widget section
 * holding a two-column table. UpdateDocument fills that skeleton from the model: the description
 * RTF, the screen bitmap, and one table row per footnoted widget. UpdateYourModel reads the
 * description and each widget's description cell back. Tag names and table ids are made unique
 * with the base class's endId, and the widget table's row index equals the widget's footnote
 * number, because row 0 holds the headings.
 */
using System.Drawing;
using ZalbeDor;
using ZalbeDor.Widget;
using ZalbeDor.Field;
using IxteTor;
using MindFusion.FlowChartX;

namespace IRPresentation.UserControls
{
	public class ScreenTextRender : BaseTextRender
	{
		#region Constants
		private readonly string screenDescriptionTag;
		private readonly string widgetSectionTag;
		private readonly int pictureTableId;
		private readonly int widgetsTableId;
		#endregion Constants

		#region Private variables
		/// <summary>
		/// Describes one column of the widget table. Name is both the heading text and the key used
		/// to look up the widget's field. IsFootnote marks the column that shows the row's footnote
		/// number instead of a field.
		/// </summary>
		private struct WidgetTableColumn
		{
			public readonly string Name;
			public readonly bool IsFootnote;
			public int Width;
			public WidgetTableColumn(string name, bool isFootnote, int Width)
			{
				this.Name = name;
				this.IsFootnote = isFootnote;
				this.Width = Width;
			}
		}

		/// <summary>
		/// The column order here fixes the cell index used for each column in every widget table
		/// row.
		/// </summary>
		private WidgetTableColumn[] widgetTableColumns =
			new WidgetTableColumn[2] {
										 new WidgetTableColumn("Footnote", true, 1500),
										 new WidgetTableColumn("Description", false, 7000)
									 };

		private ScreenModel screenModel;
		/// <summary>
		/// Holds the last image pasted into the document, so a redraw only happens when the model's
		/// image differs.
		/// </summary>
		private Image currentScreenImage;
		/// <summary>
		/// Holds the text processor's object id of the pasted picture. Zero means no picture has
		/// been inserted yet.
		/// </summary>
		private int screenPictureId;
		#endregion Private variables

		#region Public functions
		public ScreenTextRender
			(ScreenModel screenModel,
			MyTern textProcessor,
			ApplicationSettings applicationSettings,
			EditStyles editStyles,
			int startId)
			: base(screenModel, textProcessor, applicationSettings, editStyles, startId)
		{
			this.screenModel = screenModel;
			this.currentScreenImage = null;
			// Tags are suffixed with endId before it is advanced. For example, with endId 5 the
			// tags end in 5, the picture table gets id 5, endId becomes 6, and the widget table
			// gets id 6.
			this.screenDescriptionTag = "ScreenDescriptionRTF" + this.endId;
			this.headingTag = "Name" + this.endId;
			this.widgetSectionTag = "WidgetSection" + this.endId;
			pictureTableId = this.endId++;
			widgetsTableId = this.endId;
			this.screenPictureId = 0;
		}

		protected override void InitializeDocument()
		{
			this.InitializeHeading(EditStyles.Style.DocumentTitle);
			EditStyles.ApplyStyle(EditStyles.Style.Normal);
			InsertTag(screenDescriptionTag, "Please enter a screen description here. ", false);
			EditStyles.ApplyStyle(EditStyles.Style.Subheading1);
			// Marks the start of the range that gets style flag 512 below. The range covers the
			// picture subheading through the end of the widget section.
			int pictureTemplatePos = this.TextProcessor.GetAbsoluteCursorPos();
			InsertText("\n\nScreen Picture", true);
			// Create the picture table
			InsertTable(1, 1, pictureTableId);
			// Create the widget section start tag.
			InsertStartTag(widgetSectionTag);
			// Create the widget table.
			InsertText("\n\nWidgets", true);
			// Creates a single row. It becomes the heading row, and data rows are added later by
			// AdjustTableDataRowCount.
			InsertTable(1, this.widgetTableColumns.Length, widgetsTableId);
			// Insert the widget table headings.
			for (int column = 0; column < widgetTableColumns.Length; column++)
			{
				WidgetTableColumn widgetTableColumn = widgetTableColumns[column];
				// Moves to row 0, cell column, and sets that column's width before writing the
				// heading text.
				Check(this.TextProcessor.TerPosTable3(widgetsTableId, 0, column, 0, false));
				Check(TextProcessor.TerSetTableColWidth(widgetTableColumn.Width, false));
				EditStyles.ApplyStyle(EditStyles.Style.TableHeading);
				InsertText(widgetTableColumn.Name, true);
			}
			// The cursor is moved out of the table so the newline and end tag fall after it.
			Check(TextProcessor.TerPosAfterTable(false, false));
			// End the widget section.
			InsertText("\n", true);
			InsertEndTag(widgetSectionTag);
			// Protect the base text with hidden text.
			int endOfProtectTextPos = TextProcessor.GetAbsoluteCursorPos();
			Check(TextProcessor.SelectTerText
				(pictureTemplatePos, -1, endOfProtectTextPos, -1, false));
			// Sets style flag 512 on the whole skeleton range, from pictureTemplatePos to the
			// current position.
			Check(TextProcessor.SetTerCharStyle(512, true, false));
			Check(TextProcessor.DeselectTerText(false));
			Check(TextProcessor.SetTerCursorPos(endOfProtectTextPos, -1, false));
			EditStyles.ApplyStyle(EditStyles.Style.Normal);
			this.MoveCursorToDocumentEnd();
			InsertText("\n", true);
		}

		private void InsertTable(int rows, int columns, int id)
		{
			this.InsertText("\n", false);
			Check(this.TextProcessor.SetTerCharStyle(512, true, false));
			Check(this.TextProcessor.TerCreateTable(rows, columns, false));
			// Assigns the given id to the table just created, so later TerPosTable3 calls can find
			// it by id.
			Check(this.TextProcessor.TerSetTableId(-1, id));
			int size = 1;
			Check(this.TextProcessor.TerCellBorder(4, size, size, size, size, false));
			this.MoveCursorToDocumentEnd();
		}

		protected override void UpdateDocument()
		{
			UpdateHeading(this.screenModel);
			UpdateRtfBlock(this.screenDescriptionTag, this.screenModel.ScreenDescriptionRTF);
			// The image is updated before the widget table.
			UpdateScreenImage();
			this.UpdateWidgetTable();
		}

		/// <summary>Show or hide the widget table.</summary>
		private void UpdateWidgetTable()
		{
			int widgetCount = this.screenModel.WidgetModels.CountWithFootnotes;

			// Show the widget table only if it has at least one widget in it.
			bool showWidgetSection = widgetCount > 0;
			// The widget section is hidden when no widget has a footnote, and shown when at least
			// one does.
			this.SetTagContentsVisiblity(this.widgetSectionTag, showWidgetSection);

			// Populate the widget table.
			if (showWidgetSection)
			{
				this.AdjustTableDataRowCount(widgetsTableId, widgetCount);

				for (int index = 0; index < widgetCount; index++)
				{
					// Widgets are fetched by footnote number 1 to widgetCount, and each is written
					// into the row with the same index.
					this.AddWidgetTableFootnote(index + 1);
				}
			}
		}

		/// <summary>
		/// Toggle the text visibility.
		/// Protect the tag and the single end-line character (`end tag position` + 1).
		/// </summary>
		private void SetTagContentsVisiblity(string tag, bool isVisible)
		{
			TextProcessorState state = new TextProcessorState(this.TextProcessor);
			// Saves the processor state and restores it afterwards, so the selection made here
			// does not leave the cursor moved.
			state.SaveState();
			int startPos;
			int endPos;
			Check(this.GetTagContentPositions(tag, out startPos, out endPos));
			// The extra position takes in the single line-end character after the tag content, as
			// the summary states.
			Check(TextProcessor.SelectTerText(startPos, -1, endPos + 1, -1, false));
			// Style flag 64 is turned on when the content should be hidden and off when it should
			// be shown.
			Check(TextProcessor.SetTerCharStyle(64, !isVisible, false));
			state.RestoreState();
		}

		/// <summary>
		/// Add a table row to the widget table based on the data from the widget model.
		/// </summary>
		private void AddWidgetTableFootnote(int footnote)
		{
			WidgetModel widget = screenModel.WidgetModels.Get(footnote);
			for (int i = 0; i < widgetTableColumns.Length; i++)
			{
				WidgetTableColumn column = widgetTableColumns[i];
				string fieldDescription = null;
				bool fieldAutoProtect = true;
				bool fieldIsRtf = false;
				if (column.IsFootnote)
				{
					// The footnote column gets the number as plain text and stays protected,
					// because fieldAutoProtect is left true.
					fieldDescription = footnote.ToString();
				}
				else
				{
					// The field is looked up by the column name, for example "Description". Its
					// RTF flag decides how the cell is read and written.
					StringFieldModel field = widget.FieldModels[column.Name] as StringFieldModel;
					fieldIsRtf = field.IsRtf;
					fieldDescription = field.Value as string;
					fieldAutoProtect = false;
				}
				this.Check(TextProcessor.TerPosTable3(widgetsTableId, footnote, i, 0, false));
				UpdateCellText(fieldIsRtf, fieldDescription, fieldAutoProtect);
			}
		}

		private void UpdateCellText(bool isRtf, string newText, bool protectText)
		{
			Check(TextProcessor.TerSelectCellText(false));
			string oldText = isRtf ? TextProcessor.TerGetRtfSel() : TextProcessor.TerGetTextSel();
			// A cell whose nonempty text already equals the new text is left untouched. Any other
			// case deletes and rewrites the cell.
			if (oldText == null || oldText == "" || oldText != newText || newText == null)
			{
				if (oldText != null)
				{
					// Style flag 512 is cleared on the selected old content before that block is
					// deleted.
					Check(TextProcessor.SetTerCharStyle(512, false, false));
					Check(TextProcessor.TerDeleteBlock(false));
				}
				if (isRtf)
				{
					InsertText(newText, protectText, true);
				}
				else
				{
					EditStyles.ApplyStyle(EditStyles.Style.Normal);
					// The ` ' is a place holder for empty fields.
					InsertText
						((newText == null || newText == "") ? " " : newText, protectText);
				}
				if (protectText)
				{
					// Flag 512 is set on the whole cell, not just the inserted text.
					this.TextProcessor.SelectEntireCell();
					Check(TextProcessor.SetTerCharStyle(512, true, false));
				}
			}
			Check(TextProcessor.DeselectTerText(false));
		}

		private void AdjustTableDataRowCount(int tableId, int newDataRowCount)
		{
			Check(this.TextProcessor.TerPosTable3(tableId, 0, 0, 0, false));
			// The value, less one for the heading row, is taken as the current number of data
			// rows.
			int startDataRowCount = this.TextProcessor.TerGetRowCellCount(true) - 1;
			// Add new rows
			for (int count = startDataRowCount; count < newDataRowCount; count++)
			{
				// Inserts newDataRowCount minus startDataRowCount rows. For example, 3 existing
				// rows with 5 wanted inserts two rows.
				Check(this.TextProcessor.TerInsertTableRow(false, false));
			}
			// Remove unwanted rows
			for (int count = startDataRowCount; count > newDataRowCount; count--)
			{
				// Deletes from the last data row upward. For example, 3 existing rows with 1
				// wanted deletes row 3 and then row 2.
				Check(this.TextProcessor.TerPosTable3(tableId, count, 0, 0, false));
				Check(this.TextProcessor.TerDeleteCells(3, false));
			}
		}

		/// <summary>
		/// Update the image surrounded by the template marker.
		/// </summary>
		private void UpdateScreenImage()
		{
			bool isSame = BitmapComparer.Compare(currentScreenImage, screenModel.ScreenImage);
			if (!isSame)
			{
				currentScreenImage = screenModel.ScreenImage;
				Check(TextProcessor.TerPosTable3(pictureTableId, 0, 0, 0, false));
				Check(TextProcessor.TerCellBorder2(1, 0, 0, 0, 0, false, false));
				// A nonzero id means an older picture is in the cell. Its text and its object are
				// both removed before the new one goes in.
				if (this.screenPictureId != 0)
				{
					// Delete the picture,
					Check(TextProcessor.TerSelectCellText(false));
					Check(TextProcessor.SetTerCharStyle(512, false, false));
					Check(TextProcessor.TerDeleteBlock(false));
					Check(TextProcessor.TerDeleteObject(screenPictureId));
					screenPictureId = 0;
				}
				int pictureWidth;
				// The cell width is set from the image's pixel width converted to twips, so the
				// cell fits the picture.
				Check(TextProcessor.TerScrToTwipsX(currentScreenImage.Size.Width, out pictureWidth));
				Check(TextProcessor.TerCellWidth(1, pictureWidth, 0, false));
				// Insert a space to attach the picture to as the ` ' gets deleted when
				// the picture is inserted.
				int cursorPos = TextProcessor.GetAbsoluteCursorPos();
				InsertText(" ", false);
				screenPictureId
					= TextProcessor.TerPastePicture(null, currentScreenImage.Clone() as Bitmap, 0, 1, true);
				// Delete the space we inserted.
				Check(TextProcessor.SelectTerText(cursorPos, -1, cursorPos+1, -1, false));
				// Once the space is gone, the picture sits at cursorPos. That is why the same
				// one-character range is selected again next.
				TextProcessor.TerDeleteBlock(false);
				// Select the picture.
				Check(TextProcessor.SelectTerText(cursorPos, -1, cursorPos+1, -1, false));
				// Hide the picture.
				Check(TextProcessor.SetTerCharStyle(512, true, false));
				Check(TextProcessor.DeselectTerText(false));
			}
		}

		/// <summary>
		/// Update the screen model from the screen text.
		/// Update the widgets in the screen model as the user can change their values
		/// in the widget table (e.g. the description field).
		/// </summary>
		protected override void UpdateYourModel()
		{
			// Both the description and the widget fields are written inside one SuspendManager
			// scope on the screen model.
			using (new SuspendManager(screenModel))
			{
				screenModel.ScreenDescriptionRTF = GetRtfBlock(this.screenDescriptionTag);
				UpdateScreenModelWidgets();
			}
		}

		/// <summary>Update the widget fields from the widget table.</summary>
		private void UpdateScreenModelWidgets()
		{
			// Uses the same footnote-count range as UpdateWidgetTable, so each row read here is
			// one that was written there.
			int widgetCount = this.screenModel.WidgetModels.CountWithFootnotes;
			for (int widget = 0; widget < widgetCount; widget++)
			{
				this.UpdateScreenModelWidget(widget + 1);
			}
		}

		private void UpdateScreenModelWidget(int footnote)
		{
			WidgetModel widget = screenModel.WidgetModels.Get(footnote);
			for (int i = 0; i < widgetTableColumns.Length; i++)
			{
				WidgetTableColumn column = widgetTableColumns[i];
				if (!column.IsFootnote)
				{
					StringFieldModel field = widget.FieldModels[column.Name] as StringFieldModel;
					Check(TextProcessor.TerPosTable3(widgetsTableId, footnote, i, 0, false));
					Check(TextProcessor.TerSelectCellText(false));
					string value;
					if (field.IsRtf)
						value = TextProcessor.TerGetRtfSel();
					else
					{
						value = TextProcessor.TerGetTextSel();
						// Turns the single-space placeholder, or a null read, back into an empty
						// string before storing it.
						if (value == null || value == " ")
							value = "";
					}
					field.Value = value;
				}
			}
		}
		#endregion Private functions
	}
}
