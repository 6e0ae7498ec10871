namespace Common.Controls
{
    /// <summary>
    /// Режим манипуляции таймлайном
    /// </summary>
    public enum TimeLineManipulationMode
    {
        /// <summary>
        /// Связанный режим (скроллятся и таймлайн и таймлайн рекордер)
        /// </summary>
        Linked,

        /// <summary>
        /// Свободный режим (скроллится только таймлайн)
        /// </summary>
        Free
    }
}
