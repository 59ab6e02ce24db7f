// Stand-in for Crownwood.DotNetMagic written for this project: menu bar, menu commands and pop-up menus,
// built on MenuStrip / ToolStripMenuItem / ContextMenuStrip.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Common;

namespace Crownwood.DotNetMagic.Menus
{
    public enum Animation { System }

    /// <summary>Ordered list of menu commands; the same command (a separator) may occur many times.</summary>
    public class MenuCommandCollection
    {
        internal readonly List<MenuCommand> List = new List<MenuCommand>();
        private readonly Action changed;

        internal MenuCommandCollection(Action changed) { this.changed = changed; }

        public void Add(MenuCommand command)
        {
            List.Add(command);
            if (changed != null) changed();
        }
    }

    /// <summary>A menu item. Each occurrence in a menu gets its own visual item, kept in step with this object.</summary>
    public class MenuCommand
    {
        private readonly string text;
        private readonly MenuCommandCollection commands;
        private readonly List<ToolStripItem> items = new List<ToolStripItem>();
        private Shortcut shortcut = Shortcut.None;
        private ImageList imageList;
        private int imageIndex = -1;
        private bool enabled = true, isChecked;

        public MenuCommand(string text)
        {
            this.text = text;
            commands = new MenuCommandCollection(Rebuild);
        }

        public event EventHandler Click;

        public MenuCommandCollection MenuCommands { get { return commands; } }
        public string Description { get; set; }
        public object Tag { get; set; }

        public Shortcut Shortcut
        {
            get { return shortcut; }
            set { shortcut = value; Each(ApplyShortcut); }
        }

        public ImageList ImageList
        {
            get { return imageList; }
            set { imageList = value; Each(ApplyImage); }
        }

        public int ImageIndex
        {
            get { return imageIndex; }
            set { imageIndex = value; Each(ApplyImage); }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { if (enabled != value) { enabled = value; Each(m => m.Enabled = value); } }
        }

        public bool Checked
        {
            get { return isChecked; }
            set { if (isChecked != value) { isChecked = value; Each(m => m.Checked = value); } }
        }

        internal void RaiseClick()
        {
            if (Click != null) Click(this, EventArgs.Empty);
        }

        /// <summary>Creates a fresh visual item (and sub-items) for one occurrence of this command.</summary>
        internal ToolStripItem Build(PopupMenu popup)
        {
            ToolStripItem item;
            if (text == "-")
                item = new ToolStripSeparator();
            else
            {
                CommandItem mi = new CommandItem(popup);
                mi.Text = text;
                mi.Enabled = enabled;
                mi.Checked = isChecked;
                ApplyImage(mi);
                ApplyShortcut(mi);
                foreach (MenuCommand child in commands.List)
                    mi.DropDownItems.Add(child.Build(popup));
                if (popup != null) popup.Decorate(mi, commands.List.Count > 0);
                mi.Click += delegate
                {
                    if (commands.List.Count > 0) return;
                    if (mi.Popup != null) mi.Popup.Chosen = this;
                    else RaiseClick();
                };
                item = mi;
            }
            item.Tag = this;
            items.Add(item);
            return item;
        }

        /// <summary>Forgets the visual items of a collection (recursively) and clears it.</summary>
        internal static void Release(ToolStripItemCollection collection)
        {
            foreach (ToolStripItem item in collection)
            {
                MenuCommand command = item.Tag as MenuCommand;
                if (command != null) command.items.Remove(item);
                ToolStripMenuItem mi = item as ToolStripMenuItem;
                if (mi != null) Release(mi.DropDownItems);
            }
            collection.Clear();
        }

        private void Rebuild()
        {
            foreach (ToolStripItem item in items.ToArray())
            {
                CommandItem mi = item as CommandItem;
                if (mi == null) continue;
                Release(mi.DropDownItems);
                foreach (MenuCommand child in commands.List)
                    mi.DropDownItems.Add(child.Build(mi.Popup));
            }
        }

        private void Each(Action<ToolStripMenuItem> apply)
        {
            foreach (ToolStripItem item in items)
            {
                ToolStripMenuItem mi = item as ToolStripMenuItem;
                if (mi != null) apply(mi);
            }
        }

        private void ApplyImage(ToolStripMenuItem mi)
        {
            bool has = imageList != null && imageIndex >= 0 && imageIndex < imageList.Images.Count;
            mi.Image = has ? imageList.Images[imageIndex] : null;
        }

        private void ApplyShortcut(ToolStripMenuItem mi)
        {
            try { mi.ShortcutKeys = (Keys)shortcut; }
            catch (InvalidEnumArgumentException) { mi.ShortcutKeyDisplayString = shortcut.ToString(); }
        }

        /// <summary>Visual item of one occurrence; remembers the pop-up it belongs to (null on the menu bar).</summary>
        private sealed class CommandItem : ToolStripMenuItem
        {
            internal readonly PopupMenu Popup;
            internal CommandItem(PopupMenu popup) { Popup = popup; }
        }
    }

    /// <summary>Main menu bar. Shortcuts are handled by the ToolStripMenuItems, so they work with the menu closed.</summary>
    public class MenuControl : MenuStrip
    {
        private readonly MenuCommandCollection commands;

