/*
 * Declares one check of whether a timeline data item may be placed at a given time point.
 */
using System;

namespace Common.Controls
{
    public interface ITimeLineManager
    {
        bool CanAddToTimeLine(ITimeLineDataItem item, DateTime timePoint);
    }
}
