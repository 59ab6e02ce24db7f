/*
 * Draws tab headings and the selected tab page inside a chart box, and turns clicks into screen
 * jumps or scrolling of the visible tabs. Tab positions are 1-based: SelectedIndex,
 * FocusedTabIndex and the drawing loop count from 1 and read TabItems at index - 1. DrawBox stores
 * the heading height and total tab width in fields that the click code reuses. It also fills
 * tabItemRects with one box-relative rectangle per tab, starting from the first tab drawn. When
 * the tabs are wider than the box in single-line mode, drawing starts at FocusedTabIndex, and two
 * arrow buttons at the right edge move that index.
 */
using System;
using ZalbeDor;
using MindFusion.FlowChartX;
using System.Drawing;
using System.Collections;
using Pen = System.Drawing.Pen;
using SolidBrush = System.Drawing.SolidBrush;

namespace IRPresentation.Widget
{
	using Widget = ZalbeDor.Widget;

	public partial class TabWidget : BaseWidget
	{
		#region Private Declarations
		private ZalbeDor.Widget.TabWidgetModel tabWidgetModel;
		/// <summary>
		/// One rectangle per tab from the starting index onward, relative to the box origin; tabs
		/// that are not drawn hold Rectangle.Empty. The click handler compares e.X and e.Y against
		/// them.
		/// </summary>
		private ArrayList tabItemRects; 
		/// <summary>
		/// Both values are computed in DrawBox and read later by GetStartingIndex and
		/// ScrollButtonClick; they stay 0 until the first draw with tabs.
		/// </summary>
		private int heightOfTabHeading = 0;
		private int totalTabWidth = 0;
		#endregion

		#region Constructor
		protected TabWidget(ZalbeDor.Widget.TabWidgetModel tabWidgetModel) : base( tabWidgetModel )
		{
			this.tabWidgetModel = tabWidgetModel;
			tabItemRects = new ArrayList();
		}
		public TabWidget() : this(null){ }
		#endregion Constructor

		#region Methods
		public override BaseWidget CreateNew(Widget.WidgetModel widgetModel)
		{
			return new TabWidget( widgetModel as Widget.TabWidgetModel );
		}

	
		protected override ChartObject CreateChartObject(FlowChart flowChart)
		{
			Box chartBox = flowChart.CreateBox( tabWidgetModel.Location.X, tabWidgetModel.Location.Y, 
				tabWidgetModel.Size.Width, tabWidgetModel.Size.Height );
			chartBox.Style = BoxStyle.Rectangle;
			chartBox.HandlesStyle = HandlesStyle.BoundingBox;
			chartBox.CustomDraw = CustomDraw.AdditionalOverlay;
			flowChart.BoxClicked += new BoxMouseEvent(flowChart_BoxClicked);
			return chartBox;
		}

		private void UpdateBoxFromModel(Box box)
		{
			box.FillColor = tabWidgetModel.BackColor; 
			// The frame is transparent because DrawBox draws the heading and page frames itself.
			box.FrameColor = Color.Transparent;
			box.Font = tabWidgetModel.Font;
			box.TextColor = tabWidgetModel.TextColor;
		}

		public override void BeginEdit()
		{
			base.BeginEdit ();
			EditCollection(tabWidgetModel, "TabItems");	
		}
		public override void DrawBox(Graphics graphics, System.Drawing.RectangleF rect, bool shadow)
		{
			// Nothing is drawn without tabs. Height and total width are computed before
			// GetStartingIndex, which reads totalTabWidth.
			if(tabWidgetModel.TabItems.Count > 0 )
			{
				heightOfTabHeading = GetHeight(graphics);
				// Passing Count makes GetTotalWidth sum all tabs.
				totalTabWidth = GetTotalWidth(graphics, tabWidgetModel.TabItems.Count);
				int xCordinate = (int)rect.X;
				int yCordinate = (int)rect.Y;
				int startingIndex = GetStartingIndex();
				tabItemRects.Clear();
				DrawTabArea(startingIndex, graphics, rect, xCordinate, yCordinate);
			}
		}

		private void DrawTabArea(int startingIndex, Graphics graphics, RectangleF rect, int xCordinate, int yCordinate)
		{
			bool drawSelectedTabFlag = true;
			// DrawTabs runs only for a positive start index. The scroll arrows appear only when
			// single-line tabs overflow the box.
			int height = heightOfTabHeading;
			if(startingIndex > 0)
				DrawTabs(startingIndex, graphics, rect, xCordinate, ref drawSelectedTabFlag, ref yCordinate);
			if(totalTabWidth > rect.Width && !tabWidgetModel.MultiLine)
				DrawScrollButton(graphics, (int)(rect.X+rect.Width), yCordinate, height);
			// When DrawTabs drew the selected tab it cleared drawSelectedTabFlag, and
			// DrawSelectedTab handled the page. Otherwise the page is filled here, provided
			// SelectedIndex is positive.
			if(drawSelectedTabFlag && tabWidgetModel.SelectedIndex > 0)
				DrawSelectedTabPageRect(rect, graphics);
		}

