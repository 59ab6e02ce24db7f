/*
 * A text widget with a transparent flag, fill and frame colors, and a left, center or right text
 * alignment. The fields are protected so that derived widgets such as the hyperlink can read them.
 * The alignment enum gets its own UpdateValue overload, which records a change, stores it and
 * fires a model change only when the value differs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using IxteTor;
using IxteTor.Change;
using IxteTor.Serialize;

namespace ZalbeDor.Widget
{
	[Serializable]
	public class LabelWidgetModel : TextBaseWidgetModel, IJumpToProperty
	{
		#region Enumerations

		public enum Alignment
		{
			Left,
			Center,
			Right
		}

		#endregion
		
		/// <summary>
		/// True by default, so the white fill and black frame defaults have no visible effect until
		/// Transparent is set to false.
		/// </summary>
		protected bool transparent;
		protected Color fillColor;
		protected Color frameColor;
		protected Alignment textAlignment;

		public LabelWidgetModel() : this("Label")
		{
		}

		/// <summary>
		/// Protected so that subclasses can pass their own name, as the hyperlink widget does with
		/// "Hyperlink".
		/// </summary>
		protected LabelWidgetModel(string name)
			: base(name)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				Size = new Size(30, 10);
				transparent = true;
				fillColor = Color.White;
				frameColor = Color.Black;
				textAlignment = Alignment.Left;
			}
		}

		protected LabelWidgetModel(LabelWidgetModel labelWidgetModel)
			: base(labelWidgetModel)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				transparent = labelWidgetModel.transparent;
				fillColor = labelWidgetModel.fillColor;
				frameColor = labelWidgetModel.frameColor;
				textAlignment = labelWidgetModel.textAlignment;
			}
		}

		public override object Clone()
		{
			return new LabelWidgetModel(this);
		}

		#region UpdateValue overloads

		/// <summary>
		/// Setting the same alignment again records nothing and fires nothing.
		/// </summary>
		protected void UpdateValue(string propertyName, ref LabelWidgetModel.Alignment oldValue, LabelWidgetModel.Alignment newValue)
		{
			if (oldValue != newValue)
			{
				AddPropertyChange(propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange();
			}
		}

		#endregion


		#region Properties

		[Description("Do you want the background to be transparent?")]
		public bool Transparent
		{
			get { return transparent; }
			set { UpdateValue("Transparent", ref transparent, value); }
		}

		[Description("The color for filling the background. This is ignored if Transparent is true.")]
		public Color FillColor
		{
			get { return fillColor; }
			set { UpdateValue("FillColor", ref fillColor, value); }
		}

		[Description("The color to draw the border. This is ignored if Transparent is true.")]
		public Color FrameColor
		{
			get { return frameColor; }
			set { UpdateValue("FrameColor", ref frameColor, value); }
		}

		[Description("The horizontal alignment for text.")]
		public Alignment TextAlignment
		{
			get { return textAlignment; }
			set { UpdateValue("TextAlignment", ref textAlignment, value); }
		}

		#region IJumpToProperty Members

		[Description("The screen to go to when the widget is clicked."), TypeConverter(typeof(ScreenModelConverter))]
		public string JumpTo
		{
			get { return jumpToScreenName; }
			set { UpdateValue("JumpTo", ref jumpToScreenName, value); }
		}

		#endregion
		#endregion
	}
}
