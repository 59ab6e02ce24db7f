/*
 * Models a tree control: a hierarchy of tree items plus display flags for scrolling, checkboxes,
 * plus/minus signs and root lines. It also holds an enabled flag, a selection path, and jump-to,
 * font and text-color settings. New instances start with a sample three-node tree and a selection
 * on one child. Clone goes through the copy constructor, which copies the item collection through
 * its own Clone. The item collection is watched for child changes in both constructors and again
 * after deserialization, and SelectionPath values pass through FixUpPath before they are stored.
 */
using IxteTor;
using IxteTor.Change;
using IxteTor.Serialize;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;


namespace ZalbeDor.Widget
{
  [Serializable]
  public class TreeWidgetModel : WidgetModel, IEnabledProperty, IJumpToProperty, IFontProperty
  {
    /// <summary>
    /// Separator between node names in SelectionPath; FixUpPath and the default path write the same
    /// backslash as a literal.
    /// </summary>
    public const char PathSeparator = '\\';
    private TreeItemModelCollection treeItems;
    private bool scrollable;
    private bool hasCheckboxes;
    private bool hasPlusMinus;
    private bool hasRootLines;
    [DeserializationDefaultValue(true)]
    private bool enabled;
    private string selectionPath;

    /// <summary>
    /// The tree items are cloned rather than shared, so edits to the copy do not reach the source.
    /// The as cast yields null if Clone returns another type. AddAllWatches runs last, once the
    /// cloned collection is assigned.
    /// </summary>
    protected TreeWidgetModel(TreeWidgetModel treeWidgetModel)
      : base(treeWidgetModel)
    {
      using (new IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
      {
        this.treeItems = treeWidgetModel.treeItems.Clone() as TreeItemModelCollection;
        this.scrollable = treeWidgetModel.scrollable;
        this.hasCheckboxes = treeWidgetModel.hasCheckboxes;
        this.hasPlusMinus = treeWidgetModel.hasPlusMinus;
        this.hasRootLines = treeWidgetModel.hasRootLines;
        this.enabled = treeWidgetModel.enabled;
        this.selectionPath = treeWidgetModel.selectionPath;
        this.AddAllWatches();
      }
    }

    public TreeWidgetModel()
      : base("Tree")
    {
      using (new IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
      {
        // Default size 40 by 60.
        this.Size = new Size(40, 60);
        this.treeItems = new TreeItemModelCollection();
        this.scrollable = true;
        this.hasCheckboxes = false;
        this.hasPlusMinus = true;
        this.hasRootLines = true;
        this.enabled = true;
        this.selectionPath = "";
        // Items are added before AddAllWatches; AddDefaultTreeItems also sets the selection path.
        this.AddDefaultTreeItems();
        this.AddAllWatches();
      }
    }

    /// <summary>
    /// Builds Node 1 holding Child A, Child B, Child C and Child D, where Child C holds Child 1 to
    /// Child 3. Then adds Node 2 holding Child E and Child F, then an empty Node 3.
    /// </summary>
    private void AddDefaultTreeItems()
    {
      TreeItemModel treeItemModel = new TreeItemModel("Node 1");
      this.treeItems.Add(treeItemModel);
      treeItemModel.TreeItems.Add(new TreeItemModel("Child A"));
      treeItemModel.TreeItems.Add(new TreeItemModel("Child B"));
      TreeItemModel treeItemModel1 = new TreeItemModel("Child C");
      treeItemModel.TreeItems.Add(treeItemModel1);
      treeItemModel1.TreeItems.Add(new TreeItemModel("Child 1"));
      treeItemModel1.TreeItems.Add(new TreeItemModel("Child 2"));
      treeItemModel1.TreeItems.Add(new TreeItemModel("Child 3"));
      treeItemModel.TreeItems.Add(new TreeItemModel("Child D"));
      treeItemModel = new TreeItemModel("Node 2");
      this.treeItems.Add(treeItemModel);
      treeItemModel.TreeItems.Add(new TreeItemModel("Child E"));
      treeItemModel.TreeItems.Add(new TreeItemModel("Child F"));
      treeItemModel = new TreeItemModel("Node 3");
      this.treeItems.Add(treeItemModel);
      // Assigned directly, bypassing FixUpPath; the value already starts with the separator and
      // selects Child C under Node 1.
      this.selectionPath = "\\Node 1\\Child C";
    }

    public override object Clone()
    {
      return (object) new TreeWidgetModel(this);
    }

    internal override void Upgrade()
    {
      base.Upgrade();
      this.treeItems.Upgrade();
    }

    [Editor(typeof (ReentrantCollectionEditor), typeof (UITypeEditor))]
    [Description("The tree items for this tree.")]
    public TreeItemModelCollection TreeItems
    {
      get
      {
        return this.treeItems;
      }
    }

    [Description("Do you want to display scrollbars when necessary?")]
    public bool Scrollable
    {
      get
      {
        return this.scrollable;
      }
      set
      {
        this.UpdateValue("Scrollable", ref this.scrollable, value);
      }
    }

    [Description("Do you want a checkbox next to each node?")]
    public bool HasCheckboxes
    {
      get
      {
        return this.hasCheckboxes;
      }
      set
      {
        this.UpdateValue("HasCheckboxes", ref this.hasCheckboxes, value);
      }
    }

    [Description("Do you want to show +/- next to each node with children?")]
    public bool HasPlusMinus
    {
      get
      {
        return this.hasPlusMinus;
      }
      set
      {
        this.UpdateValue("HasPlusMinus", ref this.hasPlusMinus, value);
      }
    }

    [Description("Do you want to show lines to the root?")]
    public bool HasRootLines
    {
      get
      {
        return this.hasRootLines;
      }
      set
      {
        this.UpdateValue("HasRootLines", ref this.hasRootLines, value);
      }
    }

    [Description("The path to the selection. For example, \"\\Animal\\Tiger\" selects the \"Tiger\" node which is a child of \"Animal\". An empty string means nothing is selected.")]
    public string SelectionPath
    {
      get
      {
        return this.selectionPath;
      }
      set
      {
        string newValue = this.FixUpPath(value);
        this.UpdateValue("SelectionPath", ref this.selectionPath, newValue);
      }
    }

    /// <summary>
    /// Null is returned unchanged. Otherwise surrounding whitespace is trimmed and a missing
    /// leading separator is added, while an empty result stays empty, meaning no selection.
    /// Example: Animal\Tiger with spaces around it becomes \Animal\Tiger, and \Animal is kept as
    /// is.
    /// </summary>
    private string FixUpPath(string path)
    {
      string str = path;
      if (str != null)
      {
        str = str.Trim();
        if (str.Length > 0 && str[0] != '\\')
          str = '\\'.ToString() + str;
      }
      return str;
    }

    private void AddAllWatches()
    {
      this.WatchChildModelChange((BaseModelCollection) this.treeItems);
    }

    /// <summary>
    /// base.OnDeserialization runs first; the watch on the tree items is then added again, since no
    /// constructor ran.
    /// </summary>
    public override void OnDeserialization(object sender)
    {
      base.OnDeserialization(sender);
      this.AddAllWatches();
    }

    [Description("Indicates whether the control is enabled.")]
    public bool Enabled
    {
      get
      {
        return this.enabled;
      }
      set
      {
        this.UpdateValue("Enabled", ref this.enabled, value);
      }
    }

    /// <summary>
    /// JumpTo, Font and TextColor read and write fields declared in a base class: jumpToScreenName,
    /// font and textColor.
    /// </summary>
    [Description("The screen to go to when a node is selected.")]
    [TypeConverter(typeof (ScreenModelConverter))]
    public string JumpTo
    {
      get
      {
        return this.jumpToScreenName;
      }
      set
      {
        this.UpdateValue("JumpTo", ref this.jumpToScreenName, value);
      }
    }

    [Description("The font, size, and style for the text. Click on '+' to access individual values, or click on ... for editor, or type valid values.")]
    public Font Font
    {
      get
      {
        return this.font;
      }
      set
      {
        this.UpdateValue("Font", ref this.font, value);
      }
    }

    [Description("The color for text. Click on arrow to select color, or type valid color name.")]
    public Color TextColor
    {
      get
      {
        return this.textColor;
      }
      set
      {
        this.UpdateValue("TextColor", ref this.textColor, value);
      }
    }
  }
}
