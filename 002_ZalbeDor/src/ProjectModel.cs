/*
 * Keeps a whole UI specification as a tree rooted in this group. It starts with an Overview node,
 * a Screens node holding two screens, and an Appendix node. It also tracks which model is current
 * and the interaction mode shared by the screens. Saving writes the entire object with
 * BinaryFormatter. Loading reads it back through BaseModel.LoadStream and then takes Name and the
 * folder from the file path, since both path fields are NonSerialized and come back null. Screens
 * are renamed to unique names before they are inserted, and the model just added becomes current.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using IxteTor.Change;

using GroupModel = ZalbeDor.GroupModel;
using ScreenModel = ZalbeDor.ScreenModel;

namespace ZalbeDor
{
	/// <summary>
	/// This is the class that is most often used to marshal input from the Graphical
	/// User Interface (GUI), store it in memory, and then eventually save and/or load it
	/// as a complete UI specification in a file.  A GroupModel of BaseModels of GroupModels 
	/// holds all of the input models in a hierarchical manner.
	/// </summary>
	[Serializable]
	public class ProjectModel : GroupModel
	{
		public const string FileExtension = "lspec";
		/// <summary>
		/// The selected node in the tree: set to the first default screen, moved to each newly
		/// added model, and cleared by RemoveModel when that model is removed.
		/// </summary>
		private BaseModel currentModel;
		/// <summary>
		/// Copy of the current screen's Interaction, refreshed in OnThisModelChange and then pushed
		/// to every screen reachable through nested group models.
		/// </summary>
		private InteractionEnum screenInteraction;
		[NonSerialized]
		private string filePath;
		[NonSerialized]
		private string backUpFilePath;

		public ProjectModel()
			: this("Entire Spec")
		{
		}

		public ProjectModel(string name)
			: base(name)
		{
			// Construction, including the default tree, runs inside an IgnoringChangeManager scope
			// over the shared ChangeHistory.
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				currentModel = null;
				filePath = null;
				backUpFilePath = null;

				this.screenInteraction = InteractionEnum.Design;
				LoadDefaultProject();
			}
		}

		public override object Clone()
		{
			return null;
		}

		/// <summary>
		/// Builds Overview, Screens and Appendix under the root, with "Screen 1" and "Screen 2"
		/// inside Screens, and makes "Screen 1" the current model.
		/// </summary>
		private void LoadDefaultProject()
		{
			this.Add(new SimpleTextModel("Overview"));
			SimpleTextModel screens = new SimpleTextModel("Screens");
			this.Add(screens);
			BaseModel screen1 = new ScreenModel("Screen 1");
			screens.Add(screen1);
			screens.Add(new ScreenModel("Screen 2"));
			this.Add(new SimpleTextModel("Appendix"));
			this.currentModel = screen1;
		}

		/// <summary>
		/// Lists every .lspec file in ApplicationData, the same folder GetBackUpFilePath writes to.
		/// Any file with that extension there matches, whether or not its name contains .backup.
		/// </summary>
		public static string[] GetBackUpFiles()
		{
			string[] files;
			string backupPath;

			backupPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
			files = System.IO.Directory.GetFiles(backupPath, "*." + FileExtension);

			return files;
		}

		public string FilePath
		{
			get
			{
				return filePath;
			}

		}

		public InteractionEnum ScreenInteraction
		{
			get
			{
				return screenInteraction;
			}
		}

		internal override void Upgrade()
		{
			base.Upgrade();

			// This is an exact type test: a current model whose runtime type is precisely
			// GroupModel is dropped, while subclasses of GroupModel are kept.
			if ((currentModel != null) && (currentModel.GetType() == typeof(GroupModel)))
			{
				this.currentModel = null;
			}
		}

		protected override void OnThisModelChange()
		{
			base.OnThisModelChange();

			// Only a current screen drives the shared mode. Its Interaction is copied here and
			// then written to every screen in the tree.
			if (currentModel is ScreenModel)
			{
				ScreenModel currentScreenModel = (ScreenModel)currentModel;
				screenInteraction = currentScreenModel.Interaction;
				SetScreenModelsInteraction(screenInteraction, this);
			}
		}

		private void SetScreenModelsInteraction(InteractionEnum newInteraction, GroupModel groupModel)
		{
			using (new SuspendManager(groupModel))
			{
				foreach (BaseModel model in groupModel)
				{
					if (model is ScreenModel)
					{
						((ScreenModel)model).Interaction = newInteraction;
					}
					else if (model is GroupModel)
					{
						// Recursion goes only into GroupModel children; other non-screen nodes are
						// not searched for screens.
						this.SetScreenModelsInteraction(newInteraction, (GroupModel)model);
					}
				}
			}
		}

		public static ProjectModel LoadFile(string fullPath)
		{
			ProjectModel projectModel;
			using (FileStream stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
			{
				projectModel = LoadStream(stream);
			}
			// Runs after the stream is closed, so the loaded model takes its Name and folder from
			// fullPath.
			AdjustFileRelatedProperties(projectModel, fullPath);
			return projectModel;
		}

		public static ProjectModel LoadStream(Stream stream)
		{
			return (ProjectModel)BaseModel.LoadStream(stream);
		}

		private static void AdjustFileRelatedProperties(ProjectModel projectModel, string fullPath)
		{
			FileInfo fileInfo = new FileInfo(fullPath);
			// trim extension off file
			string filename = fileInfo.Name;
			// Example: for C:\Specs\Login.lspec, Extension is ".lspec", so Name becomes "Login"
			// and the folder becomes C:\Specs.
			filename = filename.Substring(0, filename.Length - fileInfo.Extension.Length);
			projectModel.Name = filename;
			// FireModelChange is called only when the folder differs, so a save into the same
			// folder changes Name alone.
			if (projectModel.FilePath != fileInfo.DirectoryName)
			{
				projectModel.filePath = fileInfo.DirectoryName;
				projectModel.FireModelChange();
			}
		}

		public void AddSiblingToCurrentModel(BaseModel siblingModel)
		{
			BaseModel currentModel = CurrentModel;
			AddSiblingToModel(currentModel, siblingModel);
		}

		public void AddModel(BaseModel currentModel, BaseModel modelToAdd, bool addAsChild)
		{
			// This must run before insertion, because IsUniqueScreenModelName scans the tree and
			// an inserted screen would collide with its own name.
			MakeScreenModelNameUnique(modelToAdd);

			if (addAsChild)
			{
				// With addAsChild set, currentModel must be a GroupModel or this cast throws
				// InvalidCastException.
				GroupModel groupModelToAddTo = (GroupModel)currentModel;
				groupModelToAddTo.Add(modelToAdd);
				CurrentModel = modelToAdd;
			}
			else
			{
				AddSiblingToModel(currentModel, modelToAdd);
			}
		}

		private void AddSiblingToModel(BaseModel currentModel, BaseModel siblingModel)
		{
			GroupModel groupModelToAddTo = FindParentGroupModel(currentModel);
			// Example: if the current model sits at index 2 in its parent, the sibling goes to
			// index 3, directly after it, and then becomes current.
			int currentIndex = groupModelToAddTo.IndexOf(currentModel);
			groupModelToAddTo.Insert(currentIndex + 1, siblingModel);
			CurrentModel = siblingModel;
		}

		public void SaveFile(string fullPath)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				// BackUpFile(fullPath) is the serializer that writes this project to fullPath;
				// afterwards Name and the folder are taken from that same path.
				BackUpFile(fullPath);
				AdjustFileRelatedProperties(this, fullPath);
			}
		}

		public void SaveFile()
		{
			// Joins the stored folder, current Name and extension, e.g. C:\Specs + Login gives
			// C:\Specs\Login.lspec.
			string fileToSaveTo = this.filePath + @"\" + this.Name + @"." + ProjectModel.FileExtension;
			SaveFile(fileToSaveTo);
		}

		public void BackUpFile(string fullPath)
		{
			// FileMode.Create overwrites any existing file with the serialized project.
			BinaryFormatter formatter = new BinaryFormatter();
			using (FileStream backupFile = new FileStream(fullPath, FileMode.Create))
			{
				formatter.Serialize(backupFile, this);
			}
		}

		public void BackUpFile()
		{
			// The path is picked once and then reused, so repeated backups overwrite the same
			// file.
			if (backUpFilePath == null)
			{
				GetBackUpFilePath();
			}

			BackUpFile(backUpFilePath);
		}

		private void GetBackUpFilePath()
		{
			this.backUpFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

			string prefix;
			// The project Name is used only once a save or load has set the folder; unsaved
			// projects use New.
			if (this.filePath != null)
				prefix = Name;
			else
				prefix = "New";

			// append enough numbers to the filename to make it unique
			int count = 0;
			bool moreFiles = true;
			while (moreFiles)
			{
				// Example: with prefix New, the code tries New.backup1.lspec, then
				// New.backup2.lspec, and so on until a name is not taken.
				count++;
				string suffix = prefix + ".backup" + count + "." + ProjectModel.FileExtension;
				backUpFilePath += @"\" + suffix;

				moreFiles = File.Exists(backUpFilePath);
				// On a clash, the separator and suffix just appended (suffix.Length + 1
				// characters) are cut off again, so the next count starts from the bare folder.
				if (moreFiles)
					backUpFilePath = backUpFilePath.Remove(backUpFilePath.IndexOf(@"\" + suffix),
						suffix.Length + 1);
			}
		}

		public void DestroyBackUp()
		{
			// The stored path is cleared only when the file existed and was deleted; otherwise it
			// is kept.
			if ((backUpFilePath != null) && File.Exists(this.backUpFilePath))
			{
				File.Delete(this.backUpFilePath);
				this.backUpFilePath = null;
			}
		}

		public BaseModel CurrentModel
		{
			get
			{
				return currentModel;
			}

			set
			{
				// Goes through the base UpdateValue with the property name rather than a plain
				// field assignment.
				UpdateValue("CurrentModel", ref this.currentModel, value);
			}
		}

		/// <summary>
		/// Depth-first walk that appends screens in tree order, descending through nested group
		/// models.
		/// </summary>
		public static void AddScreenModelsToArray(GroupModel groupModel, System.Collections.ArrayList screenModels)
		{
			foreach (BaseModel baseModel in groupModel)
			{
				if (baseModel is ScreenModel)
				{
					screenModels.Add(baseModel);
				}
				else if (baseModel is GroupModel)
				{
					AddScreenModelsToArray((GroupModel)baseModel, screenModels);
				}
			}
		}

		public bool IsUniqueScreenModelName(string screenModelName)
		{
			System.Collections.ArrayList screenModels = new System.Collections.ArrayList();
			AddScreenModelsToArray(this, screenModels);

			foreach (ScreenModel screenModel in screenModels)
			{
				// Uses case-sensitive ordinal string equality; every screen already in the tree
				// counts as taken.
				if (screenModel.Name == screenModelName)
				{
					return false;
				}
			}

			return true;
		}

		public void RemoveModel(BaseModel baseModel)
		{
			GroupModel parentGroupModel = FindParentGroupModel(baseModel);
			if (parentGroupModel != null)
			{
				if (this.CurrentModel == baseModel)
				{
					this.CurrentModel = null;
				}

				parentGroupModel.Remove(baseModel);
			}
		}

		public void MakeScreenModelNameUnique(BaseModel baseModel)
		{
			using (new SuspendManager(this))
			{
				if (baseModel is ScreenModel)
				{
					bool isUnique = IsUniqueScreenModelName(baseModel.Name);
					// "None" is treated as taken because it equals ScreenModel.NoScreenName, which
					// ScreenModelConverter offers as the no-screen choice and never resolves to a
					// screen. Example: if "Login" exists, the code tries "Login 1", then "Login
					// 2", each time appending to the original name.
					if (!isUnique || baseModel.Name == "None")
					{
						string baseName = baseModel.Name;
						int count = 1;
						do
						{
							baseModel.Name = baseName + " " + count++;
							isUnique = IsUniqueScreenModelName(baseModel.Name);
						}
						while (!isUnique);
					}
				}
				else if (baseModel is GroupModel)
				{
					GroupModel groupModel = (GroupModel)baseModel;
					foreach (BaseModel child in groupModel)
					{
						// Group models are walked so that every screen inside an added group is
						// renamed as well.
						MakeScreenModelNameUnique(child);
					}
				}
			}
		}

		public BaseModelCollection GetCurrentScreenAndAllWidgetModels()
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				BaseModelCollection currentModels = new BaseModelCollection();
				BaseModel baseModel = this.CurrentModel;
				if (baseModel != null)
				{
					// The current model comes first, followed by every widget on it when it is a
					// screen. The result is empty when nothing is current.
					currentModels.Add(baseModel);

					if (baseModel is ScreenModel)
					{
						ScreenModel screenModel = (ScreenModel)baseModel;

						foreach (ZalbeDor.Widget.WidgetModel widgetModel in screenModel.WidgetModels)
						{
							currentModels.Add(widgetModel);
						}
					}
				}

				return currentModels;
			}
		}

		public BaseModelCollection GetLowestLevelCurrentModels()
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				BaseModelCollection neededCurrentModels = new BaseModelCollection();
				BaseModel baseModel = this.CurrentModel;
				if (baseModel != null)
				{
					neededCurrentModels.Add(baseModel);

					if (baseModel is ScreenModel)
					{
						ScreenModel screenModel = (ScreenModel)baseModel;
						if (screenModel.CurrentWidgetModels.Count > 0)
						{
							// Returns the screen's own selection collection, not a copy, so
							// callers that change it change the selection. With no selected
							// widgets, the result holds just the current screen.
							neededCurrentModels = screenModel.CurrentWidgetModels;
						}
					}
				}

				return neededCurrentModels;
			}
		}
	}
}
