/*
 * Standard MIME type strings for JSON, JPEG and plain text content.
 */
namespace Solrarel.Net.Http
{
    public static class HttpContentTypes
    {
        public const string Json = "application/json";
        public const string Jpeg = "image/jpeg";
        public const string Text = "text/plain";
    }
}
