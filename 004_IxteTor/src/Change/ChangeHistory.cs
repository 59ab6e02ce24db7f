/*
 * Keeps one shared undo/redo history of IChange objects. Add pushes a change onto the undo stack
 * and empties the redo stack. Undo and Redo each pop one change, replay it and push it onto the
 * opposite stack. While a transaction is open, added changes go into the innermost
 * ChangeTransaction instead, and EndTransaction folds that transaction into its parent or, at the
 * outermost level, into the undo stack as one entry. A nesting counter turns Add and both
 * transaction calls into no-ops, and replay raises it so changes made while undoing are not
 * recorded again.
 */
#region Using Directives

using System;
using System.Collections;

#endregion

namespace IxteTor.Change
{
    #region ChangeHistory

    public class ChangeHistory
    {
        #region Constructor and ToString

        /// <summary>
        /// Private, so the only instance is the one Instance creates.
        /// </summary>
        private ChangeHistory()
        {
            undoStack = new Stack();
            redoStack = new Stack();
            changeTransactionStack = new Stack();
            nestedIgnoringLevel = 0;
        }

        #region ToString

        public override string ToString()
        {
            // Each stack is listed from its top, so the most recent entries come first.
            string retVal = string.Format(
                "Change History\r\n" 
                + "--------------\r\n"
                + "{0}{1}",
                StackToString("UndoStack", undoStack),
                StackToString("RedoStack", redoStack));
            return retVal;
        }

        string StackToString(string stackName, Stack stack)
        {
            string text = "";
            foreach (object item in stack)
            {
                text += string.Format("{0}\r\n", item);
            }
            text = IndentString(text);
            string retVal = string.Format("{0}:\r\n{1}\r\n", stackName, text);
            return retVal;
        }

        public static string IndentString(string str)
        {
            string indentationLevel = "    ";
            string newLine = string.Format("\r\n");
            // Indents the first line and each line after a CRLF by four spaces; for example
            // "a\r\nb\r\n" becomes "    a\r\n    b\r\n    ", with the trailing indent left in.
            return indentationLevel + str.Replace(newLine, newLine + indentationLevel);
        }

        public void Dump()
        {
        }

        #endregion ToString

        #endregion Constructor and ToString

        #region Properties and Public Methods

        #region Instance

        public static ChangeHistory Instance
        {
            get
            {
                if (changeHistory == null)
                {
                    changeHistory = new ChangeHistory();
                }
                return changeHistory;
            }
        }
        private static ChangeHistory changeHistory = null;

        #endregion Instance

        #region CanUndo/CanRedo

        public bool CanUndo
        {
            get
            {
                return undoStack.Count > 0;
            }
        }
        public bool CanRedo
        {
            get
            {
                return redoStack.Count > 0;
            }
        }

        #endregion CanUndo/CanRedo

        #region Undo/Redo

        public void Undo()
        {
            Dump();
            DoChange(true);
        }
        public void Redo()
        {
            Dump();
            DoChange(false);
        }

        #endregion Undo/Redo

        #region Clear

        public void Clear()
        {
            // The open transactions and the ignoring level are left as they are.
            undoStack.Clear();
            redoStack.Clear();
        }

        #endregion Clear

        #region Add

        public void Add(IChange change)
        {
            if (!IsIgnoringChanges)
            {
                if (IsInTransaction)
                {
                    // Inside a transaction the redo stack stays untouched; it is cleared only when
                    // the finished outermost transaction is added.
                    ChangeTransaction changeTransaction = 
                        changeTransactionStack.Peek() as ChangeTransaction;
                    changeTransaction.Add(change);
                }
                else
                {
                    undoStack.Push(change);
                    // A new change ends the redo history: after undoing A and then adding B, A can
                    // no longer be redone.
                    redoStack.Clear();
                }
            }
        }

        #endregion Add

        #region Ignoring Changes

        public void BeginIgnoringChanges()
        {
            // A counter rather than a flag, so nested Begin/End pairs work and changes stay
            // ignored until every Begin has its End.
            ++nestedIgnoringLevel;
        }
        public void EndIgnoringChanges()
        {
            // Clamped at zero, so an unmatched End leaves the level at 0 instead of going negative
            // and cancelling a later Begin.
            nestedIgnoringLevel = Math.Max(0, nestedIgnoringLevel = nestedIgnoringLevel - 1);
        }

        #endregion Ignoring Changes

        #region ChangeTransaction

        public void BeginTransaction(ChangeTransaction changeTransaction)
        {
            // Nothing is pushed while ignoring; EndTransaction also skips its pop while ignoring,
            // which keeps the pair balanced when both calls fall inside the same ignored span.
            if (!IsIgnoringChanges)
            {
                changeTransactionStack.Push(changeTransaction);
            }
        }
        public void BeginTransaction()
        {
            BeginTransaction(new ChangeTransaction());
        }
        public void EndTransaction()
        {
            if (!IsIgnoringChanges)
            {
                // Stack.Pop throws InvalidOperationException when no transaction is open, so each
                // EndTransaction needs an earlier BeginTransaction.
                ChangeTransaction changeTransaction = changeTransactionStack.Pop() as ChangeTransaction;
                // A transaction with no changes is dropped, so an empty Begin/End pair leaves both
                // history stacks unchanged.
                if (changeTransaction.Count > 0)
                {
                    if (IsInTransaction)
                    {
                        ChangeTransaction currentTransaction = changeTransactionStack.Peek() as ChangeTransaction;
                        // A nested transaction becomes one entry of the enclosing one and is
                        // undone and redone as a unit.
                        currentTransaction.Add(changeTransaction);
                    }
                    else
                    {
                        // At the outermost level, Add pushes the whole transaction onto the undo
                        // stack and clears the redo stack.
                        Add(changeTransaction);
                    }
                }
            }
        }

        #endregion ChangeTransaction

        #endregion Properties and Public Methods

        #region Data Members

        private Stack undoStack;
        private Stack redoStack;
        private Stack changeTransactionStack;
        /// <summary>
        /// Number of unmatched BeginIgnoringChanges calls; above zero, changes are dropped.
        /// </summary>
        private int nestedIgnoringLevel;

        #endregion Data Members

        #region Private Methods

        private void DoChange(bool isUndo)
        {
            // Undo moves a change from the undo stack to the redo stack; Redo moves it back.
            Stack stack = isUndo ? undoStack : redoStack;
            Stack otherStack = isUndo ? redoStack : undoStack;
            if (stack.Count > 0)
            {
                try
                {
                    // Replaying a change can itself raise changes, such as property sets; ignoring
                    // them keeps Add from recording them and from clearing the redo stack
                    // mid-operation.
                    BeginIgnoringChanges();
                    
                    IChange change = stack.Pop() as IChange;
                    if (isUndo)
                    {
                        change.Undo();
                    }
                    else
                    {
                        change.Redo();
                    }
                    // Pushed only after the replay returns; if the change throws, it has already
                    // been popped and sits on neither stack.
                    otherStack.Push(change);
                }
                finally
                {
                    // Restores the ignoring level even when the change throws.
                    EndIgnoringChanges();
                }
            }
        }

        private bool IsInTransaction
        {
            get
            {
                return changeTransactionStack.Count > 0;
            }
        }
        private bool IsIgnoringChanges
        {
            get
            {
                return nestedIgnoringLevel > 0;
            }
        }

        #endregion Private Methods
    }

    #endregion ChangeHistory
}
