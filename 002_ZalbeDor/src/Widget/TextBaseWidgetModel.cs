/*
 * Adds displayed text, font and text color to the widget model as a shared base for text-bearing
 * widgets. Text lives here, while Font and TextColor read and write the font and textColor fields
 * held by WidgetModel, whose Upgrade fills in a default font and color for a loaded widget still
 * at version 0. Every setter records an undoable PropertyChange through the named UpdateValue.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization.Formatters.Binary;

using IxteTor.Change;
using ZalbeDor.Field;
using IxteTor;
using IxteTor.Serialize;

namespace ZalbeDor.Widget
{
	#region Description
	/// <summary>
	/// TextBaseWidgetModel models the different types of Button, Bullet and Text.
	/// </summary>
	#endregion
	[Serializable()]
	public abstract class TextBaseWidgetModel : WidgetModel, ITextProperty, IFontProperty
	{
		private string text;

		#region Contructors/Destructors
		public TextBaseWidgetModel () : this("Text")
		{
		}

		#region Description
		/// <summary>
		/// Public Constructor
		/// </summary>
		/// <param name="name">Name of the TextBaseWidgetModel</param>
		#endregion
		public TextBaseWidgetModel (string name) : base(name)
		{
			using (new IgnoringChangeManager (ChangeHistory.Instance))
			{
				this.Size = new Size (30, 10);
				// Reads Name after the base constructor has run, so the text starts equal to the
				// widget's current name.
				text = Name;
			}
		}

		#region Description
		/// <summary>
		/// Protect the constructor. Copy constructor.
		/// </summary>
		/// <param name="textBaseWidgetModel">the text base widget model to copy from.</param>
		#endregion
		protected TextBaseWidgetModel (TextBaseWidgetModel textBaseWidgetModel)
			: base (textBaseWidgetModel)
		{
			using (new IgnoringChangeManager (ChangeHistory.Instance))
			{
				this.text = textBaseWidgetModel.text;
			}
		}
		#endregion

		#region Properties

		[DescriptionAttribute ("The text to display in the widget.")]
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				// Setting the same string again records and fires nothing, because UpdateValue
				// compares old and new first.
				UpdateValue ("Text", ref text, value);
			}
		}

		[DescriptionAttribute ("The font, size, and style for the text. Click on '+' to access individual values, or click on ... for editor, or type valid values.")]
        public System.Drawing.Font Font
        {
            get
            {
                return font;
            }
            set
            {
                UpdateValue("Font", ref font, value);
            }
        }

		[DescriptionAttribute ("The color for text. Click on arrow to select color, or type valid color name.")]
		public Color TextColor
		{
			get
			{
				return textColor;
			}
			set
			{
				UpdateValue ("TextColor", ref textColor, value);
			}
		}

		#endregion
	}
}
