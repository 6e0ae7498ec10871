/*
 * Describes a drag: where and with which mouse button it began, the source control, item and
 * collection, and the data and effects it carries.
 */
using System.Collections;
using System.Windows;
using System.Windows.Input;


namespace Common.DragDrop
{
    public interface IDragInfo
    {
        object Data { get; set; }
        Point DragStartPosition { get; }
        DragDropEffects Effects { get; set; }
        MouseButton MouseButton { get; }
        IEnumerable SourceCollection { get; }
        object SourceItem { get; }
        IEnumerable SourceItems { get; }
        UIElement VisualSource { get; }
        UIElement VisualSourceItem { get; }
    }
}
