/*
 * Data contract carrying one serialized integer Status field.
 */
using System.Runtime.Serialization;

namespace solrarel
{
    [DataContract]
    public class RealtimeAuthResponse
    {
        [DataMember]
        public int Status;
    }
}
