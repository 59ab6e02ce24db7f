/*
 * Models a radio button widget on top of CheckBaseWidgetModel and adds a Group name through
 * IGroupable. New buttons are 30 by 10 and use the empty default group, and clones copy the group.
 */
using System;
using System.ComponentModel;
using IxteTor;
using IxteTor.Serialize;

namespace ZalbeDor.Widget
{
	/// <summary>
	/// Summary description for RadioWidgetModel.
	/// </summary>
	[Serializable()]
	public class RadioWidgetModel : CheckBaseWidgetModel, IGroupable
	{
		public RadioWidgetModel() : this("Radiobutton")
		{
		}

		public RadioWidgetModel(string name) : base(name)
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				this.Size = new System.Drawing.Size(30, 10);
				this.group = groupDefault;
			}
		}

		protected RadioWidgetModel(RadioWidgetModel radioWidgetModel) : base (radioWidgetModel)
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				this.group = radioWidgetModel.group;
			}
		}
		
		public override Object Clone()
		{
  			return new RadioWidgetModel(this);
		}
		
		[DescriptionAttribute("Indicates group of the radiobutton.")]
		public string Group
		{
			get
			{
				return this.group;
			}
			set
			{
				this.UpdateValue("Group", ref this.group, value);
			}
		}

		/// <summary>
		/// The same empty value appears in the field's DeserializationDefaultValue attribute, so
		/// change the two together.
		/// </summary>
		private const string groupDefault = "";
		[DeserializationDefaultValue("")]
		private string group;
	}
}
