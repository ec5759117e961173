/*
 * Parses a UTF-8 JSON response body, turning an errors array into a logged exception and otherwise
 * returning one named object from under data.
 */
using Solrarel.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solrarel.Net.RestApi
{
    internal static class RealtimeV5Helper
    {
        public static T ParseV5ResponseDataPayload<T>(byte[] buffer, string dataPath) where T : class
        {
            var body = JObject.Parse(System.Text.Encoding.UTF8.GetString(buffer));
            // Errors take priority: an errors array ends the call with an exception even when data
            // is also present.
            if (body["errors"] is JArray errors)
            {
                var converter = new RealtimeV5ErrorJsonConverter();
                var serializer = new JsonSerializer();
                serializer.Converters.Add(converter);

                var deserializedErrors = errors.ToObject<IRealtimeV5Error[]>(serializer);
                foreach (var err in deserializedErrors)
                {
                    Log.Debug($"Stage Error: {err.Message}");
                }
                throw new RealtimeV5StageException(deserializedErrors);
            }
            // Yields null when the entry under data is missing or is not a JSON object.
            return (body["data"][dataPath] as JObject)?.ToObject<T>();
        }
    }
}
