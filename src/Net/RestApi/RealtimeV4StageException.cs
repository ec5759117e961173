/*
 * Wraps an ApiRequestFailedException as the inner exception and parses its ResponseJson into
 * StageError. IsOutOfCapacity is false when that parse yields null.
 */
using Newtonsoft.Json;

namespace Solrarel.Net.RestApi
{
    public class RealtimeV4StageException : System.Exception
    {
        public RealtimeV4StageErrorDetails StageError { get; private set; }

        public RealtimeV4StageException(ApiRequestFailedException ex)
            : base("Stage Error", ex)
        {
            StageError = JsonConvert.DeserializeObject<RealtimeV4StageErrorDetails>(ex.ResponseJson);
        }

        public bool IsOutOfCapacity()
        {
            return StageError?.Type == "OutOfCapacity";
        }
    }
}