		private void DrawTabs(int startingIndex, Graphics graphics, RectangleF rect, int xCordinate, ref bool drawSelectedTabFlag, ref int yCordinate)
		{
			// Each tab is its measured text width rounded up plus 2 pixels. A tab at least as wide
			// as the box is skipped without advancing x.
			int tabWidth = 10;
			int spacingBetweenTabs = 2; 
			bool finishFlag = true;
			int totalWidth = 0;

			for (; startingIndex <= tabWidgetModel.TabItems.Count ; startingIndex++)
			{
				Widget.TabItemModel tabItem = tabWidgetModel.TabItems[startingIndex - 1]; 
				tabWidth = (int) Math.Ceiling((double)graphics.MeasureString(tabItem.Name , tabWidgetModel.Font).Width) + 
					spacingBetweenTabs; 
				// A tab that is not drawn keeps an empty rectangle, so the list stays in step with
				// the tabs.
				tabItemRects.Add(Rectangle.Empty);
                    
				if( tabWidth < rect.Width)
				{
					// Single-line example: box width 100, Spacing 3, three 40-pixel tabs start at
					// 0, 43 and 86. The third is accepted because 86 ≤ 100 and is clipped to 14
					// pixels. In multi-line mode it is refused because 86 + 40 ≥ 100, yet x still
					// advances.
					if(IsMultiLine(totalWidth, tabWidth, (int)rect.Width))
					{
						// Stored relative to the box's top-left, matching the click coordinates
						// tested in flowChart_BoxClicked.
						Rectangle itemRect = new Rectangle(xCordinate - (int)rect.X, yCordinate - (int)rect.Y, tabWidth, heightOfTabHeading);
						tabItemRects[tabItemRects.Count - 1] = itemRect;
						finishFlag = true;
						// SelectedIndex is 1-based, like the loop counter.
						if (tabWidgetModel.SelectedIndex == startingIndex )
						{
							drawSelectedTabFlag = false;
							DrawSelectedTab(graphics, xCordinate, yCordinate, tabWidth, rect, tabItem);
						}
						else
						{
							DrawUnselectedTab(graphics, xCordinate, yCordinate, tabWidth, rect, tabItem);
						}
					}
					if(finishFlag)
					{
						xCordinate = xCordinate + tabWidth + tabWidgetModel.Spacing ;
						totalWidth = totalWidth + tabWidth + tabWidgetModel.Spacing ;
					}
				}
			}
		}

		private void DrawSelectedTab(Graphics graphics, int xCordinate, int yCordinate, int width, RectangleF rect, Widget.TabItemModel tabItem)
		{
			Rectangle selectedRectangle;
			// Clips the heading at the box's right edge. Example: box X 0, width 100, tab at x 86
			// with width 40 gives 40 - (126 - 100) = 14 pixels.
			if(xCordinate - rect.X + width < rect.Width)
			{
				selectedRectangle = new Rectangle(xCordinate, yCordinate , width, heightOfTabHeading);
			}
			else
			{
				int remainingWidthOfTab = (int) (width - (xCordinate - rect.X + width - rect.Width));
				selectedRectangle = new Rectangle(xCordinate, yCordinate , remainingWidthOfTab, heightOfTabHeading);
			}
			DrawSelectedTabPage(graphics, selectedRectangle, rect);
			DrawText(graphics, tabItem, selectedRectangle, tabWidgetModel.TextColor );
		}

		private void DrawUnselectedTab(Graphics graphics, int xCordinate, int yCordinate, int width, RectangleF rect, Widget.TabItemModel tabItem)
		{
			Rectangle unSelectedRectangle;
			if(xCordinate - rect.X + width < rect.Width)
			{
				unSelectedRectangle = new Rectangle(xCordinate, yCordinate , width, heightOfTabHeading);
			}
			else
			{
				unSelectedRectangle = new Rectangle(xCordinate, yCordinate , width - (int)(xCordinate - rect.X + width - rect.Width), heightOfTabHeading);
			}
			DrawUnselectedTabHeader(graphics, unSelectedRectangle);
			DrawText(graphics, tabItem, unSelectedRectangle, tabWidgetModel.UnSelectedTextColor);
		}

