namespace Common.Log
{
    /// <summary>
    /// The kind of a logged message; Info is the enum's default value.
    /// </summary>
    public enum MessageType
    {
        Info,
        Warning,
        Error
    }
}
