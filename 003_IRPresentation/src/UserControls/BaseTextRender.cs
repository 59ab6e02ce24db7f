using ZalbeDor;

namespace IRPresentation.UserControls
{
	/// <summary>
	/// Builds a model's part of a document in the text processor and reads the user's edits back.
	/// Parts of the document are marked by tags: hidden, protected text around a block, so a
	/// block can be found, replaced and read again later.
	/// </summary>
	public abstract class BaseTextRender
	{
		private readonly BaseModel model;
		private readonly MyTern textProcessor;
		private readonly ApplicationSettings applicationSettings;
		private readonly EditStyles editStyles;
		private bool isDocumentInitialized;
		private EditStyles.Style headingStyle;

		/// <summary>
		/// The last id this render uses, inclusive; renders that follow start after it.
		/// </summary>
		protected int endId;

		protected string headingTag;

		public BaseTextRender(BaseModel model, MyTern textProcessor, ApplicationSettings applicationSettings,
			EditStyles editStyles, int startId)
		{
			this.model = model;
			this.textProcessor = textProcessor;
			this.applicationSettings = applicationSettings;
			this.editStyles = editStyles;
			this.endId = startId;
			this.isDocumentInitialized = false;
		}

		public int EndId
		{
			get { return endId; }
		}

		protected MyTern TextProcessor
		{
			get { return textProcessor; }
		}

		protected ApplicationSettings ApplicationSettings
		{
			get { return applicationSettings; }
		}

		protected EditStyles EditStyles
		{
			get { return editStyles; }
		}

		/// <summary>
		/// Builds the document's part at the first call, and brings it up to date with the model
		/// at every call.
		/// </summary>
		public void LoadDocument()
		{
			if (!isDocumentInitialized)
			{
				isDocumentInitialized = true;
				InitializeDocument();
			}
			UpdateDocument();
		}

		/// <summary>
		/// Writes the user's edits back to the model.
		/// </summary>
		public void UpdateModel()
		{
			UpdateYourModel();
		}

		protected abstract void InitializeDocument();

		protected abstract void UpdateDocument();

		protected abstract void UpdateYourModel();

		protected void Check(bool success)
		{
			textProcessor.Check(success);
		}

		protected void MoveCursorToDocumentEnd()
		{
			int lastLine = textProcessor.TerGetParam(1) - 1;
			string lineText;
			int[] fontIds;
			int lastColumn = textProcessor.TerGetLine(lastLine, out lineText, out fontIds);
			Check(textProcessor.SetTerCursorPos(lastLine, lastColumn, false));
		}

		protected void InsertText(string text, bool protect)
		{
			InsertText(text, protect, false);
		}

		/// <summary>
		/// Inserts plain text, or RTF, at the cursor; protected text can't be changed by the user.
		/// </summary>
		protected void InsertText(string text, bool protect, bool isRtf)
		{
			if (isRtf)
			{
				int startPos = textProcessor.GetAbsoluteCursorPos();
				Check(textProcessor.InsertRtfBuf(text, startPos, -1, false));
				if (protect)
				{
					int endPos = textProcessor.GetAbsoluteCursorPos();
					Check(textProcessor.SelectTerText(startPos, -1, endPos, -1, false));
					Check(textProcessor.SetTerCharStyle(512, true, false));
					Check(textProcessor.DeselectTerText(false));
					Check(textProcessor.SetTerCursorPos(endPos, -1, false));
				}
			}
			else
			{
				Check(textProcessor.SetTerCharStyle(64, false, false));
				Check(textProcessor.SetTerCharStyle(512, protect, false));
				Check(textProcessor.InsertTerText(text, false));
			}
		}

		protected void InsertTag(string tag, string text, bool protect)
		{
			InsertStartTag(tag);
			InsertText(text, protect);
			InsertEndTag(tag);
		}

		protected void InsertStartTag(string tag)
		{
			InsertHiddenText(StartTag(tag));
		}

		protected void InsertEndTag(string tag)
		{
			InsertHiddenText(EndTag(tag));
		}

