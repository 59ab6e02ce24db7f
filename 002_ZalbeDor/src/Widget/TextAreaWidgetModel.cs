/*
 * Models a text area as a multiline text box named "Textarea". Its constructor turns Multiline on
 * and replaces the base 30 by 10 size with 50 by 50, while copying is left to TextBoxWidgetModel.
 */
using System;
using IxteTor;

namespace ZalbeDor.Widget
{
	/// <summary>
	/// Summary description for TextAreaWidgetModel.
	/// </summary>
	[Serializable()]
	public class TextAreaWidgetModel : TextBoxWidgetModel
	{			
		public TextAreaWidgetModel() : base("Textarea")
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				Multiline = true;
				this.Size = new System.Drawing.Size(50, 50);
				this.Enabled = true;
			}
		}

		protected TextAreaWidgetModel(TextAreaWidgetModel textAreaWidgetModel) : base(textAreaWidgetModel)
		{
		}

		public override Object Clone()
		{
			return new TextAreaWidgetModel(this);
		}
	}
}
