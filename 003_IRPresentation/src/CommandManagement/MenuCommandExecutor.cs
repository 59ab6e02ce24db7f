/*
 * Adapts DotNetMagic menu items to commands. Registering an item hooks its Click to run the
 * Command recorded for it, and Enable and Check set the item's own properties.
 */
using System;
using Crownwood.DotNetMagic.Menus;

namespace CommandManagement
{
	public class MenuCommandExecutor : CommandExecutor
	{
		public override void InstanceAdded(object item, Command cmd)
		{
			MenuCommand menuCmd = item as MenuCommand;
			menuCmd.Click += new EventHandler(MenuCommand_Click);
			base.InstanceAdded(item, cmd);
		}

		public override void Enable(object item, bool bEnable)
		{
			MenuCommand menuCmd = item as MenuCommand;
			menuCmd.Enabled = bEnable;
		}
    
		public override void Check(object item, bool bCheck)
		{
			MenuCommand menuCmd = item as MenuCommand;

			// Only items whose ImageIndex is -1, meaning no image, show a check state.
			if (menuCmd.ImageIndex == -1)
				menuCmd.Checked = bCheck;
		}
    
		private void MenuCommand_Click(object sender, EventArgs e)
		{
			Command command = GetCommandForInstance(sender);
			command.Execute();
		}
	}
}