        public MenuControl()
        {
            commands = new MenuCommandCollection(Rebuild);
            Dock = DockStyle.Top;
        }

        public MenuCommandCollection MenuCommands { get { return commands; } }
        public bool AllowLayered { get; set; }
        public Animation AnimateStyle { get; set; }
        public int AnimateTime { get; set; }
        public LayoutDirection Direction { get; set; }
        public Color HighlightTextColor { get; set; }
        public bool IgnoreF10 { get; set; }
        public VisualStyle Style { get; set; }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            Form form = Parent as Form;
            if (form != null && form.MainMenuStrip == null && !IgnoreF10)
                form.MainMenuStrip = this;
        }

        private void Rebuild()
        {
            SuspendLayout();
            MenuCommand.Release(Items);
            foreach (MenuCommand command in commands.List)
                Items.Add(command.Build(null));
            ResumeLayout();
        }
    }

    /// <summary>Context menu shown modally by TrackPopup.</summary>
    public class PopupMenu
    {
        private readonly MenuCommandCollection commands = new MenuCommandCollection(null);
        internal MenuCommand Chosen;

        public MenuCommandCollection MenuCommands { get { return commands; } }
        public VisualStyle Style { get; set; }
        public Color BackColor { get; set; }
        public Color TextColor { get; set; }
        public Color HighlightColor { get; set; }
        public Color HighlightTextColor { get; set; }
        public Font Font { get; set; }

        /// <summary>
        /// Shows the menu at a screen point, waits until it closes, raises the chosen item's Click and returns
        /// it (null if dismissed). The wait is the modal loop of a tiny off-screen helper form: under Mono only
        /// the real message loop (not DoEvents) routes keys and outside clicks to an open ContextMenuStrip.
        /// </summary>
        public MenuCommand TrackPopup(Point screenPos)
        {
            if (commands.List.Count == 0) return null;
            Form owner = Form.ActiveForm;
            Control focused = owner;
            while (focused is ContainerControl && ((ContainerControl)focused).ActiveControl != null)
                focused = ((ContainerControl)focused).ActiveControl;
            ContextMenuStrip strip = new ContextMenuStrip();
            Decorate(strip);
            foreach (MenuCommand command in commands.List)
                strip.Items.Add(command.Build(this));
            Form helper = new Form();
            helper.FormBorderStyle = FormBorderStyle.None;
            helper.ShowInTaskbar = false;
            helper.StartPosition = FormStartPosition.Manual;
            helper.Bounds = new Rectangle(-200, -200, 1, 1);
            helper.Shown += delegate
            {
                if (owner != null) owner.Enabled = true; // the modal loop disabled it; keep it looking normal
                strip.Show(screenPos);
            };
            strip.Closed += delegate { helper.BeginInvoke((MethodInvoker)helper.Close); };
            Chosen = null;
            helper.ShowDialog(owner);
            helper.Dispose();
            MenuCommand.Release(strip.Items);
            strip.Dispose();
            if (owner != null && !owner.IsDisposed)
            {
                owner.Activate();
                if (focused != null && !focused.IsDisposed) focused.Focus();
            }
            MenuCommand result = Chosen;
            Chosen = null;
            if (result != null) result.RaiseClick();
            return result;
        }

        internal void Decorate(ToolStripMenuItem item, bool hasChildren)
        {
            if (Font != null) item.Font = Font;
            if (!TextColor.IsEmpty) item.ForeColor = TextColor;
            if (hasChildren) Decorate(item.DropDown);
        }

        private void Decorate(ToolStrip strip)
        {
            if (Font != null) strip.Font = Font;
            if (!BackColor.IsEmpty) strip.BackColor = BackColor;
            if (!BackColor.IsEmpty || !HighlightColor.IsEmpty || !TextColor.IsEmpty || !HighlightTextColor.IsEmpty)
                strip.Renderer = new ColorRenderer(this);
        }

        /// <summary>Draws the pop-up in the colours set on the PopupMenu.</summary>
        private sealed class ColorRenderer : ToolStripProfessionalRenderer
        {
            private readonly PopupMenu menu;
            internal ColorRenderer(PopupMenu menu) { this.menu = menu; }

            protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
            {
                if (menu.BackColor.IsEmpty) base.OnRenderToolStripBackground(e);
                else Fill(e.Graphics, menu.BackColor, e.AffectedBounds);
            }

            protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
            {
                if (menu.BackColor.IsEmpty) base.OnRenderImageMargin(e);
            }

            protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
            {
                if (e.Item.Selected && e.Item.Enabled && !menu.HighlightColor.IsEmpty)
                    Fill(e.Graphics, menu.HighlightColor, new Rectangle(Point.Empty, e.Item.Size));
                else
                    base.OnRenderMenuItemBackground(e);
            }

            protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
            {
                Color color = e.Item.Selected ? menu.HighlightTextColor : menu.TextColor;
                if (!color.IsEmpty && e.Item.Enabled) e.TextColor = color;
                base.OnRenderItemText(e);
            }

            private static void Fill(Graphics g, Color color, Rectangle r)
            {
                using (SolidBrush brush = new SolidBrush(color)) g.FillRectangle(brush, r);
            }
        }
    }
}
