/*
 * Reads a stream entry given as a nested JSON object, not a string, and picks
 * RealtimeV5BroadcasterStream, RealtimeV5ViewerStream or RealtimeV5UnknownStream by its
 * "__typename" value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solrarel.Net.RestApi
{
    public class RealtimeV5StreamJsonConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // JObject.Load consumes the whole object from the reader. Each branch then turns it
            // back into text with ToString and deserializes that with default settings.
            var jobject = JObject.Load(reader);
            switch (jobject.Value<string>("__typename"))
            {
                case "BroadcasterStream":
                    return JsonConvert.DeserializeObject<RealtimeV5BroadcasterStream>(jobject.ToString());
                case "ViewerStream":
                    return JsonConvert.DeserializeObject<RealtimeV5ViewerStream>(jobject.ToString());
                default:
                    return JsonConvert.DeserializeObject<RealtimeV5UnknownStream>(jobject.ToString());
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                return;
            }

            // Written as a nested object, the form ReadJson reads.
            writer.WriteRawValue(JsonConvert.SerializeObject(value));
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }
    }
}
