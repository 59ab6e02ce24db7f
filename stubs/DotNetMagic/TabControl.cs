// Stand-in for Crownwood.DotNetMagic written for this project: tab control and tab pages,
// built on System.Windows.Forms.TabControl (each page is hosted in a WinForms TabPage).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WF = System.Windows.Forms;

namespace Crownwood.DotNetMagic.Controls
{
    public enum OfficeStyle { Arctic }

    public delegate void SelectTabHandler(TabControl sender, TabPage oldPage, TabPage newPage);

    /// <summary>A page: a panel whose title, image and tooltip show on its tab.</summary>
    public class TabPage : Panel
    {
        internal readonly WF.TabPage Host = new WF.TabPage();
        internal TabControl Owner;
        private string title = "", toolTip = "";
        private int imageIndex = -1;

        public TabPage()
        {
            Dock = DockStyle.Fill;
            Host.Controls.Add(this);
        }

        public string Title { get { return title; } set { title = value ?? ""; Host.Text = title; } }
        public string ToolTip { get { return toolTip; } set { toolTip = value ?? ""; Host.ToolTipText = toolTip; } }
        public int ImageIndex { get { return imageIndex; } set { imageIndex = value; Host.ImageIndex = value; } }

        /// <summary>True when this is the selected page; setting true selects it.</summary>
        public bool Selected
        {
            get { return Owner != null && Owner.SelectedTab == this; }
            set { if (value && Owner != null) Owner.SelectedTab = this; }
        }

        /// <summary>
        /// These six colours are only stored in this stub and never reach the hosted WinForms tab,
        /// whereas in DotNetMagic they set how inactive and selected tabs are painted.
        /// </summary>
        public Color InactiveBackColor { get; set; }
        public Color InactiveTextBackColor { get; set; }
        public Color InactiveTextColor { get; set; }
        public Color SelectBackColor { get; set; }
        public Color SelectTextBackColor { get; set; }
        public Color SelectTextColor { get; set; }
    }

    /// <summary>Tab control; selection changes (by the user or in code) raise SelectionChanging then SelectionChanged.</summary>
    public class TabControl : Control
    {
        private readonly WF.TabControl tabs = new WF.TabControl();
        private readonly TabPageCollection pages;
        private TabPage current;
        private int pendingIndex;

        public TabControl()
        {
            pages = new TabPageCollection(this);
            tabs.Dock = DockStyle.Fill;
            tabs.SelectedIndexChanged += delegate { ChangeTo(tabs.SelectedTab == null ? null : (TabPage)tabs.SelectedTab.Controls[0]); };
            Controls.Add(tabs);
        }

        public event SelectTabHandler SelectionChanging;
        public event SelectTabHandler SelectionChanged;

        public TabPageCollection TabPages { get { return pages; } }
        public ImageList ImageList { get { return tabs.ImageList; } set { tabs.ImageList = value; } }
        public bool PositionTop { get { return tabs.Alignment == TabAlignment.Top; } set { tabs.Alignment = value ? TabAlignment.Top : TabAlignment.Bottom; } }
        public bool TextTips { get { return tabs.ShowToolTips; } set { tabs.ShowToolTips = value; } }
        /// <summary>
        /// OfficeDockSides, OfficeHeaderBorder, ShowDropSelect and OfficeStyle are only stored here
        /// and change nothing on screen, unlike DotNetMagic, where they alter how the control
        /// looks.
        /// </summary>
        public bool OfficeDockSides { get; set; }
        public bool OfficeHeaderBorder { get; set; }
        public bool ShowDropSelect { get; set; }
        public OfficeStyle OfficeStyle { get; set; }

        public TabPage SelectedTab
        {
            get { return current; }
            set { ChangeTo(value); }
        }

        public int SelectedIndex
        {
            get { return current == null ? -1 : pages.List.IndexOf(current); }
            set
            {
                pendingIndex = value;
                if (value >= 0 && value < pages.List.Count) ChangeTo(pages.List[value]);
            }
        }

        /// <summary>Makes page the current one, raising the events when it changes.</summary>
        private void ChangeTo(TabPage page)
        {
            if (page == null || page == current || page.Owner != this) return;
            TabPage old = current;
            if (SelectionChanging != null) SelectionChanging(this, old, page);
            current = page;
            if (tabs.SelectedTab != page.Host) tabs.SelectedTab = page.Host;
            if (SelectionChanged != null) SelectionChanged(this, old, page);
        }

        /// <summary>After pages are added: selects the index set beforehand (designer), or the first page.</summary>
        private void PagesAdded()
        {
            int index = pendingIndex >= 0 && pendingIndex < pages.List.Count ? pendingIndex : 0;
            if (pages.List.Count > 0 && (current == null || pendingIndex > 0)) ChangeTo(pages.List[index]);
            pendingIndex = -1;
        }

        public class TabPageCollection : IEnumerable
        {
            internal readonly List<TabPage> List = new List<TabPage>();
            private readonly TabControl owner;
            internal TabPageCollection(TabControl owner) { this.owner = owner; }

            private void Add(TabPage page)
            {
                if (page.Owner != null) return;
                page.Owner = owner;
                List.Add(page);
                owner.tabs.TabPages.Add(page.Host);
            }

            public void AddRange(TabPage[] range)
            {
                foreach (TabPage page in range) Add(page);
                owner.PagesAdded();
            }

            public IEnumerator GetEnumerator() { return List.GetEnumerator(); }
        }
    }
}
