/*
 * Draws a list of named menu items inside a flow-chart box and, in simulate mode, turns a click on
 * an item into a popup of its sub-items or a direct screen jump. DrawBox lays the items out
 * horizontally or vertically and records each item's rectangle in menuItemRects. The click handler
 * hit-tests against those rectangles, so it only works on the layout from the latest draw. An item
 * with sub-items gets a PopupMenu built recursively from the nested models, and the chosen
 * command's model performs the jump. selectedMenuItemIndex links the popup code to drawing, so the
 * item whose popup is open is painted highlighted.
 */
using System;
using Crownwood.DotNetMagic.Common;
using Crownwood.DotNetMagic.Menus;
using Drawing = System.Drawing;
using MindFusion.FlowChartX;
using ZalbeDor;

namespace IRPresentation.Widget
{
	using Widget = ZalbeDor.Widget;

	public class MenuWidget : BaseWidget
	{
		#region Constants
		/// <summary>
		/// Sentinel for "no item highlighted"; DrawBox compares item indexes starting at 0 against
		/// selectedMenuItemIndex, so -1 never matches.
		/// </summary>
		private const int noSelection = -1;
		#endregion
		#region Private members
		/// <summary>
		/// Typed view of the model passed to the base class; the parameterless constructor leaves
		/// it null, while CreateNew supplies a real model.
		/// </summary>
		private Widget.MenuWidgetModel menuWidgetModel = null;
		/// <summary>
		/// Rectangles of the top-level items in document coordinates, in the same order as
		/// MenuItems; the click handler pairs the nth rectangle with MenuItems[n].
		/// </summary>
		private System.Collections.ArrayList menuItemRects;
		/// <summary>
		/// Index of the item whose popup is showing, or noSelection; DisplayPopupMenu sets it
		/// before tracking the popup and resets it afterwards.
		/// </summary>
		private int selectedMenuItemIndex;
		#endregion

		protected MenuWidget(Widget.MenuWidgetModel menuWidgetModel) : base(menuWidgetModel)
		{
			this.menuWidgetModel = menuWidgetModel;
			menuItemRects = new System.Collections.ArrayList();
			selectedMenuItemIndex = noSelection;
		}

		public MenuWidget() : this(null){}

		public override BaseWidget CreateNew(Widget.WidgetModel widgetModel)
		{
			// The `as` cast yields a widget with a null model when the given model is not a
			// MenuWidgetModel.
			return new MenuWidget( widgetModel as Widget.MenuWidgetModel );
		}

		protected override ChartObject CreateChartObject(FlowChart flowChart)
		{
			Box chartBox = flowChart.CreateBox( menuWidgetModel.Location.X, menuWidgetModel.Location.Y, 
				menuWidgetModel.Size.Width, menuWidgetModel.Size.Height );
			chartBox.TextFormat.Alignment = Drawing.StringAlignment.Near;
			chartBox.HandlesStyle = HandlesStyle.BoundingBox;
			chartBox.Style = BoxStyle.Rectangle;
			// Additional custom drawing makes the chart call DrawBox, which paints the items over
			// the plain rectangle box.
			chartBox.CustomDraw = CustomDraw.Additional;
			// BoxClicked is raised for every box on the chart, so the handler must check that the
			// clicked box is this widget's ChartObject.
			flowChart.BoxClicked += new BoxMouseEvent(flowChart_BoxClicked);
			return chartBox;
		}
		
		public override void BeginEdit()
		{
			base.BeginEdit ();
			// Opens the collection editor on the model's MenuItems property, named as a string.
			EditCollection(menuWidgetModel, "MenuItems");			
		}

		private void UpdateBoxFromModel(Box box)
		{
			box.FrameColor = menuWidgetModel.FrameColor;
			box.FillColor = menuWidgetModel.FillColor;
			box.Font = menuWidgetModel.Font;
			box.TextColor = menuWidgetModel.TextColor;
		}

		protected override void RefreshFromModel()
		{
			base.RefreshFromModel();
			// ChartObject is the Box made in CreateChartObject, so the cast matches.
			UpdateBoxFromModel(ChartObject as Box);
		}

