/*
 * Scopes a block of model changes: the constructor suspends the model's change events and then
 * begins a ModelChangeTransaction on ChangeHistory.Instance, and Dispose undoes both in reverse
 * order, for use in a using statement.
 */
using System;
using ZalbeDor;
using ZalbeDor.Change;
using IxteTor.Change;

namespace ZalbeDor
{
    /// <summary>
    /// Suspends events for a model
    /// </summary>
    public class SuspendManager : IDisposable
    {
        BaseModel model;

        public SuspendManager( BaseModel model )
        {
            this.model = model;

            this.model.SuspendChangeEvents();
            ChangeHistory.Instance.BeginTransaction( new ModelChangeTransaction( this.model ) );
        }

        #region IDisposable Members

        public void Dispose()
        {
            ChangeHistory.Instance.EndTransaction();
            model.ResumeChangeEvents();
            model = null;
        }

        #endregion

    }
}
