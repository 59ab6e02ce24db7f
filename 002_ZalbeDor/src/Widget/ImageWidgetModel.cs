/*
 * Holds the editable settings of an image widget: the picture, whether it is stretched, and the
 * name of a target screen. Every setter goes through UpdateValue with its property name. Copies
 * made through Clone get their own clone of the picture.
 */
using System;
using System.ComponentModel;

using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design.Serialization;

using IxteTor;

namespace ZalbeDor.Widget
{
	/// <summary>
	/// Summary description for ImageWidgetModel.
	/// </summary>
	[Serializable()]
	public class ImageWidgetModel : WidgetModel, IJumpToProperty
	{
		/// <summary>
		/// Passes a null picture to the Image constructor, so a new widget starts with no picture
		/// at the 50 by 50 default size.
		/// </summary>
		public ImageWidgetModel() : this((Image)null)
		{
		}

		protected ImageWidgetModel(ImageWidgetModel imageWidgetModel) : base (imageWidgetModel)
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				// Clones the source picture when there is one, so the copy and the original never
				// share one Image object; a null picture stays null.
				this.image = imageWidgetModel.image == null ? null : imageWidgetModel.image.Clone() as Image;
				this.stretchImage = imageWidgetModel.stretchImage;
			}
		}

		public ImageWidgetModel(Image image) : base("Image")
		{
			using (new IxteTor.Change.IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
			{
				this.image = image;
				this.Size = new Size(50, 50);
				this.stretchImage = false;
			}
		}

		public override Object Clone()
		{
  			return new ImageWidgetModel(this);
		}

		[DescriptionAttribute("The image to display.")]
		public Image Image
		{
			get
			{
				return this.image;
			}
			set
			{
				this.UpdateValue("Image", ref this.image, value);
			}
		}
		
		[DescriptionAttribute("Do you want to stretch the image to fit the widget?")]
		public bool StretchImage
		{
			get
			{
				return this.stretchImage;
			}
			set
			{
				this.UpdateValue("StretchImage", ref this.stretchImage, value);
			}
		}

		[DescriptionAttribute("The screen to go to when the image is clicked.")]
		[TypeConverter(typeof(ScreenModelConverter))]
		public string JumpTo
		{
			get
			{
				return this.jumpToScreenName;
			}
			set
			{
				// The backing field is inherited, and ScreenModelConverter supplies the conversion
				// the property grid uses for this value.
				this.UpdateValue("JumpTo", ref this.jumpToScreenName, value);
			}
		}

		private Image image;
		private bool stretchImage;
	}
}
