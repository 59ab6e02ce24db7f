/*
 * Sets up an ImageList for 8-bit colour and a fixed transparent key, and appends resource bitmaps
 * loaded through BitmapResourceLoader.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

namespace IxteTor
{
	/// <summary>
	/// Summary description for ImageListBuilder.
	/// </summary>
	public class ImageListBuilder
	{
		public ImageListBuilder() : this( new ImageList() )
		{
		}

		public ImageListBuilder( ImageList imageList )
		{
			this.imageList = imageList;
			this.imageList.ColorDepth = ColorDepth.Depth8Bit;
			// ImageComboBox reads this colour as its transparency key.
			this.imageList.TransparentColor = Color.FromArgb( 102, 255, 0 );
		}

		public int AddFromResource( string bitmapResourceName, Assembly assembly )
		{
			Bitmap bitmap = BitmapResourceLoader.Load( bitmapResourceName, assembly );
			imageList.Images.Add( bitmap );
			// This is the new image's index, so the third image added returns 2, ready to pass as
			// an ImageComboBoxItem ImageIndex.
			return imageList.Images.Count - 1;
		}

		public ImageList ImageList
		{
			get
			{
				return imageList;
			}
		}

		private ImageList imageList;
	}
}
