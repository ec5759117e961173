using System.IO;
using System.Windows.Media.Imaging;

namespace Solrarel.Media
{
    public static class Encode
    {
        /// <summary>
        /// Encodes the frame as JPEG; quality runs from 1 to 100.
        /// </summary>
        public static byte[] JpegFromBitmapFrame(BitmapFrame frame, int quality)
        {
            var encoder = new JpegBitmapEncoder { QualityLevel = quality };
            encoder.Frames.Add(frame);
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }
    }
}
