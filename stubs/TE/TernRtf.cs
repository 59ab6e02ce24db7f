// Stand-in for the SubSystems.TE (TE Edit Control) library, written for this project.
// RTF writer for a document range and RTF reader (what the writer writes, plus plain RTF:
// fonts, sizes, colours, b/i/ul, \v hidden, \protect, paragraphs, \pn and \ls lists, tables, pictures).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace SubSystems.TE
{
    public partial class Tern
    {
        // ---- writer ----

        string WriteRtf(int a, int b, bool userCopy)
        {
            List<string> faces = new List<string>();
            List<int> colors = new List<int>();
            StringBuilder sb = new StringBuilder();
            int cur = -1;
            bool tableRow = false;
            for (int i = a; i < b && i < N; i++)
            {
                Ch ch = doc[i];
                if (userCopy && Hidden(i) && (!IsMark(i) || Hidden(RowEnd(i)))) continue;
                if (ch.T == null) tableRow = false;
                else if (i == a || doc[i - 1].T != ch.T || doc[i - 1].C == K.Row)
                {
                    int rs = RowStart(i), re = RowEnd(i);
                    tableRow = rs >= a && re < b && doc[re].C == K.Row;
                    if (tableRow) WriteRowDef(sb, rs, re);
                }
                if (ch.C == K.Row && tableRow) { sb.Append("\\row\r\n"); continue; }
                if (i == a || K.IsBreak(doc[i - 1].C))
                {
                    sb.Append("\\pard");
                    if (tableRow) sb.Append("\\intbl");
                    int list = doc[Term(i)].List;
                    if (list == 1) sb.Append("{\\*\\pn\\pnlvlblt\\pnf").Append(Idx(faces, "Symbol")).Append("\\pnindent360{\\pntxtb\\'b7}}\\fi-360\\li360");
                    if (list == 2) sb.Append("{\\*\\pn\\pnlvlbody\\pndec\\pnstart1\\pnindent360{\\pntxta .}}\\fi-360\\li360");
                    sb.Append(' ');
                }
                if (ch.F != cur)
                {
                    Fmt f = fmts[ch.F];
                    cur = ch.F;
                    sb.Append("\\plain\\f").Append(Idx(faces, f.Face)).Append("\\fs").Append((f.Twips + 5) / 10);
                    sb.Append("\\cf").Append(Idx(colors, f.Argb) + 1);
                    if ((f.Bits & 2) != 0) sb.Append("\\b");
                    if ((f.Bits & 4) != 0) sb.Append("\\i");
                    if ((f.Bits & 1) != 0) sb.Append("\\ul");
                    if ((f.Bits & K.Hidden) != 0) sb.Append("\\v");
                    if ((f.Bits & K.Protect) != 0) sb.Append("\\protect");
                    sb.Append(' ');
                }
                char c = ch.C;
                if (c == '\n' || c == K.Row) sb.Append("\\par\r\n");
                else if (c == K.Cell) sb.Append(tableRow ? "\\cell " : "\\tab ");
                else if (c == '\t') sb.Append("\\tab ");
                else if (c == K.Pic) WritePic(sb, ch.P);
                else if (c == '\\' || c == '{' || c == '}') sb.Append('\\').Append(c);
                else if (c > 127) sb.Append("\\u").Append((int)(short)c).Append('?');
                else if (c >= ' ') sb.Append(c);
            }
            StringBuilder h = new StringBuilder("{\\rtf1\\ansi\\ansicpg1252\\deff0\\uc1{\\fonttbl");
            for (int k = 0; k < faces.Count; k++) h.Append("{\\f").Append(k).Append("\\fnil ").Append(faces[k]).Append(";}");
            h.Append("}{\\colortbl;");
            foreach (int argb in colors)
            {
                Color col = Color.FromArgb(argb);
                h.Append("\\red").Append(col.R).Append("\\green").Append(col.G).Append("\\blue").Append(col.B).Append(';');
            }
            return h.Append("}\r\n").Append(sb).Append("}").ToString();
        }

        static int Idx<T>(List<T> list, T v)
        {
            int i = list.IndexOf(v);
            if (i < 0) { i = list.Count; list.Add(v); }
            return i;
        }

        void WriteRowDef(StringBuilder sb, int rs, int re)
        {
            sb.Append("\\trowd\\trgaph60\\trleft0");
            int x = 0;
            for (int i = rs; i < re; i++)
            {
                if (doc[i].C != K.Cell) continue;
                if (doc[i].Bord > 0)
                    foreach (string side in new[] { "t", "l", "b", "r" })
                        sb.Append("\\clbrdr").Append(side).Append("\\brdrs\\brdrw").Append(doc[i].Bord * 15);
                x += doc[i].Width > 0 ? doc[i].Width : 2880;
                sb.Append("\\cellx").Append(x);
            }
            sb.Append("\r\n");
        }

        static void WritePic(StringBuilder sb, Pic p)
        {
            if (p == null || p.Img == null) return;
            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                p.Img.Save(ms, ImageFormat.Png);
                data = ms.ToArray();
            }
            sb.Append("{\\pict\\pngblip\\picw").Append(p.Img.Width).Append("\\pich").Append(p.Img.Height)
              .Append("\\picwgoal").Append(p.W).Append("\\pichgoal").Append(p.H).Append("\r\n");
            for (int i = 0; i < data.Length; i++)
            {
                sb.Append(data[i].ToString("x2"));
                if (i % 64 == 63) sb.Append("\r\n");
            }
            sb.Append("}");
        }

        // ---- reader ----

        /// <summary>
        /// Reads RTF into characters. Inside a table cell (ctx) tables are flattened into the cell.
        /// finalList is the list state of a last paragraph that has no paragraph end.
        /// </summary>
        List<Ch> ReadRtf(string rtf, Tbl ctx, out int finalList)
        {
            RtfReader r = new RtfReader(this, rtf, ctx);
            r.Run();
            finalList = r.TextAfterBreak ? r.ParaList : 0;
            return r.Out;
        }

        sealed class RtfReader
        {
            const int Normal = 0, Skip = 1, FontTbl = 2, ColorTbl = 3, Pict = 4, ListTbl = 5, ListOvr = 6, Pn = 7;
            struct St { public int Dest, F, Twips, Cf, Bits, Uc; }

            static readonly Encoding Ansi = GetAnsi();
            readonly Tern t;
            readonly string s;
            readonly Tbl ctx;
            readonly Stack<St> stack = new Stack<St>();
            readonly Dictionary<int, string> faces = new Dictionary<int, string>();
            readonly List<int> colors = new List<int>();
            readonly Dictionary<int, int> listNfc = new Dictionary<int, int>(), lsNfc = new Dictionary<int, int>();
            readonly List<int> cellW = new List<int>(), cellB = new List<int>();
            readonly StringBuilder text = new StringBuilder();
            public readonly List<Ch> Out = new List<Ch>();
            public int ParaList;
            public bool TextAfterBreak;
            St st;
            int i, deff, skipChars, fontNum, curNfc = -1, curOvr = -1, prevX, cellIdx;
            int red, green, blue, pk, pwg, phg, psx, psy;
            bool star, intbl, pendB, colorSet;
            byte[] bin;
            Tbl tbl;

            static Encoding GetAnsi()
            {
                try { return Encoding.GetEncoding(1252); }
                catch (Exception) { return Encoding.GetEncoding(28591); }
            }

            public RtfReader(Tern t, string s, Tbl ctx)
            {
                this.t = t;
                this.s = s;
                this.ctx = ctx;
                st.F = -1;
                st.Uc = 1;
                st.Twips = t.fmts[t.defFmt].Twips;
            }

            public void Run()
            {
                while (i < s.Length)
                {
                    char c = s[i];
                    if (c == '{') { stack.Push(st); i++; }
                    else if (c == '}') { EndGroup(); i++; }
                    else if (c == '\\') Control();
                    else { i++; if (c != '\r' && c != '\n' && st.Dest != Skip) Text(c); }
                }
            }

            void EndGroup()
            {
                if (stack.Count == 0) return;
                St closing = st;
                st = stack.Pop();
                if (closing.Dest == Pict && st.Dest != Pict) EndPict();
                if (closing.Dest == FontTbl && text.Length > 0) { faces[fontNum] = text.ToString().Trim(); text.Length = 0; }
            }

            void Control()
            {
                i++;
                if (i >= s.Length) return;
                char c = s[i];
                if (!char.IsLetter(c))
                {
                    i++;
                    if (st.Dest == Skip) { if (c == '\'') i += 2; return; }
                    switch (c)
                    {
                        case '\'':
                            int v = i + 2 <= s.Length ? Convert.ToInt32(s.Substring(i, 2), 16) : 0;
                            i += 2;
                            Text(Ansi.GetString(new[] { (byte)v })[0]);
                            break;
                        case '\\': case '{': case '}': Text(c); break;
                        case '~': Text('\u00A0'); break;
                        case '_': Text('-'); break;
                        case '*': star = true; break;
                        case '\r': case '\n': Par(); break;
                    }
                    return;
                }
                int w0 = i;
                while (i < s.Length && char.IsLetter(s[i])) i++;
                string word = s.Substring(w0, i - w0);
                int n0 = i;
                if (i < s.Length && s[i] == '-') i++;
                while (i < s.Length && char.IsDigit(s[i])) i++;
                bool has = i > n0;
                int n = 0;
                if (has) int.TryParse(s.Substring(n0, i - n0), out n);
                if (i < s.Length && s[i] == ' ') i++;
                if (word == "bin" && has)
                {
                    if (st.Dest == Pict) bin = Array.ConvertAll(s.Substring(i, Math.Min(n, s.Length - i)).ToCharArray(), ch => (byte)ch);
                    i += n;
                    return;
                }
                if (st.Dest == Skip) return;
                Word(word, has, n);
            }

            void Word(string w, bool has, int n)
            {
                if (star)
                {
                    star = false;
                    if (w != "pn" && w != "shppict") { st.Dest = Skip; return; }
                }
                switch (w)
                {
                    case "fonttbl": st.Dest = FontTbl; return;
                    case "colortbl": st.Dest = ColorTbl; return;
                    case "listtable": st.Dest = ListTbl; return;
                    case "listoverridetable": st.Dest = ListOvr; return;
                    case "pn": st.Dest = Pn; return;
                    case "pict":
                        st.Dest = Pict; text.Length = 0; bin = null;
                        pk = pwg = phg = 0; psx = psy = 100;
                        return;
                    case "stylesheet": case "info": case "header": case "footer": case "headerl": case "headerr":
                    case "headerf": case "footerl": case "footerr": case "footerf": case "pntext": case "listtext":
                    case "nonshppict": case "footnote": case "xe": case "tc": case "txe":
                        st.Dest = Skip; return;
                }
                switch (st.Dest)
                {
                    case FontTbl:
                        if (w == "f") { fontNum = n; text.Length = 0; }
                        return;
                    case ColorTbl:
                        if (w == "red") red = n; else if (w == "green") green = n; else if (w == "blue") blue = n; else return;
                        colorSet = true;
                        return;
                    case Pict:
                        if (w == "pngblip" || w == "jpegblip") pk = 1;
                        else if (w == "dibitmap") pk = 2;
                        else if (w == "wmetafile" || w == "emfblip" || w == "wbitmap") pk = 3;
                        else if (w == "picwgoal") pwg = n;
                        else if (w == "pichgoal") phg = n;
                        else if (w == "picscalex") psx = n;
                        else if (w == "picscaley") psy = n;
                        return;
                    case ListTbl:
                        if (w == "list") curNfc = -1;
                        else if (w == "levelnfc" && curNfc < 0) curNfc = n;
                        else if (w == "listid") listNfc[n] = curNfc;
                        return;
                    case ListOvr:
                        int nfc;
                        if (w == "listid") curOvr = n;
                        else if (w == "ls") lsNfc[n] = listNfc.TryGetValue(curOvr, out nfc) ? nfc : 23;
                        return;
                    case Pn:
                        if (w == "pnlvlblt") ParaList = 1;
                        else if (w == "pnlvlbody" || w == "pndec" || w == "pnucltr" || w == "pnlcltr" || w == "pnucrm" || w == "pnlcrm")
                            if (ParaList != 1) ParaList = 2;
                        return;
                }
                switch (w)
                {
                    case "deff": deff = n; break;
                    case "uc": st.Uc = n; break;
                    case "u": Text((char)(n < 0 ? n + 65536 : n)); skipChars = st.Uc; break;
                    case "par": case "line": case "sect": case "page": Par(); break;
                    case "tab": Text('\t'); break;
                    case "emdash": Text('\u2014'); break;
                    case "endash": Text('\u2013'); break;
                    case "bullet": Text('\u2022'); break;
                    case "lquote": Text('\u2018'); break;
                    case "rquote": Text('\u2019'); break;
                    case "ldblquote": Text('\u201C'); break;
                    case "rdblquote": Text('\u201D'); break;
                    case "pard": ParaList = 0; intbl = false; break;
                    case "intbl": intbl = true; break;
                    case "ls": int v; ParaList = lsNfc.TryGetValue(n, out v) && v != 23 && v != 255 ? 2 : 1; break;
                    case "plain": st.F = -1; st.Twips = t.fmts[t.defFmt].Twips; st.Cf = 0; st.Bits = 0; break;
                    case "f": st.F = n; break;
                    case "fs": if (n > 0) st.Twips = n * 10; break;
                    case "cf": st.Cf = n; break;
                    case "b": Bit(2, !has || n != 0); break;
                    case "i": Bit(4, !has || n != 0); break;
                    case "ul": case "uld": case "uldb": case "ulw": case "uldash": case "ulth": case "ulwave": Bit(1, !has || n != 0); break;
                    case "ulnone": Bit(1, false); break;
                    case "v": Bit(K.Hidden, !has || n != 0); break;
                    case "protect": Bit(K.Protect, !has || n != 0); break;
                    case "trowd": cellW.Clear(); cellB.Clear(); prevX = 0; pendB = false; break;
                    case "clbrdrt": case "clbrdrb": case "clbrdrl": case "clbrdrr": pendB = true; break;
                    case "cellx": cellW.Add(Math.Max(1, n - prevX)); cellB.Add(pendB ? 1 : 0); prevX = n; pendB = false; break;
                    case "cell": Cell(); break;
                    case "row": Row(); break;
                }
            }

            void Bit(int b, bool on) { st.Bits = on ? st.Bits | b : st.Bits & ~b; }

            void Text(char c)
            {
                if (skipChars > 0) { skipChars--; return; }
                switch (st.Dest)
                {
                    case Normal: Emit(c); break;
                    case FontTbl:
                        if (c == ';') { faces[fontNum] = text.ToString().Trim(); text.Length = 0; }
                        else text.Append(c);
                        break;
                    case ColorTbl:
                        if (c != ';') break;
                        colors.Add(colorSet ? Color.FromArgb(red, green, blue).ToArgb() : 0);
                        red = green = blue = 0;
                        colorSet = false;
                        break;
                    case Pict:
                        if (Uri.IsHexDigit(c)) text.Append(c);
                        break;
                }
            }

            int CurF()
            {
                string face;
                if (!faces.TryGetValue(st.F < 0 ? deff : st.F, out face)) face = t.fmts[t.defFmt].Face;
                int argb = st.Cf > 0 && st.Cf < colors.Count && colors[st.Cf] != 0 ? colors[st.Cf] : t.fmts[t.defFmt].Argb;
                return t.Intern(new Fmt(face, st.Twips, argb, st.Bits, 0));
            }

            Ch Add(char c, bool table)
            {
                Ch ch = new Ch(c, CurF());
                if (ctx != null) ch.T = ctx;
                else if (table || intbl) ch.T = tbl ?? (tbl = new Tbl());
                else tbl = null;
                Out.Add(ch);
                return ch;
            }

            void Emit(char c)
            {
                Add(c, false);
                TextAfterBreak = true;
            }

            void Par()
            {
                Add('\n', false).List = ParaList;
                TextAfterBreak = false;
            }

            void Cell()
            {
                if (ctx != null) { Emit('\t'); return; }
                Ch ch = Add(K.Cell, true);
                ch.Width = cellIdx < cellW.Count ? cellW[cellIdx] : 2880;
                ch.Bord = cellIdx < cellB.Count ? cellB[cellIdx] : 0;
                ch.List = ParaList;
                cellIdx++;
                TextAfterBreak = false;
            }

            void Row()
            {
                if (ctx != null) { Par(); return; }
                Add(K.Row, true);
                cellIdx = 0;
                TextAfterBreak = false;
            }

            void EndPict()
            {
                byte[] data = bin;
                if (data == null)
                {
                    data = new byte[text.Length / 2];
                    for (int k = 0; k < data.Length; k++) data[k] = Convert.ToByte(text.ToString(k * 2, 2), 16);
                }
                text.Length = 0;
                if (pk == 2 && data.Length > 40) data = DibToBmp(data);
                Image img = null;
                try
                {
                    using (MemoryStream ms = new MemoryStream(data))
                    using (Image tmp = Image.FromStream(ms))
                        img = new Bitmap(tmp);
                }
                catch (Exception) { return; }
                Ch ch = Add(K.Pic, false);
                ch.P = new Pic
                {
                    Id = t.nextPic++, Img = img,
                    W = (pwg > 0 ? pwg : img.Width * 15) * psx / 100,
                    H = (phg > 0 ? phg : img.Height * 15) * psy / 100
                };
                TextAfterBreak = true;
            }

            static byte[] DibToBmp(byte[] dib)
            {
                int hdr = BitConverter.ToInt32(dib, 0), bits = BitConverter.ToInt16(dib, 14);
                int used = BitConverter.ToInt32(dib, 32), comp = BitConverter.ToInt32(dib, 16);
                int pal = (used > 0 ? used : bits <= 8 ? 1 << bits : 0) * 4 + (comp == 3 ? 12 : 0);
                byte[] r = new byte[14 + dib.Length];
                r[0] = (byte)'B';
                r[1] = (byte)'M';
                BitConverter.GetBytes(r.Length).CopyTo(r, 2);
                BitConverter.GetBytes(14 + hdr + pal).CopyTo(r, 10);
                dib.CopyTo(r, 14);
                return r;
            }
        }
    }
}
