namespace Common.Controls
{
    /// <summary>
    /// Уровень отображения таймлайна
    /// </summary>
    public enum TimeLineViewLevel
    {
        /// <summary>
        /// Ordered from finest to coarsest unit, so the underlying integer values rise with
        /// coarseness.
        /// </summary>
        Seconds,
        Minutes,
        Hours,
        Days,
        Weeks,
        Months,
        Years
    }
}
