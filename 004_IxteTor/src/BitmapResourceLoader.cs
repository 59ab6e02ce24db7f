/*
 * Loads bitmaps embedded as manifest resources into standalone 24-bit copies, and extracts the
 * executing assembly's simple name. Load decodes the resource stream and redraws it through
 * MakeSafeCopy, then closes the stream and disposes the decoded image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

namespace IxteTor
{
	/// <summary>
	/// Summary description for BitmapResourceLoader.
	/// </summary>
	public class BitmapResourceLoader
	{
		public static Bitmap Load( string resourceName, Assembly assembly )
		{
			Bitmap bitmap = null;

			Stream imageStream = assembly.GetManifestResourceStream( resourceName );
			bitmap = (Bitmap)Bitmap.FromStream( imageStream );
			// GDI+ needs a stream-backed bitmap's stream to stay open, so the redrawn copy lets
			// the stream close; 24bpp drops alpha.
			Bitmap retVal = MakeSafeCopy( bitmap );

			imageStream.Close();
			bitmap.Dispose();

			return retVal;
		}

		public static string GetExecutingAssemblyName()
		{
            System.Reflection.Assembly assembly = Assembly.GetExecutingAssembly();
			string executingAssemblyName =  assembly.FullName;
			// FullName begins with the simple name, then a comma and version details; only that
			// name is kept.
			executingAssemblyName = executingAssemblyName.Substring( 0, executingAssemblyName.IndexOf(',') );
			return executingAssemblyName;
		}

		private static Bitmap MakeSafeCopy( Bitmap original )
		{
			Bitmap copyBitmap = new Bitmap( original.Width, original.Height, PixelFormat.Format24bppRgb );

			using ( Graphics g = Graphics.FromImage( copyBitmap ) )
			{
				g.DrawImage( original, 0, 0 ); 
			}

			return copyBitmap;
		}
	}
}
