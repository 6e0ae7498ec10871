/*
 * Lists three internal timeline actions: moving, or stretching from the start or the end.
 */
namespace Common.Controls
{
    internal enum TimeLineAction
    {
        Move,

        StretchStart,
        StretchEnd
    }
}
