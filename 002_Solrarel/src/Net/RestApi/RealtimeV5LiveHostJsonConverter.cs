using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Reads a live host, or a hosting error, that arrives as a JSON string holding an object, and
    /// picks the type from its "__typename" field.
    /// </summary>
    public class RealtimeV5LiveHostJsonConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The token must be a string whose text is a JSON object; JObject.Parse throws on
            // anything else.
            var phrase = (string)reader.Value;
            var jobject = JObject.Parse(phrase);
            switch (jobject.Value<string>("__typename"))
            {
                case RealtimeV5LiveHosting.TypeNameValue:
                    return JsonConvert.DeserializeObject<RealtimeV5LiveHosting>(phrase);
                case RealtimeV5LiveHostable.TypeNameValue:
                    return JsonConvert.DeserializeObject<RealtimeV5LiveHostable>(phrase);
                case "CdnError":
                    return JsonConvert.DeserializeObject<RealtimeV5CdnError>(phrase);
                case "ClientContentionError":
                    return JsonConvert.DeserializeObject<RealtimeV5ClientContentionError>(phrase);
                case "GeoRestrictionError":
                    return JsonConvert.DeserializeObject<RealtimeV5GeoRestrictionError>(phrase);
                case "OutOfCapacityError":
                    return JsonConvert.DeserializeObject<RealtimeV5OutOfCapacityError>(phrase);
                default:
                    // Any unrecognised or absent "__typename" yields RealtimeV5UnknownError rather
                    // than failing.
                    return JsonConvert.DeserializeObject<RealtimeV5UnknownError>(phrase);
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                return;
            }

            // Writes the object back as one string value, matching the string form ReadJson
            // expects.
            writer.WriteValue(JsonConvert.SerializeObject(value));
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }
    }
}