		private void DrawSelectedTabPageRect(RectangleF rect, Graphics graphics)
		{
			// The page area lies under the heading strip: full box width, height reduced by
			// heightOfTabHeading.
			Rectangle selectedTabPageRect = new Rectangle((int) rect.X, (int) rect.Y + heightOfTabHeading, 
				(int) rect.Width, (int) rect.Height - heightOfTabHeading);
			SolidBrush fillBrush = new SolidBrush(tabWidgetModel.FillColor);
			graphics.FillRectangle(fillBrush, selectedTabPageRect);
			fillBrush.Dispose();
			Pen borderColour = new Pen(tabWidgetModel.FrameColor, 0.1f);
			graphics.DrawRectangle(borderColour, selectedTabPageRect);
			borderColour.Dispose();
		}

		private int GetHeight(Graphics graphics)
		{
			// Returns the rounded-up height of the first tab whose text is taller than 1 pixel,
			// bumped to an even number; 13.4 gives 14, 14.2 gives 16. It returns 1 if no tab is
			// taller.
			int maxHeightOfHeadings = 1; 
			for(int index = 1; index <= tabWidgetModel.TabItems.Count; index++)
			{
				Widget.TabItemModel tabItem = tabWidgetModel.TabItems[index - 1]; 
				SizeF textSize = graphics.MeasureString(tabItem.Name , tabWidgetModel.Font);
				
				if(maxHeightOfHeadings < (int) Math.Ceiling((double)textSize.Height))
				{
					maxHeightOfHeadings = (int) Math.Ceiling((double)textSize.Height);
					if(maxHeightOfHeadings % 2 == 1)
					{
						maxHeightOfHeadings ++; 
					}
					break;
				}
			}
			return maxHeightOfHeadings;
		}

		private int GetStartingIndex()
		{
			// Compares against the model's width, not the draw rectangle. FocusedTabIndex is
			// 1-based, and 1 means start from the first tab.
			if(totalTabWidth > tabWidgetModel.Size.Width)
			{
				return tabWidgetModel.FocusedTabIndex;
			}
			else
			{
				return 1; //This implies we need to start processing tabs from left to right
			}
		}

		/// <summary>
		/// Sums the rounded-up text width + Spacing + 2 for the first selectedIndex tabs. Example:
		/// widths 30.2 and 40 with Spacing 3 give 36 + 45 = 81.
		/// </summary>
		private int GetTotalWidth(Graphics graphics, int selectedIndex)
		{
			int totalWidth = 0;
			int spacingBetweenTabs = 2; 

			for(int index = 0; index < selectedIndex; index ++)
			{
				Widget.TabItemModel tabItem = tabWidgetModel.TabItems[index]; 
				SizeF textSize = graphics.MeasureString(tabItem.Name , tabWidgetModel.Font);
				totalWidth += (int) Math.Ceiling((double)textSize.Width) 
					+ tabWidgetModel.Spacing  + spacingBetweenTabs;
			}
			return totalWidth;
		}

		/// <summary>
		/// Multi-line mode admits a tab only if it ends strictly inside the width. Single-line mode
		/// admits it if it starts within the width, leaving the draw code to clip it.
		/// </summary>
		private bool IsMultiLine(int totalWidth, int width, int rectangleWidth)
		{
			bool insertTab = false;
			if(tabWidgetModel.MultiLine) //Only when multiple lines need to be displayed
			{
				if(totalWidth + width < rectangleWidth)
				{
					insertTab = true;
				}
			}
			else if(totalWidth <= rectangleWidth)
			{
				insertTab = true;
			}
			return insertTab;
		}

		private void DrawScrollButton(Graphics graphics, int rightX, int yCoordinate, int height)
		{
			int buttonWidth = 8;
			// Two 4-pixel buttons fill the last 8 pixels of the heading strip. ScrollButtonClick
			// uses the same geometry, but box-relative.
			Rectangle leftButton = new Rectangle(rightX - buttonWidth, yCoordinate, 4, height);
			Rectangle rightButton = new Rectangle(rightX - buttonWidth/2, yCoordinate, 4, height);
			// An arrow is drawn in UnSelectedTextColor when scrolling that way is impossible
			// (first or last tab focused).
			if(tabWidgetModel.FocusedTabIndex == 1)
			{
				DrawLeftArrow(graphics, leftButton, tabWidgetModel.UnSelectedTextColor);
			}
			else
			{
				DrawLeftArrow(graphics, leftButton, tabWidgetModel.TextColor);
			}
			if(tabWidgetModel.FocusedTabIndex == tabWidgetModel.TabItems.Count)
			{
				DrawRightArrow(graphics, rightButton, tabWidgetModel.UnSelectedTextColor);
			}
			else
			{
				DrawRightArrow(graphics, rightButton, tabWidgetModel.TextColor);
			}
			Pen borderColour = new Pen(tabWidgetModel.FrameColor, 0.1f);
			graphics.DrawRectangle(borderColour, rightButton);
			graphics.DrawRectangle(borderColour, leftButton);
			borderColour.Dispose();
		}

