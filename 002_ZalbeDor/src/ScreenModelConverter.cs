using System.Collections;
using System.ComponentModel;

namespace ZalbeDor
{
	/// <summary>
	/// This class has the conversions to make it easier for the
	/// Windows Forms PropertyGrid to show the names of existing screen
	/// models as a drop-down list of possible values.  PropertyGrid is the
	/// standard vendor-supplied Windows control that shows the properties of
	/// a component, and provides predefined editing controls for them.
	/// </summary>
	public class ScreenModelConverter : StringConverter
	{
		/// <summary>
		/// Static and shared by every converter instance. Until it is set, the drop-down offers
		/// only "None" and every lookup returns null.
		/// </summary>
		static private ProjectModel projectModel = null;

		public ScreenModelConverter()
		{
		}

		#region ProjectModel

		public static ProjectModel ProjectModel
		{
			get
			{
				return projectModel;
			}
			set
			{
				projectModel = value;
			}
		}

		#endregion

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			ArrayList screenModels = new ArrayList();
			if (projectModel != null)
			{
				ProjectModel.AddScreenModelsToArray(projectModel, screenModels);
			}

			ArrayList screenModelNames = new ArrayList();
			// "None" is always the first entry, ahead of screen names in tree order.
			screenModelNames.Add(ScreenModel.NoScreenName);
			foreach (ScreenModel screenModel in screenModels)
			{
				screenModelNames.Add(screenModel.Name);
			}

			return new StandardValuesCollection(screenModelNames);
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			// Not exclusive, so the grid also accepts a typed name that is not in the list.
			return false;
		}

		public static ScreenModel GetScreenModelFromName(string screenModelName)
		{
			ScreenModel screenModel = null;
			// Returns null for a null or "None" name, an unknown name, or an unset project. If
			// names repeat, the first screen in tree order wins.
			if ((projectModel != null) &&
				(screenModelName != null) &&
				(screenModelName != ScreenModel.NoScreenName))
			{
				ArrayList screenModels = new ArrayList();
				ProjectModel.AddScreenModelsToArray(projectModel, screenModels);
				foreach (ScreenModel screenModel2 in screenModels)
				{
					if (screenModel2.Name == screenModelName)
					{
						screenModel = screenModel2;
						break;
					}
				}
			}
			return screenModel;
		}
	}
}
