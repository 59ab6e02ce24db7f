/*
 * Describes one design screen: its properties model, the full ordered list of widgets, the
 * selected subset, the interaction mode, an image and an RTF description. Name is kept in step
 * both ways: a change on the screen copies Name into the properties model, and a change in any
 * watched child copies the properties' Name back. The three child models are watched from the
 * constructor and again in OnDeserialization, since binary deserialization does not run
 * constructors. Most layout commands act on the selection only. They align, resize, space or
 * center those widgets against a reference widget or the screen size, and the z-order commands
 * reorder them within the full list.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime.Serialization;

using ZalbeDor.Widget;

using IxteTor.Change;

using GroupModel = ZalbeDor.GroupModel;

namespace ZalbeDor
{
	/// <summary>
	/// This is the class that describes a specific design screen, or page, that will
	/// be included in a UI specification.  This includes a basic abstract base class that
	/// is then further defined by additional models that focus on specific type of
	/// screen information such as its properties, or its widgets.
	/// </summary>
	[Serializable]
	public partial class ScreenModel : BaseModel, IPropertiesModel, IDeserializationCallback
	{
		/// <summary>
		/// Reserved name meaning no screen; ProjectModel renames any screen that would take it.
		/// </summary>
		public const string NoScreenName = "None";

		private ScreenPropertiesModel properties;
		/// <summary>
		/// Every widget on the screen. BringToFront moves widgets to the end of this list and
		/// SendToBack moves them to index 0.
		/// </summary>
		private WidgetModelCollection widgetModels;
		/// <summary>
		/// The selected widgets, a subset of widgetModels. Layout commands read this list, and
		/// DeleteAllCurrentWidgets removes entries from both lists.
		/// </summary>
		private WidgetModelCollection currentWidgetModels;
		private InteractionEnum interaction;
		private Image screenImage;
		private string screenDescriptionRTF;

		public ScreenModel()
			: this("Screen")
		{
		}

		public ScreenModel(string name)
			: base(name)
		{
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				properties = new ScreenPropertiesModel();
				// properties.Name starts equal to the screen name; the two change handlers then
				// keep them equal.
				properties.Name = name;
				widgetModels = new WidgetModelCollection(true);
				widgetModels.Name = "widgetModels";
				currentWidgetModels = new WidgetModelCollection();
				currentWidgetModels.Name = "currentWidgetModels";
				screenImage = null;

				this.interaction = InteractionEnum.Design;

				this.screenDescriptionRTF = null;

				// Watching starts only after all three child models exist, inside the same
				// IgnoringChangeManager scope.
				AddAllWatches();
			}
		}

		public override object Clone()
		{
			return new ScreenModel(this);
		}

		internal override void Upgrade()
		{
			base.Upgrade();

			properties.Upgrade();
			widgetModels.Upgrade();
		}

		/// <summary>
		/// Moves each widget in the given collection by the offsets, e.g. (10,20) with xOffset 5
		/// and yOffset -5 becomes (15,15). The collection need not belong to this screen.
		/// </summary>
		public void OffsetWidgetModels(WidgetModelCollection widgetModels, int xOffset, int yOffset)
		{
			using (new SuspendManager(this))
			{
				foreach (WidgetModel widgetModel in widgetModels)
				{
					widgetModel.Location = new System.Drawing.Point(widgetModel.Location.X + xOffset,
						widgetModel.Location.Y + yOffset);
				}
			}
		}

		public BaseModel Properties
		{
			get
			{
				return ScreenProperties;
			}
		}

		public InteractionEnum Interaction
		{
			get
			{
				return this.interaction;
			}

			set
			{
				// The Interaction update runs inside a ChangeTransactionManager scope over the
				// shared ChangeHistory.
				using (new ChangeTransactionManager(ChangeHistory.Instance))
				{
					UpdateValue("Interaction", ref interaction, value);
				}
			}
		}

		public ScreenPropertiesModel ScreenProperties
		{
			get
			{
				return properties;
			}
		}

		public WidgetModelCollection CurrentWidgetModels
		{
			get
			{
				return currentWidgetModels;
			}
		}

		public WidgetModelCollection WidgetModels
		{
			get
			{
				return widgetModels;
			}
		}

		public WidgetModel[] InheritedWidgetModels
		{
			get
			{
				return GetInheritedWidgetModels();
			}
		}

		public System.Drawing.Image ScreenImage
		{
			get
			{
				return this.screenImage;
			}

			set
			{
				UpdateValue("ScreenImage", ref this.screenImage, value);
			}
		}

		public string ScreenDescriptionRTF
		{
			get
			{
				return this.screenDescriptionRTF;
			}

			set
			{
				UpdateValue("ScreenDescriptionRTF", ref this.screenDescriptionRTF, value);
			}
		}

		/// <summary>
		/// Follows the BasedOn chain and collects the nearest ancestor's widgets first. Example: if
		/// A is based on B and B on C, A gets B's widgets followed by C's. The screen's own widgets
		/// are not included.
		/// </summary>
		private WidgetModel[] GetInheritedWidgetModels()
		{
			ArrayList widgetModels = new ArrayList();
			ScreenModel screenModel = GetScreenModel(Name);
			string basedOn = screenModel.ScreenProperties.BasedOn;
			// Each step tests validity with the properties of the screen just reached.
			while (screenModel.ScreenProperties.IsValidBasedOn(basedOn))
			{
				screenModel = GetScreenModel(basedOn);
				if (screenModel != null)
				{
					foreach (WidgetModel inheritedWidgetModel in screenModel.WidgetModels)
					{
						widgetModels.Add(inheritedWidgetModel);
					}

					basedOn = screenModel.ScreenProperties.BasedOn;
				}
				else
				{
					// A BasedOn that names no screen ends the walk by passing null to the next
					// validity test.
					basedOn = null;
				}
			}

			return widgetModels.ToArray(typeof(WidgetModel)) as WidgetModel[];
		}

		// also removes from all widgetModels collection
		public void DeleteAllCurrentWidgets()
		{
			using (new SuspendManager(this))
			{
				WidgetModelCollection curWidgetModels = this.currentWidgetModels;

				// Walks backwards because items are removed from the collection being indexed; a
				// forward loop would skip the item after each removal.
				for (int i = curWidgetModels.Count - 1; i >= 0; i--)
				{
					WidgetModel widgetModel = curWidgetModels[i];

					curWidgetModels.Remove(widgetModel);
					widgetModels.Remove(widgetModel);
				}
			}
		}

		public void MakeAllWidgetsCurrent()
		{
			using (new SuspendManager(this.currentWidgetModels))
			{
				foreach (WidgetModel widgetModel in this.WidgetModels)
				{
					// The Contains check keeps a widget that is already selected from being added
					// to the selection twice.
					if (!this.CurrentWidgetModels.Contains(widgetModel))
					{
						this.CurrentWidgetModels.Add(widgetModel);
					}
				}
			}
		}

		public void AlignLefts(WidgetModel referenceWidgetModel)
		{
			// Every selected widget takes the reference's X; Y is left unchanged.
			int offset = referenceWidgetModel.Location.X;
			using (new SuspendManager(this.currentWidgetModels))
			{
				foreach (WidgetModel widgetModel in this.currentWidgetModels)
				{
					widgetModel.Location = new System.Drawing.Point(offset, widgetModel.Location.Y);
				}
			}
		}

		public void AlignCenters(WidgetModel referenceWidgetModel)
		{
			// Example: a reference at X 100 with width 80 has its center at 140, so a widget of
			// width 40 moves to X 120. Halves are truncated by integer division.
			int offset = referenceWidgetModel.Location.X + referenceWidgetModel.Size.Width / 2;
			using (new SuspendManager(this.currentWidgetModels))
			{
				foreach (WidgetModel widgetModel in this.currentWidgetModels)
				{
					int newLocX = offset - widgetModel.Size.Width / 2;
					widgetModel.Location = new System.Drawing.Point(newLocX, widgetModel.Location.Y);
				}
			}
		}

		public void AlignRights(WidgetModel referenceWidgetModel)
		{
			// Example: a reference at X 100 with width 80 has its right edge at 180, so a widget
			// of width 40 moves to X 140.
			int offset = referenceWidgetModel.Location.X + referenceWidgetModel.Size.Width;
			using (new SuspendManager(this.currentWidgetModels))
			{
				foreach (WidgetModel widgetModel in this.currentWidgetModels)
				{
					int newLocX = offset - widgetModel.Size.Width;
					widgetModel.Location = new System.Drawing.Point(newLocX, widgetModel.Location.Y);
				}
			}
		}

		public void AlignTops(WidgetModel referenceWidgetModel)
		{
			int offset = referenceWidgetModel.Location.Y;
			using (new SuspendManager(this.currentWidgetModels))
			{
				foreach (WidgetModel widgetModel in this.currentWidgetModels)
				{
					widgetModel.Location = new System.Drawing.Point(widgetModel.Location.X, offset);
				}
			}
		}

		public void AlignMiddles(WidgetModel referenceWidgetModel)
		{
			// Same as AlignCenters on the vertical axis: each widget's middle is set to the
			// reference's middle, with halves truncated.
			int offset = referenceWidgetModel.Location.Y + referenceWidgetModel.Size.Height / 2;
			using (new SuspendManager(this.currentWidgetModels))
			{
				foreach (WidgetModel widgetModel in this.currentWidgetModels)
				{
					int newLocY = offset - widgetModel.Size.Height / 2;
					widgetModel.Location = new System.Drawing.Point(widgetModel.Location.X, newLocY);
				}
			}
		}

		public void AlignBottoms(WidgetModel referenceWidgetModel)
		{
			// Each widget is placed so that its bottom edge (Y plus height) equals the reference's
			// bottom edge.
			int offset = referenceWidgetModel.Location.Y + referenceWidgetModel.Size.Height;
			using (new SuspendManager(this.currentWidgetModels))
			{
				foreach (WidgetModel widgetModel in this.currentWidgetModels)
				{
					int newLocY = offset - widgetModel.Size.Height;
					widgetModel.Location = new System.Drawing.Point(widgetModel.Location.X, newLocY);
				}
			}
		}

		public void MakeSameWidth(WidgetModel referenceWidgetModel)
		{
			// Copies only the reference's width; each widget keeps its height and position.
			int widthToUse = referenceWidgetModel.Size.Width;
			using (new SuspendManager(this.currentWidgetModels))
			{
				foreach (WidgetModel widgetModel in this.currentWidgetModels)
				{
					widgetModel.Size = new System.Drawing.Size(widthToUse, widgetModel.Size.Height);
				}
			}
		}

		public void MakeSameHeight(WidgetModel referenceWidgetModel)
		{
			// Copies only the reference's height; each widget keeps its width and position.
			int heightToUse = referenceWidgetModel.Size.Height;
			using (new SuspendManager(this.currentWidgetModels))
			{
				foreach (WidgetModel widgetModel in this.currentWidgetModels)
				{
					widgetModel.Size = new System.Drawing.Size(widgetModel.Size.Width, heightToUse);
				}
			}
		}

		private class TopToBottomComparer : IComparer
		{
			#region IComparer Members

			public int Compare(object x, object y)
			{
				WidgetModel xWidgetModel = x as WidgetModel;
				WidgetModel yWidgetModel = y as WidgetModel;


				// Orders widgets by top edge. Equal tops compare as 0, and ArrayList.Sort is not
				// stable, so tied widgets may come out in either order.
				return xWidgetModel.Location.Y - yWidgetModel.Location.Y;
			}

			#endregion

		}

		private class LeftToRightComparer : IComparer
		{
			#region IComparer Members

			public int Compare(object x, object y)
			{

				WidgetModel xWidgetModel = x as WidgetModel;
				WidgetModel yWidgetModel = y as WidgetModel;

				// Orders widgets by left edge, with the same tie behaviour as the top-to-bottom
				// order.
				return xWidgetModel.Location.X - yWidgetModel.Location.X;
			}

			#endregion
		}

		private ArrayList GetCurrentWidgetModelsOrdered(DirectionEnum spacingDirection)
		{
			// A sorted copy of the selection: Horizontal sorts by X, and any other direction sorts
			// by Y.
			ArrayList widgetModels = new ArrayList(this.currentWidgetModels);

			IComparer comparer;
			if (spacingDirection == DirectionEnum.Horizontal)
			{
				comparer = new LeftToRightComparer();
			}
			else
			{
				comparer = new TopToBottomComparer();
			}

			widgetModels.Sort(comparer);

			return widgetModels;
		}

		public void MakeSpacingEqual(DirectionEnum spacingDirection)
		{
			if (this.currentWidgetModels.Count > 1)
			{
				ArrayList widgetModels = GetCurrentWidgetModelsOrdered(spacingDirection);

				int totalSpace = CalculateTotalSpaceBetweenWidgets(spacingDirection, widgetModels);

				using (new SuspendManager(this.currentWidgetModels))
				{
					// Example: horizontal widgets at X 0, 30 and 50, each 10 wide, have gaps of 20
					// and 10, so the total is 30 and each gap becomes 15. The second widget moves
					// to X 25, the third stays at 50. Any remainder from the division is dropped,
					// and a negative total (overlaps) is clamped to 0.
					int spaceBetweenWidget = Math.Max(0, totalSpace / (widgetModels.Count - 1));

					for (int i = 0; i < widgetModels.Count - 1; i++)
					{
						// The first widget never moves. Each later widget is placed from the end
						// of its predecessor, as already moved in the previous pass.
						WidgetModel firstWidgetModel = widgetModels[i] as WidgetModel;
						WidgetModel secondWidgetModel = widgetModels[i + 1] as WidgetModel;

						int firstWidgetModelEnd = spacingDirection == DirectionEnum.Horizontal
							? firstWidgetModel.Location.X + firstWidgetModel.Size.Width
							: firstWidgetModel.Location.Y + firstWidgetModel.Size.Height;

						int secondWidgetModelStart = firstWidgetModelEnd + spaceBetweenWidget;

						AdjustWidgetModelLocation(spacingDirection, secondWidgetModel, secondWidgetModelStart);
					}
				}
			}
		}

		private static void AdjustWidgetModelLocation(DirectionEnum adjustmentDirection, WidgetModel widgetModel, int widgetModelStart)
		{
			widgetModel.Location = adjustmentDirection == DirectionEnum.Horizontal
				? new System.Drawing.Point(widgetModelStart, widgetModel.Location.Y)
				: new System.Drawing.Point(widgetModel.Location.X, widgetModelStart);
		}

		private static int CalculateTotalSpaceBetweenWidgets(DirectionEnum spacingDirection, ArrayList widgetModels)
		{
			int totalSpace = 0;
			for (int i = 0; i < widgetModels.Count - 1; i++)
			{
				WidgetModel firstWidgetModel = widgetModels[i] as WidgetModel;
				WidgetModel secondWidgetModel = widgetModels[i + 1] as WidgetModel;

				int firstWidgetModelEnd = GetWidgetModelEndLocation(spacingDirection, firstWidgetModel);

				int secondWidgetModelStart = spacingDirection == DirectionEnum.Horizontal
					? secondWidgetModel.Location.X
					: secondWidgetModel.Location.Y;

				// Overlapping neighbours contribute negative gaps, which reduce the total.
				totalSpace += (secondWidgetModelStart - firstWidgetModelEnd);
			}
			return totalSpace;
		}

		private static int GetWidgetModelEndLocation(DirectionEnum direction, WidgetModel widgetModel)
		{
			return direction == DirectionEnum.Horizontal
				? widgetModel.Location.X + widgetModel.Size.Width
				: widgetModel.Location.Y + widgetModel.Size.Height;
		}

		private static int GetWidgetModelStartLocation(DirectionEnum direction, WidgetModel widgetModel)
		{
			return direction == DirectionEnum.Horizontal
				? widgetModel.Location.X
				: widgetModel.Location.Y;
		}

		public void AdjustSpacing(DirectionEnum spacingDirection, int spacingDelta)
		{
			if (this.currentWidgetModels.Count > 1)
			{
				// spacingDelta grows by the original amount each pass, so the n-th widget after
				// the first moves by n times the delta. Each gap therefore changes by exactly that
				// delta.
				int adjustmentChange = spacingDelta;

				ArrayList widgetModels = GetCurrentWidgetModelsOrdered(spacingDirection);

				using (new SuspendManager(this.currentWidgetModels))
				{
					for (int i = 0; i < widgetModels.Count - 1; i++)
					{
						WidgetModel firstWidgetModel = widgetModels[i] as WidgetModel;
						WidgetModel secondWidgetModel = widgetModels[i + 1] as WidgetModel;

						int firstWidgetModelEnd = GetWidgetModelEndLocation(spacingDirection, firstWidgetModel);
						// The new start is never before the predecessor's end, which is already
						// moved, so a negative delta can close gaps but cannot make widgets
						// overlap.
						int secondWidgetModelStart = Math.Max(firstWidgetModelEnd, spacingDirection == DirectionEnum.Horizontal
							? secondWidgetModel.Location.X + spacingDelta
							: secondWidgetModel.Location.Y + spacingDelta);

						AdjustWidgetModelLocation(spacingDirection, secondWidgetModel, secondWidgetModelStart);

						spacingDelta += adjustmentChange;
					}
				}
			}
		}

		public void RemoveSpacing(DirectionEnum spacingDirection)
		{
			if (this.currentWidgetModels.Count > 1)
			{
				ArrayList widgetModels = GetCurrentWidgetModelsOrdered(spacingDirection);

				using (new SuspendManager(this.currentWidgetModels))
				{
					for (int i = 0; i < widgetModels.Count - 1; i++)
					{
						WidgetModel firstWidgetModel = widgetModels[i] as WidgetModel;
						WidgetModel secondWidgetModel = widgetModels[i + 1] as WidgetModel;

						int firstWidgetModelEnd = GetWidgetModelEndLocation(spacingDirection, firstWidgetModel);

						// Each widget is moved to start exactly where its predecessor ends,
						// leaving no gaps; the first widget stays put.
						AdjustWidgetModelLocation(spacingDirection, secondWidgetModel, firstWidgetModelEnd);
					}
				}
			}
		}

		public void CenterInScreen(DirectionEnum centeringDirection)
		{

			if (this.currentWidgetModels.Count > 0)
			{
				ArrayList widgetModels = GetCurrentWidgetModelsOrdered(centeringDirection);

				// After sorting, the first widget has the smallest start. The largest end is
				// searched over all widgets, since a wider widget can end last.
				int currentGroupMinderLocation = GetWidgetModelStartLocation(centeringDirection, widgetModels[0] as WidgetModel);
				int currentGroupMaxderLocation = 0;
				foreach (WidgetModel widgetModel in widgetModels)
				{
					currentGroupMaxderLocation = Math.Max(currentGroupMaxderLocation, GetWidgetModelEndLocation(centeringDirection, widgetModel));
				}

				int currentGroupLength = currentGroupMaxderLocation - currentGroupMinderLocation;
				int centerLocation = centeringDirection == DirectionEnum.Horizontal ? this.properties.ScreenSize.Width : this.properties.ScreenSize.Height;
				// Example: on a screen 800 wide, a group from 100 to 300 is 200 long, so it starts
				// at 300 and every widget shifts by +200. The start is clamped at 0 when the group
				// is longer than the screen.
				int centeredGroupStart = Math.Max(0, (centerLocation - currentGroupLength) / 2);

				int adjustmentAmount = centeredGroupStart - currentGroupMinderLocation;

				using (new SuspendManager(this.currentWidgetModels))
				{
					foreach (WidgetModel widgetModel in widgetModels)
					{
						int currentWidgetModelStart = GetWidgetModelStartLocation(centeringDirection, widgetModel);
						AdjustWidgetModelLocation(centeringDirection, widgetModel, currentWidgetModelStart + adjustmentAmount);
					}
				}
			}

		}

		public void BringToFront()
		{
			using (new SuspendManager(this.currentWidgetModels))
			{
				foreach (WidgetModel widgetModel in this.currentWidgetModels)
				{
					// Each selected widget is moved to the end in selection order, so the
					// selection keeps its order at the front of the z-order.
					this.widgetModels.Move(widgetModel, this.widgetModels.Count - 1);
				}
			}
		}

		public void SendToBack()
		{
			using (new SuspendManager(this.currentWidgetModels))
			{
				foreach (WidgetModel widgetModel in this.currentWidgetModels)
				{
					// Each selected widget is moved to index 0 in turn, so the last selected
					// widget ends up first and the selection's order is reversed.
					this.widgetModels.Move(widgetModel, 0);
				}
			}
		}

		private void AddAllWatches()
		{
			WatchChildModelChange(properties);
			WatchChildModelChange(widgetModels);
			WatchChildModelChange(currentWidgetModels);
		}

		protected override void OnChildModelChange()
		{
			base.OnChildModelChange();
			// Any change in the properties model or either widget collection copies the
			// properties' Name onto the screen.
			this.Name = properties.Name;
		}

		protected override void OnThisModelChange()
		{
			base.OnThisModelChange();
			// A change on the screen itself pushes the screen's Name into the properties model,
			// the opposite direction of OnChildModelChange.
			properties.Name = this.Name;
		}

		public enum DirectionEnum
		{
			Vertical,
			Horizontal
		}

		public virtual void OnDeserialization(object sender)
		{
			// Binary deserialization does not run constructors, so the watches on the child models
			// are set up again here.
			AddAllWatches();
		}
	}
}
