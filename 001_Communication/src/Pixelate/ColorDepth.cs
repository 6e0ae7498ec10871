namespace Communication.Pixelate
{
    /// <summary>
    /// Numeric values are fixed and may be sent or stored as indexes.
    /// </summary>
    public enum ColorDepth
    {
        Bit12 = 0,
        Bit24 = 1,
        Bit36 = 2
    }
}
