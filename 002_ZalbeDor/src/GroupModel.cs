/*
 * A named collection of models that can nest other groups. It is searched recursively both for
 * ancestry and for the group that directly holds a given model. Upgrade replaces each child whose
 * exact type is GroupModel with a SimpleTextModel built from it, at the same position.
 */
using IxteTor.Serialize;
using System;
using System.Collections;

namespace ZalbeDor
{
  [Serializable]
  public class GroupModel : BaseModelCollection
  {
    public GroupModel()
      : this("Group")
    {
    }

    protected GroupModel(GroupModel groupModel)
      : base((BaseModelCollection) groupModel)
    {
    }

    public GroupModel(string name)
      : base(name)
    {
    }

    public override object Clone()
    {
      return (object) new GroupModel(this);
    }

    /// <summary>
    /// Remove then Insert at the same index keeps Count unchanged, so the loop index stays valid.
    /// The exact type test leaves subclasses of GroupModel in place.
    /// </summary>
    internal override void Upgrade()
    {
      base.Upgrade();
      for (int index = 0; index < this.Count; ++index)
      {
        BaseModel baseModel = this[index];
        if (baseModel.GetType() == typeof (GroupModel))
        {
          this.Remove(baseModel);
          SimpleTextModel simpleTextModel = new SimpleTextModel((object) baseModel as GroupModel);
          this.Insert(index, (BaseModel) simpleTextModel);
        }
      }
    }

    public override bool IsAncestorOf(BaseModel model)
    {
      foreach (BaseModel baseModel in (IEnumerable) this)
      {
        if (model == baseModel || baseModel.IsAncestorOf(model))
          return true;
      }
      return false;
    }

    public int Add(BaseModel model)
    {
      return base.Add(model);
    }

    public void Remove(BaseModel model)
    {
      base.Remove(model);
    }

    /// <summary>
    /// Depth-first search. Returns this group when model is a direct child, otherwise the first
    /// nested group that reports a parent. Returns null when no group in the tree holds the model.
    /// </summary>
    public GroupModel FindParentGroupModel(BaseModel model)
    {
      foreach (BaseModel baseModel in (IEnumerable) this)
      {
        GroupModel groupModel = (GroupModel) null;
        if (baseModel == model)
          groupModel = this;
        else if (baseModel is GroupModel)
          groupModel = ((GroupModel) baseModel).FindParentGroupModel(model);
        if (groupModel != null)
          return groupModel;
      }
      return (GroupModel) null;
    }

    public BaseModel this[int index]
    {
      get
      {
        return (BaseModel) base[index];
      }
    }

    public int IndexOf(BaseModel model)
    {
      return this.List.IndexOf((object) model);
    }

    public void Insert(int index, BaseModel model)
    {
      this.List.Insert(index, (object) model);
    }
  }
}
