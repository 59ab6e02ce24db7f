/*
 * Builds the main menu, the main toolbar and two cached context menus with DotNetMagic controls.
 * Every named item is registered with CommandManager, so items that share a command name share one
 * Command. The constructor first loads command bitmaps from embedded resources into an ImageList
 * and a name-to-index table, then builds the context menus, which read that table. BuildMainMenu
 * and BuildMainToolbar fill controls that the caller supplies. Menu items get an image only when a
 * bitmap with the same command name exists, while toolbar buttons require one.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing; 
using Crownwood.DotNetMagic.Common;
using Crownwood.DotNetMagic.Menus;
using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Controls.Command;
using CommandManagement;
using IxteTor;

namespace IRPresentation.CommandManagement
{
	public class GuiBuilder
	{
		/// <summary>
		/// Style applied to every menu, popup and toolbar built here.
		/// </summary>
		private VisualStyle visualStyle;
		/// <summary>
		/// Both context menus are built once in the constructor, and the properties return those
		/// same instances on every call.
		/// </summary>
		private PopupMenu flowContextMenu;
		private PopupMenu requirementContextMenu;
		/// <summary>
		/// Maps a command name, taken from a bitmap resource name, to the index of its image in
		/// imageList.
		/// </summary>
		private Hashtable imageIndexHashTable;
		
		private ImageList imageList;
		
		public GuiBuilder(VisualStyle visualStyle)
		{
			this.visualStyle = visualStyle;
			
			// Must run before the context menus are created, because CreateMenuCommand reads
			// imageIndexHashTable and the table would still be null otherwise.
			CreateImages();
			
			flowContextMenu = CreateFlowContextMenu();
			requirementContextMenu = CreateRequirementContextMenu();
		}
		
		private void CreateImages()
		{
			imageList = new ImageList();
			imageList.ColorDepth = ColorDepth.Depth8Bit;
			// Pixels of exactly this color are drawn as transparent in the command bitmaps.
			imageList.TransparentColor = Color.FromArgb(102, 255, 0);
			
			imageIndexHashTable = new Hashtable();
			
			Assembly assembly = Assembly.GetExecutingAssembly();
			
			string[] assemblyResourceNames = assembly.GetManifestResourceNames();
			
			string assemblyName = "IRPresentation";
			// Only resources whose names start with this prefix are treated as command bitmaps;
			// every other resource in the assembly is skipped.
			string commandBitmapsResourceNamePrefix = assemblyName + ".Resources" + ".CommandBitmaps."; 
			string commandBitmapsResourceNamePostfix = ".bmp";  
			
			foreach(string assemblyResourceName in assemblyResourceNames)
			{
				if (assemblyResourceName.StartsWith(commandBitmapsResourceNamePrefix)) 
				{ 
					Image image = BitmapResourceLoader.Load(assemblyResourceName, Assembly.GetExecutingAssembly());

					// Strips the prefix and postfix by length alone. For
					// IRPresentation.Resources.CommandBitmaps.Cut.bmp (47 chars), 47 - (40 + 4) =
					// 3, so Substring(40, 3) yields Cut. The last four characters are dropped
					// whatever they are.
					int commandNameLength = assemblyResourceName.Length - (commandBitmapsResourceNamePrefix.Length + commandBitmapsResourceNamePostfix.Length); 
					string commandName = assemblyResourceName.Substring(commandBitmapsResourceNamePrefix.Length, commandNameLength);

					// The index is recorded before the image is added, so it equals the image's
					// position in the list. A second resource that maps to the same name makes
					// Hashtable.Add throw.
					imageIndexHashTable.Add(commandName, imageList.Images.Count);
					imageList.Images.Add(image);
				} 
			}
		}
		
		private PopupMenu CreateRequirementContextMenu()
		{
			// Cache main popup menu
			PopupMenu popupMenu = new PopupMenu();
			popupMenu.Style = visualStyle;
      
			// One separator instance is appended at every separator position in this menu; it has
			// no command name, so it is never registered with CommandManager.
			MenuCommand separatorCommand = CreateMenuCommand("-");
      
			MenuCommandCollection menuCommandCollection = popupMenu.MenuCommands;
      			
			// Context menu items are added without keyboard shortcuts.
			AddCutCopyPasteDeleteMenuOptions(menuCommandCollection, false);
			menuCommandCollection.Add(separatorCommand);
      
			AddRenameMenuOption(menuCommandCollection, false);
			menuCommandCollection.Add(separatorCommand);
      
			// The requirement options end without a trailing separator, so the menu ends on its
			// last item.
			AddRequirementMenuOptions(menuCommandCollection, separatorCommand);
			
			return popupMenu;
		}
		
		private PopupMenu CreateFlowContextMenu()
		{
			// Cache main popup menu
			PopupMenu popupMenu = new PopupMenu();
			popupMenu.Style = visualStyle;
      
			MenuCommand separatorCommand = CreateMenuCommand("-");
      
			MenuCommandCollection menuCommandCollection = popupMenu.MenuCommands;
      
			// Passing false leaves Undo, Redo, the cut/copy/paste/delete items, Select All and
			// Rename without shortcuts.
			AddEditMenuOptions(menuCommandCollection, separatorCommand, false);
			menuCommandCollection.Add(separatorCommand);
			
			// With both flags false, only the alignment, sizing, spacing, centering and order
			// submenus are added, with no bold, italic, underline or list items.
			AddFormatMenuOptions(menuCommandCollection, separatorCommand, false, false);
			
			return popupMenu;
		}
    
		public PopupMenu FlowContextMenu
		{
			get { return flowContextMenu; }
		}
    
		public PopupMenu RequirementContextMenu
		{
			get { return requirementContextMenu; }
		}
    
		/// <summary>
		/// Fills a caller-supplied MenuControl with File, Edit, View, Specification, Format and
		/// Help. The top-level entries have no command name, so only their children are registered.
		/// </summary>
		public void BuildMainMenu(MenuControl mainMenu)
		{
			mainMenu.Style = visualStyle;
      
			MenuCommand separatorCommand = CreateMenuCommand("-");
      
			MenuCommand fileMenuCommand = AddMenuCommand(mainMenu.MenuCommands, "&File");
			AddFileMenuOptions(fileMenuCommand.MenuCommands, separatorCommand);
      
			MenuCommand editMenuCommand = AddMenuCommand(mainMenu.MenuCommands, "&Edit");
			// The main menu passes true, so the edit items carry shortcuts such as Ctrl+Z and F2.
			AddEditMenuOptions(editMenuCommand.MenuCommands, separatorCommand, true);
      
			MenuCommand viewMenuCommand = AddMenuCommand(mainMenu.MenuCommands, "&View");
			AddViewMenuOptions(viewMenuCommand.MenuCommands, separatorCommand);
      
			MenuCommand requirementMenuCommand = AddMenuCommand(mainMenu.MenuCommands, "&Specification");
			AddRequirementMenuOptions(requirementMenuCommand.MenuCommands, separatorCommand);

			MenuCommand formatMenuCommand = AddMenuCommand(mainMenu.MenuCommands, "&Format");
			AddFormatMenuOptions(formatMenuCommand.MenuCommands, separatorCommand, true, true);

			MenuCommand helpMenuCommand = AddMenuCommand(mainMenu.MenuCommands, "&Help");
			AddHelpMenuOptions(helpMenuCommand.MenuCommands, separatorCommand);
		}
    
		/// <summary>
		/// Adds one push button per command name, in groups split by a shared SeparatorCommand.
		/// Names such as Cut or AlignLefts are also used in the menus, so the button and those menu
		/// items end up under the same Command.
		/// </summary>
		public void BuildMainToolbar(ToolControl toolBar)
		{			
			toolBar.Style = visualStyle;

			SeparatorCommand separatorCommand = new SeparatorCommand();
			
			AddButtonCommand(toolBar, "New", "Creates a new project");
			AddButtonCommand(toolBar, "Open", "Open an existing project");
			AddButtonCommand(toolBar, "Save", "Saves the current project");			
			toolBar.Commands.Add(separatorCommand);

			AddButtonCommand(toolBar, "Undo", "Undo");
			AddButtonCommand(toolBar, "Redo", "Redo");
			toolBar.Commands.Add(separatorCommand);
			
			AddButtonCommand(toolBar, "Cut", "Cuts the selected item(s) to the clipboard");
			AddButtonCommand(toolBar, "Copy", "Copies the selected item(s) to the clipboard");
			AddButtonCommand(toolBar, "Paste", "Pastes the contents of the clipboard");
			AddButtonCommand(toolBar, "Delete", "Deletes the selected item(s)");
			toolBar.Commands.Add(separatorCommand);	

			AddButtonCommand(toolBar, "Bold", "Makes the selected text bold");
			AddButtonCommand(toolBar, "Italic", "Makes the selected text italic");
			AddButtonCommand(toolBar, "Underline", "Underlines the selected text");
			toolBar.Commands.Add(separatorCommand);			

			AddButtonCommand(toolBar, "BulletList", "Creates a bulleted list");
			AddButtonCommand(toolBar, "NumberList", "Creates a numbered list");
			toolBar.Commands.Add(separatorCommand);
			
			AddButtonCommand(toolBar, "AlignLefts", "Aligns the selected widgets to the left side");
			AddButtonCommand(toolBar, "AlignCenters", "Aligns the selected widgets centers");
			AddButtonCommand(toolBar, "AlignRights", "Aligns the selected widgets to the right side");
			AddButtonCommand(toolBar, "AlignTops", "Aligns the selected widgets tops");
			AddButtonCommand(toolBar, "AlignMiddles", "Aligns the selected widgets middles");
			AddButtonCommand(toolBar, "AlignBottoms", "Aligns the selected widgets bottoms");
			AddButtonCommand(toolBar, "AlignToGrid", "Aligns the selected widgets to the grid");
		}

		private void AddButtonCommand(ToolControl toolBar, string commandName, string tooltip)
		{
			ButtonCommand boldButtonCommand = CreateButtonCommand(commandName, tooltip);
			toolBar.Commands.Add(boldButtonCommand);
		}

		private ButtonCommand CreateButtonCommand(string commandName, string tooltip)
		{
			ButtonCommand commandButton = new ButtonCommand();
			// Requires a bitmap resource named after the command: a missing key returns null, and
			// the unboxing cast to int then throws.
			int imageIndex = (int)imageIndexHashTable[commandName];
			commandButton.Image = imageList.Images[imageIndex];
            commandButton.Tooltip = tooltip;
            // Buttons show only their image; the description goes to the tooltip.
            commandButton.Text = "";
			// Starts as a push button; ToolbarCommandExecutor.Check switches it to a toggle button
			// the first time it is checked.
			commandButton.ButtonStyle = ButtonStyle.PushButton;
            
			AddCommandToCommandManager(commandName, commandButton);
			
			return commandButton;
		}
		
		/// <summary>
		/// The About item's text includes Application.ProductName, read when the menu is built,
		/// while its command name stays About.
		/// </summary>
		private void AddHelpMenuOptions(MenuCommandCollection menuCommands, MenuCommand separatorCommand)
		{
            // Help
            AddMenuCommand(menuCommands, "&Contents...", "Contents");
            AddMenuCommand(menuCommands, "&Index...", "Index");
            AddMenuCommand(menuCommands, "&Search...", "Search");
            menuCommands.Add(separatorCommand);

			AddMenuCommand(menuCommands, "Open Quick &Tutorial", "Tutorial");
            menuCommands.Add(separatorCommand);
            
			// Activate
			AddMenuCommand(menuCommands, "Activate Full &Version...", "Activate");
			menuCommands.Add(separatorCommand);
            
			// About			
			AddMenuCommand(menuCommands, "&About " + Application.ProductName + "...", "About");
		}
		
		/// <summary>
		/// The File items with shortcuts always get them, because this group is built only for the
		/// main menu; Save As, Export and Exit have no shortcut.
		/// </summary>
		private void AddFileMenuOptions(MenuCommandCollection menuCommands, MenuCommand separatorCommand)
		{
			AddMenuCommand(menuCommands, "&New", "New", Shortcut.CtrlN, true);
			AddMenuCommand(menuCommands, "&Open...", "Open", Shortcut.CtrlO, true);
			menuCommands.Add(separatorCommand);

			AddMenuCommand(menuCommands, "&Save", "Save", Shortcut.CtrlS, true);
			AddMenuCommand(menuCommands, "Save &As...", "SaveAs");
			menuCommands.Add(separatorCommand);
			
			AddMenuCommand(menuCommands, "&Export...", "Export");
			menuCommands.Add(separatorCommand);

			AddMenuCommand(menuCommands, "&Print...", "Print", Shortcut.CtrlP, true);
			menuCommands.Add(separatorCommand);

			AddMenuCommand(menuCommands, "E&xit", "Exit");
		}
		
		/// <summary>
		/// Menu text differs from the command names here: the Section items register as
		/// AddTextSibling and AddTextChild, and handlers must be connected under those names.
		/// </summary>
		private void AddRequirementMenuOptions(MenuCommandCollection menuCommands, MenuCommand separatorCommand)
		{
			AddMenuCommand(menuCommands, "Add &Screen Sibling", "AddScreenSibling");
			AddMenuCommand(menuCommands, "Add S&creen Child", "AddScreenChild");
			menuCommands.Add(separatorCommand);
		
			AddMenuCommand(menuCommands, "Add S&ection Sibling", "AddTextSibling");
			AddMenuCommand(menuCommands, "Add Sec&tion Child", "AddTextChild");
		}

		/// <summary>
		/// addShortcuts affects only Bold, Italic and Underline, because the layout items never get
		/// shortcuts. addTextOptions gates the whole text block, including the separator before it.
		/// </summary>
		private void AddFormatMenuOptions(MenuCommandCollection menuCommands, MenuCommand separatorCommand, bool addShortcuts, bool addTextOptions)
		{
			MenuCommand alignMenuCommand = AddMenuCommand(menuCommands, "&Align");
			AddMenuCommand(alignMenuCommand.MenuCommands, "&Lefts", "AlignLefts");
			AddMenuCommand(alignMenuCommand.MenuCommands, "&Centers", "AlignCenters");
			AddMenuCommand(alignMenuCommand.MenuCommands, "&Rights", "AlignRights");
			alignMenuCommand.MenuCommands.Add(separatorCommand);
			AddMenuCommand(alignMenuCommand.MenuCommands, "&Tops", "AlignTops");
			AddMenuCommand(alignMenuCommand.MenuCommands, "&Middles", "AlignMiddles");
			AddMenuCommand(alignMenuCommand.MenuCommands, "&Bottoms", "AlignBottoms");
			alignMenuCommand.MenuCommands.Add(separatorCommand);
			AddMenuCommand(alignMenuCommand.MenuCommands, "to &Grid", "AlignToGrid");

			MenuCommand sameSizeMenuCommand = AddMenuCommand(menuCommands, "&Make Same Size");
			AddMenuCommand(sameSizeMenuCommand.MenuCommands, "&Width", "SameSizeWidth");
			AddMenuCommand(sameSizeMenuCommand.MenuCommands, "&Height", "SameSizeHeight");
			AddMenuCommand(sameSizeMenuCommand.MenuCommands, "&Both", "SameSizeBoth");
			menuCommands.Add(separatorCommand);

			MenuCommand horizontalSpacingMenuCommand = AddMenuCommand(menuCommands, "&Horizontal Spacing");
			AddMenuCommand(horizontalSpacingMenuCommand.MenuCommands, "&Make Equal", "HorizontalMakeEqual");
			AddMenuCommand(horizontalSpacingMenuCommand.MenuCommands, "&Increase", "HorizontalIncrease");
			AddMenuCommand(horizontalSpacingMenuCommand.MenuCommands, "&Decrease", "HorizontalDecrease");
			AddMenuCommand(horizontalSpacingMenuCommand.MenuCommands, "&Remove", "HorizontalRemove");
			
			MenuCommand verticalSpacingMenuCommand = AddMenuCommand(menuCommands, "&Vertical Spacing");
			AddMenuCommand(verticalSpacingMenuCommand.MenuCommands, "&Make Equal", "VerticalMakeEqual");
			AddMenuCommand(verticalSpacingMenuCommand.MenuCommands, "&Increase", "VerticalIncrease");
			AddMenuCommand(verticalSpacingMenuCommand.MenuCommands, "&Decrease", "VerticalDecrease");
			AddMenuCommand(verticalSpacingMenuCommand.MenuCommands, "&Remove", "VerticalRemove");
			menuCommands.Add(separatorCommand);
			
			MenuCommand centerInScreenMenuCommand = AddMenuCommand(menuCommands, "&Center in Screen");
			AddMenuCommand(centerInScreenMenuCommand.MenuCommands, "&Horizontally", "CenterHorizontally");
			AddMenuCommand(centerInScreenMenuCommand.MenuCommands, "&Vertically", "CenterVertically");
			menuCommands.Add(separatorCommand);

			MenuCommand orderMenuCommand = AddMenuCommand(menuCommands, "&Order");
			AddMenuCommand(orderMenuCommand.MenuCommands, "&Bring to Front", "OrderBringToFront");
			AddMenuCommand(orderMenuCommand.MenuCommands, "&Send to Back", "OrderSendToBack");
			
			if (addTextOptions)
			{
				menuCommands.Add(separatorCommand);
			
				AddMenuCommand(menuCommands, "&Bold", "Bold", Shortcut.CtrlB, addShortcuts);
				AddMenuCommand(menuCommands, "&Italic", "Italic", Shortcut.CtrlI, addShortcuts);
				AddMenuCommand(menuCommands, "&Underline", "Underline", Shortcut.CtrlU, addShortcuts);
				menuCommands.Add(separatorCommand);
			
				AddMenuCommand(menuCommands, "&Bullet List", "BulletList");
				AddMenuCommand(menuCommands, "&Number List", "NumberList");				
			}
		}
		
		private void AddViewMenuOptions(MenuCommandCollection menuCommands, MenuCommand separatorCommand)
		{
			AddMenuCommand(menuCommands, "&Specification", "ViewRequirements");
			AddMenuCommand(menuCommands, "&Widgets", "ViewWidgets");
			AddMenuCommand(menuCommands, "&Properties", "ViewProperties");
			AddMenuCommand(menuCommands, "&Details", "ViewFields");
			menuCommands.Add(separatorCommand);
			AddMenuCommand(menuCommands, "&Toolbar", "ViewToolbar");
			menuCommands.Add(separatorCommand);			
			AddMenuCommand(menuCommands, "&Options...", "ViewOptions");
		}
		
		/// <summary>
		/// Shared by the main Edit menu and the flow context menu. addShortcuts decides whether
		/// each item gets its Ctrl or F2 shortcut; Add Custom Widget never has one.
		/// </summary>
		private void AddEditMenuOptions(MenuCommandCollection menuCommands, MenuCommand separatorCommand, bool addShortcuts)
		{
			AddMenuCommand(menuCommands, "&Undo", "Undo", Shortcut.CtrlZ, addShortcuts);
			AddMenuCommand(menuCommands, "&Redo", "Redo", Shortcut.CtrlY, addShortcuts);
			menuCommands.Add(separatorCommand);

			AddCutCopyPasteDeleteMenuOptions(menuCommands, addShortcuts);
			menuCommands.Add(separatorCommand);
			
			AddMenuCommand(menuCommands, "Select &All", "SelectAll", Shortcut.CtrlA, addShortcuts);
			menuCommands.Add(separatorCommand);
      
			AddRenameMenuOption(menuCommands, addShortcuts);
			menuCommands.Add(separatorCommand);

			AddMenuCommand(menuCommands, "&Add Custom Widget", "AddCustomWidget");			
		}
    
		/// <summary>
		/// Creates an item with no command name, as used for submenu headers; it is not registered
		/// and gets no image.
		/// </summary>
		private MenuCommand AddMenuCommand(MenuCommandCollection menuCommands, string menuText)
		{
			MenuCommand menuCommand = CreateMenuCommand(menuText);
			menuCommands.Add(menuCommand);
			return menuCommand;
		}
		
		/// <summary>
		/// Registers the item under commandName and gives it that command's image when one exists.
		/// </summary>
		private MenuCommand AddMenuCommand(MenuCommandCollection menuCommands, string menuText, string commandName)
		{
			MenuCommand menuCommand = CreateMenuCommand(menuText, commandName);
			menuCommands.Add(menuCommand);
			return menuCommand;
		}
		
		/// <summary>
		/// The shortcut is assigned only when addShortcut is true; otherwise Shortcut is left
		/// untouched.
		/// </summary>
		private MenuCommand AddMenuCommand(MenuCommandCollection menuCommands, string menuText, string commandName, Shortcut shortcut, bool addShortcut)
		{
			MenuCommand menuCommand = AddMenuCommand(menuCommands, menuText, commandName);
			
			if (addShortcut)
				menuCommand.Shortcut = shortcut;
				
			return menuCommand;
		}

		private void AddRenameMenuOption(MenuCommandCollection menuCommands, bool addShortcuts)
		{
			AddMenuCommand(menuCommands, "&Rename", "Rename", Shortcut.F2, addShortcuts);
		}
		
		/// <summary>
		/// The requirement context menu also uses this group on its own, passing false.
		/// </summary>
		private void AddCutCopyPasteDeleteMenuOptions(MenuCommandCollection menuCommands, bool addShortcuts)
		{
			AddMenuCommand(menuCommands, "Cu&t", "Cut", Shortcut.CtrlX, addShortcuts);
			AddMenuCommand(menuCommands, "&Copy", "Copy", Shortcut.CtrlC, addShortcuts);
			AddMenuCommand(menuCommands, "&Paste", "Paste", Shortcut.CtrlV, addShortcuts);
			AddMenuCommand(menuCommands, "&Delete", "Delete", Shortcut.Del, addShortcuts);
		}    
		
		private MenuCommand CreateMenuCommand(string menuText)
		{
			return CreateMenuCommand(menuText, null);
		}
		
		/// <summary>
		/// Description mirrors the menu text, including its &amp; mnemonic marker.
		/// </summary>
		private MenuCommand CreateMenuCommand(string menuText, string commandName)
		{
			MenuCommand menuCommand = new MenuCommand(menuText);
			menuCommand.Description = menuText;
      
			// A null name marks a separator or header, and such items get neither a Command nor an
			// image.
			if (commandName != null)
			{
				AddCommandToCommandManager(commandName, menuCommand);
				AddImageToMenuCommand(commandName, menuCommand);
			}
			
			return menuCommand;
		}
		
		private void AddImageToMenuCommand(string commandName, MenuCommand menuCommand)
		{
			// Unlike CreateButtonCommand, a missing bitmap is tolerated here, and the item is
			// simply left without an image.
			if (imageIndexHashTable.ContainsKey(commandName))
			{
				int imageIndex = (int)imageIndexHashTable[commandName];
				menuCommand.ImageList = imageList;
				menuCommand.ImageIndex = imageIndex;
			}
		}
	
		/// <summary>
		/// The first item registered under a name creates the Command, with null for its two
		/// remaining constructor arguments. Later items with the same name, such as a toolbar
		/// button and its menu items, are added to that same Command. CommandConnector later
		/// assigns the Command's current handlers by this name.
		/// </summary>
		private void AddCommandToCommandManager(string name, params object[] guiItems)
		{
			if (!CommandManager.Instance.Commands.Contains(name))
				CommandManager.Instance.Commands.Add(new Command(name, null, null));

			CommandManager.Instance.Commands[name].CommandInstances.Add(guiItems);
		}
	}
}
