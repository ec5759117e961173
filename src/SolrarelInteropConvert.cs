/*
 * Video and audio format codes as uint enums.
 */
using Solrarel.Net.RestApi;

namespace solrarel
{
    public enum SolrarelVideoFormat : uint
    {
        VideoFormat_RGB24 = 2,
        VideoFormat_RGB32 = 3,
        /// <summary>
        /// Four characters packed low byte first, as a FourCC: 'I' 0x49, '4' 0x34, '2' 0x32 and '0'
        /// 0x30 give 0x30323449.
        /// </summary>
        VideoFormat_I420 = (uint)'I' | ((uint)'4' << 8) | ((uint)'2' << 16) | ((uint)'0' << 24),
        VideoFormat_NV12 = (uint)'N' | ((uint)'V' << 8) | ((uint)'1' << 16) | ((uint)'2' << 24),
        VideoFormat_YUY2 = (uint)'Y' | ((uint)'U' << 8) | ((uint)'Y' << 16) | ((uint)'2' << 24),
        VideoFormat_ARGB = (uint)'A' | ((uint)'R' << 8) | ((uint)'G' << 16) | ((uint)'B' << 24),
        VideoFormat_MJPG = (uint)'M' | ((uint)'J' << 8) | ((uint)'P' << 16) | ((uint)'G' << 24),
        /// <summary>
        /// uint.MaxValue marks the absence of a format and cannot clash with the small codes or the
        /// packed ones.
        /// </summary>
        VideoFormat_NONE = uint.MaxValue
    };

    public enum SolrarelAudioFormat : uint
    {
        IEEE_FLOAT = 1,
        PCM_INTEGER16 = 2,
        VideoAudio_NONE = uint.MaxValue
    };
}
