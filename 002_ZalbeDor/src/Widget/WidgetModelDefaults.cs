using System;
using System.Drawing;

using ZalbeDor.Field;

using IxteTor.Change;

namespace ZalbeDor.Widget
{
	/// <summary>
	/// The other half of WidgetModel: the defaults every widget model starts from.
	/// </summary>
	public abstract partial class WidgetModel
	{
		/// <summary>
		/// Creates a widget with the default size, location, font and colour, no footnote, and
		/// the "Description" field that the Details panel and the Describe document read.
		/// </summary>
		/// <param name="name">Name of the widget.</param>
		public WidgetModel (string name)
			: base (name)
		{
			using (new IgnoringChangeManager (ChangeHistory.Instance))
			{
				font = defaultFont.Clone () as Font;
				textColor = defaultTextColor;
				version = 1;

				widgetSize = new Size (30, 10);
				widgetLocation = new Point (0, 0);

				hasFootnote = false;
				footnoteNumber = noFootnoteNumber;
				fieldModels = new FieldModelCollection ();
				fieldModels.Add (new StringFieldModel ("Description", true));

				AddAllWatches ();
			}
		}
	}
}
