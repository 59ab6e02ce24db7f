/*
 * Models one entry of a menu tree together with a typed collection of its child entries, so
 * entries can nest to any depth. Each entry owns a MenuItemModelCollection and registers it with
 * WatchChildModelChange after construction, cloning or deserialization. Each entry also passes
 * Upgrade down to that collection. The collection class narrows the base collection's Add, Remove
 * and indexer to MenuItemModel.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using IxteTor;

namespace ZalbeDor.Widget
{
	[Serializable()]
	public class MenuItemModel : BaseModel, System.Runtime.Serialization.IDeserializationCallback, IJumpToProperty
	{
		private MenuItemModelCollection menuItems;
		
		protected MenuItemModel(MenuItemModel MenuItemModel) :
			base(MenuItemModel)
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				// Clones the child collection so the copy gets its own subtree. The watch has to
				// be registered afterwards because it is tied to this new collection object.
				this.menuItems = MenuItemModel.menuItems.Clone() as MenuItemModelCollection;
				AddAllWatches();
			}
		}
		
		public MenuItemModel() : this("MenuItem")
		{
		}
		
		public MenuItemModel(string name) : base(name)
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				this.menuItems = new MenuItemModelCollection();
				AddAllWatches();
			}
		}

		public override Object Clone()
		{
			return new MenuItemModel(this);
		}
		
		internal override void Upgrade()
		{
			base.Upgrade();
			this.menuItems.Upgrade();
		}

		[DescriptionAttribute("The sub-menu items for this menu option.")]
		[Editor(typeof(ReentrantCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public MenuItemModelCollection MenuItems
		{
			get
			{ 
				return this.menuItems;
			}
		}
		
		private void AddAllWatches()
		{
			WatchChildModelChange(this.menuItems);
		}
		
		/// <summary>
		/// Serialization does not run constructors, so the watch on the restored child collection
		/// is registered here once the object graph is complete.
		/// </summary>
		public virtual void OnDeserialization(Object sender)
		{
			AddAllWatches();
		}
		
		[DescriptionAttribute("The screen to go to when the image is clicked.")]
		[TypeConverter(typeof(ScreenModelConverter))]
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
	}
	
	/// <summary>
	/// Summary description for MenuItemModelCollection.
	/// </summary>
	[Serializable()]
	public class MenuItemModelCollection : BaseModelCollection
	{
		public MenuItemModelCollection() : this("MenuItemModelCollection")
		{
		}

		protected MenuItemModelCollection(MenuItemModelCollection menuItemModelCollection) : 
			base(menuItemModelCollection)
		{
		}

		public MenuItemModelCollection(string name) : base(name)
		{
		}
		
		public override Object Clone()
		{
			return new MenuItemModelCollection(this);
		}
		
		public int Add(MenuItemModel menuItemModel)
		{
   			return base.Add(menuItemModel);
		}

		public void Remove(MenuItemModel menuItemModel)
		{
   			base.Remove(menuItemModel);
		}

		public MenuItemModel this[int index]
		{
			get
			{
  				// Uses an as cast, so an element of another type reads back as null instead of
  				// throwing.
  				return base[index] as MenuItemModel;
			}
			set
			{
				base[index] = value;
			}
		}
	}
}
