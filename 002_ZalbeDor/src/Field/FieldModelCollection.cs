/*
 * Holds FieldModel items on top of BaseModelCollection, whose list operations record each add and
 * remove in the change history and watch the item for changes, and adds lookup of a field by its
 * name.
 */
using System;
using System.Collections;

namespace ZalbeDor.Field
{
	#region Description
	/// <summary>
	/// FieldModelCollection maintains a collection of FieldModels.
	/// </summary>
	#endregion
	[Serializable()]
	public class FieldModelCollection : BaseModelCollection, IEnumerable
	{
		#region Constructors
		public FieldModelCollection () : base ("FieldModelCollection")
		{
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="fieldModelCollection"></param>
		protected FieldModelCollection (FieldModelCollection fieldModelCollection)
			: base (fieldModelCollection)
		{
		}
		#endregion

		#region Clone - Make a deep copy

		public override object Clone ()
		{
			return new FieldModelCollection(this);
		}
		#endregion

		#region Public methods
		new public void Add(FieldModel fieldModel)
		{
			base.Add (fieldModel);
		}

		new public void Remove (FieldModel fieldModel)
		{
			base.Remove (fieldModel);
		}
		#endregion

		#region Properties
		public FieldModel this[string name]
		{
			get
			{
				// Scans in list order and returns the first field whose Name equals the argument,
				// so a duplicate name hides later fields; an empty collection or no match gives
				// null.
				foreach (FieldModel field in this)
				{
					if (field.Name == name)
					{
						return field;
					}
				}
				return null;
			}
		}
		#endregion
	}
}
