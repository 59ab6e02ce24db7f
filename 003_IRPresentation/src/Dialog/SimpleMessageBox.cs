using System.Windows.Forms;

namespace IRPresentation.Dialog
{
	/// <summary>
	/// Warning and error boxes titled with the product name; each returns the button pressed.
	/// </summary>
	public sealed class SimpleMessageBox
	{
		private SimpleMessageBox()
		{
		}

		public static DialogResult ShowWarning(string text)
		{
			return ShowWarning(text, MessageBoxButtons.OK);
		}

		public static DialogResult ShowWarning(string text, MessageBoxButtons buttons)
		{
			return MessageBox.Show(text, Application.ProductName, buttons, MessageBoxIcon.Warning);
		}

		public static DialogResult ShowError(string text)
		{
			return MessageBox.Show(text, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
