using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

using ZalbeDor.Change;
using ZalbeDor.Field;
using ZalbeDor.Widget;
using IxteTor;
using IxteTor.Serialize;
using IxteTor.Change;

namespace ZalbeDor
{
	#region Description
	/// <summary>
	/// BaseModel is a base class for all other models.
	/// </summary>
	#endregion
	[Serializable()]
	public abstract class BaseModel
	{
		/// <summary>
		/// Model name; it is also what ToString returns.
		/// </summary>
		string name;
		/// <summary>
		/// Reentrancy guard for FireModelChange. While it is set, any further change event on this
		/// same model is dropped, not deferred.
		/// </summary>
		bool alreadyFiringModelChange;
		protected string jumpToScreenName;

		/// <summary>
		/// Nesting count for SuspendChangeEvents. Events are held back while it is above zero. It
		/// is not serialized, so a loaded model starts unsuspended.
		/// </summary>
		[NonSerialized]
		int suspendChangeEventCount; // do we need to not fire changes (for example - undo/redo)?

		/// <summary>
		/// Set by FireModelChange while suspended. ResumeChangeEvents then fires one change for the
		/// whole suspension, however many changes were made.
		/// </summary>
		[NonSerialized]
		bool needToFireModelChange; // change has happened but we probably suspended the event and now need to fire??

		/// <summary>
		/// Listeners are not saved with the document. After loading, each parent must subscribe to
		/// its children again, which OnDeserialization does.
		/// </summary>
		[NonSerialized]
		ModelChangeHandler modelChangeHandlers;

		#region Contructors/Destructors

		/// <summary>
		/// Protect the constructor. Copy constructor.
		/// This doesn't copy changes over.
		/// </summary>
		/// <param name="baseModel">The base model to copy from.</param>
		protected BaseModel (BaseModel baseModel)
		{
			// Setting fields directly here fires no change events. The copy starts with no
			// listeners and is not suspended.
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				name = baseModel.name;
				jumpToScreenName = baseModel.jumpToScreenName;
				alreadyFiringModelChange = false;
				suspendChangeEventCount = 0;
				needToFireModelChange = false;
			}
		}

		#region Description
		/// <summary>
		/// Public Constructor
		/// </summary>
		/// <param name="name">Name of the BaseModel</param>
		#endregion
		public BaseModel (string name)
		{
			// Fields are assigned directly, so building a model records nothing in ChangeHistory
			// and fires nothing.
			using (new IgnoringChangeManager(ChangeHistory.Instance))
			{
				this.name = name;
				jumpToScreenName = null;
				alreadyFiringModelChange = false;
				suspendChangeEventCount = 0;
				needToFireModelChange = false;
			}
		}
		#endregion

		#region Public Methods

		public delegate void ModelChangeHandler(object model, EventArgs eventArgs);

		#region Description
		/// <summary>
		/// This clones the entire tree of objects rooted at this object
		/// </summary>
		/// <returns></returns>
		#endregion
		public virtual object Clone()
		{
			// Subclasses override this to return a deep copy. The base version returns null.
			return null;
		}

		public override string ToString()
		{
			return name;
		}

		/// <summary>
		/// Load a saved file, probably from a stream
		/// </summary>
		/// <param name="stream">stream from which to open saved model</param>
		/// <returns></returns>
		protected static BaseModel LoadStream(Stream stream)
		{
			BaseModel baseModel = null;

            // Serialize the saved document as an object. Mono's BinaryFormatter leaves a field
            // that an older file lacks at its default instead of throwing, so the version-supporting
            // formatter reads every file.
            IFormatter f = new VersionSupportingBinaryFormatter();
            // The cast throws InvalidCastException if the stream's root object is not a BaseModel.
            // Deserialize raises the OnDeserialization callbacks before returning, so child
            // watches exist before Upgrade runs.
            baseModel = (BaseModel)f.Deserialize(stream);

            // Upgrade the widgets to the latest version number.
			baseModel.Upgrade();

			return baseModel;
		}
		
