/*
 * Raises the ignoring level of a ChangeHistory on construction and lowers it in Dispose, so
 * changes made inside a using block are not recorded; since the level is a counter, such blocks
 * can nest.
 */
namespace IxteTor.Change
{
    #region IgnoringChangeManager

    public class IgnoringChangeManager : System.IDisposable
    {
        #region Construction and Destruction

        public IgnoringChangeManager(ChangeHistory changeHistory)
        {
            this.changeHistory = changeHistory;
            this.changeHistory.BeginIgnoringChanges();
        }

        public void Dispose()
        {
            changeHistory.EndIgnoringChanges();
            changeHistory = null;
        }

        #endregion Construction and Destruction

        #region Private Methods

        private ChangeHistory changeHistory;

        #endregion Private Methods
    }

    #endregion IgnoringChangeManager
}
