// Stand-in for the SubSystems.TE (TE Edit Control) library, written for this project.
// Core state and editing helpers: positions, lines, tables, insertion and deletion.
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace SubSystems.TE
{
    public partial class Tern
    {
        // The document always ends with a sentinel paragraph end (index N) that is not part of the
        // text: positions run from 0 to N.
        readonly List<Ch> doc = new List<Ch>();
        readonly List<Fmt> fmts = new List<Fmt>();
        readonly Dictionary<string, int> fmtIds = new Dictionary<string, int>();
        readonly List<Fmt> styles = new List<Fmt>();
        readonly Dictionary<string, int> styleIds = new Dictionary<string, int>();
        int defFmt, insFmt = -1, editStyle, caret, anchor, nextPic = 1;
        bool userCaret, readOnly;
        List<int> lineStarts;
        string lastMsg = "";

        int N { get { return doc.Count - 1; } }
        bool HasSel { get { return anchor != caret; } }
        int SelA { get { return Math.Min(anchor, caret); } }
        int SelB { get { return Math.Max(anchor, caret); } }

        int Intern(Fmt f)
        {
            int id;
            string key = f.Key;
            if (!fmtIds.TryGetValue(key, out id))
            {
                id = fmts.Count;
                fmts.Add(f);
                fmtIds[key] = id;
            }
            return id;
        }

        int Bits(int i) { return fmts[doc[i].F].Bits; }
        bool Hidden(int i) { return (Bits(i) & K.Hidden) != 0; }
        bool Prot(int i) { return i >= 0 && i < N && (Bits(i) & K.Protect) != 0; }
        bool IsMark(int i) { return doc[i].C == K.Cell || doc[i].C == K.Row; }
        int Clamp(int p) { return p < 0 ? 0 : p > N ? N : p; }
        int Strip(int f) { Fmt x = fmts[f]; return (x.Bits & K.Locked) == 0 ? f : Intern(x.WithBits(x.Bits & ~K.Locked)); }

        void Changed()
        {
            lineStarts = null;
            lay = null;
            Invalidate();
        }

        void SetCaret(int p, bool keepAnchor)
        {
            caret = Clamp(p);
            if (!keepAnchor) anchor = caret;
            Invalidate();
        }

        // ---- lines: a line ends after each paragraph end, cell mark and row mark ----

        void EnsureLines()
        {
            if (lineStarts != null) return;
            lineStarts = new List<int> { 0 };
            for (int i = 0; i < N; i++)
                if (K.IsBreak(doc[i].C)) lineStarts.Add(i + 1);
        }

        int LineLen(int line)
        {
            EnsureLines();
            return line + 1 < lineStarts.Count ? lineStarts[line + 1] - lineStarts[line] : N - lineStarts[line];
        }

        int Pos(int line, int col)
        {
            if (col == -1) return Clamp(line);
            EnsureLines();
            if (line < 0) return 0;
            if (line >= lineStarts.Count) return N;
            return Clamp(lineStarts[line] + Math.Max(0, Math.Min(col, LineLen(line))));
        }

        void LineCol(int p, out int line, out int col)
        {
            EnsureLines();
            p = Clamp(p);
            int lo = 0, hi = lineStarts.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (lineStarts[mid] <= p) lo = mid; else hi = mid - 1;
            }
            line = lo;
            col = p - lineStarts[lo];
        }

        /// <summary>Index of the paragraph end (\n, cell mark or sentinel) of the paragraph at p.</summary>
        int Term(int p)
        {
            int i = Clamp(p);
            while (i < N && doc[i].C != '\n' && doc[i].C != K.Cell) i++;
            return i;
        }

        string TextOf(int a, int b)
        {
            StringBuilder sb = new StringBuilder(Math.Max(0, b - a));
            for (int i = a; i < b; i++) sb.Append(doc[i].C);
            return sb.ToString();
        }

        // ---- tables ----

        int RowStart(int p)
        {
            Tbl t = doc[p].T;
            while (p > 0 && doc[p - 1].T == t && doc[p - 1].C != K.Row) p--;
            return p;
        }

        int RowEnd(int p)
        {
            Tbl t = doc[p].T;
            while (p < N && doc[p].T == t && doc[p].C != K.Row) p++;
            return p;
        }

        int CellStart(int p)
        {
            Tbl t = doc[p].T;
            while (p > 0 && doc[p - 1].T == t && !IsMark(p - 1)) p--;
            return p;
        }

        int CellEnd(int p)
        {
            Tbl t = doc[p].T;
            while (p < N && doc[p].T == t && !IsMark(p)) p++;
            return p;
        }

        int TableStart(int p)
        {
            Tbl t = doc[p].T;
            while (p > 0 && doc[p - 1].T == t) p--;
            return p;
        }

        int TableEnd(int p)
        {
            Tbl t = doc[p].T;
            while (p < N && doc[p].T == t) p++;
            return p;
        }

        int FindTable(int id)
        {
            for (int i = 0; i < N; i++)
                if (doc[i].T != null && doc[i].T.Id == id) return i;
            return -1;
        }

        int RowAt(int ts, int row)
        {
            Tbl t = doc[ts].T;
            int p = ts;
            for (int r = 0; r < row; r++)
            {
                p = RowEnd(p) + 1;
                if (p >= N || doc[p].T != t) return -1;
            }
            return p;
        }

        int CellAt(int rs, int col)
        {
            Tbl t = doc[rs].T;
            int p = rs;
            for (int c = 0; c < col; c++)
            {
                int e = CellEnd(p);
                if (doc[e].C != K.Cell) return -1;
                p = e + 1;
                if (p >= N || doc[p].T != t || doc[p].C == K.Row) return -1;
            }
            return p;
        }

        int CellIndex(int p)
        {
            int n = 0;
            for (int i = RowStart(p); i < p; i++) if (doc[i].C == K.Cell) n++;
            return n;
        }

        /// <summary>Cell marks chosen by a TE select code: 1 cell, 2 column, 3 row, 4 table.</summary>
        List<int> Marks(int select)
        {
            List<int> r = new List<int>();
            int p = caret;
            if (p >= N || doc[p].T == null) return r;
            if (select == 1)
            {
                int e = CellEnd(p);
                if (doc[e].C == K.Cell) r.Add(e);
                return r;
            }
            int a = select == 3 ? RowStart(p) : TableStart(p), b = select == 3 ? RowEnd(p) : TableEnd(p);
            int col = CellIndex(p), n = 0;
            for (int i = a; i < b; i++)
            {
                if (doc[i].C == K.Row) n = 0;
                if (doc[i].C != K.Cell) continue;
                if (select != 2 || n == col) r.Add(i);
                n++;
            }
            return r;
        }

        // ---- formats at the insertion point ----

        /// <summary>Format of the nearest visible character: before p in the paragraph, else after.</summary>
        int NeighbourFmt(int p)
        {
            int i = p - 1;
            while (i >= 0 && !K.IsBreak(doc[i].C) && Hidden(i)) i--;
            if (i >= 0 && !K.IsBreak(doc[i].C) && doc[i].C != K.Pic) return doc[i].F;
            i = p;
            while (i < N && !K.IsBreak(doc[i].C) && Hidden(i)) i++;
            return doc[i].F;
        }

        int ProgFmt() { return insFmt >= 0 ? insFmt : defFmt; }
        int UserFmt(int p) { return Strip(insFmt >= 0 ? insFmt : NeighbourFmt(p)); }
        int BaseIns() { return insFmt >= 0 ? insFmt : userCaret ? Strip(NeighbourFmt(caret)) : defFmt; }

        /// <summary>Applies a change to the style being edited, the selection or the insertion point.</summary>
        bool ApplyFmt(Func<Fmt, Fmt> mod)
        {
            if (editStyle > 0)
            {
                styles[editStyle - 1] = mod(styles[editStyle - 1]);
                return true;
            }
            if (HasSel)
            {
                for (int i = SelA; i < SelB; i++) doc[i].F = Intern(mod(fmts[doc[i].F]));
                Changed();
            }
            else insFmt = Intern(mod(fmts[BaseIns()]));
            return true;
        }

        // ---- insertion and deletion ----

        List<Ch> MakeText(string s, int p, int f)
        {
            List<Ch> r = new List<Ch>(s.Length);
            Tbl t = doc[p].T;
            int list = doc[Term(p)].List;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\r')
                {
                    if (i + 1 < s.Length && s[i + 1] == '\n') continue;
                    c = '\n';
                }
                if (c < ' ' && c != '\n' && c != '\t') continue;
                Ch ch = new Ch(c, f);
                ch.T = t;
                if (c == '\n') ch.List = list;
                r.Add(ch);
            }
            return r;
        }

        /// <summary>Inserts characters at p (never in front of a row mark) and returns the end.</summary>
        int InsertList(int p, List<Ch> list, int finalList)
        {
            p = Clamp(p);
            if (p < N && doc[p].C == K.Row) p++;
            if (list.Count == 0) return p;
            if (list[0].T != null && doc[p].T == null && p > 0 && !K.IsBreak(doc[p - 1].C))
                list.Insert(0, new Ch('\n', list[0].F));
            doc.InsertRange(p, list);
            int end = p + list.Count;
            if (finalList != 0) doc[Term(end)].List = finalList;
            Changed();
            return end;
        }

        void Remove(int a, int b)
        {
            a = Clamp(a); b = Clamp(b);
            if (b <= a) return;
            doc.RemoveRange(a, b - a);
            if (caret > a) caret = Math.Max(a, caret - (b - a));
            if (anchor > a) anchor = Math.Max(a, anchor - (b - a));
            Changed();
        }

        /// <summary>May the user insert at p? Not inside protected text nor after it at the document's end (an empty cell is fine).</summary>
        bool CanInsert(int p)
        {
            if (readOnly || p > N || (p < N && doc[p].C == K.Row)) return false;
            if (!(Prot(p - 1) && (Prot(p) || p == N))) return true;
            return doc[p].C == K.Cell && CellStart(p) == p;
        }

        /// <summary>
        /// The user deletes [a, b): hidden text, cell and row marks and the paragraph end in front
        /// of a table stay. Refused (false) when a visible protected character would go.
        /// </summary>
        bool UserDelete(int a, int b)
        {
            if (readOnly) return false;
            EnsureLayout();
            List<int> del = new List<int>();
            for (int i = a; i < b && i < N; i++)
            {
                if (!lay.Vis[i] || IsMark(i)) continue;
                if (doc[i].C == '\n' && doc[i + 1].T != null && doc[i + 1].T != doc[i].T) continue;
                if (Prot(i)) return false;
                del.Add(i);
            }
            for (int k = del.Count - 1; k >= 0; k--) doc.RemoveAt(del[k]);
            caret = anchor = Clamp(a);
            if (del.Count > 0) Changed();
            return true;
        }

        bool UserInsert(Func<int, List<Ch>> make)
        {
            if (readOnly) return false;
            if (HasSel && !UserDelete(SelA, SelB)) return false;
            int p = caret;
            if (p < N && doc[p].C == K.Row) return false;
            if (!CanInsert(p)) return false;
            List<Ch> list = make(p);
            if (list.Count == 0) return false;
            caret = anchor = InsertList(p, list, 0);
            userCaret = true;
            Act();
            ScrollToCaret();
            return true;
        }

        bool TypeText(string s)
        {
            return UserInsert(p => MakeText(s, p, UserFmt(p)));
        }

        void Act()
        {
            EventAction h = Action;
            if (h != null) h(this, 1, 0);
        }

        // ---- clipboard ----

        static string clipText, clipRtf;

        void Copy()
        {
            if (!HasSel) return;
            StringBuilder sb = new StringBuilder();
            for (int i = SelA; i < SelB; i++)
            {
                char c = doc[i].C;
                if (Hidden(i) && !IsMark(i)) continue;
                if (c == '\n' || c == K.Row) sb.Append("\r\n");
                else if (c == K.Cell) sb.Append('\t');
                else if (c != K.Pic) sb.Append(c);
            }
            clipText = sb.ToString();
            clipRtf = WriteRtf(SelA, SelB, true);
            try
            {
                DataObject d = new DataObject();
                d.SetData(DataFormats.Rtf, clipRtf);
                d.SetData(DataFormats.UnicodeText, clipText);
                Clipboard.SetDataObject(d, true);
            }
            catch (Exception e) { lastMsg = e.Message; }
        }

        void Paste()
        {
            string rtf = null, text = null;
            try
            {
                IDataObject d = Clipboard.GetDataObject();
                if (d != null)
                {
                    rtf = d.GetData(DataFormats.Rtf) as string;
                    text = (d.GetData(DataFormats.UnicodeText) as string) ?? (d.GetData(DataFormats.Text) as string);
                }
            }
            catch (Exception e) { lastMsg = e.Message; }
            if (rtf == null && clipRtf != null && (text == null || text.Replace("\r", "") == clipText.Replace("\r", "")))
                rtf = clipRtf;
            if (rtf == null && text == null) return;
            UserInsert(p =>
            {
                if (rtf == null) return MakeText(text, p, UserFmt(p));
                int fl;
                List<Ch> list = ReadRtf(rtf, doc[p].T, out fl);
                foreach (Ch ch in list) ch.F = Strip(ch.F);
                return list;
            });
        }
    }
}
