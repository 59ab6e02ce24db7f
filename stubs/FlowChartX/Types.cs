// Stand-in for MindFusion.FlowChartX written for this project (PelbeLio): enums, delegates, event
// arguments and the small value classes the screen designer passes to the chart.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace MindFusion.FlowChartX
{
    /// <summary>
    /// Declares the option enums and event delegates of a chart that raises events for boxes,
    /// hosted controls, selection and document mouse positions. It also declares the argument
    /// classes for those events, plus brushes and pens built from strings and the print settings.
    /// Every argument class has an internal constructor, so only this assembly creates them, and
    /// their values are read-only. Handlers can reply only through Confirm, which starts true, and
    /// through Handled. Colors are hex strings, and pens are semicolon-separated strings of width,
    /// color and dash index.
    /// </summary>
    public enum BehaviorType { FlowChart }
    public enum ModificationStyle { SelectedOnly, AutoHandles }
    public enum RestrictToDoc { NoRestriction }
    public enum ShadowsStyle { None }
    public enum BoxStyle { Rectangle }
    public enum HandlesStyle { SquareHandles, InvisibleHandles, BoundingBox }
    public enum CustomDraw { None, Additional, AdditionalOverlay, Replace }
    public enum ImageAlign { TopLeft, Stretch }
    public enum HostMouseAction { Nothing, KeepTogether }

    public delegate void BoxCustomDraw(object sender, BoxDrawArgs e);
    public delegate void BoxConfirmation(object sender, BoxConfirmArgs e);
    public delegate void BoxMouseEvent(object sender, BoxMouseArgs e);
    public delegate void BoxEvent(object sender, BoxEventArgs e);
    public delegate void BoxTextEditedEvent(object sender, BoxTextArgs e);
    public delegate void ControlHostPaint(object sender, ControlPaintArgs e);
    public delegate void ControlHostConfirmation(object sender, ControlHostConfirmArgs e);
    public delegate void ControlHostMouseEvent(object sender, ControlHostMouseArgs e);
    public delegate void ControlHostEvent(object sender, ControlHostEventArgs e);
    public delegate void SelectionEvent(object sender, EventArgs e);
    public delegate void DocMouseEvent(object sender, MousePosArgs e);

    public class BoxEventArgs : EventArgs
    {
        internal BoxEventArgs(Box box) { Box = box; }
        public Box Box { get; private set; }
    }

    /// <summary>X and Y are relative to the box's top left corner; DocumentPos is in document units.</summary>
    public class BoxMouseArgs : BoxEventArgs
    {
        internal BoxMouseArgs(Box box, PointF docPos) : base(box)
        {
            DocumentPos = docPos;
            X = docPos.X - box.BoundingRect.X;
            Y = docPos.Y - box.BoundingRect.Y;
        }
        public float X { get; private set; }
        public float Y { get; private set; }
        public PointF DocumentPos { get; private set; }
    }

    public class BoxConfirmArgs : BoxEventArgs
    {
        internal BoxConfirmArgs(Box box) : base(box) { Confirm = true; }
        public bool Confirm { get; set; }
    }

    public class BoxTextArgs : BoxEventArgs
    {
        internal BoxTextArgs(Box box, string newText) : base(box) { NewText = newText; }
        public string NewText { get; private set; }
    }

    public class BoxDrawArgs : BoxEventArgs
    {
        internal BoxDrawArgs(Box box, Graphics g, RectangleF bounds) : base(box) { Graphics = g; Bounds = bounds; }
        public Graphics Graphics { get; private set; }
        public RectangleF Bounds { get; private set; }
        public bool Shadow { get { return false; } }
    }

    public class ControlHostEventArgs : EventArgs
    {
        internal ControlHostEventArgs(ControlHost host) { ControlHost = host; }
        public ControlHost ControlHost { get; private set; }
    }

    public class ControlHostMouseArgs : ControlHostEventArgs
    {
        internal ControlHostMouseArgs(ControlHost host) : base(host) { }
    }

    public class ControlHostConfirmArgs : ControlHostEventArgs
    {
        internal ControlHostConfirmArgs(ControlHost host) : base(host) { Confirm = true; }
        public bool Confirm { get; set; }
    }

    public class ControlPaintArgs : ControlHostEventArgs
    {
        internal ControlPaintArgs(ControlHost host, Graphics g, RectangleF rect) : base(host) { Graphics = g; PaintRect = rect; }
        public Graphics Graphics { get; private set; }
        public RectangleF PaintRect { get; private set; }
        public bool Handled { get; set; }
    }

    public class MousePosArgs : EventArgs
    {
        internal MousePosArgs(PointF docPos) { DocumentPos = docPos; }
        internal PointF DocumentPos { get; private set; }
    }

    /// <summary>A brush given as "#AARRGGBB" (or "#RRGGBB").</summary>
    public class SolidBrush
    {
        internal readonly Color Color;
        public SolidBrush(string color) { Color = ParseColor(color); }

        internal static Color ParseColor(string s)
        {
            s = (s ?? "").Trim().TrimStart('#');
            uint v;
            if (!uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) return Color.Black;
            if (s.Length <= 6) v |= 0xFF000000;
            return Color.FromArgb(unchecked((int)v));
        }
    }

    /// <summary>A pen given as "width;#AARRGGBB;dash;...".</summary>
    public class Pen
    {
        internal float Width;
        internal Color Color = Color.Black;
        internal DashStyle Dash = DashStyle.Solid;

        public Pen(string pen)
        {
            string[] parts = (pen ?? "").Split(';');
            float w;
            int d;
            if (parts.Length > 0 && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out w)) Width = w;
            if (parts.Length > 1 && parts[1].Length > 0) Color = SolidBrush.ParseColor(parts[1]);
            if (parts.Length > 2 && int.TryParse(parts[2], out d) && d >= 0 && d <= 4) Dash = (DashStyle)d;
        }

        internal Pen(float width, Color color, DashStyle dash) { Width = width; Color = color; Dash = dash; }

        /// <summary>A System.Drawing pen; width 0 is one pixel at any scale.</summary>
        public System.Drawing.Pen CreateGDIPen()
        {
            System.Drawing.Pen p = new System.Drawing.Pen(Color, Width);
            p.DashStyle = Dash;
            return p;
        }
    }

    public class PrintOptions
    {
        internal PrintOptions() { DocumentName = ""; HeaderFormat = ""; }
        public string DocumentName { get; set; }
        /// <summary>Header text of each page; %D is the document name and %P the page number.</summary>
        public string HeaderFormat { get; set; }
    }
}
