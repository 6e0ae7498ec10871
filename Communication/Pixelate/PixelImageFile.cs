namespace Communication.Pixelate
{
    /// <summary>
    /// One image shown on a line: a null path is a blank.
    /// </summary>
    public class PixelImageFile
    {
        /// <param name="duration">In tenths of a second.</param>
        public PixelImageFile(string path, ushort stretching, ushort duration)
        {
            Path = path;
            Stretching = stretching;
            Duration = duration;
            Brightness = 100;
        }

        public string Path { get; private set; }
        public ushort Stretching { get; private set; }
        public ushort Duration { get; private set; }
        /// <summary>
        /// Percent; 100 leaves the image unchanged.
        /// </summary>
        public byte Brightness { get; set; }
    }
}
