namespace ZalbeDor
{
	/// <summary>
	/// For models with internal properties classes, forces the model to return
	/// the internal model class for reflection.
	/// </summary>
	public interface IPropertiesModel
	{
		/// <summary>
		/// Returns the inner model whose properties are shown for reflection.
		/// </summary>
		BaseModel Properties
		{
			get;
		}
	}
}
