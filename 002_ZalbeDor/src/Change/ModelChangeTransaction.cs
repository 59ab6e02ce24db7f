using IxteTor;
using IxteTor.Change;

namespace ZalbeDor.Change
{
	// This class represents a ModelChange transaction which is a list of changes
	// that represents one logical operation. It's a change itself, so a computation
	// can be a change in a change which is really a list of changes.
	// Like the name implies, this is a change in the model, so receivers
	// of model changes (like the view) need to ignore change events when
	// undoing and redoing.
	public class ModelChangeTransaction : ChangeTransaction
	{
		/// <summary>
		/// Model whose listeners are held off while this transaction is undone or redone.
		/// </summary>
		BaseModel modelToSuspend;

		/// <summary>
		/// Construct a new model change transaction.
		/// </summary>
		/// <param name="modelToSuspend">The model to suspend during undo and redo.
		/// Typically, this is the root model.</param>
		public ModelChangeTransaction(BaseModel modelToSuspend)
		{
			this.modelToSuspend = modelToSuspend;
		}

		/// <summary>
		/// Flatten this model change transaction out to a string. This is useful for debugging.
		/// </summary>
		/// <returns>A string representation of this model change transaction.</returns>
		public override string ToString()
		{
			return $"ModelChangeTransactionBegin(SuspendModel: {modelToSuspend})\r\n{ChangeHistory.IndentString(ChangesToString())}\r\nModelChangeTransactionEnd(SuspendModel: {modelToSuspend})";
		}

		/// <summary>
		/// When a model change transaction is undone, it undoes all of its changes.
		/// </summary>
		protected override void RealUndo()
		{
			// Each recorded change is replayed under SuspendManager, so listeners are not called
			// for every step.
			using (new SuspendManager(modelToSuspend))
			{
				base.RealUndo();
			}
		}

		/// <summary>
		/// When a model change transaction is redone, it redos all of its changes.
		/// </summary>
		protected override void RealRedo()
		{
			// Same as undo: listeners are held off while the changes are replayed forward.
			using (new SuspendManager(modelToSuspend))
			{
				base.RealRedo();
			}
		}
	}
}
