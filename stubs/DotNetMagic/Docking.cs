// Stand-in for Crownwood.DotNetMagic written for this project: docking manager. Contents are shown in
// zones docked left or right between the outer control (toolbar) and the inner control, each zone a
// captioned panel with a WinForms TabControl (one tab per visible content) and a splitter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Common;
using WF = System.Windows.Forms;

namespace Crownwood.DotNetMagic.Docking
{
    public enum State { DockLeft, DockRight }

    /// <summary>A dockable panel wrapping one control; the title is its key and caption.</summary>
    public class Content
    {
        internal readonly string Title;
        internal readonly WF.TabPage Page;
        internal Zone Zone;
        internal State Side = State.DockLeft;

        internal Content(Control control, string title)
        {
            Control = control;
            Title = title;
            Page = new WF.TabPage(title);
            Page.Tag = this;
            control.Dock = DockStyle.Fill;
            Page.Controls.Add(control);
        }

        public Control Control { get; private set; }
        public bool Visible { get; internal set; }
    }

    public class ContentCollection : IEnumerable
    {
        internal readonly List<Content> List = new List<Content>();

        public Content Add(Control control, string title)
        {
            Content content = new Content(control, title);
            List.Add(content);
            return content;
        }

        public Content this[string title] { get { return List.Find(c => c.Title == title); } }

        public IEnumerator GetEnumerator() { return List.GetEnumerator(); }
    }

    /// <summary>The window of a zone (its tabbed content area).</summary>
    public class WindowContent
    {
        internal WindowContent(Zone zone) { ParentZone = zone; }
        public Zone ParentZone { get; private set; }
    }

    /// <summary>A docked column at one side of the form; shows its visible contents as tabs.</summary>
    public class Zone
    {
        internal readonly State Side;
        internal readonly Panel Panel = new Panel();
        internal readonly Splitter Splitter = new Splitter();
        internal readonly List<Content> Contents = new List<Content>();
        internal readonly WindowContent Window;
        private readonly WF.TabControl tabs = new WF.TabControl();
        private readonly Label caption = new Label();

        internal Zone(DockingManager manager, State side)
        {
            Side = side;
            Window = new WindowContent(this);
            DockStyle dock = side == State.DockLeft ? DockStyle.Left : DockStyle.Right;
            Panel.Dock = dock;
            Panel.Width = 220;
            Splitter.Dock = dock;
            tabs.Dock = DockStyle.Fill;
            tabs.Alignment = TabAlignment.Bottom;
            tabs.SelectedIndexChanged += delegate { UpdateCaption(); };
            Label close = new Label();
            close.Text = "x";
            close.Dock = DockStyle.Right;
            close.Width = 18;
            close.TextAlign = ContentAlignment.MiddleCenter;
            close.Cursor = Cursors.Hand;
            close.Click += delegate { if (tabs.SelectedTab != null) manager.HideContent((Content)tabs.SelectedTab.Tag); };
            caption.Dock = DockStyle.Top;
            caption.Height = 20;
            caption.TextAlign = ContentAlignment.MiddleLeft;
            caption.BackColor = SystemColors.ActiveCaption;
            caption.ForeColor = SystemColors.ActiveCaptionText;
            caption.Controls.Add(close);
            Panel.Controls.Add(tabs);
            Panel.Controls.Add(caption);
        }

        /// <summary>Shows the visible contents as tabs (selecting select, else keeping the selection); hides an empty zone.</summary>
        internal void Refresh(Content select)
        {
            if (select == null && tabs.SelectedTab != null) select = (Content)tabs.SelectedTab.Tag;
            tabs.SuspendLayout();
            tabs.TabPages.Clear();
            foreach (Content content in Contents)
                if (content.Visible) tabs.TabPages.Add(content.Page);
            if (select != null && select.Visible && select.Zone == this) tabs.SelectedTab = select.Page;
            tabs.ResumeLayout();
            Panel.Visible = Splitter.Visible = tabs.TabPages.Count > 0;
            UpdateCaption();
        }

        private void UpdateCaption()
        {
            caption.Text = tabs.SelectedTab == null ? "" : " " + tabs.SelectedTab.Text;
        }
    }

    /// <summary>Docks contents left and right of the inner control, inside the outer control.</summary>
    public class DockingManager
    {
        private const string Header = "Crownwood.DotNetMagic stand-in layout 1";
        private readonly ContainerControl host;
        private readonly ContentCollection contents = new ContentCollection();
        private readonly List<Zone> zones = new List<Zone>();
        private Control inner, outer;

        public DockingManager(ContainerControl host, VisualStyle style)
        {
            this.host = host;
        }

        public ContentCollection Contents { get { return contents; } }
        public Control InnerControl { get { return inner; } set { inner = value; Arrange(); } }
        public Control OuterControl { get { return outer; } set { outer = value; Arrange(); } }

        public WindowContent AddContentWithState(Content content, State state)
        {
            Zone zone = CreateZone(state);
            Place(content, zone, 0);
            return zone.Window;
        }

