/*
 * Models a rectangle widget as a label with no text. The constructor sets inherited fields for an
 * opaque 60 by 20 shape with a cyan fill and black frame. The copy constructor leaves all copying
 * to LabelWidgetModel.
 */
using System;
using IxteTor;

namespace ZalbeDor.Widget
{
	/// <summary>
	/// Summary description for RectangleWidgetModel.
	/// </summary>
	[Serializable()]
	public class RectangleWidgetModel : LabelWidgetModel
	{
		public RectangleWidgetModel() : base("Rectangle")
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				this.Size = new System.Drawing.Size(60, 20);
				this.transparent = false;
				this.fillColor = System.Drawing.Color.Cyan;
				this.frameColor = System.Drawing.Color.Black;
				this.Text = "";
			}
		}

		protected RectangleWidgetModel(RectangleWidgetModel rectangleWidgetModel) : base(rectangleWidgetModel)
		{
		}
		
		public override Object Clone()
		{
  			return new RectangleWidgetModel(this);
		}
	}
}
