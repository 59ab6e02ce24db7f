/*
 * Read-only pair of a display value and an ImageList index for ImageComboBox. An index of -1 means
 * no image.
 */
namespace IxteTor
{
	/// <summary>
	/// Summary description for ImageComboBoxItem.
	/// </summary>
	public class ImageComboBoxItem
	{
		public object ItemData
		{
			get { return itemData; }
		}
		public int ImageIndex 
		{
			get { return imageIndex; } 
		}

		private object itemData = null;
		private int imageIndex = -1;
			
		public ImageComboBoxItem(object itemData, int imageIndex)
		{
			this.itemData = itemData;
			this.imageIndex = imageIndex; 
		}

		/// <summary>
		/// Leaves ItemData null and ImageIndex at -1.
		/// </summary>
		public ImageComboBoxItem()
		{
			// Do nothing...
		}
	}
}
