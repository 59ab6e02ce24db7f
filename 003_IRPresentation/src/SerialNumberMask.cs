namespace IRPresentation
{
	/// <summary>
	/// The mask of the serial number's encoded form.
	/// </summary>
	internal partial class SerialNumber
	{
		/// <summary>
		/// Masks the bytes in place; masking them again gives the original bytes back.
		/// </summary>
		private void XorBytes(byte[] data)
		{
			for (int i = 0; i < data.Length; i++)
			{
				data[i] ^= (byte)(0xA5 ^ (i * 37));
			}
		}
	}
}
