namespace Common.Controls
{
    /// <summary>
    /// Режим поиска (мгновенный или отложенный)
    /// </summary>
    public enum SearchMode
    {
        /// <summary>
        /// Мгновенный
        /// </summary>
        Instant,

        /// <summary>
        /// Отложенный
        /// </summary>
        Delayed
    }
}
