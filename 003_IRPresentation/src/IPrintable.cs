namespace IRPresentation
{
	/// <summary>
	/// An IPrintable instance has some data which should be printed.
	/// </summary>
	internal interface IPrintable
	{
		/// <summary>
		/// Print this view.
		/// </summary>
		void Print();
	}
}
