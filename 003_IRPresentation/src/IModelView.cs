using ZalbeDor;

namespace IRPresentation
{
	/// <summary>
	/// A view that shows the data of a model.
	/// </summary>
	internal interface IModelView
	{
		/// <summary>
		/// The model instance this view is showing.
		/// </summary>		
		BaseModel Model
		{
			// Read-only, so the shown model cannot be replaced through this interface.
			get;
		}

		/// <summary>
		/// Update the data in the model.
		/// </summary>
		void UpdateModelData();
	}
}
