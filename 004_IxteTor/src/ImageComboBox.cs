/*
 * Owner-drawn combo box that draws each item as an optional ImageList image followed by wrapped
 * text. OnMeasureItem and OnDrawItem both run DrawItemHelper, so measured heights match drawn
 * layout. Measuring passes measureOnly so nothing is painted. The constructor fixes DrawMode at
 * OwnerDrawVariable, and the public DrawMode setter ignores assignments.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace IxteTor
{
	/// <summary>
	/// Summary description for ImageComboBox.
	/// </summary>
	public class ImageComboBox : ComboBox
	{
		private const int offsetImage = 1;
		private const int offsetTitle = 2;
		private const int offsetItemTop = 0;
		private const int offsetItemBottom = 0;

		// custom properties

		private ImageList imageList = new System.Windows.Forms.ImageList();
		[System.ComponentModel.Category( "Appearance" )]
		[System.ComponentModel.Browsable( true )]
		public ImageList ImageList
		{
			get	{ return imageList; }
			set { imageList = value; }
		}

		// restricted properties we're not using.
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
		[System.ComponentModel.Browsable( false )]
		new public DrawMode DrawMode
		{
			get { return base.DrawMode; }
			// Assignments are dropped so the variable-height owner drawing cannot be switched off.
			set { /* we are not able to set it to anything else, always use OwnerDrawVariable */ }
		}

		// helpers...	
		private StringFormat format = null;
		protected StringFormat Format
		{
			get
			{
				if ( format == null )
				{
					format = new StringFormat( StringFormatFlags.NoClip | StringFormatFlags.MeasureTrailingSpaces );
					format.LineAlignment = StringAlignment.Center;
					format.Trimming = StringTrimming.EllipsisWord;
				}

				return format;
			}
		}
		
		private ImageAttributes imageAttr = null;
		protected ImageAttributes ImageAttributes
		{
			get
			{
				if ( imageAttr == null )
				{
					// Equal low and high keys make only that exact colour transparent. The key is
					// read once, on first use, so later ImageList changes are not picked up.
					Color colorKey1 = imageList.TransparentColor;
					Color colorKey2 = imageList.TransparentColor;
					imageAttr = new ImageAttributes();
					imageAttr.SetColorKey( colorKey1, colorKey2 );
				}

				return imageAttr;
			}
		}

		public ImageComboBox()
		{
			base.DrawMode = DrawMode.OwnerDrawVariable;
			// ImageComboBoxItem exposes its text through ItemData.
			base.DisplayMember = "ItemData";
		}

		private int DrawItemHelper( EventArgs e, Graphics g, object obj, Point itemLocation, Color foreColor, bool measureOnly )
		{
			Rectangle r;

			DrawItemEventArgs diea = e as DrawItemEventArgs;

			ImageComboBoxItem iicItem = obj as ImageComboBoxItem;

			string textString = iicItem != null ? Convert.ToString( iicItem.ItemData ) : obj.ToString();
			int imageIndex = iicItem != null ? iicItem.ImageIndex : -1;

			using (Brush textBrush = new SolidBrush( foreColor ) )
			{
				if ( !measureOnly )
				{
					// diea is null when measuring, because MeasureItemEventArgs is not a
					// DrawItemEventArgs, so it is only touched when drawing.
					diea.DrawBackground();
				}

				int width = this.ClientSize.Width;
				SizeF size = g.MeasureString( textString, this.Font, width, Format ); 
				int desiredHeight = (int)size.Height;

				// if there is a valid image, draw that first
				if ( imageList != null && imageIndex >= 0 && imageList.Images.Count > imageIndex )
				{
					// Text width is what remains after the image and its offsets. For example, a
					// client width of 200 and an image width of 16 leave 200 - (1 + 16 + 2) = 181.
					width = this.ClientSize.Width - ( offsetImage + imageList.ImageSize.Width + offsetTitle );
					size = g.MeasureString( textString, this.Font, width, Format ); 
					desiredHeight = Math.Max( imageList.ImageSize.Height, (int)Math.Ceiling( size.Height ) );
		
					r = new Rectangle( 
						itemLocation.X + offsetImage, itemLocation.Y, 
						imageList.ImageSize.Width, imageList.ImageSize.Height );

					if ( !measureOnly && imageIndex >= 0 )
					{
						g.DrawImage( imageList.Images[imageIndex],
							r, 0, 0, imageList.ImageSize.Width, imageList.ImageSize.Height,
							GraphicsUnit.Pixel, ImageAttributes );
					}
				}
				//otherwise just layout the string next
				else
				{
					// With no image, a zero-size rectangle makes the text start offsetTitle pixels
					// in, at full width and truncated text height.
					r = new Rectangle( itemLocation, new Size( 0, 0 ) );
				}

				// then the string, no matter what
				r.X += ( r.Width + offsetTitle );
				r.Width = width;
				r.Height = desiredHeight;
	
				if ( !measureOnly )
				{
					g.DrawString( textString, this.Font, textBrush, r, Format );
				}

				if ( !measureOnly )
				{
					diea.DrawFocusRectangle();
				}
			}

			// r.Y equals itemLocation.Y, so this is desiredHeight, the taller of the image and the
			// text.
			return r.Bottom - itemLocation.Y;
		}
	
		protected override void OnDrawItem( DrawItemEventArgs e )
		{
			//If you are not interested in the item below the control then don't draw it
			if( e.Index >= 0 && Items.Count > 0 && e.Index < Items.Count )
			{
				Graphics g = e.Graphics;
				object obj = Items[e.Index];
				DrawItemHelper( e, g, obj, e.Bounds.Location, e.ForeColor, false );
			}

			base.OnDrawItem( e );		
		}

		protected override void OnMeasureItem(System.Windows.Forms.MeasureItemEventArgs e)
		{
			//If you are not interested in the item below the control then don't measure it
			if( e.Index >= 0 && Items.Count > 0 && e.Index < Items.Count )
			{
				Graphics g = e.Graphics;
				object obj = Items[e.Index];

				// Measuring at the origin gives the item height only; OnDrawItem later uses the
				// real bounds.
				e.ItemHeight = DrawItemHelper( e, g, obj, new Point(0,0), this.ForeColor, true );
			}
	
			base.OnMeasureItem( e );
		}
	}
}
