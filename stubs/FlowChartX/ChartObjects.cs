// Stand-in for MindFusion.FlowChartX written for this project (PelbeLio): the objects a chart holds
// (boxes, control hosts, groups), their collections and the selection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MindFusion.FlowChartX
{
    public abstract class ChartObject
    {
        internal FlowChart chart;
        internal int zIndex;
        internal long seq;
        internal Group masterGroup;   // the group this object is attached to
        bool locked;

        internal ChartObject(FlowChart chart) { this.chart = chart; }

        /// <summary>Locked objects can't be selected, moved, resized or deleted by the user.</summary>
        public bool Locked { get { return locked; } set { locked = value; chart.Invalidate(); } }

        /// <summary>Draw order: higher on top; equal values keep the creation order.</summary>
        public int ZIndex { get { return zIndex; } set { if (zIndex == value) return; zIndex = value; chart.ZOrderChanged(); } }

        public object Tag { get; set; }

        /// <summary>The group created by FlowChart.CreateGroup(this).</summary>
        public Group SubordinateGroup { get; internal set; }

        internal abstract RectangleF Rect { get; }
        internal virtual bool IsVisible { get { return true; } }
    }

    public abstract class Node : ChartObject
    {
        internal RectangleF rect;

        internal Node(FlowChart chart, RectangleF rect) : base(chart) { this.rect = rect; }

        internal override RectangleF Rect { get { return rect; } }

        /// <summary>Position and size in document units; attached objects and the hosted control follow.</summary>
        public RectangleF BoundingRect { get { return rect; } set { SetRect(value, true); } }

        internal void SetRect(RectangleF r, bool userMove)
        {
            if (r == rect) return;
            rect = r;
            if (userMove && masterGroup != null) masterGroup.UpdateOffset(this);
            if (SubordinateGroup != null) SubordinateGroup.Follow();
            OnRectChanged();
            chart.Invalidate();
        }

        internal virtual void OnRectChanged() { }
    }

    public class Box : Node
    {
        internal Color fillColor, textColor;
        internal Pen pen;
        internal string text = "";
        internal Font font;
        internal StringFormat textFormat;
        internal Image picture;
        internal ImageAlign picturePos;
        internal CustomDraw customDraw;
        internal HandlesStyle handlesStyle;
        internal bool transparent, visible = true;

        internal Box(FlowChart chart, RectangleF rect, Color fill, Pen pen, Font font, StringFormat format) : base(chart, rect)
        {
            fillColor = fill;
            textColor = Color.Black;
            this.pen = pen;
            this.font = font;
            textFormat = format;
        }

        internal override bool IsVisible { get { return visible; } }

        public Color FillColor { get { return fillColor; } set { fillColor = value; chart.Invalidate(); } }
        /// <summary>Frame colour; Color.Transparent draws no frame.</summary>
        public Color FrameColor { get { return pen.Color; } set { pen.Color = value; chart.Invalidate(); } }
        public Color TextColor { get { return textColor; } set { textColor = value; chart.Invalidate(); } }
        public string Text { get { return text; } set { text = value ?? ""; chart.Invalidate(); } }
        public Font Font { get { return font; } set { font = value ?? chart.Font; chart.Invalidate(); } }
        /// <summary>This box's own text format, a copy of the chart's at creation.</summary>
        public StringFormat TextFormat { get { return textFormat; } }
        public BoxStyle Style { get; set; }
        public HandlesStyle HandlesStyle { get { return handlesStyle; } set { handlesStyle = value; chart.Invalidate(); } }
        public CustomDraw CustomDraw { get { return customDraw; } set { customDraw = value; chart.Invalidate(); } }
        public Image Picture { get { return picture; } set { picture = value; chart.Invalidate(); } }
        public ImageAlign PicturePos { get { return picturePos; } set { picturePos = value; chart.Invalidate(); } }
        /// <summary>No fill and no frame; text and picture are still drawn.</summary>
        public bool Transparent { get { return transparent; } set { transparent = value; chart.Invalidate(); } }
        public bool Visible { get { return visible; } set { visible = value; chart.Invalidate(); } }
        public Pen Pen { get { return pen; } }

        public void FitSizeToPicture()
        {
            if (picture != null) Resize(picture.Width / FlowChart.PixelsPerMm, picture.Height / FlowChart.PixelsPerMm);
        }

        public void Resize(float width, float height)
        {
            SetRect(new RectangleF(rect.X, rect.Y, width, height), true);
        }

        /// <summary>Opens a text editor over the box (also when the chart's AllowInplaceEdit is false).</summary>
        public void BeginInplaceEdit() { chart.BeginInplaceEdit(this); }

        /// <summary>Closes this box's editor; with accept, sets Text and raises BoxTextEdited. No-op when no edit is open.</summary>
        public void EndInplaceEdit(bool accept) { chart.EndInplaceEdit(this, accept); }
    }

    public class ControlHost : Node
    {
        internal System.Windows.Forms.Control control;
        internal HostMouseAction mouseAction;

        internal ControlHost(FlowChart chart, RectangleF rect) : base(chart, rect) { }

        /// <summary>The hosted control, a child of the chart kept on the node's bounds; setting it replaces (and disposes) the old one.</summary>
        public System.Windows.Forms.Control Control
        {
            get { return control; }
            set { chart.SetHostControl(this, value); }
        }

        /// <summary>Nothing: the control takes its own mouse input. KeepTogether: the chart does (select, drag, double-click).</summary>
        public HostMouseAction CtrlMouseAction
        {
            get { return mouseAction; }
            set
            {
                if (value == mouseAction) return;
                chart.HookHost(this, false);
                mouseAction = value;
                chart.HookHost(this, true);
            }
        }

        public Color ShadowColor { get { return SystemColors.GrayText; } }

        internal override void OnRectChanged() { chart.PlaceHost(this); }
    }

    /// <summary>A main object and the objects attached to it, which keep their offset from one of its corners.</summary>
    public class Group
    {
        readonly ChartObject main;
        internal readonly List<ChartObject> attached = new List<ChartObject>();
        readonly List<int> corners = new List<int>();
        readonly List<SizeF> offsets = new List<SizeF>();

        internal Group(ChartObject main) { this.main = main; }

        public ChartObject MainObject { get { return main; } }

        /// <summary>A snapshot of the attached objects, in attach order.</summary>
        public ChartObjectCollection AttachedObjects { get { return new ChartObjectCollection(attached); } }

        /// <summary>Corner 0 is top-left, 1 top-right, 2 bottom-right, 3 bottom-left.</summary>
        public bool AttachToCorner(Node node, int corner)
        {
            if (node == null || node == main) return false;
            if (node.masterGroup != null) node.masterGroup.Detach(node);
            node.masterGroup = this;
            attached.Add(node);
            corners.Add(corner);
            offsets.Add(Offset(node, corner));
            return true;
        }

        PointF Corner(int corner)
        {
            RectangleF r = main.Rect;
            switch (corner & 3)
            {
                case 1: return new PointF(r.Right, r.Top);
                case 2: return new PointF(r.Right, r.Bottom);
                case 3: return new PointF(r.Left, r.Bottom);
                default: return r.Location;
            }
        }

        SizeF Offset(Node node, int corner)
        {
            PointF c = Corner(corner);
            return new SizeF(node.rect.X - c.X, node.rect.Y - c.Y);
        }

        internal void UpdateOffset(Node node)
        {
            int i = attached.IndexOf(node);
            if (i >= 0) offsets[i] = Offset(node, corners[i]);
        }

        internal void Follow()
        {
            for (int i = 0; i < attached.Count; i++)
            {
                Node n = attached[i] as Node;
                if (n != null) n.SetRect(new RectangleF(Corner(corners[i]) + offsets[i], n.rect.Size), false);
            }
        }

        internal void Detach(ChartObject obj)
        {
            int i = attached.IndexOf(obj);
            if (i < 0) return;
            attached.RemoveAt(i);
            corners.RemoveAt(i);
            offsets.RemoveAt(i);
            obj.masterGroup = null;
        }

        internal void DetachAll()
        {
            foreach (ChartObject o in attached) o.masterGroup = null;
            attached.Clear();
            corners.Clear();
            offsets.Clear();
        }
    }

    /// <summary>A read-only snapshot list of chart objects.</summary>
    public class ChartObjectCollection : ICollection
    {
        readonly List<ChartObject> list;

        internal ChartObjectCollection(IEnumerable<ChartObject> items) { list = new List<ChartObject>(items); }

        public int Count { get { return list.Count; } }
        public ChartObject this[int index] { get { return list[index]; } }
        public ChartObject GetAt(int index) { return list[index]; }
        public ChartObjectCollection Clone() { return new ChartObjectCollection(list); }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }

        void ICollection.CopyTo(Array array, int index) { ((ICollection)list).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }
    }

    /// <summary>The chart's control hosts.</summary>
    public class ControlHostCollection
    {
        readonly FlowChart chart;
        internal ControlHostCollection(FlowChart chart) { this.chart = chart; }

        /// <summary>Removes every host from the chart and detaches (without disposing) its control.</summary>
        public void Clear() { chart.ClearHosts(); }
    }

    public class Selection
    {
        readonly FlowChart chart;
        internal readonly List<ChartObject> items = new List<ChartObject>();

        internal Selection(FlowChart chart)
        {
            this.chart = chart;
            AllowMultiSel = true;
        }

        /// <summary>Ctrl/Shift-click and the rubber band select several objects.</summary>
        public bool AllowMultiSel { get; set; }
        /// <summary>Whether the rubber band also takes objects it only intersects.</summary>
        public bool IncludeItemsIfIntersect { get; set; }

        /// <summary>A snapshot of the selected objects, in selection order.</summary>
        public ChartObjectCollection Objects { get { return new ChartObjectCollection(items); } }

        public void Clear()
        {
            bool changed = false;
            foreach (ChartObject o in items.ToArray()) changed |= Remove(o, true);
            if (changed) chart.RaiseSelectionChanged();
        }

        public bool AddObject(ChartObject obj)
        {
            if (!Add(obj)) return false;
            chart.RaiseSelectionChanged();
            return true;
        }

        public void RemoveObject(ChartObject obj)
        {
            if (Remove(obj, true)) chart.RaiseSelectionChanged();
        }

        public bool ObjectInSelection(ChartObject obj) { return items.Contains(obj); }

        internal bool Add(ChartObject obj)
        {
            if (obj == null || obj.chart != chart || items.Contains(obj) || !chart.Contains(obj)) return false;
            items.Add(obj);
            if (chart.active == null || !items.Contains(chart.active)) chart.active = obj;
            chart.Invalidate();
            return true;
        }

        internal bool Remove(ChartObject obj, bool raiseDeselected)
        {
            if (!items.Remove(obj)) return false;
            if (chart.active == obj) chart.active = items.Count > 0 ? items[items.Count - 1] : null;
            chart.Invalidate();
            if (raiseDeselected) chart.RaiseDeselected(obj);
            return true;
        }
    }
}
