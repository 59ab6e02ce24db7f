using System.Windows.Forms;

namespace IxteTor
{
    public sealed class SafeClipboard
    {
	private SafeClipboard() {}

	/// <summary>
	/// Returns null instead of throwing when the clipboard cannot be read, so callers must check
	/// for null.
	/// </summary>
	public static System.Windows.Forms.IDataObject GetDataObject()
	{
	    try
	    {
		return Clipboard.GetDataObject();
	    }
	    catch
	    {
		return null;
	    }
	}

	/// <summary>
	/// Unlike reading, writing lets clipboard errors reach the caller.
	/// </summary>
	public static void SetDataObject(object data)
	{
	    // If has error, might be clipboard locked
	    Clipboard.SetDataObject(data);
	}

	public static void SetDataObject(object data, bool copy)
	{
	    // If has error, might be clipboard locked
	    Clipboard.SetDataObject(data, copy);
	}
    }
}
