/*
 * A label preset as a hyperlink: blue, underlined text reading "Hyperlink". All other state and
 * the copying come from the label base.
 */
using System;
using System.Drawing;
using IxteTor.Change;
using IxteTor.Serialize;

namespace ZalbeDor.Widget
{
	[Serializable]
	public class HyperlinkWidgetModel : LabelWidgetModel
	{
		public HyperlinkWidgetModel() : base("Hyperlink")
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				// new Font(font, FontStyle.Underline) replaces the whole style with Underline, so
				// any other style on the inherited font, such as bold, is dropped.
				font = new Font(font, FontStyle.Underline);
				textColor = Color.Blue;
				// Text is set through its property, inside the scope that wraps these defaults.
				Text = "Hyperlink";
			}
		}

		protected HyperlinkWidgetModel(HyperlinkWidgetModel hyperlinkWidgetModel)
			: base(hyperlinkWidgetModel)
		{
		}

		public override object Clone()
		{
			return new HyperlinkWidgetModel(this);
		}
	}
}
