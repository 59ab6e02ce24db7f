/*
 * Passes the standard wait cursor to the DisposableCursor base constructor.
 */
using System.Windows.Forms;

namespace IxteTor
{
    public class WaitCursor: DisposableCursor
    {
        public WaitCursor() : base(System.Windows.Forms.Cursors.WaitCursor)
	{
	}
    }
}
