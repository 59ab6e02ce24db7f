using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.Serialization;

using ZalbeDor.Change;
using ZalbeDor.Field;
using ZalbeDor.Widget;
using IxteTor.Change;

namespace ZalbeDor
{
	#region Description
	/// <summary>
	/// BaseModelCollection is a base class for all Collections.
	/// </summary>
	#endregion
	[Serializable()]
	public class BaseModelCollection : BaseModel, IList, ICollection, IEnumerable, IDeserializationCallback
	{
		/// <summary>
		/// Elements in order. This list is serialized, but the watches on the elements are not.
		/// </summary>
		ArrayList baseModels;

		#region Constructors/Destructors
		public BaseModelCollection () : this ("BaseModelCollection")
		{
		}

		/// <summary>
		/// Protect the constructor. Copy constructor.
		/// </summary>
		/// <param name="baseModelCollection">The other BaseModelCollection to copy from.</param>
		protected BaseModelCollection (BaseModelCollection baseModelCollection)
			: base (baseModelCollection)
		{
			using (new IgnoringChangeManager (ChangeHistory.Instance))
			{
				// Each child is cloned and added through Add, so the copy watches its own
				// children, not the originals.
				baseModels = new ArrayList (baseModelCollection.Count);
				foreach (BaseModel baseModel in baseModelCollection)
				{
                    Add (baseModel.Clone () as BaseModel);
				}
			}
		}

		/// <summary>
		/// Public Constructor
		/// </summary>
		/// <param name="name">Name of the BaseModel</param>
		public BaseModelCollection (string name)
			: base (name)
		{
			using (new IgnoringChangeManager (ChangeHistory.Instance))
			{
				baseModels = new ArrayList ();
			}
		}
		#endregion

		#region Public Methods
		public override object Clone ()
		{
			return new BaseModelCollection (this);
		}

		internal override void Upgrade ()
		{
			// Upgrade passes down to every element after this collection's own upgrade.
			base.Upgrade ();
			foreach (BaseModel baseModel in baseModels)
			{
				baseModel.Upgrade ();
			}
		}

		/// <summary>
		/// Moves a BaseModel from one index to another in a collection
		/// </summary>
		/// <param name="baseModel">Object that is to be moved</param>
		/// <param name="newIndex">Target Index</param>
		protected void Move (BaseModel baseModel, int newIndex)
		{
			// if the object is already at the target index, do nothing
			if (this.IndexOf (baseModel) != newIndex)
			{
				// The remove and insert are each recorded, but listeners get a single change when
				// the suspension ends. newIndex applies after the removal: moving A to 2 in
				// [A,B,C] gives [B,C,A]. An item not in the list is simply inserted.
				using (new SuspendManager (this))
				{
					List.Remove (baseModel);
					List.Insert (newIndex, baseModel);
				}
			}
		}

		public int Add (BaseModel baseModel)
		{
			// Goes through IList.Add, and so through Insert, which records the change and adds the
			// watch.
			return List.Add (baseModel);
		}

		/// <summary>
		/// Removes a specified componenet from the collection
		/// </summary>
		/// <param name="baseModel">The child object to remove</param>
		public void Remove (BaseModel baseModel)
		{
			List.Remove (baseModel);
		}
		#endregion

		#region Properties
		public BaseModel this[int index]
		{
			get
			{
				return List [index] as BaseModel;
			}
			set
			{
				List [index] = value;
			}
		}
		#endregion

        #region IList

        #region Helpers

        protected IList List
		{
			get
			{
				// Returns this as IList, so every change goes through the explicit implementations
				// that record and watch.
				return this;
			}
		}

		#endregion

		#region Watch for ModelChange events

		private void AddChildWatch(object value)
		{
			// Take care of --> When a widget in addBaseModel changes, and it fires a ModelChange event,
			// call our ModelChanged function.
			BaseModel childBaseModel = value as BaseModel;
			// This check keeps a child from being subscribed twice if it is added twice.
			if (!IsWatchingChildModelChange(childBaseModel)) // If we're not watching already,
			{
				WatchChildModelChange(childBaseModel);
			}
		}

