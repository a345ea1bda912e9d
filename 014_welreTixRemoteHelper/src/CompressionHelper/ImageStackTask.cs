/*
 * Keeps a list of bitmaps that Disponse resets to empty and GetLastBitmap drains from the front.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace welreTix.RemoteHelper.CompressionHelper
{
    public class ImageStackTask
    {
        /// <summary>
        /// Null until Disponse assigns it, so Disponse must run before GetLastBitmap.
        /// </summary>
        private List<Bitmap> _currectImage;
        public void Disponse()
        {
            _currectImage = new List<Bitmap>();
        }

        /// <summary>
        /// Removes and returns the front entry, or returns null when the list is empty.
        /// </summary>
        private Bitmap GetLastBitmap(Bitmap image)
        {
            if(_currectImage.Count > 0)
            {
                var cur = _currectImage[0];
                _currectImage.RemoveAt(0);
                return cur;
            }
            return null;
        }
    }
}
