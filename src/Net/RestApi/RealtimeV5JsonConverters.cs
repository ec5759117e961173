/*
 * Newtonsoft.Json converters for realtime V5 messages. The enum converter maps string names to an
 * enum value, ignoring case and falling back to the Unknown member, and writes names back in upper
 * case. The two polymorphic converters read the "__typename" field and deserialize into the
 * matching concrete class, with an unknown class as the default. The error converter works on a
 * nested object, while the payload converter works on a JSON document held inside a string value.
 * The inner deserializations use JsonConvert's default settings, not the serializer passed in.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// T must be an enum with a member named Unknown; the struct constraint alone does not ensure
    /// this.
    /// </summary>
    public class RealtimeV5EnumJsonConverter<T> : JsonConverter where T : struct
    {
        /// <summary>
        /// Resolved once per closed generic type. If T has no Unknown member, Enum.Parse throws and
        /// the type initializer fails on first use of the converter.
        /// </summary>
        private static readonly T unknownValue = (T)Enum.Parse(typeof(T), "Unknown");

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A non-string token such as a number or null makes the cast yield null, so TryParse
            // fails and Unknown is returned. Matching ignores case, so "foo" and "FOO" map to the
            // same member. Enum.TryParse also accepts a numeric string such as "2", giving that
            // value even if no member defines it.
            if (Enum.TryParse<T>(reader.Value as string, true, out T val))
            {
                return val;
            }
            else
            {
                // Any unrecognised name also lands here, so new values from the server do not
                // break deserialization.
                return unknownValue;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Object.Equals boxes both values and compares them by value, which works for a
            // generic enum T that has no == operator.
            T val = (T)value;
            if (Object.Equals(val, unknownValue))
            {
                // Unknown is written as null, which ReadJson maps back to Unknown.
                writer.WriteNull();
                return;
            }

            // For example, a member named Live is written as "LIVE"; ReadJson reads it back
            // because its parse ignores case.
            writer.WriteValue(Enum.GetName(typeof(T), val).ToUpper());
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches only T itself, not Nullable<T>.
            return objectType == typeof(T);
        }
    }

    public class RealtimeV5ErrorJsonConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loads the whole current object and leaves the reader after it, so the discriminator
            // can be read before a type is chosen.
            var jobject = JObject.Load(reader);
            // A missing or null "__typename" yields null and falls to the default branch, as does
            // any name not listed.
            switch (jobject.Value<string>("__typename"))
            {
                case "CdnError":
                    {
                        // Round-trips through text and JsonConvert, so the settings and converters
                        // of the passed serializer do not apply to the inner object.
                        return JsonConvert.DeserializeObject<RealtimeV5CdnError>(jobject.ToString());
                    }
                case "ClientContentionError":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5ClientContentionError>(jobject.ToString());
                    }
                case "GeoRestrictionError":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5GeoRestrictionError>(jobject.ToString());
                    }
                case "OutOfCapacityError":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5OutOfCapacityError>(jobject.ToString());
                    }
                default:
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5UnknownError>(jobject.ToString());
                    }
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // For null, nothing is written at all.
            if (value == null)
            {
                return;
            }

            // Writes the error as a nested object, the form ReadJson reads.
            writer.WriteRawValue(JsonConvert.SerializeObject(value));
        }

        public override bool CanConvert(Type objectType)
        {
            // Exact match: applies to members declared as IRealtimeV5Error, not to the concrete
            // error classes.
            return objectType == typeof(IRealtimeV5Error);
        }
    }

    public class RealtimeV5ErrorPayloadJsonConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Expects the current token to be a JSON string whose content is itself a JSON object;
            // that text is parsed and dispatched on its "__typename".
            var json = (string)reader.Value;
            var jobject = JObject.Parse(json);
            switch (jobject.Value<string>("__typename"))
            {
                case "AddFeedPayload":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5AddFeedPayload>(json);
                    }
                case "SetLiveHostingFeedPayload":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5SetLiveHostingFeedPayload>(json);
                    }
                case "UpdateFeedPayload":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5UpdateFeedPayload>(json);
                    }
                case "RemoveFeedPayload":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5RemoveFeedPayload>(json);
                    }
                case "ChangeStageTitlePayload":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5ChangeStageTitlePayload>(json);
                    }
                case "StartBroadcastPayload":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5StartBroadcastPayload>(json);
                    }
                case "StopBroadcastPayload":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5StopBroadcastPayload>(json);
                    }
                case "StageSubscriptionPayload":
                    {
                        return JsonConvert.DeserializeObject<RealtimeV5StageSubscriptionPayload>(json);
                    }
                default:
                    {
                        // Unlisted or missing type names produce RealtimeV5UnknownErrorPayload, so
                        // new payload kinds still read.
                        return JsonConvert.DeserializeObject<RealtimeV5UnknownErrorPayload>(json);
                    }
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                return;
            }

            // Serializes the object to text and writes that text as a string value, giving the
            // nested-string form ReadJson parses.
            writer.WriteValue(JsonConvert.SerializeObject(value));
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches only the string type, which is the token ReadJson reads, not any of the
            // payload classes it returns.
            return objectType == typeof(string);
        }
    }
}
