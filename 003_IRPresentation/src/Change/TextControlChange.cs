/*
 * Declares an empty class that holds no state and has only a parameterless constructor.
 */
namespace IRPresentation.Change
{
	public class TextControlChange
	{
		public TextControlChange()
		{
		}
	}
}
