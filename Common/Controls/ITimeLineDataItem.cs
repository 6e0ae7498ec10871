using System;

namespace Common.Controls
{
    /// <summary>
    /// One item placed on a time line: its time span and how the device shows it.
    /// </summary>
    public interface ITimeLineDataItem
    {
        DateTime? StartTime { get; set; }
        DateTime? EndTime { get; set; }
        int Stretching { get; set; }
        byte Brightness { get; set; }
        bool LaserOn { get; set; }
        string FullName { get; }
        bool IsSelected { get; set; }
    }
}
