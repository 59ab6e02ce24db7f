namespace IRPresentation
{
	/// <summary>
	/// Provides a common interface for all Views that can be exported in some fashion.
	/// </summary>
	internal interface IExportable
	{
		/// <summary>
		/// Gets a flag indicating if the view can export data.
		/// </summary>
		bool CanExport
		{
			// Each implementation reports whether Export has anything to write for this view at
			// the moment.
			get;
		}

		/// <summary>
		/// This method will be called once a user agrees to export.
		/// </summary>
		/// <param name="defaultPath">The default directory where the export file should most likely go. This is typically the directory where the session is saved, or where the user saved a .ws file</param>
		void Export(string defaultPath);
	}
}
