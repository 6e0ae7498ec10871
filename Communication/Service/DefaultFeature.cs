namespace Communication.Service
{
    /// <summary>
    /// Ids of the device settings; the numeric values are sent to the device.
    /// </summary>
    public enum DefaultFeature
    {
        FadeDownMenu = 0,
        ShutdownAfterNonAction = 1,
        ExitMenuOnDoubleClick = 2
    }
}
