// Stand-in for the SubSystems.TE (TE Edit Control) library, written for this project.
// Document model: a flat list of characters. Paragraph ends, table cell and row marks and
// pictures are characters too, so every absolute position is exactly one character.
using System.Drawing;

namespace SubSystems.TE
{
    /// <summary>An immutable character format; interned by Tern, its index is the font id.</summary>
    internal sealed class Fmt
    {
        public readonly string Face;
        public readonly int Twips, Argb, Bits, Style;

        public Fmt(string face, int twips, int argb, int bits, int style)
        {
            Face = string.IsNullOrEmpty(face) ? "Arial" : face;
            Twips = twips > 0 ? twips : 240;
            Argb = argb; Bits = bits; Style = style;
        }

        public Fmt WithBits(int bits) { return new Fmt(Face, Twips, Argb, bits, Style); }
        public Fmt WithFace(string face) { return new Fmt(face, Twips, Argb, Bits, Style); }
        public Fmt WithTwips(int twips) { return new Fmt(Face, twips, Argb, Bits, Style); }
        public Fmt WithArgb(int argb) { return new Fmt(Face, Twips, argb, Bits, Style); }
        public string Key { get { return Face + "|" + Twips + "|" + Argb + "|" + Bits + "|" + Style; } }
        public Color Color { get { return Color.FromArgb(Argb); } }

        public FontStyle FontStyle
        {
            get
            {
                FontStyle s = FontStyle.Regular;
                if ((Bits & 2) != 0) s |= FontStyle.Bold;
                if ((Bits & 4) != 0) s |= FontStyle.Italic;
                if ((Bits & 1) != 0) s |= FontStyle.Underline;
                return s;
            }
        }
    }

    /// <summary>Identity of one table; every character inside the table points at it.</summary>
    internal sealed class Tbl { public int Id; }

    /// <summary>A picture object (size in twips).</summary>
    internal sealed class Pic { public int Id, W, H; public Image Img; }

    /// <summary>
    /// One character. C is the text character, '\n' (paragraph end), K.Cell, K.Row or K.Pic.
    /// List (0 none, 1 bullet, 2 numbered) is kept on paragraph ends ('\n', cell marks, the final
    /// sentinel). Width (twips) and Bord (pixels) are kept on cell marks.
    /// </summary>
    internal sealed class Ch
    {
        public char C;
        public int F, List, Width, Bord;
        public Tbl T;
        public Pic P;

        public Ch(char c, int f) { C = c; F = f; }
        public Ch Copy() { return (Ch)MemberwiseClone(); }
    }

    internal static class K
    {
        public const char Cell = '\u001F', Row = '\u001E', Pic = '\u0001';
        public const int Hidden = 64, Protect = 512, Locked = 576;
        public static bool IsBreak(char c) { return c == '\n' || c == Cell || c == Row; }
    }
}