		public override void DrawBox(Drawing.Graphics graphics, Drawing.RectangleF rect, bool shadow)
		{
			// Cleared first so the list holds exactly one rectangle per item of this draw, in item
			// order.
			menuItemRects.Clear();
			// Zero-size seed at the box's top-left corner, so the first item is offset by Spacing.
			// Horizontal example: rect.Left 10, Spacing 4, text widths 30 and 20 give items
			// spanning x 14–44 and 48–68.
			Drawing.RectangleF lastMenuItemRect = new Drawing.RectangleF(rect.Left, rect.Top, 0, 0);
			int menuItemIndex = 0;
			foreach (Widget.MenuItemModel menuItemModel in menuWidgetModel.MenuItems)
			{
				string text = menuItemModel.Name.Trim();
				Drawing.SizeF textSize = graphics.MeasureString(text, menuWidgetModel.Font);

				Drawing.StringFormat stringFormat = new Drawing.StringFormat();
				Drawing.PointF location;
				if (menuWidgetModel.Orientation == Widget.MenuWidgetModel.OrientationEnum.Horizontal)
				{
					stringFormat.Alignment = Drawing.StringAlignment.Center;
					stringFormat.LineAlignment = Drawing.StringAlignment.Center;
					// Horizontal cells are as tall as the box and as wide as their text, with the
					// text centred in both directions.
					textSize.Height = rect.Height;
					location = new Drawing.PointF(lastMenuItemRect.Right + menuWidgetModel.Spacing, lastMenuItemRect.Top);
				}
				else //Vertical
				{
					// Vertical rows span the full box width and the text height, with the text
					// left-aligned and vertically centred.
					textSize.Width = rect.Width;
					location = new Drawing.PointF(rect.Left, lastMenuItemRect.Bottom + menuWidgetModel.Spacing);
					stringFormat.Alignment = Drawing.StringAlignment.Near;
					stringFormat.LineAlignment = Drawing.StringAlignment.Center;
				}

				lastMenuItemRect = new Drawing.RectangleF(location, textSize);
				menuItemRects.Add(lastMenuItemRect);

				Drawing.Color textColor = menuWidgetModel.TextColor;
				// The highlight fill is painted before the text so the text stays visible on top
				// of it.
				if (menuItemIndex == selectedMenuItemIndex)
				{
					textColor = menuWidgetModel.HighlightTextColor;
					Drawing.SolidBrush highlightBrush = new Drawing.SolidBrush(menuWidgetModel.HighlightFillColor);
					graphics.FillRectangle(highlightBrush, lastMenuItemRect);
					highlightBrush.Dispose();
				}

				Drawing.SolidBrush textBrush = new Drawing.SolidBrush(textColor);
				graphics.DrawString(text, menuWidgetModel.Font, 
					textBrush, 
					lastMenuItemRect, 
					stringFormat);
				// Brushes and the StringFormat are created per item and disposed before the next
				// iteration.
				textBrush.Dispose();
				stringFormat.Dispose();

				menuItemIndex++;
			}
		}

		private static void ExecuteMenuCommand(MenuCommand menuCommand)
		{
			// A null command means the popup closed without a choice, and nothing happens.
			if (menuCommand != null)
			{
				// Tag holds the MenuItemModel attached in AddMenuItemModelsToCommandCollection.
				Widget.MenuItemModel menuItemModel = menuCommand.Tag as Widget.MenuItemModel;
				menuItemModel.SetCurrentScreenToJumpTo();
			}
		}

