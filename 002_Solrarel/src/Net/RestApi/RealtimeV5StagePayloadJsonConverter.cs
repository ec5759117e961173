using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Reads a stage payload sent as a JSON string holding an object and maps its "__typename" to
    /// the matching payload type.
    /// </summary>
    public class RealtimeV5StagePayloadJsonConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Casting the token value means the payload must be encoded as a string, not a nested
            // object.
            var phrase = (string)reader.Value;
            var jobject = JObject.Parse(phrase);
            // Names are matched exactly, including case; a name differing only in case falls
            // through to the unknown type.
            switch (jobject.Value<string>("__typename"))
            {
                case "AddFeedPayload":
                    return JsonConvert.DeserializeObject<RealtimeV5AddFeedPayload>(phrase);
                case "SetLiveHostingFeedPayload":
                    return JsonConvert.DeserializeObject<RealtimeV5SetLiveHostingFeedPayload>(phrase);
                case "UpdateFeedPayload":
                    return JsonConvert.DeserializeObject<RealtimeV5UpdateFeedPayload>(phrase);
                case "RemoveFeedPayload":
                    return JsonConvert.DeserializeObject<RealtimeV5RemoveFeedPayload>(phrase);
                case "ChangeStageTitlePayload":
                    return JsonConvert.DeserializeObject<RealtimeV5ChangeStageTitlePayload>(phrase);
                case "StartBroadcastPayload":
                    return JsonConvert.DeserializeObject<RealtimeV5StartBroadcastPayload>(phrase);
                case "StopBroadcastPayload":
                    return JsonConvert.DeserializeObject<RealtimeV5StopBroadcastPayload>(phrase);
                case "StageSubscriptionPayload":
                    return JsonConvert.DeserializeObject<RealtimeV5StageSubscriptionPayload>(phrase);
                default:
                    // New or missing type names land here, so adding a payload kind needs a new
                    // case above.
                    return JsonConvert.DeserializeObject<RealtimeV5UnknownStagePayload>(phrase);
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                return;
            }

            // A null value writes nothing, so the caller must handle the empty slot.
            writer.WriteValue(JsonConvert.SerializeObject(value));
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }
    }
}
