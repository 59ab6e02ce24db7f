using System.Collections;

namespace CommandManagement
{
	/// <summary>
	/// A named command shared by every menu item and toolbar button registered under its name. The
	/// current handlers belong to the view that handles the command now; Enabled and Checked are
	/// pushed to every instance through its executor.
	/// </summary>
	public class Command
	{
		public delegate void ExecuteHandler(Command cmd);

		public delegate void UpdateHandler(Command cmd);

		private readonly string name;
		private readonly ExecuteHandler executeHandler;
		private readonly UpdateHandler updateHandler;
		private ExecuteHandler currentExecuteHandler;
		private UpdateHandler currentUpdateHandler;
		private bool enabled = true;
		private bool isChecked;
		private readonly CommandInstanceList commandInstances;

		public Command(string name, ExecuteHandler executeHandler, UpdateHandler updateHandler)
		{
			this.name = name;
			this.executeHandler = executeHandler;
			this.updateHandler = updateHandler;
			commandInstances = new CommandInstanceList(this);
		}

		public string Name
		{
			get { return name; }
		}

		public CommandInstanceList CommandInstances
		{
			get { return commandInstances; }
		}

		public ExecuteHandler CurrentExecuteHandler
		{
			get { return currentExecuteHandler; }
			set { currentExecuteHandler = value; }
		}

		public UpdateHandler CurrentUpdateHandler
		{
			get { return currentUpdateHandler; }
			set { currentUpdateHandler = value; }
		}

		public bool Enabled
		{
			get { return enabled; }
			set
			{
				// Only a change reaches the menu items and buttons: updates run several times a
				// second, and redrawing them each time would keep the application busy.
				if (enabled == value)
				{
					return;
				}
				enabled = value;
				foreach (object item in commandInstances)
				{
					CommandManager.Instance.GetCommandExecutor(item).Enable(item, value);
				}
			}
		}

		public bool Checked
		{
			get { return isChecked; }
			set
			{
				if (isChecked == value)
				{
					return;
				}
				isChecked = value;
				foreach (object item in commandInstances)
				{
					CommandManager.Instance.GetCommandExecutor(item).Check(item, value);
				}
			}
		}

		public void Execute()
		{
			ExecuteHandler handler = currentExecuteHandler != null ? currentExecuteHandler : executeHandler;
			if (handler != null)
			{
				handler(this);
			}
		}

		/// <summary>
		/// Runs the update handler; without one the command is enabled exactly when it has an
		/// execute handler.
		/// </summary>
		internal void ProcessUpdate()
		{
			UpdateHandler handler = currentUpdateHandler != null ? currentUpdateHandler : updateHandler;
			if (handler != null)
			{
				handler(this);
			}
			else
			{
				Enabled = currentExecuteHandler != null || executeHandler != null;
			}
		}
	}

	/// <summary>
	/// The menu items and toolbar buttons of one command; adding one hands it to its executor.
	/// </summary>
	public class CommandInstanceList : IEnumerable
	{
		private readonly Command command;
		private readonly ArrayList items = new ArrayList();

		public CommandInstanceList(Command command)
		{
			this.command = command;
		}

		public void Add(object item)
		{
			items.Add(item);
			CommandExecutor executor = CommandManager.Instance.GetCommandExecutor(item);
			executor.InstanceAdded(item, command);
			executor.Enable(item, command.Enabled);
			executor.Check(item, command.Checked);
		}

		public void Add(object[] items)
		{
			foreach (object item in items)
			{
				Add(item);
			}
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