		private MenuCommand DisplayPopupMenu(PopupMenu popupMenu, Drawing.RectangleF menuItemRect, int menuItemIndex)
		{
			Drawing.PointF menuDocumentLocation;
			// The popup opens below the item in a horizontal menu and to its right in a vertical
			// one.
			if (menuWidgetModel.Orientation == Widget.MenuWidgetModel.OrientationEnum.Horizontal)
			{
				//Below menuItem
				menuDocumentLocation = new Drawing.PointF(menuItemRect.Left, menuItemRect.Bottom);
			}
			else
			{
				//Right of menu item
				menuDocumentLocation = new Drawing.PointF(menuItemRect.Right, menuItemRect.Top);
			}
			// Document coordinates are converted to chart client coordinates and then to screen
			// coordinates, which TrackPopup expects.
			Drawing.Point menuLocation = FlowChart.DocToClient(menuDocumentLocation);
			menuLocation = FlowChart.PointToScreen(menuLocation);

			// Highlight is set and the chart repainted before tracking, so the owning item stays
			// highlighted while the popup is shown.
			selectedMenuItemIndex = menuItemIndex;
			FlowChart.Invalidate();

			// TrackPopup returns the chosen MenuCommand, or null if the user dismissed the menu.
			MenuCommand clickedMenuCommand = popupMenu.TrackPopup(menuLocation);

			// Highlight is cleared and the chart repainted once the popup has closed.
			selectedMenuItemIndex = noSelection;
			FlowChart.Invalidate();

			return clickedMenuCommand;
		}

		private PopupMenu BuildContextMenu( Widget.MenuItemModelCollection menuItemModels)
		{
			PopupMenu popupMenu = null;
			// Returns null when there are no sub-items; the click handler treats that as a direct
			// jump.
			if (menuItemModels.Count > 0)
			{
				popupMenu = new PopupMenu();
				popupMenu.Style = VisualStyle.IDE;
				popupMenu.BackColor = menuWidgetModel.FillColor;
				popupMenu.TextColor = menuWidgetModel.TextColor;
				popupMenu.HighlightColor = menuWidgetModel.HighlightFillColor;
				popupMenu.HighlightTextColor = menuWidgetModel.HighlightTextColor;
				popupMenu.Font = menuWidgetModel.Font;
				MenuCommandCollection menuCommands = popupMenu.MenuCommands;
				AddMenuItemModelsToCommandCollection(menuItemModels, menuCommands);
			}

			return popupMenu;
		}

		/// <summary>
		/// Recursive: each model becomes a MenuCommand tagged with that model, and nested MenuItems
		/// become nested commands to any depth.
		/// </summary>
		private static void AddMenuItemModelsToCommandCollection(Widget.MenuItemModelCollection menuItemModels, MenuCommandCollection menuCommands)
		{
			foreach (Widget.MenuItemModel menuItemModel in menuItemModels)
			{
				MenuCommand menuCommand = new MenuCommand(menuItemModel.Name);
				menuCommand.Tag = menuItemModel;
				menuCommands.Add(menuCommand);
				if (menuItemModel.MenuItems.Count > 0)
					AddMenuItemModelsToCommandCollection(menuItemModel.MenuItems, menuCommand.MenuCommands);
			}
		}

		private void flowChart_BoxClicked(object sender, BoxMouseArgs e)
		{
			// Reacts only when there are items, the clicked box is this widget, and the widget is
			// in Simulate interaction.
			if (menuWidgetModel.MenuItems.Count > 0 && ChartObject == e.Box && this.Interaction == InteractionEnum.Simulate)
			{
				// menuItemIndex advances with each rectangle, so rectangle n is matched with
				// MenuItems[n]; the first rectangle containing the click wins.
				int menuItemIndex = 0;
				foreach (Drawing.RectangleF rect in menuItemRects)
				{
					Widget.MenuItemModel menuItemModel = menuWidgetModel.MenuItems[menuItemIndex];
					if (rect.Contains(e.DocumentPos))
					{
						//** Show popup for this menu item/type. If user cancels we do nothing
						//** else we enact clicked selection
						PopupMenu popupMenu = BuildContextMenu(menuItemModel.MenuItems);
						if (popupMenu != null)
						{
							MenuCommand clickedMenuCommand = DisplayPopupMenu(popupMenu, rect, menuItemIndex);
							ExecuteMenuCommand(clickedMenuCommand);
						}
						else
						{
							menuItemModel.SetCurrentScreenToJumpTo();
						}
						break;
					}
					menuItemIndex++;
				}
			}
		}
	}
}
