namespace Communication.Pixelate
{
    /// <summary>
    /// Numeric values are fixed and may be sent or stored as indexes.
    /// </summary>
    public enum ColorDepth
    {
        Bit12 = 0,
        Bit24 = 1,
        Bit36 = 2,
        // The middle compression step; the same depth as Bit24.
        Medium = 1,
        // One bit per LED: on or off.
        BW = 3
    }
}