		/// <summary>
		/// Overrides fill in fields that an older file lacks, and call base first. Assignments made
		/// here go straight to fields and fire no events.
		/// </summary>
		internal virtual void Upgrade()
		{
		}

		#region Description
		/// <summary>
		/// Tells this object to stop firing change events. Useful for undos and the like.
		/// </summary>
		#endregion
		public void SuspendChangeEvents()
		{
			// Every call must be matched by one ResumeChangeEvents. Calls may nest.
			suspendChangeEventCount++;
		}

		#region Description
		/// <summary>
		/// Tells this object to start firing change events again.
		/// </summary>
		#endregion
		public void ResumeChangeEvents()
		{
			suspendChangeEventCount--;

			// Only the outermost resume fires, and only if a change was held back. For example,
			// after two suspends and three changes, the first resume fires nothing and the second
			// fires once.
			if (suspendChangeEventCount == 0 && needToFireModelChange)
			{
				// The flag is cleared before firing, so a held change is never fired twice.
				needToFireModelChange = false;
				FireModelChange();
			}
		}

		/// <summary>
		/// This sets currentScreen to the screen stored in jumpToScreenName.
		/// </summary>
		public void SetCurrentScreenToJumpTo()
		{
			ScreenModel foundScreenModel = ScreenModelConverter.GetScreenModelFromName(jumpToScreenName);
			// If no screen matches jumpToScreenName, nothing changes.
			if (foundScreenModel != null)
			{
				ProjectModel project = (ProjectModel) ScreenModelConverter.ProjectModel;
				if (project != null)
				{
					// Give the view a ModelChange event.
					project.CurrentModel = foundScreenModel;
				}
			}
		}
		
		/// <summary>
		/// Find the corresponding screenModel and get the desired information
		/// </summary>
		/// <param name="basedOn">name of the screen</param>
		/// <returns>The screenModel</returns>
		public ScreenModel GetScreenModel(string basedOn)
		{
			ScreenModel foundScreen = ZalbeDor.ScreenModelConverter.GetScreenModelFromName(basedOn);
			return foundScreen;
		}

		#endregion

		#region Properties

		[Description ("The name of the object selected."), ReadOnly(false)]
		public virtual string Name
		{
			get
			{
				return name;
			}
			set
			{
				// Goes through the named overload, so a rename is recorded in ChangeHistory and
				// can be undone.
				UpdateValue ("Name", ref name, value);
			}
		}
		#endregion

		#region Event firers

		event ModelChangeHandler OnModelChange
		{
			[MethodImpl (MethodImplOptions.Synchronized)]
			add
			{
				modelChangeHandlers += value;
			}
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove
			{
				modelChangeHandlers -= value;
			}
		}

		#region Description
		/// <summary>
		/// This provides public access to the OnModelChange delegate. It lets someone hook up an event handler
		/// to this model.
		/// </summary>
		/// <param name="handler"></param>
		#endregion
		public void AddModelChangeEventHandler(ModelChangeHandler handler)
		{
			// Delegates combine without checking for duplicates. A handler added twice is called
			// twice and must be removed twice.
			modelChangeHandlers += handler;
		}

		#region Description
		/// <summary>
		/// This provides public access to unregister a model change event handler that has been installed
		/// using AddModelChangeEventHandler.
		/// </summary>
		/// <param name="handler"></param>
		#endregion
		public void RemoveModelChangeEventHandler(ModelChangeHandler handler)
		{
			modelChangeHandlers -= handler;
		}

