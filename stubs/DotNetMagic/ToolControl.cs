// Stand-in for Crownwood.DotNetMagic written for this project: toolbar and its button/separator commands,
// built on ToolStrip / ToolStripButton.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Common;
using Crownwood.DotNetMagic.Controls.Command;

namespace Crownwood.DotNetMagic.Controls.Command
{
    public enum ButtonStyle { PushButton, ToggleButton }

    /// <summary>Common base of toolbar commands; each occurrence on a toolbar gets a fresh visual item.</summary>
    public abstract class CommandBase
    {
        internal abstract ToolStripItem CreateItem();
    }

    public class SeparatorCommand : CommandBase
    {
        internal override ToolStripItem CreateItem() { return new ToolStripSeparator(); }
    }

    public class ButtonCommand : CommandBase
    {
        private readonly List<ToolStripButton> items = new List<ToolStripButton>();
        private Image image;
        private string tooltip, text = "";
        private bool pushed, enabled = true;

        public event EventHandler Click;

        public ButtonStyle ButtonStyle { get; set; }
        public Image Image { get { return image; } set { image = value; Update(); } }
        public string Tooltip { get { return tooltip; } set { tooltip = value; Update(); } }
        public string Text { get { return text; } set { text = value ?? ""; Update(); } }
        public bool Pushed { get { return pushed; } set { if (pushed != value) { pushed = value; Update(); } } }
        public bool Enabled { get { return enabled; } set { if (enabled != value) { enabled = value; Update(); } } }

        internal override ToolStripItem CreateItem()
        {
            ToolStripButton button = new ToolStripButton();
            items.Add(button);
            Apply(button);
            button.Click += delegate
            {
                if (ButtonStyle == ButtonStyle.ToggleButton) Pushed = !Pushed;
                if (Click != null) Click(this, EventArgs.Empty);
            };
            return button;
        }

        private void Update()
        {
            foreach (ToolStripButton button in items) Apply(button);
        }

        private void Apply(ToolStripButton button)
        {
            button.Image = image;
            button.Text = text;
            button.ToolTipText = tooltip;
            button.DisplayStyle = text.Length == 0 ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText;
            button.Checked = pushed;
            button.Enabled = enabled;
        }
    }
}

namespace Crownwood.DotNetMagic.Controls
{
    /// <summary>Toolbar; docks to the top with its natural height.</summary>
    public class ToolControl : ToolStrip, ISupportInitialize
    {
        private readonly CommandBaseCollection commands;

        public ToolControl()
        {
            commands = new CommandBaseCollection(this);
            Dock = DockStyle.Top;
            GripStyle = ToolStripGripStyle.Hidden;
        }

        public CommandBaseCollection Commands { get { return commands; } }
        /// <summary>
        /// Style is only stored in this stub and does not change how the toolbar paints, unlike
        /// DotNetMagic, where it picks the visual style used.
        /// </summary>
        public VisualStyle Style { get; set; }

        /// <summary>Keeps the natural height when docked top or bottom, whatever size the designer sets.</summary>
        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            if (Dock == DockStyle.Top || Dock == DockStyle.Bottom) height = PreferredSize.Height;
            base.SetBoundsCore(x, y, width, height, specified);
        }

        protected override void OnItemAdded(ToolStripItemEventArgs e)
        {
            base.OnItemAdded(e);
            Height = PreferredSize.Height;
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }

        public class CommandBaseCollection
        {
            private readonly ToolControl owner;
            internal CommandBaseCollection(ToolControl owner) { this.owner = owner; }

            public void Add(CommandBase command)
            {
                owner.Items.Add(command.CreateItem());
            }
        }
    }
}
