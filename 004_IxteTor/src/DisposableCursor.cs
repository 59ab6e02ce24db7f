using System;
using System.Windows.Forms;

namespace IxteTor
{
	/// <summary>
	/// Summary description for DisposableCursor.
	///		Use with a using statement, eg:
	///		using ( DisposableCursor cursor = new DisposableCursor( Cursors.WaitCursor ) )
	///		{
	///			// some code that take a while
	///		}
	/// </summary>
	public class DisposableCursor : IDisposable
	{
		private Cursor originalCursor;
		public DisposableCursor( Cursor newCursor )
		{
			// Keeps the current cursor so Dispose puts it back, even when the work inside a using
			// block throws.
			originalCursor = Cursor.Current;
			Cursor.Current = newCursor;
		}

		public void Dispose()
		{
			Cursor.Current = originalCursor;
		}

	}
}
