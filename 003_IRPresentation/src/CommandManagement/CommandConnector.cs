/*
 * Binds execute and update handlers to a named command in the CommandManager singleton, and
 * unbinds them again. Each connector stores one command name and its two handlers. The static
 * methods apply or clear a whole array of connectors, so a caller can swap the active handlers of
 * many commands in one call.
 */
using CommandManagement;

namespace IRPresentation.CommandManagement
{
	public class CommandConnector
	{
		private readonly string commandName;
		
		private readonly Command.ExecuteHandler executeHandler;
		
		private readonly Command.UpdateHandler updateHandler;
		
		public CommandConnector(string commandName, Command.ExecuteHandler executeHandler, Command.UpdateHandler updateHandler)
		{
			this.commandName = commandName;
			this.executeHandler = executeHandler;
			this.updateHandler = updateHandler;
		}
		
		private void StartHandlingCommand()
		{
			CommandManager.Instance.Commands[commandName].CurrentExecuteHandler = executeHandler;
			CommandManager.Instance.Commands[commandName].CurrentUpdateHandler = updateHandler;
		}
		
		private void StopHandlingCommand()
		{
			// Clears both handlers for this name even if another connector has set its own
			// handlers since.
			CommandManager.Instance.Commands[commandName].CurrentExecuteHandler = null;
			CommandManager.Instance.Commands[commandName].CurrentUpdateHandler = null;
		}
		
		public static void StartHandlingAllCommands(CommandConnector[] commandConnectors)
		{
			foreach(CommandConnector commandConnector in commandConnectors)
			{
				commandConnector.StartHandlingCommand();
			}
		}
		
		public static void StopHandlingAllCommands(CommandConnector[] commandConnectors)
		{
			foreach(CommandConnector commandConnector in commandConnectors)
			{
				commandConnector.StopHandlingCommand();
			}
		}
	}
}
