/*
 * An ordered widget collection that, when automaticallyUpdates is true, restores two rules on each
 * change notification. First, footnoted widgets are numbered 1, 2, 3 in list order. Second, each
 * group of groupable widgets keeps at most one checked member, tracked in checkedGroupWidgets by
 * group name. OnThisModelChange drives both passes. The ignoreChildModelChanges flag stops the
 * collection's own renumbering and unchecking from feeding back into it.
 */
using IxteTor.Change;
using IxteTor.Serialize;
using System;
using System.Collections;


namespace ZalbeDor.Widget
{
  [Serializable]
  public class WidgetModelCollection : BaseModelCollection
  {
    /// <summary>
    /// Set while this collection changes its own widgets, so the resulting notifications are
    /// skipped in OnThisModelChange.
    /// </summary>
    private bool ignoreChildModelChanges;
    [DeserializationOldName("automaticallyUpdatesFootnotes")]
    private bool automaticallyUpdates;
    /// <summary>
    /// Maps a group name to the checked IGroupable in that group, or to null if none is checked.
    /// Not serialized, so it is rebuilt after deserialization.
    /// </summary>
    [NonSerialized]
    private Hashtable checkedGroupWidgets;

    public WidgetModelCollection()
      : this(false)
    {
    }

    public WidgetModelCollection(bool automaticallyUpdates)
      : base("WidgetModelCollection")
    {
      using (new IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
      {
        this.ignoreChildModelChanges = false;
        this.automaticallyUpdates = automaticallyUpdates;
        // Clearing to null is what makes InitializeCheckedGroupWidgets build the table, since it
        // returns early when one exists.
        this.checkedGroupWidgets = (Hashtable) null;
        this.InitializeCheckedGroupWidgets();
      }
    }

    protected WidgetModelCollection(WidgetModelCollection widgetModelCollection)
      : base(widgetModelCollection)
    {
      using (new IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
      {
        this.ignoreChildModelChanges = false;
        this.automaticallyUpdates = widgetModelCollection.automaticallyUpdates;
        this.checkedGroupWidgets = (Hashtable) null;
        this.InitializeCheckedGroupWidgets();
      }
    }

    public override object Clone()
    {
      return (object) new WidgetModelCollection(this);
    }

    /// <summary>
    /// Footnotes are renumbered before groups are updated, and the base notification is raised only
    /// after both.
    /// </summary>
    protected override void OnThisModelChange()
    {
      if (this.ignoreChildModelChanges)
        return;
      this.UpdateFootnoteNumbers();
      this.UpdateGroups();
      base.OnThisModelChange();
    }

    /// <summary>
    /// Numbers footnoted widgets in list order and skips the rest. Example: A with a footnote, B
    /// without and C with one become A 1 and C 2. The finally block clears the flag even on the
    /// early return, where it was never set.
    /// </summary>
    private void UpdateFootnoteNumbers()
    {
      try
      {
        if (!this.automaticallyUpdates)
          return;
        this.ignoreChildModelChanges = true;
        int num = 1;
        using (SuspendManager suspendManager = new SuspendManager(this))
        {
          foreach (WidgetModel widgetModel in (IEnumerable) this)
          {
            if (widgetModel.HasFootnote)
              widgetModel.FootnoteNumber = num++;
          }
        }
      }
      finally
      {
        this.ignoreChildModelChanges = false;
      }
    }

    public void Move(WidgetModel widgetModel, int newIndex)
    {
      base.Move(widgetModel, newIndex);
    }

    public int Add(WidgetModel widgetModel)
    {
      return base.Add(widgetModel);
    }

    public void Remove(WidgetModel widgetModel)
    {
      base.Remove(widgetModel);
    }

    /// <summary>
    /// Returns the first widget whose footnote number matches, or null if none does.
    /// </summary>
    public WidgetModel Get(int footnote)
    {
      foreach (WidgetModel widgetModel in (IEnumerable) this)
      {
        if (widgetModel.HasFootnote && widgetModel.FootnoteNumber == footnote)
          return widgetModel;
      }
      return (WidgetModel) null;
    }

    /// <summary>
    /// The as cast gives null for an element that is not a WidgetModel.
    /// </summary>
    public WidgetModel this[int index]
    {
      get
      {
        return base[index] as WidgetModel;
      }
    }

    public int CountWithFootnotes
    {
      get
      {
        int num = 0;
        foreach (WidgetModel widgetModel in (IEnumerable) this)
        {
          if (widgetModel.HasFootnote)
            ++num;
        }
        return num;
      }
    }

    public bool Contains(WidgetModel widgetModel)
    {
      return this.List.Contains((object) widgetModel);
    }

    /// <summary>
    /// InitializeCheckedGroupWidgets builds the table only while it is null, so normally this step
    /// only refreshes the existing table through the two passes.
    /// </summary>
    private void UpdateGroups()
    {
      if (!this.automaticallyUpdates)
        return;
      this.InitializeCheckedGroupWidgets();
      this.UpdateAllChecks();
      this.RemoveNonexistentGroups();
    }

    private void RemoveNonexistentGroups()
    {
      // The keys are copied first because removing entries while enumerating the Hashtable's own
      // Keys collection would throw.
      ArrayList arrayList = new ArrayList((ICollection) this.checkedGroupWidgets.Keys);
      foreach (string groupName in arrayList)
      {
        if (!this.ContainsGroup(groupName))
          this.checkedGroupWidgets.Remove((object) groupName);
      }
    }

    private bool ContainsGroup(string groupName)
    {
      foreach (WidgetModel widgetModel in (IEnumerable) this)
      {
        if (widgetModel is IGroupable && ((IGroupable) widgetModel).Group == groupName)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Example: X is recorded as checked in group g, and the user checks Y. When the walk reaches X
    /// it matches the record and is skipped. At Y the record differs, so Y is recorded and X is
    /// unchecked. The newest check wins whatever its position in the list.
    /// </summary>
    private void UpdateAllChecks()
    {
      foreach (WidgetModel widgetModel in (IEnumerable) this)
      {
        if (widgetModel is IGroupable)
        {
          IGroupable groupable = (IGroupable) widgetModel;
          string group = groupable.Group;
          // Every group seen gets a key, initially null, which keeps it from being dropped by
          // RemoveNonexistentGroups. Hashtable rejects a null Group as a key.
          this.AddKeyToHashtable(group, (object) null, this.checkedGroupWidgets);
          if (groupable.Checked && this.checkedGroupWidgets[(object) group] != (object) groupable)
          {
            this.checkedGroupWidgets[(object) group] = (object) groupable;
            this.RemoveUnnecessaryChecksInGroup(groupable);
          }
        }
      }
    }

    /// <summary>
    /// Adds only missing keys, so an existing record is not overwritten and Hashtable.Add never
    /// sees a duplicate.
    /// </summary>
    private void AddKeyToHashtable(string key, object initialValue, Hashtable hashtable)
    {
      if (hashtable.ContainsKey((object) key))
        return;
      hashtable.Add((object) key, initialValue);
    }

    /// <summary>
    /// When several widgets in one group are checked, the later one in list order is recorded; none
    /// is unchecked here.
    /// </summary>
    private void InitializeCheckedGroupWidgets()
    {
      if (this.checkedGroupWidgets != null)
        return;
      this.checkedGroupWidgets = new Hashtable();
      foreach (WidgetModel widgetModel in (IEnumerable) this)
      {
        if (widgetModel is IGroupable)
        {
          IGroupable groupable = (IGroupable) widgetModel;
          this.AddKeyToHashtable(groupable.Group, (object) null, this.checkedGroupWidgets);
          if (groupable.Checked)
            this.checkedGroupWidgets[(object) groupable.Group] = (object) groupable;
        }
      }
    }

    private void RemoveUnnecessaryChecksInGroup(IGroupable currentGroupable)
    {
      string group = currentGroupable.Group;
      try
      {
        // The unchecks notify this collection as child changes, which the flag keeps out of
        // OnThisModelChange.
        this.ignoreChildModelChanges = true;
        foreach (WidgetModel widgetModel in (IEnumerable) this)
        {
          IGroupable groupable = widgetModel as IGroupable;
          // Compared by reference through object, so only the current widget itself is spared.
          if (groupable != null && groupable.Group == group && (object) groupable != (object) currentGroupable)
            groupable.Checked = false;
        }
      }
      finally
      {
        this.ignoreChildModelChanges = false;
      }
    }

    /// <summary>
    /// The NonSerialized table comes back null, so this call rebuilds it from the deserialized
    /// widgets.
    /// </summary>
    public override void OnDeserialization(object sender)
    {
      base.OnDeserialization(sender);
      this.InitializeCheckedGroupWidgets();
    }
  }
}
