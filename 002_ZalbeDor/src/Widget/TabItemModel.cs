/*
 * Models one tab of a tab widget, which holds only a name and a JumpTo screen. A collection type
 * narrows BaseModelCollection's Add, Remove and indexer to TabItemModel. Unlike menu and tree
 * items, a tab item has no child collection, so there is nothing to watch, and Upgrade only calls
 * the base.
 */
using System;
using System.ComponentModel;
using IxteTor;

namespace ZalbeDor.Widget
{
	/// <summary>
	/// Summary description for TabItemModel.
	/// </summary>
	[Serializable()]
	public class TabItemModel : BaseModel, IJumpToProperty
	{
		public TabItemModel() : this("TabItem")
		{
		}

		protected TabItemModel(TabItemModel tabItemModel) : 
			base(tabItemModel)
		{
		}

		public TabItemModel(string name) : base(name)
		{
		}
		
		public override Object Clone()
		{
			return new TabItemModel(this);
		}

		internal override void Upgrade()
		{
			base.Upgrade();
		}

		[DescriptionAttribute("The screen to go to when an item is selected.")]
		[TypeConverter(typeof(ScreenModelConverter))]
		public string JumpTo
		{
			get
			{
				return this.jumpToScreenName;
			}
			set
			{
				// The backing field is inherited, and ScreenModelConverter handles the conversion
				// for the property grid.
				this.UpdateValue("JumpTo", ref this.jumpToScreenName, value);
			}
		}
	}
	
	/// <summary>
	/// Summary description for TabItemModelCollection.
	/// </summary>
	[Serializable()]
	public class TabItemModelCollection : BaseModelCollection
	{
		public TabItemModelCollection() : this("TabItemModelCollection")
		{
		}

		protected TabItemModelCollection(TabItemModelCollection tabModelCollection) : 
			base(tabModelCollection)
		{
		}

		public TabItemModelCollection(string name) : base(name)
		{
		}
		
		public override Object Clone()
		{
			return new TabItemModelCollection(this);
		}
		
		public int Add(TabItemModel tabItemModel)
		{
   			return base.Add(tabItemModel);
		}

		public void Remove(TabItemModel tabItemModel)
		{
   			base.Remove(tabItemModel);
		}

		public TabItemModel this[int index]
		{
			get
			{
  				// Because of the as cast, an element of another type reads back as null.
  				return base[index] as TabItemModel;
			}
			set
			{
				base[index] = value;
			}
		}
	}
}
