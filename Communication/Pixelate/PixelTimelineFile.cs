using System.Collections.Generic;

namespace Communication.Pixelate
{
    /// <summary>
    /// The images of one line in play order.
    /// </summary>
    public class PixelTimelineFile
    {
        public PixelTimelineFile()
        {
            Images = new List<PixelImageFile>();
        }

        public List<PixelImageFile> Images { get; private set; }
    }
}
