/*
 * Pairs a bitmap with a text note as one immutable history item. ToString returns the note, so
 * list controls show the note as the entry's label.
 */
namespace PixelTuner.Import
{
    using System.Drawing;

    public class HistoryEntry
    {
        private Bitmap _image;

        public Bitmap Image
        {
            get
            {
                return this._image;
            }

            private set
            {
                this._image = value;
            }
        }

        public string Note
        {
            get
            {
                return this._note;
            }

            private set
            {
                this._note = value;
            }
        }

        #region Private

        /// <summary>
        /// Empty only as an initial value; the constructor always replaces it with the passed note.
        /// </summary>
        private string _note = string.Empty;

        #endregion

        public HistoryEntry(Bitmap image, string note)
        {
            this._image = image;
            this._note = note;
        }

        public override string ToString()
        {
            return this.Note;
        }
    }
}
