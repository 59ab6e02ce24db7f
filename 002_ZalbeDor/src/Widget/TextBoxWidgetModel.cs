/*
 * Models a text box widget with Multiline and Enabled flags on top of TextBaseWidgetModel. New
 * boxes are 30 by 10, single-line and enabled. The copy constructor carries both flags over, and
 * both setters pass through UpdateValue.
 */
using System;
using System.ComponentModel;
using IxteTor;
using IxteTor.Serialize;

namespace ZalbeDor.Widget
{
	/// <summary>
	/// Summary description for TextBoxWidgetModel.
	/// </summary>
	[Serializable()]
	public class TextBoxWidgetModel : TextBaseWidgetModel, IEnabledProperty
	{

		/// <summary>
		/// Takes a name so that TextAreaWidgetModel can reuse these defaults under its own name and
		/// then override the size and Multiline.
		/// </summary>
		public TextBoxWidgetModel(string name) : base(name)
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				this.Size = new System.Drawing.Size (30, 10);
				this.multiline = false;
				this.enabled = true;
			}
		}

		public TextBoxWidgetModel() : this("Textbox")
		{
		}

		protected TextBoxWidgetModel(TextBoxWidgetModel textBoxWidgetModel) : base(textBoxWidgetModel)
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				this.multiline = textBoxWidgetModel.multiline;
				this.enabled = textBoxWidgetModel.enabled;            
			}
		}

		public override Object Clone()
		{
			return new TextBoxWidgetModel(this);
		}

		[DescriptionAttribute("Do you want to display and edit multiple lines of text?")]
		public bool Multiline
		{ 
			get
			{
				return this.multiline;
			}
			set
			{
				this.UpdateValue("Multiline", ref this.multiline, value);
			}
		}  		

		[DescriptionAttribute("Indicates whether the control is enabled.")]
		public bool Enabled
		{
			get
			{
				return this.enabled;
			}
			set
			{
				this.UpdateValue("Enabled", ref this.enabled, value);
			}
		}  		

		private bool multiline;
		/// <summary>
		/// Carries a deserialization default of true, matching the constructor's default; multiline
		/// has no such attribute.
		/// </summary>
		[DeserializationDefaultValue(true)]
		private bool enabled;
	}
}
