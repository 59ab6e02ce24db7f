using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Runtime.Serialization.Formatters.Binary;

using ZalbeDor.Change;
using IxteTor;
using IxteTor.Serialize;
using IxteTor.Change;

namespace ZalbeDor.Field
{
	#region Description
	/// <summary>
	/// FieldModel is a base class for all other Fields.
	/// </summary>
	#endregion
	[Serializable()]
	public abstract class FieldModel : BaseModel
	{
		/// <summary>
		/// Typed as object, so Value goes through the reference-comparing object overload.
		/// </summary>
		object fieldValue;

		#region Contructors/Destructors

		#region Description
		/// <summary>
		/// Public Constructor
		/// </summary>
		/// <param name="name">Name of the FieldModel</param>
		#endregion
		public FieldModel(string name) : this(name, null)
		{
		}

		#region Description
		/// <summary>
		/// Protect the constructor. Copy constructor.
		/// </summary>
		/// <param name="fieldModel">the field model to copy from.</param>
		#endregion
		protected FieldModel (FieldModel fieldModel)
			: base(fieldModel)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				this.fieldValue = fieldModel.fieldValue;
			}
		}

		#region Description
		/// <summary>
		/// Public constructor which also accepts the fieldValue parameter.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="fieldValue">The initial value of this field.</param>
		#endregion
		public FieldModel (string name, object fieldValue)
			: base(name)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				this.fieldValue = fieldValue;
			}
		}
		#endregion

		#region Properties

		public virtual bool ValueIsEmpty
		{
			get
			{
				// Only null counts as empty here. Subclasses may widen this.
				return fieldValue == null;
			}
		}

		public object Value
		{
			get
			{
				return fieldValue;
			}
			set
			{
				// Change transaction, in case anyone watches it.
				using (new ChangeTransactionManager(ChangeHistory.Instance))
				{
					// Reference comparison: a boxed value or a newly built string always counts as
					// a change.
					UpdateValue ("Value", ref fieldValue, value);
				}
			}
		}
		#endregion
	}
}
