namespace IRPresentation.UserControls
{
	/// <summary>
	/// Saves and restores the saveable state of a TextProcessor.
	/// </summary>
	public class TextProcessorState
	{
		private SubSystems.TE.Tern textProcessor;
		private int                origFirstLineSelected;
		private int                origFirstColSelected;
		private int                origEndLineSelected;
		private int                origEndColSelected;
		private bool               origSelected;
		private int                origLineCursor;
		private int                origColCursor;
		private int                origCaretPos;
		private bool               haveSavedState;


		/// <summary>
		/// Constructor for TextProcessorState.
		/// </summary>
		/// <param name="textProcessor">The TextProcessor that we will save and restore state for.</param>
		public TextProcessorState(SubSystems.TE.Tern textProcessor)
		{
			this.textProcessor = textProcessor;
			haveSavedState     = false;
		}


		/// <summary>
		/// Saves the state of the TextProcessor.
		/// </summary>
		public void SaveState()
		{
			// The selection is captured before the cursor, so RestoreState can reapply it first
			// and then put the cursor and caret back on top of it.
			origSelected = textProcessor.TerGetSelection(out origFirstLineSelected, out origFirstColSelected, out origEndLineSelected, out origEndColSelected);
			origColCursor = 0;
			// origColCursor is passed by ref, so it is zeroed before the call to give the control
			// a defined input value.
			Check(textProcessor.GetTerCursorPos(out origLineCursor, ref origColCursor));
			origCaretPos = textProcessor.TerGetCaretPos();
			haveSavedState = true;
		}


		/// <summary>
		/// Restore the state of the TextProcessor.
		/// </summary>
		public void RestoreState()
		{
			// Restoring re-selects the saved range or clears any selection made since SaveState;
			// the final false argument is passed to every restoring call.
			if (origSelected)
			{
				Check(textProcessor.SelectTerText(origFirstLineSelected, origFirstColSelected, origEndLineSelected, origEndColSelected, false));
			}
			else
			{
				Check(textProcessor.DeselectTerText(false));
			}
			Check(textProcessor.SetTerCursorPos(origLineCursor, origColCursor, false));
			Check(textProcessor.TerSetCaretPos(origCaretPos));
			// haveSavedState is cleared here, but RestoreState never reads it, so calling it twice
			// replays the same saved values.
			haveSavedState = false;
		}


		/// <summary>
		/// Check the return statement of a call to the textProcessor.
		/// </summary>
		/// <param name="success">The return value to check.</param>
		protected void Check(bool success)
		{
			// For now, we will just ignore the result.
		}
	}
}
