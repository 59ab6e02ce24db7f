/*
 * Contract for a reversible edit that can be undone and redone.
 */
namespace IxteTor.Change
{
    public interface IChange
    {
        void Undo();
        void Redo();
    }
}
