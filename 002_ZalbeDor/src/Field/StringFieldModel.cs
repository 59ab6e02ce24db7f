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
	/// StringFieldModel represents a particular Field with String value.
	/// </summary>
	#endregion
	[Serializable()]
	public class StringFieldModel : FieldModel
	{
		private bool isRtf = false;

		#region Contructors/Destructors

		#region Description
		/// <summary>
		/// Public constructor
		/// </summary>
		/// <param name="name">Name of the StringFieldModel</param>
		#endregion
		public StringFieldModel(string name) : this(name, false)
		{
		}

		/// <summary>
		/// Starts at "" rather than null, so it is still empty under the override below.
		/// </summary>
		public StringFieldModel(string name, bool isRtf) : base(name, "")
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				// There is no setter, so this is fixed at construction and kept by copies.
				this.isRtf = isRtf;
			}
		}

		#region Description
		/// <summary>
		/// Protect the constructor. Copy constructor.
		/// </summary>
		/// <param name="stringFieldModel">the string field model to copy from.</param>
		#endregion
		protected StringFieldModel(StringFieldModel stringFieldModel) : base(stringFieldModel)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				this.isRtf = stringFieldModel.isRtf;
			}
		}
		#endregion

		#region Properties
		public override bool ValueIsEmpty
		{
			get
			{
				// Both null and "" count as empty.
				return base.ValueIsEmpty || this.StringValue == "";
			}
		}

		#endregion

		#region Clone - Make a deep copy
		#region Description
        /// <summary>
        /// This clones the entire tree of objects rooted at this object
        /// </summary>
        /// <returns></returns>
		#endregion
		public override object Clone()
		{
			return new StringFieldModel(this);
		}
		#endregion

		#region Properties
		public bool IsRtf
		{
			get
			{
				return isRtf;
			}
		}

		public string StringValue
		{
			get
			{
				// Throws InvalidCastException if a non-string was stored through the base Value.
				return (string) Value;
			}
			set
			{
				Value = value;
			}
		}
		#endregion
	}
}
