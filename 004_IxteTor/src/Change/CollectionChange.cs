/*
 * Records one insertion into or removal from an IList at a given index, keeping the value so the
 * step can be reversed: undoing an insert removes at that index, undoing a removal reinserts the
 * value there, and redo repeats the original action.
 */
#region Using Directives

using System.Collections;

#endregion

namespace IxteTor.Change
{
    #region CollectionChange

    public class CollectionChange : IChange
    {
        #region Construction and ToString

        #region Construction

        /// <summary>
        /// index is where value sits after the insert, or sat before the removal; for an insert of
        /// x at 2, Undo removes item 2 and Redo inserts x at 2 again.
        /// </summary>
        public CollectionChange(IList list, ActionEnum action, int index, object value)
        {
            this.list = list;
            this.action = action;
            this.index = index;
            this.value = value;
        }

        #endregion Construction

        #region ToString

        public override string ToString()
        {
            return string.Format(
                "CollectionChange: action({0}), value({1}), index({2}), list({3})",
                action, value, index, list);
        }

        #endregion ToString

        #endregion Construction and ToString

        #region Properties and Public Methods

        public enum ActionEnum
        {
            Insert,
            Remove,
        };

        #endregion Properties and Public Methods

        #region Data Members

        private IList list;
        private ActionEnum action;
        private int index;
        private object value;

        #endregion Data Members

        #region IChange Implementation

        public void Undo()
        {
            switch (action)
            {
                case ActionEnum.Insert:
                    // Removes by position, not by value, so the list must be in the state the
                    // insert left it in.
                    list.RemoveAt(index);
                    break;
                case ActionEnum.Remove:
                    list.Insert(index, value);
                    break;
                // Not reached for either of the two members.
                default:
                    break;
            }
        }

        public void Redo()
        {
            switch (action)
            {
                case ActionEnum.Insert:
                    list.Insert(index, value);
                    break;
                case ActionEnum.Remove:
                    list.RemoveAt(index);
                    break;
                default:
                    break;
            }
        }

        #endregion IChange Implementation
    }

    #endregion CollectionChange
}
