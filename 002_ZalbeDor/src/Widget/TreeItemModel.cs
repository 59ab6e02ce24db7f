/*
 * Models one node of a tree widget: an expand flag, a checked flag, and a TreeItemModelCollection
 * of child nodes, so the tree can nest to any depth. The constructors create or clone the child
 * collection and then watch it with WatchChildModelChange. OnDeserialization sets that watch up
 * again after loading. Upgrade is passed on to the child collection, and the collection type
 * narrows Add, Remove and the indexer to TreeItemModel.
 */
using System;
using System.ComponentModel;
using IxteTor;

namespace ZalbeDor.Widget
{
	/// <summary>
	/// Summary description for TreeItemModel.
	/// </summary>
	[Serializable()]
	public class TreeItemModel : BaseModel, System.Runtime.Serialization.IDeserializationCallback
	{
		private TreeItemModelCollection treeItems;
		private bool expandChildren;
		private bool isChecked;
		
		protected TreeItemModel(TreeItemModel treeItemModel) :
			base(treeItemModel)
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				// Each clone gets its own copy of the child nodes, followed by the two flags and a
				// fresh watch on the new collection.
				this.treeItems = treeItemModel.treeItems.Clone() as TreeItemModelCollection;
				this.expandChildren = treeItemModel.expandChildren;
				this.isChecked = treeItemModel.isChecked;
				AddAllWatches();
			}
		}
		
		public TreeItemModel() : this("TreeItem")
		{
		}
		
		public TreeItemModel(string name) : base(name)
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				this.treeItems = new TreeItemModelCollection();
				// New nodes start expanded and unchecked.
				this.expandChildren = true;
				this.isChecked = false;
				AddAllWatches();
			}
		}

		public override Object Clone()
		{
			return new TreeItemModel(this);
		}
		
		internal override void Upgrade()
		{
			base.Upgrade();
			// Passes the call on to the child collection after the base upgrade finishes.
			this.treeItems.Upgrade();
		}
		
		[DescriptionAttribute("Do you want to expand all the children of this node?")]
		public bool ExpandChildren
		{
			get
			{
				return this.expandChildren;
			}
			set
			{
				this.UpdateValue("ExpandChildren", ref this.expandChildren, value);
			}
		}
		
		[DescriptionAttribute("Do you want this node's Checkbox to be checked? This only applies when the Tree has HasCheckboxes set to true.")]
		public bool IsChecked
		{
			get
			{
				return this.isChecked;
			}
			set
			{
				this.UpdateValue("IsChecked", ref this.isChecked, value);
			}
		}

		[DescriptionAttribute("The child items for this tree node.")]
		[Editor(typeof(ReentrantCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public TreeItemModelCollection TreeItems
		{
			get
			{ 
				return this.treeItems;
			}
		}
		
		private void AddAllWatches()
		{
			WatchChildModelChange(this.treeItems);
		}

		/// <summary>
		/// Constructors do not run during deserialization, so the watch on the restored child
		/// collection is registered here.
		/// </summary>
		public virtual void OnDeserialization(Object sender)
		{
			AddAllWatches();
		}
	}
	
	/// <summary>
	/// Summary description for TreeItemModelCollection.
	/// </summary>
	[Serializable()]
	public class TreeItemModelCollection : BaseModelCollection
	{
		public TreeItemModelCollection() : this("TreeItemModelCollection")
		{
		}

		protected TreeItemModelCollection(TreeItemModelCollection treeItemModelCollection) : 
			base(treeItemModelCollection)
		{
		}

		public TreeItemModelCollection(string name) : base(name)
		{
		}
		
		public override Object Clone()
		{
			return new TreeItemModelCollection(this);
		}
		
		public int Add(TreeItemModel treeItemModel)
		{
   			return base.Add(treeItemModel);
		}

		public void Remove(TreeItemModel treeItemModel)
		{
   			base.Remove(treeItemModel);
		}

		public TreeItemModel this[int index]
		{
			get
			{
  				// The as cast makes an element of another type read back as null.
  				return base[index] as TreeItemModel;
			}
			set
			{
				base[index] = value;
			}
		}
	}
}
