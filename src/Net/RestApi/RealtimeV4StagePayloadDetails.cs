/*
 * Describes the payload of a realtime stage: identity and title strings, live and upsert flags,
 * and a map of feed details keyed by string. Clone copies the scalar values and rebuilds the map
 * with a cloned feed under each key, so the copy shares no feed object with the original. Setters
 * raise PropertyChanged only on change, except Feeds, which raises on every assignment.
 */
#region Imports

using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

#endregion Imports

namespace Solrarel.Net.RestApi
{
    public class RealtimeV4StagePayloadDetails : INotifyPropertyChanged, ICloneable
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Fields

        string idValue;
        string usernameValue;
        string titleValue;
        bool liveValue;
        string broadcastIDValue;
        bool upsertBroadcastValue;
        /// <summary>
        /// Starts empty rather than null, so Clone and callers can enumerate Feeds on a fresh
        /// instance.
        /// </summary>
        Dictionary<string, RealtimeV4StagePayloadFeedDetails> feedsValue = new Dictionary<string, RealtimeV4StagePayloadFeedDetails>();

        #endregion Fields

        #region Properties

        [JsonProperty("id")]
        public string ID { get { return this.idValue; } set { if (!string.Equals(value, this.idValue)) { this.idValue = value; NotifyPropertyChanged("ID"); } } }
        [JsonProperty("username")]
        public string Username { get { return this.usernameValue; } set { if (!string.Equals(value, this.usernameValue)) { this.usernameValue = value; NotifyPropertyChanged("Username"); } } }
        [JsonProperty("title")]
        public string Title { get { return this.titleValue; } set { if (!string.Equals(value, this.titleValue)) { this.titleValue = value; NotifyPropertyChanged("Title"); } } }
        [JsonProperty("live")]
        public bool Live { get { return this.liveValue; } set { if (value != this.liveValue) { this.liveValue = value; NotifyPropertyChanged("Live"); } } }
        [JsonProperty("broadcast_id")]
        public string BroadcastID { get { return this.broadcastIDValue; } set { if (!string.Equals(value, this.broadcastIDValue)) { this.broadcastIDValue = value; NotifyPropertyChanged("BroadcastID"); } } }
        [JsonProperty("upsert_broadcast")]
        public bool UpsertBroadcast { get { return this.upsertBroadcastValue; } set { if (value != this.upsertBroadcastValue) { this.upsertBroadcastValue = value; NotifyPropertyChanged("UpsertBroadcast"); } } }

        [JsonProperty("feeds")]
        public Dictionary<string, RealtimeV4StagePayloadFeedDetails> Feeds { get { return this.feedsValue; } set { this.feedsValue = value; NotifyPropertyChanged("Feeds"); } }

        #endregion Properties

        #region Methods

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        public RealtimeV4StagePayloadDetails Clone()
        {
            // Feeds gets a new dictionary here instead of this.Feeds, so adding or removing keys
            // on the copy does not change the original's map.
            var c = new RealtimeV4StagePayloadDetails()
            {
                ID = this.ID,
                Username = this.Username,
                Title = this.Title,
                Live = this.Live,
                BroadcastID = this.BroadcastID,
                UpsertBroadcast = this.UpsertBroadcast,
                Feeds = new Dictionary<string, RealtimeV4StagePayloadFeedDetails>()
            };

            // Each entry keeps its key here.
            foreach (var f in this.Feeds)
            {
                // Add cannot meet a duplicate key because the source dictionary already has unique
                // keys. Each value must be non-null for its Clone call.
                c.Feeds.Add(f.Key, f.Value.Clone());
            }

            return c;
        }

        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Methods
    }
}
