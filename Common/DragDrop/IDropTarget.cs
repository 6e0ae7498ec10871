/*
 * Callbacks for a drop target: while data is dragged over it, and on drop.
 */
namespace Common.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }
}