		#region Description
		/// <summary>
		/// This method lets interested subclasses know when a change happens in a variable.
		/// </summary>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (ref Color oldValue, Color newValue)
		{
			// The overloads without a property name assign and fire but add nothing to
			// ChangeHistory, so those changes cannot be undone.
			if (oldValue != newValue)
			{
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method lets interested subclasses know when a change happens in a variable.
		/// </summary>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (ref bool oldValue, bool newValue)
		{
			if (oldValue != newValue)
			{
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method lets interested subclasses know when a change happens in a variable.
		/// </summary>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (ref Font oldValue, Font newValue)
		{
			// Font does not overload ==, so this compares references. A new Font equal to the old
			// one still counts as a change.
			if (oldValue != newValue)
			{
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method lets interested subclasses know when a change happens in a variable.
		/// </summary>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (ref string oldValue, string newValue)
		{
			// String == compares contents. Null and "" count as different.
			if (oldValue != newValue)
			{
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method lets interested subclasses know when a change happens in a variable.
		/// </summary>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (ref DateTime oldValue, DateTime newValue)
		{
			if (oldValue != newValue)
			{
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method lets interested subclasses know when a change happens in a variable.
		/// </summary>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (ref int oldValue, int newValue)
		{
			if (oldValue != newValue)
			{
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, ref Color oldValue, Color newValue)
		{
			if (oldValue != newValue)
			{
				// The change is recorded before the assignment because oldValue refers to the
				// field itself. Recording afterwards would store the new value twice. Color ==
				// also compares names, so Color.Red and the same ARGB value without a name count
				// as a change.
				PropertyChange change = new PropertyChange (this, this.GetType (), propertyName, oldValue, newValue);
				ChangeHistory.Instance.Add (change);
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, ref Size oldValue, Size newValue)
		{
			if (oldValue != newValue)
			{
				AddPropertyChange (propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, ref Point oldValue, Point newValue)
		{
			if (oldValue != newValue)
			{
				AddPropertyChange (propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, ref BaseModel oldValue, BaseModel newValue)
		{
			if (oldValue != newValue)
			{
				AddPropertyChange (propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, ref Image oldValue, Image newValue)
		{
			// The change is recorded only when BitmapComparer.Compare reports that the images
			// differ.
			if (!BitmapComparer.Compare (oldValue, newValue))
			{
				AddPropertyChange (propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, ref bool oldValue, bool newValue)
		{
			if (oldValue != newValue)
			{
				AddPropertyChange (propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, ref string oldValue, string newValue)
		{
			if (oldValue != newValue)
			{
				AddPropertyChange (propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, ref byte[] oldValue, byte[] newValue)
		{
			// Arrays compare by reference. A new array with the same bytes counts as a change;
			// editing the current array in place does not.
			if (oldValue != newValue)
			{
				AddPropertyChange (propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, ref MenuWidgetModel.OrientationEnum oldValue, MenuWidgetModel.OrientationEnum newValue)
		{
			if (oldValue != newValue)
			{
				AddPropertyChange (propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, ref int oldValue, int newValue)
		{
			if (oldValue != newValue)
			{
				AddPropertyChange (propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, ref InteractionEnum oldValue, InteractionEnum newValue)
		{
			if (oldValue != newValue)
			{
				AddPropertyChange (propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, ref object oldValue, object newValue)
		{
			// This compares references. Boxed values never match, so setting 5 twice through an
			// object field records two changes.
			if (oldValue != newValue)
			{
				AddPropertyChange (propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, ref string[] oldValue, string[] newValue)
		{
			// Arrays compare by reference, not element by element.
			if (oldValue != newValue)
			{
				AddPropertyChange (propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, ref DateTime oldValue, DateTime newValue)
		{
			if (oldValue != newValue)
			{
				AddPropertyChange (propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, ref float oldValue, float newValue)
		{
			// NaN never equals itself, so assigning NaN always records a change.
			if (oldValue != newValue)
			{
				AddPropertyChange (propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, ref Font oldValue, Font newValue)
		{
			if (oldValue != newValue)
			{
				AddPropertyChange (propertyName, oldValue, newValue);
				oldValue = newValue;
				FireModelChange ();
			}
		}
		
		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that this one can undo, and it records a
		/// ChangeHistory.PropertyChange. It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, changes the value, and fires a
		/// model change. This method is different from the other two, because it changes a value in a list,
		/// instead of a member variable.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="index">index into the list to change the value for</param>
		/// <param name="list">list to hold the object to change the value in</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void UpdateValue (string propertyName, int index, IList list, object newValue)
		{
			// Reference comparison. A bad index throws before anything is recorded. The old
			// element is read before being replaced so the undo entry gets it.
			if (list[index] != newValue)
			{
				AddPropertyChange (propertyName, index, list[index], newValue);
				list[index] = newValue;
				FireModelChange ();
			}
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that it just records a change, but doesn't actually change it.
		/// It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void AddPropertyChange (string propertyName, object oldValue, object newValue)
		{
			// This only adds the entry. It does not compare, assign or fire; the caller does those
			// after calling it.
			PropertyChange change = new PropertyChange (this, this.GetType (), propertyName, oldValue, newValue);
			ChangeHistory.Instance.Add (change);
		}

		#region Description
		/// <summary>
		/// This method works like the other UpdateValue methods, except that it just records a change, but doesn't actually change it.
		/// It checks if the change actually occurred
		/// (new value is different from old value), and if so records the change, and fires a
		/// model change.
		/// </summary>
		/// <param name="propertyName">The name of the property. This is useful for undo/redo.</param>
		/// <param name="index">index into the list to change the value for</param>
		/// <param name="oldValue">value of variable before change</param>
		/// <param name="newValue">value of variable after change</param>
		#endregion
		protected void AddPropertyChange (string propertyName, int index, object oldValue, object newValue)
		{
			// Records the list index so that undo can put the old element back in the same slot.
			PropertyChange change = new PropertyChange (this, this.GetType (), propertyName, index, oldValue, newValue);
			ChangeHistory.Instance.Add (change);
		}

		#region Description
		/// <summary>
		/// This method makes all the event handlers on this model fire. It's useful, because it incorporates the
		/// idea of suspending change events, and it guards against reentrancy.
		/// </summary>
		#endregion
		protected void FireModelChange ()
		{
			// While suspended, only remember that a change happened.
			if (suspendChangeEventCount > 0)
			{
				needToFireModelChange = true; // so clients get a chance to fire model change later (e.g. after undo/redo occurs)
				return;
			}

			// With no listeners nothing fires, and OnThisModelChange is not called either.
			if (!alreadyFiringModelChange && modelChangeHandlers != null)
			{
				alreadyFiringModelChange = true;
				// The finally block clears the guard even if a handler throws. Without it, this
				// model would never fire again.
				try
				{
					// Give the model a chance to also fire a model change here.
					OnThisModelChange();

					// Fire the event.
					modelChangeHandlers(this, EventArgs.Empty);
				}
				finally
				{
					// Allow firing model changes again.
					alreadyFiringModelChange = false;
				}
			}
		}
		#endregion

		#region Utilities

		#region Description
		/// <summary>
		/// Uses the event delegation feature of C# events to catch the event when the child model
		/// does a formal Model Change event.  This typically occurs when anything changes in that childModel.
		/// </summary>
		/// <param name="childModel"></param>
		#endregion
		protected void WatchChildModelChange (BaseModel childModel)
		{
			// A null child is ignored. This does not check for an existing watch, so calling it
			// twice subscribes twice.
			if (childModel != null)
			{
				// Catch the ModelChange event.
				childModel.AddModelChangeEventHandler (new ModelChangeHandler (childModel_OnModelChange));
			}
		}

		#region Description
		/// <summary>
		/// This method undoes the previous WatchChildModelChange, so child model changes are
		/// no longer caught.  
		/// </summary>
		/// <param name="childModel"></param>
		#endregion
		protected void StopWatchingChildModelChange (BaseModel childModel)
		{
			if (childModel != null)
			{
				// Be sure to remove the handler from the child model, so we don't
				// get notified of any more changes.
				ModelChangeHandler handlerThatWatches = FindChildModelChangeHandler (childModel);
				// If no watch is found, the handler is null, and removing null leaves the child's
				// handlers unchanged.
				childModel.RemoveModelChangeEventHandler (handlerThatWatches);
			}
		}

		/// <summary>
		/// Find the delegate, set in the child model that installed the ModelChange event that then
		/// is having this parent's event called.  If not found return null.
		/// </summary>
		/// <param name="childModel">The child model whose delegate we need.</param>
		/// <returns></returns>
		protected ModelChangeHandler FindChildModelChangeHandler (BaseModel childModel)
		{
			// Look in the children's handlers to see if it's us.
			if (childModel != null && childModel.modelChangeHandlers != null)
			foreach (Delegate antDelegate in childModel.modelChangeHandlers.GetInvocationList ())
			{
				// This matches on target only, so the first handler bound to this parent is
				// returned, whatever method it calls.
				ModelChangeHandler handlerThatWatches = (ModelChangeHandler) antDelegate;

				if (handlerThatWatches.Target == this)
				{
					// It's us.
					return handlerThatWatches;
				}
			}

			return null;
		}

		/// <summary>
		/// Tells us whether we're watching a child model's model change notification.
		/// </summary>
		/// <param name="childModel"></param>
		/// <returns></returns>
		protected bool IsWatchingChildModelChange (BaseModel childModel)
		{
			return FindChildModelChangeHandler (childModel) != null;
		}

		protected void ThrowError (string message)
		{
			string enhancedMessage =  "We're sorry, but there is a problem with the entered data. " + message;
			// Always throws; callers do not continue past it.
			throw new ArgumentException (enhancedMessage);
		}

		protected void ValidateRange (string propertyName, int min, int max, int newValue)
		{
			// Both bounds are inclusive. With 1..1000, a value of 0 throws and 1000 passes.
			if (newValue < min || newValue > max)
			{
				string errorMessage = string.Format("The {0} must be between {1} and {2}.", propertyName, min, max);
				ThrowError (errorMessage);
			}
		}

		protected void ValidateRange (string propertyName, float min, float max, float newValue)
		{
			// NaN fails both comparisons, so it is accepted.
			if (newValue < min || newValue > max)
			{
				string errorMessage = string.Format("The {0} must be between {1} and {2}.", propertyName, min, max);
				ThrowError (errorMessage);
			}
		}

		#endregion

		#region Handlers

		#region Description
		/// <summary>
		/// Called at register time for anyone who wants to receive ModelChange events when
		/// any of the child models also fire a ModelChange event.  This is a way for parent widgets, which
		/// contain rows and columns, to get changes that affect how the contents are drawn, which needs
		/// to know about any ModelChange events that their child widgets fire.
		/// </summary>
		#endregion
		protected virtual void OnChildModelChange()
		{
		}

		#region Description
		/// <summary>
		/// This lets child classes hook on a model change, without having to hook on all the individual updates. For example,
		/// a widgetModelChange method would let it be fired no matter which property on the widget has changed.
		/// </summary>
		#endregion
		protected virtual void OnThisModelChange()
		{
		}

		/// <summary>
		/// This method will be called when a child fires a ModelChange event.
		/// It is the catcher that one can wait for on 'childModel_OnModelChange'.
		/// </summary>
		/// <param name="model">The child model that changed.</param>
		/// <param name="eventArgs">Event arguments of the ModelChange event.</param>
		public void childModel_OnModelChange (object model, EventArgs eventArgs)
		{
			// The parent reacts first, for example by setting HasFootnote, and then its own
			// listeners hear about it. In this way a change rises through every watching ancestor.
			OnChildModelChange ();
			FireModelChange ();
		}

		/// <summary>
		/// Tells if this BaseModel is a parent of the model, at any level,
		/// i.e. is this an ancestor of the specified model? WidgetModel will
		/// override this as need be. Used to find out about 'SymbolModel'.
		/// </summary>
		/// <param name="model">The model we want to test if it's our ancestor?</param>
		/// <returns>True, if it is</returns>
		public virtual bool IsAncestorOf (BaseModel model)
		{
			// Base models have no children, so this returns false.
			return false;
		}
		#endregion
	}
}
