/*
 * Turns a JSON string token that holds object text into one of several result classes, picked by
 * the object's "__typename" value, and writes such objects back in the same string form. ReadJson
 * parses the text once to read the name, then deserializes the same text again into the chosen
 * class.
 */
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
        /// <summary>
        /// A missing "__typename" yields null, which goes to the default branch like any unlisted
        /// name, so an unrecognised result becomes RealtimeV5UnknownError instead of throwing.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The token must be a string, since the cast fails for other value types such as
            // numbers.
            var json = (string)reader.Value;
            var jobject = JObject.Parse(json);
            switch (jobject.Value<string>("__typename"))
            {
                case RealtimeV5LiveHosting.TypeNameValue:
                    return JsonConvert.DeserializeObject<RealtimeV5LiveHosting>(json);
                case RealtimeV5LiveHostable.TypeNameValue:
                    return JsonConvert.DeserializeObject<RealtimeV5LiveHostable>(json);
                case "CdnError":
                    return JsonConvert.DeserializeObject<RealtimeV5CdnError>(json);
                case "ClientContentionError":
                    return JsonConvert.DeserializeObject<RealtimeV5ClientContentionError>(json);
                case "GeoRestrictionError":
                    return JsonConvert.DeserializeObject<RealtimeV5GeoRestrictionError>(json);
                case "OutOfCapacityError":
                    return JsonConvert.DeserializeObject<RealtimeV5OutOfCapacityError>(json);
                default:
                    return JsonConvert.DeserializeObject<RealtimeV5UnknownError>(json);
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                return;
            }

            // The object is serialized to text and written as a quoted string value, the form
            // ReadJson reads.
            writer.WriteValue(JsonConvert.SerializeObject(value));
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }
    }
}
