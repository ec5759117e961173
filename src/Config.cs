/*
 * Static switches that control writing the overlay image to a file.
 */
namespace solrarel
{
    public class Config
    {
        public static bool WriteOverlayToDisk = false;
        public static string OverlayFileName = @"C:\tmp\Overlay.png";

    }
}
