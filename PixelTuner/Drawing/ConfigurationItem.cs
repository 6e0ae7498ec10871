/*
 * Holds a pixel pattern as an enlarged bitmap in which each logical pixel is a
 * PointSize-by-PointSize square, and converts between that form and a bitmap with one pixel per
 * cell. The constructor sizes a black canvas from PatternLines, PatternLength and PointSize.
 * GetScaledImage samples one pixel per square to recover the small bitmap. SetScaledImage paints a
 * small bitmap back as squares and can first resize the pattern to fit it. Clone copies the
 * dimensions and the bitmap.
 */
using System;
using System.Drawing;
using Image = System.Drawing.Image;

namespace PixelTuner.Drawing
{
    public class ConfigurationItem : ConfigurationItemBase
    {
        /// <summary>
        /// Upper bounds applied by SetScaledImage when the source picture sets the pattern size.
        /// </summary>
        public const Int32 MinPatternLength = 20;
        public const Int32 MaxPatternLength = 800;
        public const Int32 MaxPatternLines = 100;

        private int _patternLines = 25;
        private int _patternLength = 80;
	    private int _pointSize = 10;
        private Image _image;

        /// <summary>
        /// The defaults of 25 lines, a length of 80 and 10-pixel points give an 800x250 black
        /// image.
        /// </summary>
        public ConfigurationItem() : this(25, 80, 10) { }

        public ConfigurationItem(int patternLines, int patternLength, int pointSize) : base("")
        {
	        // The properties are assigned before MakeImage because it reads them to size the
	        // bitmap.
	        PatternLines = patternLines;
	        PatternLength = patternLength;
	        PointSize = pointSize;
	        MakeImage();
        }

        public int PatternLines
        {
	        get { return _patternLines; }
	        set { _patternLines = value; }
        }

        public int PatternLength
        {
	        get { return _patternLength; }
	        set { _patternLength = value; }
        }

        public int PointSize
        {
	        get { return _pointSize; }
	        set { _pointSize = value; }
        }

        public Image Image
        {
	        get { return _image;  }
	        set { _image = value;  }
        }
        /// <summary>
        /// Builds a new bitmap with one pixel per square, taking the pixel at offset 1,1 inside
        /// each square. For an 800x250 image with PointSize 10, the result is 80x25 and samples
        /// source columns 1, 11, …, 791. The stored Image must be a Bitmap for the cast to succeed.
        /// </summary>
        public Image GetScaledImage()
        {
            if (_image == null) return null;

	        var bmpSource = (Bitmap)_image;
	        var bmpScaled = new Bitmap(_image.Width/PointSize, _image.Height/PointSize);
	        Int32 scaledX = 0;
	        Int32 scaledY = 0;
	        Int32 sourceX = 1;

	        while (sourceX < bmpScaled.Width * _pointSize)
	        {
		        Int32 sourceY = 1;
		        while (sourceY < bmpScaled.Height * _pointSize)
		        {
			        bmpScaled.SetPixel(scaledX, scaledY, bmpSource.GetPixel(sourceX, sourceY));
			        scaledY++;
			        sourceY += _pointSize;
		        }

		        scaledX++;
		        scaledY = 0;
		        sourceX += _pointSize;
	        }
	        return bmpScaled;
        }

	    /// <summary>
	    /// The caller gives up sourceImage, because it is disposed at the end. Each source pixel
	    /// (x, y) is painted as a PointSize square at (x*PointSize, y*PointSize).
	    /// </summary>
	    public void SetScaledImage(Image sourceImage, Boolean sourcePicturePrimary = false)
        {
            if (sourceImage == null)
            {
            	Image = null;
            	return;
            }

		    var bmpSource = (Bitmap)sourceImage;

            int width, height;
            var oldImage = Image;

            // For example, a 1000x30 source with PointSize 10 is trimmed to a width of 800 and a
            // height of 30. This gives an 8000x300 canvas, with PatternLength 800 and PatternLines
            // 30.
            if (sourcePicturePrimary)
            {
                // make sure it is not bigger than our max pattern size...
                width = sourceImage.Width;
                height = sourceImage.Height;

                if (sourceImage.Width > MaxPatternLength)
                    width = MaxPatternLength; // trim it to MaxPatternLength
                if (sourceImage.Height > MaxPatternLines)
                    height = MaxPatternLines; // trim it to MaxPatternLines

                // Okay, we are maxed if we need to be. Now set it.
                this.Image = new Bitmap(width * PointSize, height * PointSize);

                // update our pattern length accordingly:
                this.PatternLength = width;
                this.PatternLines = height;

            }
            else
            {
                // Otherwise the canvas keeps the current pattern size, whatever the size of the
                // source.
                this.Image = new Bitmap(PatternLength * PointSize, PatternLines * PointSize);
            }

            var newX = 0;
            var newY = 0;
		    var gr = Graphics.FromImage(Image);

            for (int x = 0; x < sourceImage.Width; x++)
            {
                for (int y = 0; y < sourceImage.Height; y++)
                {
                    using (var brush = new System.Drawing.SolidBrush(bmpSource.GetPixel(x, y))) gr.FillRectangle(brush, newX, newY, PointSize, PointSize);
                    newY += PointSize;
                }

                newX += PointSize;
                newY = 0;
            }
		    gr.Dispose();

		    sourceImage.Dispose();
		    // The replaced image is released after drawing, in case it was the source itself.
		    if (oldImage != null) oldImage.Dispose();
        }
        /// <summary>
        /// Fills the canvas with black, so a pattern that has not been set reads as all black.
        /// </summary>
        private void MakeImage()
        {
		    _image = new Bitmap(PatternLength * PointSize, PatternLines * PointSize);
            var gr = Graphics.FromImage(_image);

            using (var brush = new System.Drawing.SolidBrush(System.Drawing.Color.Black)) gr.FillRectangle(brush, new System.Drawing.Rectangle(0, 0, Image.Width, Image.Height));
            gr.Dispose();
        }

	    public override ConfigurationItemBase Clone()
	    {
	        // The constructor's black image is disposed and replaced with a copy of this bitmap,
	        // so the two items never share one Image.
	        var clone = new ConfigurationItem(this.PatternLines, this._patternLength, this.PointSize);
	        clone.Image.Dispose();
	        clone.Image = (System.Drawing.Image)this.Image.Clone();
	        return clone;
	    }
    }
}
