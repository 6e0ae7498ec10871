/*
 * Callbacks for a drag source: one when dragging starts, one after the drop.
 */
namespace Common.DragDrop
{
    public interface IDragSource
    {
        void StartDrag(IDragInfo dragInfo);
        void Dropped(IDropInfo dropInfo);
    }
}
