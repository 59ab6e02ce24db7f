// Stand-in for the SubSystems.TE (TE Edit Control) library, written for this project.
// Public surface of the editor control as the project calls it (see gaps-standins.md section 5).
// Positions are (line, col) pairs; col == -1 means line holds an absolute position.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SubSystems.TE
{
    /// <summary>A rich-text editor control with char styles, hidden/protected text, lists, tables and pictures.</summary>
    public partial class Tern : Control
    {
        public delegate void EventAction(object Sender, int ActionType, int ActionId);

        /// <summary>Raised with (this, 1, 0) on every user edit.</summary>
        public event EventAction Action;

        public Tern()
        {
            defFmt = Intern(new Fmt("Arial", 200, Color.Black.ToArgb(), 0, 0));
            doc.Add(new Ch('\n', defFmt));
            InitView();
        }

        // ---- options, licence keys and chrome: accepted without effect ----
        public bool BorderMargin { get; set; }
        public bool DoClassCleanup { get; set; }
        public bool FittedView { get; set; }
        public bool HorzScrollBar { get; set; }
        public bool InServer { get; set; }
        public bool InWebPage { get; set; }
        public bool PageMode { get; set; }
        public bool PrintViewMode { get; set; }
        public bool RTFOutput { get; set; }
        public bool ShowRuler { get; set; }
        public bool ShowStatusBar { get; set; }
        public bool ShowToolBar { get; set; }
        public bool UseWindow { get; set; }
        public string Data { get; set; }
        public string DictPath { get; set; }
        public string HtmlAddOnKey { get; set; }
        public string SpellTimeKey { get; set; }
        public string TernKey { get; set; }
        public int TerSetFlags(bool set, int flags) { return 0; }
        public int TerSetFlags2(bool set, int flags) { return 0; }
        public int TerSetFlags3(bool set, int flags) { return 0; }
        public int TerSetFlags4(bool set, int flags) { return 0; }

        public bool WordWrap
        {
            get { return wordWrap; }
            set { wordWrap = value; Changed(); }
        }

        public bool VertScrollBar
        {
            get { return vertBar; }
            set { vertBar = value; vs.Visible = value; Changed(); }
        }

        public bool ReadOnlyMode
        {
            get { return readOnly; }
            set { readOnly = value; }
        }

        public bool TerGetLastMessage(out string msg, out string debugMsg)
        {
            msg = lastMsg;
            debugMsg = "";
            return true;
        }

        public bool TerSetCtlColor(Color color, bool repaint)
        {
            BackColor = color;
            return true;
        }

        /// <summary>Built-in commands: 628 cut, 629 copy, 630 paste, 606 delete, 625 select all.</summary>
        public int Command
        {
            get { return 0; }
            set
            {
                // Only these five command numbers act here, and any other is ignored, while TE
                // accepts many more commands.
                switch (value)
                {
                    case 628:
                        if (readOnly || !HasSel) break;
                        Copy();
                        if (UserDelete(SelA, SelB)) Act();
                        break;
                    case 629: Copy(); break;
                    case 630: Paste(); break;
                    case 606:
                        if (HasSel ? UserDelete(SelA, SelB) : DeleteKey()) Act();
                        break;
                    case 625: anchor = 0; caret = N; Invalidate(); break;
                }
            }
        }

        // ---- lines, positions, caret and selection ----

        public int TerGetParam(int param)
        {
            EnsureLines();
            return param == 1 ? lineStarts.Count : 0;
        }

        /// <summary>Returns the column count of a line (its paragraph end or mark included).</summary>
        public int TerGetLine(int line, out string text, out int[] fontIds)
        {
            EnsureLines();
            if (line < 0 || line >= lineStarts.Count)
            {
                text = "";
                fontIds = new int[0];
                return 0;
            }
            int s = lineStarts[line], n = LineLen(line);
            text = TextOf(s, s + n);
            fontIds = new int[n];
            for (int i = 0; i < n; i++) fontIds[i] = doc[s + i].F;
            return n;
        }

        public int TerRowColToAbs(int line, int col) { return Pos(line, col); }

        public bool SelectTerText(int line1, int col1, int line2, int col2, bool repaint)
        {
            anchor = Pos(line1, col1);
            caret = Pos(line2, col2);
            userCaret = false;
            Invalidate();
            return true;
        }

        public bool DeselectTerText(bool repaint)
        {
            anchor = caret;
            Invalidate();
            return true;
        }

        /// <summary>Anchor and caret, not normalized; the result says whether a selection exists.</summary>
        public bool TerGetSelection(out int line1, out int col1, out int line2, out int col2)
        {
            LineCol(anchor, out line1, out col1);
            LineCol(caret, out line2, out col2);
            return HasSel;
        }

        public bool GetTerCursorPos(out int line, ref int col)
        {
            if (col == -1) line = caret;
            else LineCol(caret, out line, out col);
            return true;
        }

        public bool SetTerCursorPos(int line, int col, bool repaint)
        {
            int p = Pos(line, col);
            userCaret = false;
            SetCaret(p, HasSel && p == caret);
            return true;
        }

        public int TerGetCaretPos() { return caret; }

        public bool TerSetCaretPos(int pos)
        {
            return SetTerCursorPos(pos, -1, false);
        }

        /// <summary>Deletes the selection (the program may delete anything).</summary>
        public bool TerDeleteBlock(bool repaint)
        {
            if (!HasSel) return false;
            int a = SelA;
            Remove(a, SelB);
            caret = anchor = a;
            return true;
        }

        // ---- text and RTF ----

        public string TerGetTextSel() { return HasSel ? TextOf(SelA, SelB) : ""; }

        public string TerGetRtfSel() { return WriteRtf(SelA, SelB, false); }

        /// <summary>Inserts plain text at the caret with the insertion-point format; \n ends a paragraph.</summary>
        public bool InsertTerText(string text, bool repaint)
        {
            if (string.IsNullOrEmpty(text)) return true;
            int p = caret;
            if (p < N && doc[p].C == K.Row) p++;
            caret = anchor = InsertList(p, MakeText(text, p, ProgFmt()), 0);
            return true;
        }

        /// <summary>Inserts RTF (or plain text) at (line, col); the caret ends after it.</summary>
        public bool InsertRtfBuf(string rtf, int line, int col, bool repaint)
        {
            int p = Pos(line, col);
            if (p < N && doc[p].C == K.Row) p++;
            if (string.IsNullOrEmpty(rtf))
            {
                caret = anchor = p;
                return true;
            }
            int finalList = 0;
            List<Ch> list = rtf.TrimStart().StartsWith("{\\rtf") ? ReadRtf(rtf, doc[p].T, out finalList) : MakeText(rtf, p, ProgFmt());
            caret = anchor = InsertList(p, list, finalList);
            return true;
        }

        // ---- character formats and named styles (a font id is an index into the format table) ----

        public bool SetTerCharStyle(int styleBits, bool on, bool repaint)
        {
            return ApplyFmt(f => f.WithBits(on ? f.Bits | styleBits : f.Bits & ~styleBits));
        }

        public bool SetTerColor(Color color, bool repaint)
        {
            return ApplyFmt(f => f.WithArgb(color.ToArgb()));
        }

        /// <summary>Size in points, or in twips when negative.</summary>
        public bool SetTerPointSize(int size, bool repaint)
        {
            if (size == 0) return false;
            int twips = size < 0 ? -size : size * 20;
            return ApplyFmt(f => f.WithTwips(twips));
        }

        public bool SetTerFont(string face, bool repaint)
        {
            if (string.IsNullOrEmpty(face)) return false;
            return ApplyFmt(f => f.WithFace(face));
        }

        /// <summary>Begins (creating it if new) or ends editing a named character style.</summary>
        public int TerEditStyle(bool begin, string name, bool charStyle, int unused, bool repaint)
        {
            int id;
            if (!styleIds.TryGetValue(name ?? "", out id))
            {
                Fmt d = fmts[defFmt];
                id = styles.Count + 1;
                styles.Add(new Fmt(d.Face, d.Twips, d.Argb, d.Bits, id));
                styleIds[name ?? ""] = id;
            }
            editStyle = begin ? id : 0;
            return id;
        }

        /// <summary>Applies a named style to the selection or the insertion point; hidden and protected bits stay.</summary>
        public bool TerSelectCharStyle(int styleId, bool repaint)
        {
            if (styleId < 1 || styleId > styles.Count) return false;
            Fmt s = styles[styleId - 1];
            int save = editStyle;
            editStyle = 0;
            bool ok = ApplyFmt(f => new Fmt(s.Face, s.Twips, s.Argb, (s.Bits & ~K.Locked) | (f.Bits & K.Locked), styleId));
            editStyle = save;
            return ok;
        }

        Fmt FontOf(int id)
        {
            if (id < 0) return -id <= styles.Count ? styles[-id - 1] : null;
            return id < fmts.Count ? fmts[id] : null;
        }

        /// <summary>Face, size in points and style bits of a font id (negative id = named style).</summary>
        public bool GetFontInfo(int id, out string face, out int pointSize, out int styles)
        {
            Fmt f = FontOf(id);
            face = f == null ? "" : f.Face;
            pointSize = f == null ? 0 : (f.Twips + 10) / 20;
            styles = f == null ? 0 : f.Bits;
            return f != null;
        }

        public bool TerGetTextColor(int id, out Color text, out Color back)
        {
            Fmt f = FontOf(id);
            text = f == null ? Color.Black : f.Color;
            // The background is always white in this stub, whatever background the font id has,
            // unlike TE, which returns the font's own.
            back = Color.White;
            return f != null;
        }

        public bool SetTerDefaultFont(string face, int pointSize, int styles, Color color, bool repaint)
        {
            int twips = pointSize < 0 ? -pointSize : pointSize * 20;
            defFmt = Intern(new Fmt(face, twips, color.ToArgb(), styles & 7, 0));
            insFmt = -1;
            if (N == 0) doc[0].F = defFmt;
            Changed();
            return true;
        }

        public int TerGetEffectiveFont()
        {
            if (HasSel) return doc[SelA].F;
            return insFmt >= 0 ? insFmt : NeighbourFmt(caret);
        }

        public int TerGetCurFont(int line, int col) { return doc[Pos(line, col)].F; }

        // ---- lists ----

        /// <summary>
        /// List state of a line's paragraph: "enumerated" is true for a numbered list (type 0) and
        /// false for a bullet list (type 23).
        /// </summary>
        public int TerGetBulletInfo(int unused, int line, out bool enumerated, out int type, out int start, out int style, out int textOffset)
        {
            int list = doc[Term(Pos(line, 0))].List;
            enumerated = list == 2;
            type = list == 1 ? 23 : 0;
            start = 1;
            style = 0;
            textOffset = list == 0 ? 0 : 360;
            return list == 0 ? 0 : 1;
        }

        /// <summary>Turns a bullet (type 23) or numbered list on or off for the selected paragraphs.</summary>
        public bool TerSetListBullet2(bool on, int type, int level, int start, string font, string before, string after, bool repaint)
        {
            int a = SelA, b = SelB, i = a;
            do
            {
                int t = Term(i);
                doc[t].List = on ? (type == 23 ? 1 : 2) : 0;
                i = t + 1;
            } while (i < b && i <= N);
            Changed();
            return true;
        }

        // ---- tables ----

        public bool TerCreateTable(int rows, int cols, bool repaint)
        {
            int p = caret;
            if (p < N && doc[p].C == K.Row) p++;
            if (rows < 1 || cols < 1 || doc[p].T != null) return false;
            int f = ProgFmt();
            Tbl t = new Tbl();
            List<Ch> list = new List<Ch>();
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++) list.Add(new Ch(K.Cell, f) { T = t, Width = 8640 / cols });
                list.Add(new Ch(K.Row, f) { T = t });
            }
            int end = InsertList(p, list, 0);
            caret = anchor = end - rows * (cols + 1);
            return true;
        }

        public bool TerSetTableId(int cell, int id)
        {
            if (caret >= N || doc[caret].T == null) return false;
            doc[caret].T.Id = id;
            return true;
        }

        /// <summary>Puts the caret at the start (pos 0) or end of a cell of the table with that id.</summary>
        public bool TerPosTable3(int tableId, int row, int col, int pos, bool repaint)
        {
            int ts = FindTable(tableId);
            int rs = ts < 0 ? -1 : RowAt(ts, row);
            int cs = rs < 0 ? -1 : CellAt(rs, col);
            if (cs < 0) return false;
            userCaret = false;
            SetCaret(pos == 0 ? cs : CellEnd(cs), false);
            return true;
        }

        public bool TerSetTableColWidth(int twips, bool repaint)
        {
            return SetWidths(Marks(2), twips);
        }

        public bool TerCellWidth(int select, int twips, int unused, bool repaint)
        {
            return SetWidths(Marks(select), twips);
        }

        bool SetWidths(List<int> marks, int twips)
        {
            foreach (int m in marks) doc[m].Width = Math.Max(1, twips);
            Changed();
            return marks.Count > 0;
        }

        public bool TerPosAfterTable(bool unused1, bool unused2)
        {
            if (caret >= N || doc[caret].T == null) return false;
            SetCaret(TableEnd(caret), false);
            return true;
        }

        /// <summary>Selects the current cell's content (without its cell mark).</summary>
        public bool TerSelectCellText(bool repaint)
        {
            int p = caret;
            if (p >= N || doc[p].T == null || doc[p].C == K.Row) return false;
            anchor = CellStart(p);
            caret = CellEnd(p);
            Invalidate();
            return true;
        }

        public int TerGetRowCellCount(bool rows)
        {
            int p = caret;
            if (p >= N || doc[p].T == null) return 0;
            int a = rows ? TableStart(p) : RowStart(p), b = rows ? TableEnd(p) : RowEnd(p), n = 0;
            for (int i = a; i < b; i++) if (doc[i].C == (rows ? K.Row : K.Cell)) n++;
            return n;
        }

        /// <summary>Inserts an empty copy of the current row below (or above) it; the caret goes into it.</summary>
        public bool TerInsertTableRow(bool above, bool repaint)
        {
            int p = caret;
            if (p >= N || doc[p].T == null) return false;
            int rs = RowStart(p), re = RowEnd(p);
            if (doc[re].C != K.Row) return false;
            List<Ch> list = new List<Ch>();
            for (int i = rs; i <= re; i++) if (IsMark(i)) list.Add(doc[i].Copy());
            int at = above ? rs : re + 1;
            doc.InsertRange(at, list);
            Changed();
            caret = anchor = at;
            return true;
        }

        /// <summary>Deletes the current row (select 3).</summary>
        public bool TerDeleteCells(int select, bool repaint)
        {
            int p = caret;
            if (select != 3 || p >= N || doc[p].T == null) return false;
            int rs = RowStart(p), re = RowEnd(p);
            Remove(rs, doc[re].C == K.Row ? re + 1 : re);
            caret = anchor = Clamp(rs);
            return true;
        }

        public bool TerCellBorder(int select, int top, int bottom, int left, int right, bool repaint)
        {
            int w = Math.Max(Math.Max(top, bottom), Math.Max(left, right));
            List<int> marks = Marks(select);
            foreach (int m in marks) doc[m].Bord = Math.Max(0, w);
            Changed();
            return marks.Count > 0;
        }

        public bool TerCellBorder2(int select, int top, int bottom, int left, int right, bool unused, bool repaint)
        {
            return TerCellBorder(select, top, bottom, left, right, repaint);
        }

        // ---- pictures ----

        /// <summary>Inserts a picture at the caret and returns its object id.</summary>
        public int TerPastePicture(string format, Image img, int unused, int align, bool repaint)
        {
            if (img == null) return 0;
            int p = caret;
            if (p < N && doc[p].C == K.Row) p++;
            Ch ch = new Ch(K.Pic, ProgFmt());
            ch.T = doc[p].T;
            // The picture size uses a fixed 15 twips per pixel, so it is right only at 96 DPI,
            // unlike TE, which converts at the screen's resolution.
            ch.P = new Pic { Id = nextPic++, Img = img, W = img.Width * 15, H = img.Height * 15 };
            caret = anchor = InsertList(p, new List<Ch> { ch }, 0);
            return ch.P.Id;
        }

        public bool TerDeleteObject(int id)
        {
            for (int i = 0; i < N; i++)
                if (doc[i].P != null && doc[i].P.Id == id)
                {
                    Remove(i, i + 1);
                    return true;
                }
            return false;
        }

        public bool TerScrToTwipsX(int pixels, out int twips)
        {
            // This uses a fixed 15 twips per pixel (1440 / 96), so it is right only at 96 DPI,
            // while TE converts at the screen's actual resolution.
            twips = pixels * 15;
            return true;
        }
    }
}
