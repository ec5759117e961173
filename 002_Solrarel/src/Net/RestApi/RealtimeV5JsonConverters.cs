using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Reads enum names case-insensitively and writes them upper-case. T must define a member named
    /// Unknown, used as the fallback.
    /// </summary>
    public class RealtimeV5EnumJsonConverter<T> : JsonConverter where T : struct
    {
        /// <summary>
        /// Evaluated once per closed type; if T has no Unknown member, the first use fails with a
        /// TypeInitializationException.
        /// </summary>
        private static readonly T uValue = (T)Enum.Parse(typeof(T), "Unknown");

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Null, non-string or unrecognised names all map to Unknown rather than throwing. A
            // numeric string such as "7" also parses and yields that value, even if it is not
            // defined.
            if (Enum.TryParse<T>(reader.Value as string, true, out T val))
            {
                return val;
            }
            else
            {
                return uValue;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            T val = (T)value;
            if (Object.Equals(val, uValue))
            {
                // Unknown is written as null, which ReadJson maps back to Unknown.
                writer.WriteNull();
                return;
            }

            // For example, a member named Live is written as "LIVE". A value with no name makes
            // GetName return null, and ToUpper then throws.
            writer.WriteValue(Enum.GetName(typeof(T), val).ToUpper());
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(T);
        }
    }

    /// <summary>
    /// Picks the concrete error type from the "__typename" field; any other or missing name becomes
    /// RealtimeV5UnknownError.
    /// </summary>
    public class RealtimeV5ErrorJsonConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var timeline = JObject.Load(reader);
            switch (timeline.Value<string>("__typename"))
            {
                case "CdnError":
                    {
                        // Re-serialising to a string and deserialising with default settings
                        // ignores the caller's serializer settings and converters.
                        return JsonConvert.DeserializeObject<RealtimeV5CdnError>(timeline.ToString());
                    }
                case "ClientContentionError":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5ClientContentionError>(timeline.ToString());
                    }
                case "GeoRestrictionError":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5GeoRestrictionError>(timeline.ToString());
                    }
                case "OutOfCapacityError":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5OutOfCapacityError>(timeline.ToString());
                    }
                default:
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5UnknownError>(timeline.ToString());
                    }
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                return;
            }

            // Writes the error as a nested object, the form ReadJson reads.
            writer.WriteRawValue(JsonConvert.SerializeObject(value));
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IRealtimeV5Error);
        }
    }

    /// <summary>
    /// Here the payload arrives as a JSON string holding encoded JSON, so it is parsed twice: once
    /// to read "__typename" and once into the chosen type.
    /// </summary>
    public class RealtimeV5ErrorPayloadJsonConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A non-string token fails this cast, and a null value makes JObject.Parse throw.
            var v = (string)reader.Value;
            var timeline = JObject.Parse(v);
            switch (timeline.Value<string>("__typename"))
            {
                case "AddFeedPayload":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5AddFeedPayload>(v);
                    }
                case "SetLiveHostingFeedPayload":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5SetLiveHostingFeedPayload>(v);
                    }
                case "UpdateFeedPayload":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5UpdateFeedPayload>(v);
                    }
                case "RemoveFeedPayload":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5RemoveFeedPayload>(v);
                    }
                case "ChangeStageTitlePayload":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5ChangeStageTitlePayload>(v);
                    }
                case "StartBroadcastPayload":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5StartBroadcastPayload>(v);
                    }
                case "StopBroadcastPayload":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5StopBroadcastPayload>(v);
                    }
                case "StageSubscriptionPayload":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5StageSubscriptionPayload>(v);
                    }
                default:
                    {
                        // Unrecognised payload types fall back to RealtimeV5UnknownErrorPayload
                        // instead of failing.
                        return JsonConvert.DeserializeObject<RealtimeV5UnknownErrorPayload>(v);
                    }
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                return;
            }

            writer.WriteValue(JsonConvert.SerializeObject(value));
        }

        public override bool CanConvert(Type objectType)
        {
            // Claims every string type, so it should only be attached explicitly to the payload
            // property, never registered globally.
            return objectType == typeof(string);
        }
    }
}
