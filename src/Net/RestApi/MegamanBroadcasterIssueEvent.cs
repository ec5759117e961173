/*
 * Fixes the event type to "broadcaster_issue" for broadcaster payloads; source, environment and
 * data come from the caller.
 */
using Newtonsoft.Json;

namespace Solrarel.Net.RestApi {
    public class MegamanBroadcasterIssueEvent : MegamanEventBase<MegamanBroadcasterEventPayload> {
        #region CONSTRUCTOR

        public MegamanBroadcasterIssueEvent(string source, string environment, MegamanBroadcasterEventPayload data) : base("broadcaster_issue", source, environment, data) {}

        #endregion // CONSTRUCTOR
    }
}