		internal void DrawText(Graphics graphics, Widget.TabItemModel tabItem, Rectangle rect, Color textColor)
		{
			SizeF textSize = graphics.MeasureString(tabItem.Name , tabWidgetModel.Font);
			// Example: text width 30.4 gives a width of 33 and a left margin of (33 - 30.4) / 2 +
			// 0.5 = 1.8.
			float leftMargin = 2;
			int width = (int) Math.Ceiling((double)textSize.Width) + 2;
			leftMargin = ((width - textSize.Width)/2) + 0.5f;
			// Centres the text vertically, nudged 0.3 down when there is room.
			float topMargin = (rect.Height - textSize.Height)/2;
			if(topMargin > 0.5)
			{
				topMargin += 0.3f; 
			}
			float top = rect.Y + topMargin;
			// Width is clamped at 0 and height limited to the heading, so heavily clipped tabs
			// produce an empty rectangle and skip DrawString.
			RectangleF textRect = new RectangleF(rect.X + leftMargin, top, Math.Max(rect.Width - leftMargin, 0), Math.Min(rect.Height, textSize.Height));
			if(textRect.Width > 0 && textRect.Height > 0)
			{
				SolidBrush textBrush = new SolidBrush(textColor);
				graphics.DrawString(tabItem.Name , tabWidgetModel.Font, textBrush, textRect);
				textBrush.Dispose();
			}
		}

		private void DrawUnselectedTabHeader(Graphics graphics, Rectangle unselectedRectangle)
		{
			SolidBrush unselectedBackgroundBrush = new SolidBrush(tabWidgetModel.UnSelectedFillColor);
			graphics.FillRectangle(unselectedBackgroundBrush, unselectedRectangle);
			unselectedBackgroundBrush.Dispose();
			Pen frame = new Pen(tabWidgetModel.FrameColor, 0.1f);
			graphics.DrawRectangle(frame, unselectedRectangle);
			frame.Dispose();
		}

		protected override void RefreshFromModel()
		{
			base.RefreshFromModel ();
			UpdateBoxFromModel(ChartObject as Box);
		}

		/// <summary>
		/// Reacts only to clicks on this widget's box in Simulate mode with at least one tab.
		/// </summary>
		private void flowChart_BoxClicked(object sender, BoxMouseArgs e)
		{
			if (tabWidgetModel.TabItems.Count > 0 && ChartObject == e.Box &&
				Interaction == InteractionEnum.Simulate)
			{
				// Drawn rectangles begin at the starting tab, so matching starts at its 0-based
				// index.
				int index = GetStartingIndex() - 1; 
				// A click that scrolled the tabs is consumed and does not select a tab.
				if(!ScrollButtonClick(e))
				{
					foreach (Rectangle rect in tabItemRects)
					{
						// index starts at the starting tab, so rectangle n maps to TabItems[start
						// - 1 + n]. Empty rectangles of undrawn tabs never contain the click.
						Widget.TabItemModel tabItem = tabWidgetModel.TabItems[index];
						if (rect.Contains((int)e.X, (int)e.Y))
						{
							tabItem.SetCurrentScreenToJumpTo();
							break;
						}
						index++;
					}
				}
			}
		}

		private bool ScrollButtonClick(BoxMouseArgs e)
		{
			// Multi-line mode has no scroll buttons.
			if(tabWidgetModel.MultiLine)
			{
				return false;
			}
			if(totalTabWidth > tabWidgetModel.Size.Width)
			{
				int buttonWidth = 8;
				Rectangle leftButton = new Rectangle(tabWidgetModel.Size.Width - buttonWidth, 0, buttonWidth/2, heightOfTabHeading);
				Rectangle rightButton = new Rectangle(tabWidgetModel.Size.Width - buttonWidth/2, 0, buttonWidth/2, heightOfTabHeading);
				// Returns true only when FocusedTabIndex actually changed. Clicking an arrow at
				// the end of its range returns false, so the click is then tested against the
				// tabs.
				if(leftButton.Contains((int)e.X, (int)e.Y)) 
				{
					if(tabWidgetModel.FocusedTabIndex > 1)
					{
						tabWidgetModel.FocusedTabIndex--;
						return true;
					}
				}
				else if(rightButton.Contains((int)e.X, (int)e.Y) && 
					tabWidgetModel.FocusedTabIndex < tabWidgetModel.TabItems.Count)
				{
					tabWidgetModel.FocusedTabIndex++;
					return true;
				}
			}
			return false;
		}
		#endregion
	}
}