		private void InsertHiddenText(string text)
		{
			Check(textProcessor.SetTerCharStyle(512, true, false));
			Check(textProcessor.SetTerCharStyle(64, true, false));
			Check(textProcessor.InsertTerText(text, false));
			Check(textProcessor.SetTerCharStyle(64, false, false));
		}

		private static string StartTag(string tag)
		{
			return "<" + tag + ">";
		}

		private static string EndTag(string tag)
		{
			return "</" + tag + ">";
		}

		/// <summary>
		/// Finds the absolute positions of the first and the last character between the tags; an
		/// empty block gives an end one before its start.
		/// </summary>
		protected bool GetTagContentPositions(string tag, out int startPos, out int endPos)
		{
			string text = GetDocumentText();
			int startTagPos = text.IndexOf(StartTag(tag));
			int endTagPos = startTagPos < 0 ? -1 : text.IndexOf(EndTag(tag), startTagPos);
			if (endTagPos < 0)
			{
				startPos = 0;
				endPos = -1;
				return false;
			}
			startPos = startTagPos + StartTag(tag).Length;
			endPos = endTagPos - 1;
			return true;
		}

		/// <summary>
		/// The whole document, one character per position, hidden text included.
		/// </summary>
		private string GetDocumentText()
		{
			TextProcessorState state = new TextProcessorState(textProcessor);
			state.SaveState();
			textProcessor.SelectAll();
			string text = textProcessor.TerGetTextSel();
			state.RestoreState();
			return text == null ? "" : text;
		}

		/// <summary>
		/// Writes the model's name as a protected heading in the style, followed by a line end.
		/// </summary>
		protected void InitializeHeading(EditStyles.Style style)
		{
			headingStyle = style;
			EditStyles.ApplyStyle(style);
			InsertTag(headingTag, model.Name, true);
			InsertText("\n", true);
		}

		protected void UpdateHeading(BaseModel model)
		{
			int startPos, endPos;
			if (!GetTagContentPositions(headingTag, out startPos, out endPos))
			{
				return;
			}
			TextProcessorState state = new TextProcessorState(textProcessor);
			state.SaveState();
			Check(textProcessor.SelectTerText(startPos, -1, endPos + 1, -1, false));
			if (textProcessor.TerGetTextSel() != model.Name)
			{
				ReplaceSelection();
				Check(textProcessor.SetTerCursorPos(startPos, -1, false));
				EditStyles.ApplyStyle(headingStyle);
				InsertText(model.Name, true);
			}
			state.RestoreState();
		}

		/// <summary>
		/// Replaces the block's content with the RTF; without RTF the block keeps what it holds,
		/// such as the placeholder it was created with.
		/// </summary>
		protected void UpdateRtfBlock(string tag, string rtf)
		{
			int startPos, endPos;
			if (rtf == null || !GetTagContentPositions(tag, out startPos, out endPos))
			{
				return;
			}
			TextProcessorState state = new TextProcessorState(textProcessor);
			state.SaveState();
			Check(textProcessor.SelectTerText(startPos, -1, endPos + 1, -1, false));
			if (endPos < startPos || textProcessor.TerGetRtfSel() != rtf)
			{
				if (endPos >= startPos)
				{
					ReplaceSelection();
				}
				Check(textProcessor.SetTerCursorPos(startPos, -1, false));
				InsertText(rtf, false, true);
			}
			state.RestoreState();
		}

		private void ReplaceSelection()
		{
			Check(textProcessor.SetTerCharStyle(512, false, false));
			Check(textProcessor.TerDeleteBlock(false));
		}

		protected string GetRtfBlock(string tag)
		{
			int startPos, endPos;
			if (!GetTagContentPositions(tag, out startPos, out endPos) || endPos < startPos)
			{
				return null;
			}
			TextProcessorState state = new TextProcessorState(textProcessor);
			state.SaveState();
			Check(textProcessor.SelectTerText(startPos, -1, endPos + 1, -1, false));
			string rtf = textProcessor.TerGetRtfSel();
			state.RestoreState();
			return rtf;
		}
	}
}
