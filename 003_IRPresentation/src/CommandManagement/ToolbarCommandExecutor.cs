/*
 * Adapts toolbar buttons to commands. Registering a button hooks its Click so that the Command
 * found for that button is executed, and Enable and Check update the button itself.
 */
using System;
using Crownwood.DotNetMagic.Common;
using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Controls.Command;

namespace CommandManagement
{
	public class ToolbarCommandExecutor : CommandExecutor
	{		
		public override void InstanceAdded(object item, Command cmd)
		{
			ButtonCommand bCmd = item as ButtonCommand;
			bCmd.Click += new EventHandler(ButtonCommand_Click);
			base.InstanceAdded(item, cmd);
		}

		public override void Enable(object item, bool bEnable)
		{
			ButtonCommand bCmd = item as ButtonCommand;
			bCmd.Enabled = bEnable;
		}
    
		public override void Check(object item, bool bCheck)
		{
			ButtonCommand bCmd = item as ButtonCommand;

			// If checking/pressing and style is not toggle then make is toggle
			if (bCheck && (bCmd.ButtonStyle != ButtonStyle.ToggleButton))
				bCmd.ButtonStyle = ButtonStyle.ToggleButton;

			// Unchecking leaves the toggle style in place, so once a button has been checked it
			// stays a toggle and only its pushed state changes.
			bCmd.Pushed = bCheck;
		}
    
		private void ButtonCommand_Click(object sender, EventArgs args)
		{
			Command command = GetCommandForInstance(sender);
			command.Execute();
		}
	}
}
