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
		IDataObject dataObject = Clipboard.GetDataObject();
		// Mono's clipboard keeps text but drops the program's own objects, leaving it empty;
		// while it stays empty, the objects the program put there last are still on it.
		if (ownDataObject != null && (dataObject == null || dataObject.GetFormats().Length == 0))
		{
		    return ownDataObject;
		}
		return dataObject;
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
	    SetDataObject(data, false);
	}

	public static void SetDataObject(object data, bool copy)
	{
	    // If has error, might be clipboard locked
	    ownDataObject = new DataObject(data);
	    Clipboard.SetDataObject(data, copy);
	}

	private static IDataObject ownDataObject;
    }
}
