using System;
using System.Drawing;

using ZalbeDor.Widget;

using IxteTor.Change;

namespace ZalbeDor
{
	/// <summary>
	/// The model half of ScreenModel: its copy.
	/// </summary>
	public partial class ScreenModel
	{
		/// <summary>
		/// Copy constructor. The copy gets its own properties and widgets, and nothing selected.
		/// </summary>
		/// <param name="screenModel">The screen to copy from.</param>
		protected ScreenModel(ScreenModel screenModel)
			: base(screenModel)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				properties = screenModel.properties.Clone() as ScreenPropertiesModel;
				widgetModels = screenModel.widgetModels.Clone() as WidgetModelCollection;
				currentWidgetModels = new WidgetModelCollection();
				currentWidgetModels.Name = "currentWidgetModels";
				interaction = screenModel.interaction;
				screenImage = screenModel.screenImage == null ? null : screenModel.screenImage.Clone() as Image;
				screenDescriptionRTF = screenModel.screenDescriptionRTF;

				AddAllWatches();
			}
		}
	}
}
