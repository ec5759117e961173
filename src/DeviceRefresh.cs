/*
 * Callback type that delivers the current camera and microphone name lists together.
 */
using System.Collections.Generic;

namespace solrarel
{
    public delegate void DeviceRefresh(List<string> cameras, List<string> microphones);
}