        public WindowContent AddContentToZone(Content content, Zone zone, int index)
        {
            Place(content, zone, index);
            return zone.Window;
        }

        public void ShowContent(Content content)
        {
            if (content.Zone == null)
            {
                Zone zone = zones.Find(z => z.Side == content.Side) ?? CreateZone(content.Side);
                Place(content, zone, zone.Contents.Count);
                return;
            }
            content.Visible = true;
            content.Zone.Refresh(content);
        }

        public void HideContent(Content content)
        {
            content.Visible = false;
            if (content.Zone != null) content.Zone.Refresh(null);
        }

        /// <summary>Stores the zones (side, width) and for each content its zone and visibility.</summary>
        public byte[] SaveConfigToArray()
        {
            StringBuilder text = new StringBuilder(Header + "\n");
            foreach (Zone zone in zones)
                text.Append("Z\t" + zone.Side + "\t" + zone.Panel.Width + "\n");
            foreach (Content content in contents.List)
                text.Append("C\t" + zones.IndexOf(content.Zone) + "\t" + Uri.EscapeDataString(content.Title) + "\t" + (content.Visible ? 1 : 0) + "\n");
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        /// <summary>Restores a layout written by SaveConfigToArray; anything else (foreign or damaged data) is ignored.</summary>
        public void LoadConfigFromArray(byte[] data)
        {
            List<State> sides = new List<State>();
            List<int> widths = new List<int>();
            List<string[]> records = new List<string[]>();
            try
            {
                string[] lines = Encoding.UTF8.GetString(data).Split('\n');
                if (lines[0] != Header) return;
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] f = lines[i].Split('\t');
                    if (f[0] == "Z" && f.Length == 3)
                    {
                        State side = (State)Enum.Parse(typeof(State), f[1]);
                        if (!Enum.IsDefined(typeof(State), side)) return;
                        sides.Add(side);
                        widths.Add(int.Parse(f[2]));
                    }
                    else if (f[0] == "C" && f.Length == 4)
                    {
                        int zone = int.Parse(f[1]);
                        if (zone < -1 || zone >= sides.Count || (f[3] != "0" && f[3] != "1")) return;
                        f[2] = Uri.UnescapeDataString(f[2]);
                        records.Add(f);
                    }
                    else if (lines[i].Length > 0) return;
                }
            }
            catch (Exception) { return; }

            List<Zone> targets = new List<Zone>();
            for (int i = 0; i < sides.Count; i++)
            {
                Zone zone = zones.Find(z => z.Side == sides[i] && !targets.Contains(z)) ?? CreateZone(sides[i]);
                if (widths[i] > 20) zone.Panel.Width = widths[i];
                targets.Add(zone);
            }
            foreach (string[] f in records)
            {
                Content content = contents[f[2]];
                if (content == null) continue;
                int zone = int.Parse(f[1]);
                if (zone >= 0) Place(content, targets[zone], int.MaxValue);
                content.Visible = f[3] == "1";
            }
            foreach (Zone zone in zones) zone.Refresh(null);
        }

        private Zone CreateZone(State side)
        {
            Zone zone = new Zone(this, side);
            zones.Add(zone);
            host.Controls.Add(zone.Panel);
            host.Controls.Add(zone.Splitter);
            zone.Refresh(null);
            Arrange();
            return zone;
        }

        /// <summary>Moves content into zone at index (clamped) and shows it.</summary>
        private void Place(Content content, Zone zone, int index)
        {
            Zone old = content.Zone;
            if (old != null) old.Contents.Remove(content);
            zone.Contents.Insert(Math.Max(0, Math.Min(index, zone.Contents.Count)), content);
            content.Zone = zone;
            content.Side = zone.Side;
            content.Visible = true;
            if (old != null && old != zone) old.Refresh(null);
            zone.Refresh(content);
        }

        /// <summary>
        /// Orders the host's children for docking (higher index docks first): outer control, then the
        /// zones in creation order, each followed by its splitter, then the inner control.
        /// </summary>
        private void Arrange()
        {
            if (host == null) return;
            host.SuspendLayout();
            int top = -1;
            foreach (Zone zone in zones)
            {
                MoveAboveInner(zone.Panel);
                MoveAboveInner(zone.Splitter);
            }
            foreach (Zone zone in zones) top = Math.Max(top, host.Controls.GetChildIndex(zone.Panel));
            if (outer != null && outer.Parent == host && top >= 0 && host.Controls.GetChildIndex(outer) < top)
                host.Controls.SetChildIndex(outer, top);
            host.ResumeLayout(true);
        }

        private void MoveAboveInner(Control control)
        {
            int at = inner != null && inner.Parent == host ? host.Controls.GetChildIndex(inner) + 1 : 0;
            if (host.Controls.GetChildIndex(control) < at) at--;
            host.Controls.SetChildIndex(control, at);
        }
    }
}
