using System;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Solrarel.Diagnostics;
using Solrarel.Interop;

namespace solrarel
{
    /// <summary>
    /// Turns frames delivered by the broadcast library into frozen WPF images, so they can be made
    /// on a capture thread and shown on the UI thread.
    /// </summary>
    public static class ImageUtilities
    {
        /// <summary>
        /// RGB frames are copied as they are; other formats are converted to BGRA by the WebRTC
        /// library. Returns null when the frame cannot be read.
        /// </summary>
        public static BitmapSource CreateBitmapSource(IntPtr data, int byteCount, int width, int height, SolrarelVideoFormat format)
        {
            try
            {
                BitmapSource bitmap;
                switch (format)
                {
                    case SolrarelVideoFormat.VideoFormat_RGB24:
                        bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr24, null, data, byteCount, width * 3);
                        break;
                    case SolrarelVideoFormat.VideoFormat_RGB32:
                        bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr32, null, data, byteCount, width * 4);
                        break;
                    default:
                        var argb = new byte[width * height * 4];
                        var pinned = GCHandle.Alloc(argb, GCHandleType.Pinned);
                        try
                        {
                            WebRtcLib.WebRtcConvertToARGB(data, (uint)byteCount, pinned.AddrOfPinnedObject(), width * 4,
                                0, 0, width, height, width, height, 0, (uint)format);
                        }
                        finally
                        {
                            pinned.Free();
                        }
                        bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, argb, width * 4);
                        break;
                }

                bitmap.Freeze();
                return bitmap;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return null;
            }
        }

        public static BitmapSource CreateBitmapSource(byte[] data, int byteCount, int width, int height, SolrarelVideoFormat format)
        {
            var pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return CreateBitmapSource(pinned.AddrOfPinnedObject(), byteCount, width, height, format);
            }
            finally
            {
                pinned.Free();
            }
        }
    }
}