		private void RemoveChildWatch(object value)
		{
			BaseModel childBaseModel = value as BaseModel;
			if (IsWatchingChildModelChange(childBaseModel)) // If we're watching,
			{
				StopWatchingChildModelChange(childBaseModel);
			}
		}

		private void AddAllWatches()
		{
			foreach (BaseModel baseModel in baseModels)
			{
				AddChildWatch(baseModel);
			}
		}

		#endregion  

		#region Change handlers

		private void AddCollectionChange(CollectionChange.ActionEnum action, int index, object value)
		{
			CollectionChange change = new CollectionChange(List, action, index, value);
			ChangeHistory.Instance.Add(change);
		}

		#endregion  
      
        bool IList.IsReadOnly
        {
			get
			{
				return false;
			}
		}

        object IList.this[int index]
        {
			get
			{
				return (baseModels [index]);
			}
			set
			{
				
				// Reference comparison. A replacement is recorded as a remove plus an insert, with
				// one change fired.
				if (baseModels[index] != value)
				{
					using (new SuspendManager(this)) // Don't give model change
					{
						List.RemoveAt(index);
						List.Insert(index,value);
					}
				}
			}
		}

		void IList.RemoveAt(int index)
		{
			// The element is recorded before removal, while it is still at index, so undo can
			// reinsert it there.
			RemoveChildWatch(baseModels[index]);

			AddCollectionChange(CollectionChange.ActionEnum.Remove, index, baseModels[index]);

			baseModels.RemoveAt (index);

			FireModelChange ();
		}

		void IList.Insert(int index, object value)
		{
			// Recorded before the insert, in the same remove/insert form that undo replays.
			AddCollectionChange(CollectionChange.ActionEnum.Insert, index, value);

			baseModels.Insert (index, value);

			AddChildWatch(value);

			FireModelChange ();
		}

		void IList.Remove (object value)
		{
			int index = baseModels.IndexOf (value);

			// A value not in the list is ignored.
			if (index >= 0)
			{
				List.RemoveAt (index);
			}
		}

		bool IList.Contains (object value)
		{
			return baseModels.Contains (value);
		}

		public void Clear ()
		{
			using (new SuspendManager (this))
			{
				// Removing from the end keeps each recorded index valid for undo. Listeners get
				// one change when the suspension ends.
				while (List.Count > 0) 
				{
					List.RemoveAt(List.Count-1);
				}
			}
		}

		public int IndexOf (object value)
		{
			return baseModels.IndexOf (value);
		}

		int IList.Add (object value)
		{
			int lastIndex = baseModels.Count;
			List.Insert (lastIndex, value);
			// Insert at Count appends, so the returned index is the old Count.
			return lastIndex;
		}

		bool IList.IsFixedSize
		{
			get
			{
				return false;
			}
		}

        #endregion

        #region ICollection

        public bool IsSynchronized
        {
            get { return baseModels.IsSynchronized; }
        }

		public int Count
		{
			get
			{
				return baseModels.Count;
			}
		}

		void System.Collections.ICollection.CopyTo(Array array, int index)
		{
			baseModels.CopyTo (array, index);
		}

		object System.Collections.ICollection.SyncRoot
		{
			get
			{
				return baseModels.SyncRoot;
			}
		}

		#endregion

		#region IEnumerable

		IEnumerator IEnumerable.GetEnumerator()
		{
			return baseModels.GetEnumerator();
		}
		#endregion

		#region IDeserializationCallback

		public virtual void OnDeserialization(object sender)
		{
			// A stream without the list leaves it null; start empty instead.
			if (baseModels == null)
			{
				baseModels = new ArrayList();
			}

			// Subscribe to the children again, because the handlers were not saved.
			AddAllWatches();
		}
		#endregion
	}
}
