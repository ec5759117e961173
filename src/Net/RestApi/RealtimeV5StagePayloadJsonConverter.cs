/*
 * Decodes a stage event payload that arrives as a JSON string token. ReadJson parses the string to
 * read "__typename", then deserializes the same text into the payload class it names, for example
 * RealtimeV5AddFeedPayload for "AddFeedPayload". An unlisted name or a missing field gives
 * RealtimeV5UnknownStagePayload, so payload kinds this switch lacks still load. WriteJson writes a
 * payload back as a string holding its JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solrarel.Net.RestApi
{
    public class RealtimeV5StagePayloadJsonConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var json = (string)reader.Value;
            var jobject = JObject.Parse(json);
            // The text is parsed twice: once into a JObject only to read the name, and once by
            // JsonConvert into the chosen class. That second pass uses JsonConvert's default
            // settings, not the serializer passed in.
            switch (jobject.Value<string>("__typename"))
            {
                case "AddFeedPayload":
                    return JsonConvert.DeserializeObject<RealtimeV5AddFeedPayload>(json);
                case "SetLiveHostingFeedPayload":
                    return JsonConvert.DeserializeObject<RealtimeV5SetLiveHostingFeedPayload>(json);
                case "UpdateFeedPayload":
                    return JsonConvert.DeserializeObject<RealtimeV5UpdateFeedPayload>(json);
                case "RemoveFeedPayload":
                    return JsonConvert.DeserializeObject<RealtimeV5RemoveFeedPayload>(json);
                case "ChangeStageTitlePayload":
                    return JsonConvert.DeserializeObject<RealtimeV5ChangeStageTitlePayload>(json);
                case "StartBroadcastPayload":
                    return JsonConvert.DeserializeObject<RealtimeV5StartBroadcastPayload>(json);
                case "StopBroadcastPayload":
                    return JsonConvert.DeserializeObject<RealtimeV5StopBroadcastPayload>(json);
                case "StageSubscriptionPayload":
                    return JsonConvert.DeserializeObject<RealtimeV5StageSubscriptionPayload>(json);
                default:
                    return JsonConvert.DeserializeObject<RealtimeV5UnknownStagePayload>(json);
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
            return objectType == typeof(string);
        }
    }
}
