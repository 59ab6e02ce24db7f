using System;
using System.Collections;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Menus;
using Crownwood.DotNetMagic.Controls.Command;

namespace CommandManagement
{
	/// <summary>
	/// Holds every command by name and the executor for each kind of GUI item, and runs the
	/// commands' update handlers a few times a second, so menus and buttons follow the view.
	/// </summary>
	public class CommandManager
	{
		private static CommandManager instance;

		private readonly CommandsList commands = new CommandsList();
		private readonly Hashtable executors = new Hashtable();
		private readonly Timer updateTimer = new Timer();

		private CommandManager()
		{
			executors[typeof(MenuCommand)] = new MenuCommandExecutor();
			executors[typeof(ButtonCommand)] = new ToolbarCommandExecutor();
			// A timer rather than Application.Idle: Mono raises Idle over and over while a dialog is
			// open, and the updates, which read the clipboard, would keep the dialog from drawing.
			updateTimer.Interval = 250;
			updateTimer.Tick += new EventHandler(updateTimer_Tick);
			updateTimer.Start();
		}

		public static CommandManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new CommandManager();
				}
				return instance;
			}
		}

		public CommandsList Commands
		{
			get { return commands; }
		}

		public CommandExecutor GetCommandExecutor(object item)
		{
			return executors[item.GetType()] as CommandExecutor;
		}

		public void UpdateCommands()
		{
			foreach (Command command in commands)
			{
				command.ProcessUpdate();
			}
		}

		private void updateTimer_Tick(object sender, EventArgs e)
		{
			UpdateCommands();
		}
	}

	/// <summary>
	/// The commands by name, in the order they were added.
	/// </summary>
	public class CommandsList : IEnumerable
	{
		private readonly Hashtable commandsByName = new Hashtable();
		private readonly ArrayList commands = new ArrayList();

		public bool Contains(string name)
		{
			return commandsByName.ContainsKey(name);
		}

		public void Add(Command command)
		{
			commandsByName.Add(command.Name, command);
			commands.Add(command);
		}

		public Command this[string name]
		{
			get { return commandsByName[name] as Command; }
		}

		public IEnumerator GetEnumerator()
		{
			return commands.GetEnumerator();
		}
	}
}
