/*
 * Rich-text editor that ties its editing commands to the application's command system and reports
 * edits. Its ten command connectors are active while it has focus. Update handlers enable and
 * check commands from read-only mode, the cursor's font style flags and the selection's
 * characters. Execute handlers send the text processor a command code or set a style. Handlers
 * that change text, plus two action types from the text processor, raise RtfChanged, which owners
 * use to notice unsaved edits.
 */
using System;
using System.Windows.Forms;

using System.ComponentModel;
using System.Diagnostics;  // for Debug

using SubSystems.TE;

using IxteTor;
using ZalbeDor;

using CommandManagement;
using IRPresentation.CommandManagement;

namespace IRPresentation.UserControls
{
    public class MyTern : Tern
    {
        /// <summary>
        /// Font style bit mask; a cursor or selected character whose style flags share any bit with
        /// it makes IsUserEditable false.
        /// </summary>
        const int uneditableStyles = 576;

        /// <summary>
        /// Created once per instance, started on Enter and stopped on Leave.
        /// </summary>
        CommandConnector[] commandConnectors;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public delegate void RtfChangedHandler(object model, EventArgs eventArgs);
        public event RtfChangedHandler RtfChanged;

        /// <summary>
        /// Joins the designer container so it is disposed with it; only this constructor sets the
        /// text processor flags.
        /// </summary>
        public MyTern(System.ComponentModel.IContainer container)
        {
            container.Add(this);
            InitializeComponent();
            TerSetFlags(true, 4);
            TerSetFlags2(false, 8);
            TerSetFlags2(true, 1073741824);
            TerSetFlags2(true, 512); 
            TerSetFlags3(true, 262144);
            TerSetFlags4(true, 4096);
            TerSetFlags4(true, 2);
            TerSetFlags4(true, 2097152);
            CreateCommandConnectors();
        }

        public MyTern()
        {
            InitializeComponent();
			CreateCommandConnectors();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }

            base.Dispose( disposing );
        }

        // Select all text in the document
        public void SelectAll()
        {
            // Selects from line 0, column 0 to one past the last column of the final line, so the
            // last character is included. TerGetParam(1) is the line count.
            int maxLineNumber = TerGetParam(1);
            string dummy;
            int[] dummyArr;
            // With 3 lines and 10 columns on the last, the selection runs from (0,0) to (2,11).
            int maxColNumber = TerGetLine(maxLineNumber - 1, out dummy, out dummyArr);
            Check(SelectTerText(0, 0, maxLineNumber - 1, maxColNumber + 1, false));
        }

        /// <summary>
        /// Does not throw; callers go on after a failed call.
        /// </summary>
        public void Check(bool success)
        {
            if (!success)
            {
                String msg, errFile;
                TerGetLastMessage(out msg, out errFile);
            }
        }

        /// <summary>
        /// Enabled only when the text is editable; checked when the cursor line has list info
        /// matching listType.
        /// </summary>
        private void UpdateListCommand(Command cmd, int listType)
        {
            cmd.Enabled = IsUserEditable();
            bool isChecked = false;

            if (cmd.Enabled)
            {
                int row;
                int col = 0;
                GetTerCursorPos(out row, ref col);
                bool enumerated;
                int enumType, enumStart, enumStyle, textOffset;
                // Any result other than 0 or -1 is taken as the line having list formatting.
                int ret = TerGetBulletInfo(0, row, out enumerated, out enumType, out enumStart, out enumStyle, out textOffset);
                if (0 != ret && (-1) != ret)
                {
                    // 23 stands for the bullet list and 0 for the numbered list, the same values
                    // OnBulletList and OnNumberList pass; a numbered line is enumerated.
                    if (!enumerated && listType == 23)
                    {
                        isChecked = true;
                    }
                    else if (enumerated && listType == 0)
                    {
                        isChecked = true;
                    }
                }
            }
            cmd.Checked = isChecked;
        }

        /// <summary>
        /// Checked when the effective font's flags contain the bit: flags 6 check Bold (2) and
        /// Italic (4) but not Underline (1).
        /// </summary>
        private void UpdateFormattingCommand(Command cmd, int formatStyle)
        {
            cmd.Enabled = IsUserEditable();
            bool isChecked = false;
            if (cmd.Enabled)
            {
                int styles = GetEffectiveStyles();
                isChecked = (0 != (styles & formatStyle));
            }
            cmd.Checked = isChecked;
        }

        private int GetEffectiveStyles()
        {
            int effFontID = TerGetEffectiveFont();
            int styles = GetFontStyles(effFontID);
            return styles;
        }

