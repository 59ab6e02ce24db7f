/*
 * Groups several changes into one IChange that undoes them in reverse order and redoes them in
 * recorded order, so ChangeHistory can hold a whole group as a single undo entry.
 * ChangeTransactionManager begins a transaction when constructed and ends it in Dispose, so a
 * using block marks the span whose changes are grouped.
 */
#region Using Directives

using System.Collections;

#endregion

namespace IxteTor.Change
{
    #region ChangeTransaction

    public class ChangeTransaction : IChange
    {
        #region Construction and ToString

        #region Construction

        public ChangeTransaction()
        {
            changes = new ArrayList();
        }

        #endregion Construction

        #region ToString

        public override string ToString()
        {
            return string.Format(
                "ChangeTransactionBegin\r\n{0}\r\nChangeTransactionEnd",
                ChangeHistory.IndentString(ChangesToString()));
        }
        protected string ChangesToString()
        {
            string retVal = "";
            foreach (object change in changes)
            {
                // The separator goes only between entries, so the text has no leading or trailing
                // CRLF.
                string newLine = retVal == ""? "": "\r\n";
                retVal += string.Format("{0}{1}", newLine, change);
            }
            return retVal;
        }

        #endregion ToString

        #endregion Construction and ToString

        #region Properties and Public Methods

        public int Count
        {
            get
            {
                return changes.Count;
            }
        }

        /// <summary>
        /// Entries may themselves be ChangeTransaction objects, which is how nested transactions
        /// are stored.
        /// </summary>
        public void Add(IChange change)
        {
            changes.Add(change);
        }

        #endregion Properties and Public Methods

        #region Data Members

        private ArrayList changes;

        #endregion Data Members

        #region IChange Implementation

        public void Undo()
        {
            RealUndo();
        }

        public void Redo()
        {
            RealRedo();
        }

        #endregion IChange Implementation

        #region Virtual Methods (Override is Sealed)

        protected virtual void RealUndo()
        {
            // Reverse order: changes A, B, C are undone as C, B, A, so each change is reversed
            // against the state it left behind.
            for (int i = changes.Count - 1; i >= 0; --i)
            {
                IChange change = changes[i] as IChange;
                change.Undo();
            }
        }

        protected virtual void RealRedo()
        {
            // Recorded order: A, B, C are replayed as A, B, C.
            for (int i = 0; i < changes.Count; ++i)
            {
                IChange change = changes[i] as IChange;
                change.Redo();
            }
        }

        #endregion Virtual Methods (Override is Sealed)
    }

    #endregion ChangeTransaction

    #region ChangeTransactionManager

    public class ChangeTransactionManager : System.IDisposable
    {
        #region Construction and Destruction

        public ChangeTransactionManager(ChangeHistory changeHistory)
        {
            this.changeHistory = changeHistory;
            // The transaction stays open until Dispose, and everything added in between is
            // grouped.
            this.changeHistory.BeginTransaction();
        }

        public void Dispose()
        {
            changeHistory.EndTransaction();
            changeHistory = null;
        }

        #endregion Construction and Destruction

        #region Private Methods

        private ChangeHistory changeHistory;

        #endregion Private Methods
    }

    #endregion ChangeTransactionManager
}
