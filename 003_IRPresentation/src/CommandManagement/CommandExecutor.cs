/*
 * Base for the menu and toolbar executors: maps each GUI item to its Command and leaves enabling
 * and checking to subclasses.
 */
using System.Collections;

namespace CommandManagement
{
	public abstract class CommandExecutor
	{
		protected Hashtable hashInstances = new Hashtable();

		public abstract void Enable(object item, bool bEnable);
    
		public abstract void Check(object item, bool bCheck);

		public virtual void InstanceAdded(object item, Command cmd)
		{
			hashInstances.Add(item, cmd);
		}

		protected Command GetCommandForInstance(object item)
		{
			return hashInstances[item] as Command;
		}
	}
}
