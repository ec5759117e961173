/*
 * Base type holding a display Name that only derived classes can set.
 */
using System.Runtime.Serialization;

namespace solrarel
{
    [DataContract]
    public class MediaSource
    {
        public string Name { get; protected set; }
    }
}
