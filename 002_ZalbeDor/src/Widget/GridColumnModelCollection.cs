/*
 * A typed wrapper over BaseModelCollection for grid columns. Add, Remove and the indexer pass
 * straight to the base, and Clone uses the copy constructor.
 */
using System;

namespace ZalbeDor.Widget
{
	[Serializable]
	public class GridColumnModelCollection : BaseModelCollection
	{
		public GridColumnModelCollection() : this("GridColumnModelCollection")
		{
		}

		protected GridColumnModelCollection(GridColumnModelCollection gridColumnModelCollection)
			: base(gridColumnModelCollection)
		{
		}

		public GridColumnModelCollection(string name) : base(name)
		{
		}

		#region IModelCollection Members

		public override object Clone()
		{
			return new GridColumnModelCollection(this);
		}
		
		#endregion

		#region Adding and Removing

		/// <summary>
		/// Returns the index that the base Add reports for the new entry.
		/// </summary>
		public int Add(GridColumnModel gridColumnModel)
		{
			return base.Add(gridColumnModel);
		}

		public void Remove(GridColumnModel gridColumnModel)
		{
			base.Remove(gridColumnModel);
		}

		#endregion

		public GridColumnModel this[int index]
		{
			// The entry is converted with "as", so any stored object that is not a GridColumnModel
			// reads as null.
			get { return base[index] as GridColumnModel; }
			set { base[index] = value; }
		}
	}
}
