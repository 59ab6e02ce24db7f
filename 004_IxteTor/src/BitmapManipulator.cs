using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace IxteTor
{
	/// <summary>
	/// Conversions of bitmaps, such as the screen picture stored in a project.
	/// </summary>
	public class BitmapManipulator
	{
		/// <summary>
		/// Encodes the bitmap as a JPEG of the given quality (0 to 100) and returns the decoded picture.
		/// The stream stays with the image, which reads from it; the caller keeps the input bitmap.
		/// </summary>
		public static Image ConvertBitmapToJpeg( Bitmap bitmap, int quality )
		{
			ImageCodecInfo jpegCodec = null;
			foreach ( ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders() )
			{
				if ( codec.FormatID == ImageFormat.Jpeg.Guid )
				{
					jpegCodec = codec;
				}
			}

			EncoderParameters parameters = new EncoderParameters( 1 );
			parameters.Param[0] = new EncoderParameter( Encoder.Quality, (long)quality );

			MemoryStream stream = new MemoryStream();
			bitmap.Save( stream, jpegCodec, parameters );
			stream.Position = 0;
			return Image.FromStream( stream );
		}
	}
}