        private int GetFontStyles(int fontId)
        {
            string fontName;
            int pointSize, styles;
            Check(GetFontInfo(fontId, out fontName, out pointSize, out styles));
            return styles;
        }

        private int GetCharStyles(int line, int col)
        {
            int curFontId = TerGetCurFont(line, col);
            int styles = GetFontStyles(curFontId);
            return styles;
        }

        public int GetAbsoluteCursorPos()
        {
            int incx;
            int absCursorPos = -1;
            Check(GetTerCursorPos(out incx, ref absCursorPos));
            return incx;
        }

        private int GetTotalColumns(int line)
        {
            string linebuf;
            int[] charposarr;
            int totcol = TerGetLine(line, out linebuf, out charposarr);
            return totcol;
        }

        /// <summary>
        /// Read-only mode returns false before the per-character selection scan.
        /// </summary>
        private bool IsUserEditable()
        {
            if (ReadOnlyMode)
                return false;

            if (!IsCursorPosEditable())
                return false;

            if (!IsSelectionEditable())
                return false;

            return true;
        }

        private bool IsCursorPosEditable()
        {
            int styles = GetEffectiveStyles();
            return (0 == (styles & uneditableStyles));
        }

        private bool IsSelectionEditable()
        {
            int firstLine, firstCol, endLine, endCol;
            GetNormalizedSelection(out firstLine, out firstCol, out endLine, out endCol);
            
            for (int lineNo = firstLine; lineNo <= endLine; lineNo++)
            {
                int firstColInLine = (lineNo == firstLine ? firstCol : 0);
                int endColInLine = (lineNo == endLine ? endCol : GetTotalColumns(lineNo));
                for (int colNo = firstColInLine; colNo < endColInLine; colNo++)
                {
                    int charStyles = GetCharStyles(lineNo, colNo);
                    if (0 != (charStyles & uneditableStyles))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// After selecting the cell text, reselects it by absolute positions, with -1 in the column
        /// arguments, extending the end by one position.
        /// </summary>
        public void SelectEntireCell()
        {
            Check(TerSelectCellText(false));
            int firstLine, firstCol, endLine, endCol;
            Check(TerGetSelection(out firstLine, out firstCol, out endLine, out endCol));

            int beginAbsPos = TerRowColToAbs(firstLine, firstCol);
            int endAbsPos = TerRowColToAbs(endLine, endCol);
            Check(SelectTerText(beginAbsPos, -1, endAbsPos + 1, -1, false));
        }

        /// <summary>
        /// Puts the earlier end first: (5,8)-(3,2) becomes (3,2)-(5,8), and on one line (4,9)-(4,1)
        /// becomes (4,1)-(4,9).
        /// </summary>
        private void GetNormalizedSelection(out int firstLine, out int firstCol, out int endLine, out int endCol)
        {
            int selLine1, selCol1, selLine2, selCol2;
            TerGetSelection(out selLine1, out selCol1, out selLine2, out selCol2);
            firstLine = selLine1;
            firstCol  = selCol1;
            endLine   = selLine2;
            endCol    = selCol2;

            if (selLine2 < selLine1)
            {
                firstLine = selLine2;
                firstCol  = selCol2;
                endLine   = selLine1;
                endCol    = selCol1;
            }
            else if (selLine1 == selLine2 && selCol2 < selCol1)
            {
                firstCol  = selCol2;
                endCol    = selCol1;
            }
        }

        private void FireRtfChanged()
        {
            // Raised only when something is subscribed.
            if (null != RtfChanged)
            {
                RtfChanged(this, EventArgs.Empty);
            }
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            base.OnKeyDown (e);
        }

        private void CreateCommandConnectors()
        {
            // Each entry pairs a command name with its execute and update handler.
            commandConnectors = new CommandConnector[10] {
						new CommandConnector("Cut", new Command.ExecuteHandler(OnCut), new Command.UpdateHandler(OnCutUpdate)),
						new CommandConnector("Copy", new Command.ExecuteHandler(OnCopy), new Command.UpdateHandler(OnCopyUpdate)),
						new CommandConnector("Paste", new Command.ExecuteHandler(OnPaste), new Command.UpdateHandler(OnPasteUpdate)),
						new CommandConnector("Delete", new Command.ExecuteHandler(OnDelete), new Command.UpdateHandler(OnDeleteUpdate)),
						new CommandConnector("SelectAll", new Command.ExecuteHandler(OnSelectAll), new Command.UpdateHandler(OnSelectAllUpdate)),
						new CommandConnector("Bold", new Command.ExecuteHandler(OnBold), new Command.UpdateHandler(OnBoldUpdate)),
						new CommandConnector("Italic", new Command.ExecuteHandler(OnItalic), new Command.UpdateHandler(OnItalicUpdate)),
						new CommandConnector("Underline", new Command.ExecuteHandler(OnUnderline), new Command.UpdateHandler(OnUnderlineUpdate)),
						new CommandConnector("BulletList", new Command.ExecuteHandler(OnBulletList), new Command.UpdateHandler(OnBulletListUpdate)),
						new CommandConnector("NumberList", new Command.ExecuteHandler(OnNumberList), new Command.UpdateHandler(OnNumberListUpdate)),
            };
        }

		/// <summary>
		/// Cut, Paste, Delete and the formatting and list handlers raise RtfChanged after acting;
		/// Copy and SelectAll leave the text alone and do not.
		/// </summary>
		private void OnCut(Command cmd)
		{
			Command = 628;
			FireRtfChanged();
		}

		private void OnCopy(Command cmd)
		{
			Command = 629;
		}

		/// <summary>
		/// Cut is disabled when read-only; otherwise, like Copy, it is enabled by the result of
		/// TerGetSelection.
		/// </summary>
		private void OnCutUpdate(Command cmd)
		{
			if (ReadOnlyMode)
				cmd.Enabled = false;
			else
				OnCopyUpdate(cmd);
		}

		private void OnCopyUpdate(Command cmd)
		{
			int t, l, b, r;
			cmd.Enabled = TerGetSelection(out t, out l, out b, out r);
		}

		private void OnDelete(Command cmd)
		{
			Command = 606;
			FireRtfChanged();
		}

		private void OnDeleteUpdate(Command cmd)
		{
			cmd.Enabled = !ReadOnlyMode;
		}

		private void OnPasteUpdate(Command cmd)
		{
			cmd.Enabled = !ReadOnlyMode;
		}

		private void OnPaste(Command cmd)
		{
			Command = 630;
			FireRtfChanged();
		}

		private void OnSelectAll(Command cmd)
		{
			Command = 625;
		}

		private void OnSelectAllUpdate(Command cmd)
		{
			cmd.Enabled = true;
		}

		private void OnBold(Command cmd)
		{
			// Toggles against the checked state that OnBoldUpdate derived from the effective font.
			SetTerCharStyle(2, !cmd.Checked, true);
			FireRtfChanged();
		}

		private void OnBoldUpdate(Command cmd)
		{
			UpdateFormattingCommand(cmd, 2);
		}

		private void OnItalic(Command cmd)
		{
			SetTerCharStyle(4, !cmd.Checked, true);
			FireRtfChanged();
		}

		private void OnItalicUpdate(Command cmd)
		{
			UpdateFormattingCommand(cmd, 4);
		}

		private void OnUnderline(Command cmd)
		{
			SetTerCharStyle(1, !cmd.Checked, true);
			FireRtfChanged();
		}

		private void OnUnderlineUpdate(Command cmd)
		{
			UpdateFormattingCommand(cmd, 1);
		}

		private void OnBulletList(Command cmd)
		{
			// Turns the bullet list on when the command is unchecked and off when checked; 23
			// matches the value UpdateListCommand tests.
			Check(TerSetListBullet2(!cmd.Checked, 23, 0, 1, "", "", "", true));
			FireRtfChanged();
		}

		private void OnBulletListUpdate(Command cmd)
		{
			UpdateListCommand(cmd, 23);
		}

		private void OnNumberList(Command cmd)
		{
			Check(TerSetListBullet2(!cmd.Checked, 0, 0, 1, "", "", "~1~.", true));
			FireRtfChanged();
		}

		private void OnNumberListUpdate(Command cmd)
		{
			UpdateListCommand(cmd, 0);
		}

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Action += new IRPresentation.UserControls.MyTern.EventAction(this.MyTern_Action);
            this.Enter += new System.EventHandler(this.MyTern_Enter);
            this.Leave += new System.EventHandler(this.MyTern_Leave);
        }
        #endregion

        /// <summary>
        /// Commands are connected only while this editor has focus, so they act on the focused
        /// editor.
        /// </summary>
        private void MyTern_Enter(object sender, System.EventArgs e)
        {
            CommandConnector.StartHandlingAllCommands(commandConnectors);
        }

        private void MyTern_Leave(object sender, System.EventArgs e)
        {
            CommandConnector.StopHandlingAllCommands(commandConnectors);
        }

        /// <summary>
        /// Only action types 4 and 1 raise RtfChanged.
        /// </summary>
        private void MyTern_Action(object Sender, int ActionType, int ActionId)
        {
            if (4 == ActionType
                || 1 == ActionType)
            {
                FireRtfChanged();
            }
        }
    }
}
