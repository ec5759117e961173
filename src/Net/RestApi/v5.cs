/*
 * Defines the Json.NET data contracts for "v5" realtime stage messages. These are two response
 * payloads for adding a feed and changing a stage title, three title-and-message error shapes, two
 * variable classes for those operations, and the feed, stream, client and input objects nested
 * inside them. Attributes map each property to a camelCase JSON field and send enums, errors, live
 * hosts and streams through named converters. Every class raises PropertyChanged: string, enum and
 * bool setters fire only when the value differs, while object and array setters fire on every
 * assignment. Clone methods build new instances through object initializers, copying nested
 * objects and arrays so a copy can be edited without touching its source.
 */
using System;
using System.ComponentModel;
using Solrarel.Broadcasting;
using Newtonsoft.Json;

namespace Solrarel.Net.RestApi
{
    #region Top-Level Response Payloads

    /// <summary>
    /// Response to adding a feed, carrying an Error, the Stage and the Feed. Each setter raises
    /// PropertyChanged on every assignment, even when the same reference is set again, and edits
    /// made inside Stage or Feed raise nothing on this object.
    /// </summary>
    public class RealtimeV5AddFeedPayload : IRealtimeV5StagePayload, INotifyPropertyChanged, ICloneable, IRealtimeV5ErrorPayload
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public const string TypeNameValue = "AddFeedPayload";
        private IRealtimeV5Error errorValue;
        private RealtimeV5Stage stageValue;
        private RealtimeV5Feed feedValue;

        /// <summary>
        /// NullValueHandling.Ignore leaves a null Error out of serialized JSON and skips a JSON
        /// null for "error" on reading, so the field keeps its prior value. The named converter
        /// handles the interface type, which Json.NET could not construct by itself.
        /// </summary>
        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(RealtimeV5ErrorJsonConverter))]
        public IRealtimeV5Error Error { get { return errorValue; } set { errorValue = value; NotifyPropertyChanged("Error"); } }
        /// <summary>
        /// "stage" and "feed" set no NullValueHandling, so under default serializer settings a null
        /// Stage or Feed is written as an explicit JSON null rather than omitted.
        /// </summary>
        [JsonProperty("stage")]
        public RealtimeV5Stage Stage { get { return stageValue; } set { stageValue = value; NotifyPropertyChanged("Stage"); } }
        [JsonProperty("feed")]
        public RealtimeV5Feed Feed { get { return feedValue; } set { feedValue = value; NotifyPropertyChanged("Feed"); } }

        /// <summary>
        /// Explicit ICloneable implementation that forwards to the typed Clone, so callers holding
        /// only ICloneable get the same deep copy, returned as object.
        /// </summary>
        object ICloneable.Clone() { return Clone(); }
        /// <summary>
        /// Builds a new payload with its own Stage and Feed copies; a null Stage or Feed stays
        /// null, and so does a null Error. The copy starts with no PropertyChanged subscribers.
        /// The setters still fire during initialization, but nothing is listening yet.
        /// </summary>
        public RealtimeV5AddFeedPayload Clone()
        {
            return new RealtimeV5AddFeedPayload()
            {
                Error = Error?.Clone() as IRealtimeV5Error,
                Stage = Stage?.Clone(),
                Feed = Feed?.Clone()
            };
        }

        /// <summary>
        /// The null-conditional Invoke reads the event field once, so a handler list emptied
        /// between the check and the call is not dereferenced. Handlers run synchronously inside
        /// the setter that called this.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
    }

    /// <summary>
    /// Response to changing a stage title, shaped like the add-feed payload but with no Feed. Its
    /// Stage setter likewise fires on every assignment.
    /// </summary>
    public class RealtimeV5ChangeStageTitlePayload : IRealtimeV5StagePayload, INotifyPropertyChanged, ICloneable, IRealtimeV5ErrorPayload
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public const string TypeNameValue = "ChangeStageTitlePayload";
        private IRealtimeV5Error errorValue;
        private RealtimeV5Stage stageValue;

        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(RealtimeV5ErrorJsonConverter))]
        public IRealtimeV5Error Error { get { return errorValue; } set { errorValue = value; NotifyPropertyChanged("Error"); } }
        [JsonProperty("stage")]
        public RealtimeV5Stage Stage { get { return stageValue; } set { stageValue = value; NotifyPropertyChanged("Stage"); } }

        object ICloneable.Clone() { return Clone(); }
        /// <summary>
        /// Same rules as the add-feed payload: Stage and Error get their own copies. The copy has no
        /// subscribers.
        /// </summary>
        public RealtimeV5ChangeStageTitlePayload Clone()
        {
            return new RealtimeV5ChangeStageTitlePayload()
            {
                Error = Error?.Clone() as IRealtimeV5Error,
                Stage = Stage?.Clone()
            };
        }

        private void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
    }

    #endregion

    #region Top-Level Response Error Payloads

    /// <summary>
    /// Error shape holding a title and a message. Title is optional when reading (Required.Default)
    /// and is omitted on writing when null.
    /// </summary>
    public class RealtimeV5CdnError : IRealtimeV5Error, INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public const string TypeNameValue = "CdnError";
        private string titleValue;
        private string messageValue;

        [JsonProperty("title", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get { return titleValue; } set { if (!string.Equals(value, titleValue)) { titleValue = value; NotifyPropertyChanged("Title"); } } }
        /// <summary>
        /// Message sets no NullValueHandling, so under default settings a null message is written
        /// as JSON null.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get { return messageValue; } set { if (!string.Equals(value, messageValue)) { messageValue = value; NotifyPropertyChanged("Message"); } } }

        object ICloneable.Clone() { return Clone(); }
        /// <summary>
        /// Both fields are immutable strings, so sharing them is enough for an independent copy.
        /// The new instance starts with null fields, so each non-null value raises a change that
        /// nothing is subscribed to yet.
        /// </summary>
        public RealtimeV5CdnError Clone()
        {
            return new RealtimeV5CdnError()
            {
                Title = Title,
                Message = Message
            };
        }

        private void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
    }

    /// <summary>
    /// Same title-and-message shape as the CDN error. The difference is that its title is declared
    /// Required.Always.
    /// </summary>
    public class RealtimeV5ClientContentionError : IRealtimeV5Error, INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public const string TypeNameValue = "ClientContentionError";
        private string titleValue;
        private string messageValue;

        /// <summary>
        /// Required.Always makes Json.NET throw a JsonSerializationException when "title" is absent
        /// from the input being read. NullValueHandling.Ignore does not make the property optional.
        /// </summary>
        [JsonProperty("title", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get { return titleValue; } set { if (!string.Equals(value, titleValue)) { titleValue = value; NotifyPropertyChanged("Title"); } } }
        [JsonProperty("message")]
        public string Message { get { return messageValue; } set { if (!string.Equals(value, messageValue)) { messageValue = value; NotifyPropertyChanged("Message"); } } }

        object ICloneable.Clone() { return Clone(); }
        public RealtimeV5ClientContentionError Clone()
        {
            return new RealtimeV5ClientContentionError()
            {
                Title = Title,
                Message = Message
            };
        }

        private void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
    }

    /// <summary>
    /// Third title-and-message error shape, with the same optional-title rules as the CDN error.
    /// </summary>
    public class RealtimeV5GeoRestrictionError : IRealtimeV5Error, INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public const string TypeNameValue = "GeoRestrictionError";
        private string titleValue;
        private string messageValue;

        [JsonProperty("title", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get { return titleValue; } set { if (!string.Equals(value, titleValue)) { titleValue = value; NotifyPropertyChanged("Title"); } } }
        [JsonProperty("message")]
        public string Message { get { return messageValue; } set { if (!string.Equals(value, messageValue)) { messageValue = value; NotifyPropertyChanged("Message"); } } }

        object ICloneable.Clone() { return Clone(); }
        public RealtimeV5GeoRestrictionError Clone()
        {
            return new RealtimeV5GeoRestrictionError()
            {
                Title = Title,
                Message = Message
            };
        }

        private void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
    }

    #endregion

    #region Operation Payloads

    /// <summary>
    /// Variables for the add-feed operation: a client id, a client type and the feed input. The
    /// class has no Clone, so two holders of one instance share its Input object.
    /// </summary>
    public class RealtimeV5AddFeedVariables : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string clientIDValue;
        private RealtimeV5ClientType clientTypeValue;
        private RealtimeV5FeedInput inputValue;

        [JsonProperty("clientId")]
        public string ClientID { get { return clientIDValue; } set { if (!string.Equals(value, clientIDValue)) { clientIDValue = value; NotifyPropertyChanged("ClientID"); } } }
        [JsonProperty("clientType"), JsonConverter(typeof(RealtimeV5EnumJsonConverter<RealtimeV5ClientType>))]
        public RealtimeV5ClientType ClientType { get { return clientTypeValue; } set { if (value != clientTypeValue) { clientTypeValue = value; NotifyPropertyChanged("ClientType"); } } }
        /// <summary>
        /// Reassigning the same Input reference still raises PropertyChanged. Changes made inside
        /// the input object raise events only on that object, not here.
        /// </summary>
        [JsonProperty("input")]
        public RealtimeV5FeedInput Input { get { return inputValue; } set { inputValue = value; NotifyPropertyChanged("Input"); } }

        private void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
    }

    /// <summary>
    /// Variables for the stage title change, carrying the new title along with the client id and
    /// type. All three setters raise events only when the value actually changes.
    /// </summary>
    public class RealtimeV5ChangeStageTitleVariables : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string clientIDValue;
        private RealtimeV5ClientType clientTypeValue;
        private string titleValue;

        [JsonProperty("clientId")]
        public string ClientID { get { return clientIDValue; } set { if (!string.Equals(value, clientIDValue)) { clientIDValue = value; NotifyPropertyChanged("ClientID"); } } }
        [JsonProperty("clientType"), JsonConverter(typeof(RealtimeV5EnumJsonConverter<RealtimeV5ClientType>))]
        public RealtimeV5ClientType ClientType { get { return clientTypeValue; } set { if (value != clientTypeValue) { clientTypeValue = value; NotifyPropertyChanged("ClientType"); } } }
        [JsonProperty("title")]
        public string Title { get { return titleValue; } set { if (!string.Equals(value, titleValue)) { titleValue = value; NotifyPropertyChanged("Title"); } } }

        private void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
    }

    #endregion

    #region Objects

    /// <summary>
    /// Stream object with an id, a url and an SDP answer, all plain strings. It implements
    /// IRealtimeV5Stream, which lets it sit in a feed's Stream property.
    /// </summary>
    public class RealtimeV5BroadcasterStream : IRealtimeV5Stream, INotifyPropertyChanged, ICloneable, IStageFeedStreamDetails
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public const string TypeNameValue = "BroadcasterStream";
        private string idValue;
        private string urlValue;
        private string sdpAnswerValue;

        [JsonProperty("id")]
        public string ID { get { return idValue; } set { if (!string.Equals(value, idValue)) { idValue = value; NotifyPropertyChanged("ID"); } } }
        [JsonProperty("url")]
        public string Url { get { return urlValue; } set { if (!string.Equals(value, urlValue)) { urlValue = value; NotifyPropertyChanged("Url"); } } }
        [JsonProperty("sdpAnswer")]
        public string SdpAnswer { get { return sdpAnswerValue; } set { if (!string.Equals(value, sdpAnswerValue)) { sdpAnswerValue = value; NotifyPropertyChanged("SdpAnswer"); } } }

        object ICloneable.Clone() { return Clone(); }
        /// <summary>
        /// Copies the three strings into a new instance. Because strings are immutable, the copy
        /// shares no mutable state with the source.
        /// </summary>
        public RealtimeV5BroadcasterStream Clone()
        {
            return new RealtimeV5BroadcasterStream()
            {
                ID = ID,
                Url = Url,
                SdpAnswer = SdpAnswer
            };
        }

        private void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
    }

    /// <summary>
    /// Pairs a client id with a client type whose default is Unknown.
    /// </summary>
    public class RealtimeV5ControllingClient : INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string clientIdValue;
        /// <summary>
        /// The initializer is what holds when JSON lacks "clientType", since Json.NET then never
        /// calls the setter. The DefaultValue attribute by itself does not populate missing values
        /// under default settings.
        /// </summary>
        private RealtimeV5ClientType clientTypeValue = RealtimeV5ClientType.Unknown;

        [JsonProperty("clientId")]
        public string ClientId { get { return clientIdValue; } set { if (!string.Equals(value, clientIdValue)) { clientIdValue = value; NotifyPropertyChanged("ClientId"); } } }
        [JsonProperty("clientType"), JsonConverter(typeof(RealtimeV5EnumJsonConverter<RealtimeV5ClientType>)), DefaultValue(RealtimeV5ClientType.Unknown)]
        public RealtimeV5ClientType ClientType { get { return clientTypeValue; } set { if (value != clientTypeValue) { clientTypeValue = value; NotifyPropertyChanged("ClientType"); } } }

        object ICloneable.Clone() { return Clone(); }
        public RealtimeV5ControllingClient Clone()
        {
            return new RealtimeV5ControllingClient() {
                ClientId = ClientId,
                ClientType = ClientType
            };
        }

        private void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
    }

    /// <summary>
    /// Feed as returned inside a payload, holding identity, client, game, quality, capability,
    /// role, restriction, live-host and stream data.
    /// </summary>
    public class RealtimeV5Feed : INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string idValue;
        private string clientIDValue;
        private RealtimeV5ClientType clientTypeValue;
        private string gameIDValue;
        private RealtimeV5SourceConnectionQuality sourceConnectionQualityValue;
        /// <summary>
        /// Arrays are held by reference. Assigning a new array raises Capabilities or Restrictions,
        /// but changing an element in place raises nothing.
        /// </summary>
        private RealtimeV5Capability[] capabilitiesValue;
        private RealtimeV5Role roleValue;
        private RealtimeV5Restriction[] restrictionsValue;
        private IRealtimeV5LiveHost liveHostValue;
        private IRealtimeV5Stream streamValue;

        [JsonProperty("id")]
        public string ID { get { return idValue; } set { if (!string.Equals(value, idValue)) { idValue = value; NotifyPropertyChanged("ID"); } } }
        [JsonProperty("clientId")]
        public string ClientID { get { return clientIDValue; } set { if (!string.Equals(value, clientIDValue)) { clientIDValue = value; NotifyPropertyChanged("ClientID"); } } }
        [JsonProperty("clientType"), JsonConverter(typeof(RealtimeV5EnumJsonConverter<RealtimeV5ClientType>))]
        public RealtimeV5ClientType ClientType { get { return clientTypeValue; } set { if (value != clientTypeValue) { clientTypeValue = value; NotifyPropertyChanged("ClientType"); } } }
        /// <summary>
        /// Optional game id, omitted on writing when null and not required when reading.
        /// </summary>
        [JsonProperty("gameId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string GameID { get { return gameIDValue; } set { if (!string.Equals(value, gameIDValue)) { gameIDValue = value; NotifyPropertyChanged("GameID"); } } }
        [JsonProperty("sourceConnectionQuality"), JsonConverter(typeof(RealtimeV5EnumJsonConverter<RealtimeV5SourceConnectionQuality>))]
        public RealtimeV5SourceConnectionQuality SourceConnectionQuality { get { return sourceConnectionQualityValue; } set { if (value != sourceConnectionQualityValue) { sourceConnectionQualityValue = value; NotifyPropertyChanged("SourceConnectionQuality"); } } }
        /// <summary>
        /// ItemConverterType applies the enum converter to each array element rather than to the
        /// array as a whole.
        /// </summary>
        [JsonProperty("capabilities", ItemConverterType = typeof(RealtimeV5EnumJsonConverter<RealtimeV5Capability>))]
        public RealtimeV5Capability[] Capabilities { get { return capabilitiesValue; } set { capabilitiesValue = value; NotifyPropertyChanged("Capabilities"); } }
        [JsonProperty("role"), JsonConverter(typeof(RealtimeV5EnumJsonConverter<RealtimeV5Role>))]
        public RealtimeV5Role Role { get { return roleValue; } set { if (value != roleValue) { roleValue = value; NotifyPropertyChanged("Role"); } } }
        [JsonProperty("restrictions", ItemConverterType = typeof(RealtimeV5EnumJsonConverter<RealtimeV5Restriction>))]
        public RealtimeV5Restriction[] Restrictions { get { return restrictionsValue; } set { restrictionsValue = value; NotifyPropertyChanged("Restrictions"); } }
        /// <summary>
        /// Optional live host, omitted when null. The named converter reads and writes the
        /// interface-typed value.
        /// </summary>
        [JsonProperty("liveHost", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(RealtimeV5LiveHostJsonConverter))]
        public IRealtimeV5LiveHost LiveHost { get { return liveHostValue; } set { liveHostValue = value; NotifyPropertyChanged("LiveHost"); } }
        /// <summary>
        /// Unlike LiveHost, Stream sets no NullValueHandling, so a null stream is written as JSON
        /// null under default settings.
        /// </summary>
        [JsonProperty("stream"), JsonConverter(typeof(RealtimeV5StreamJsonConverter))]
        public IRealtimeV5Stream Stream { get { return streamValue; } set { streamValue = value; NotifyPropertyChanged("Stream"); } }

        object ICloneable.Clone() { return Clone(); }
        /// <summary>
        /// Capabilities and Restrictions go through Array.Clone, which makes new arrays holding the
        /// same elements. Replacing an element in the copy therefore leaves this feed's arrays
        /// alone, and null arrays stay null. LiveHost and Stream get their own copies.
        /// </summary>
        public RealtimeV5Feed Clone()
        {
            return new RealtimeV5Feed()
            {
                ID = ID,
                ClientID = ClientID,
                ClientType = ClientType,
                GameID = GameID,
                SourceConnectionQuality = SourceConnectionQuality,
                Capabilities = Capabilities?.Clone() as RealtimeV5Capability[],
                Role = Role,
                Restrictions = Restrictions?.Clone() as RealtimeV5Restriction[],
                LiveHost = LiveHost?.Clone() as IRealtimeV5LiveHost,
                Stream = Stream?.Clone() as IRealtimeV5Stream
            };
        }

        private void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
    }

    /// <summary>
    /// Input describing a feed to add. Its defaults are set by field initializers so that an input
    /// built in code and one read from sparse JSON start with the same values.
    /// </summary>
    public class RealtimeV5FeedInput : INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string idValue;
        private RealtimeV5GameInput gameValue;
        private RealtimeV5Role roleValue = RealtimeV5Role.Unknown;
        /// <summary>
        /// Volume starts at 1.0. For example, reading {"id":"f1"} never calls the Volume setter, so
        /// Volume stays 1.0 and raises nothing.
        /// </summary>
        private double volumeValue = 1.0;
        private RealtimeV5SourceConnectionQuality sourceConnectionQualityValue = RealtimeV5SourceConnectionQuality.Unknown;
        private RealtimeV5Capability[] capabilitiesValue;
        private bool liveHostableValue;
        private string liveHostingAddressValue;
        private string sdpOfferValue;
        private RealtimeV5ViewerStreamInput viewerStreamValue;

        [JsonProperty("id")]
        public string ID { get { return idValue; } set { if (!string.Equals(value, idValue)) { idValue = value; NotifyPropertyChanged("ID"); } } }
        [JsonProperty("game")]
        public RealtimeV5GameInput Game { get { return gameValue; } set { gameValue = value; NotifyPropertyChanged("Game"); } }
        /// <summary>
        /// DefaultValueHandling.Populate sets a missing "role" to the DefaultValue, Unknown, on
        /// reading, which matches the field initializer. Populate alone does not include Ignore, so
        /// Role is still written on output even when Unknown.
        /// </summary>
        [JsonProperty("role", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Populate), JsonConverter(typeof(RealtimeV5EnumJsonConverter<RealtimeV5Role>)), DefaultValue(RealtimeV5Role.Unknown)]
        public RealtimeV5Role Role { get { return roleValue; } set { if (value != roleValue) { roleValue = value; NotifyPropertyChanged("Role"); } } }
        /// <summary>
        /// A JSON null for "volume" is skipped because of NullValueHandling.Ignore, leaving 1.0.
        /// {"volume":0.5} sets 0.5 and raises PropertyChanged because 0.5 differs from 1.0. A
        /// double is never null, so Ignore never omits it on writing.
        /// </summary>
        [JsonProperty("volume", NullValueHandling = NullValueHandling.Ignore), DefaultValue(1.0)]
        public double Volume { get { return volumeValue; } set { if (value != volumeValue) { volumeValue = value; NotifyPropertyChanged("Volume"); } } }
        /// <summary>
        /// Same Populate rule as Role: a missing "sourceConnectionQuality" becomes Unknown when
        /// read, and the value is still written on output.
        /// </summary>
        [JsonProperty("sourceConnectionQuality", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Populate), JsonConverter(typeof(RealtimeV5EnumJsonConverter<RealtimeV5SourceConnectionQuality>)), DefaultValue(RealtimeV5SourceConnectionQuality.Unknown)]
        public RealtimeV5SourceConnectionQuality SourceConnectionQuality { get { return sourceConnectionQualityValue; } set { if (value != sourceConnectionQualityValue) { sourceConnectionQualityValue = value; NotifyPropertyChanged("SourceConnectionQuality"); } } }
        [JsonProperty("capabilities", ItemConverterType = typeof(RealtimeV5EnumJsonConverter<RealtimeV5Capability>))]
        public RealtimeV5Capability[] Capabilities { get { return capabilitiesValue; } set { capabilitiesValue = value; NotifyPropertyChanged("Capabilities"); } }
        /// <summary>
        /// object.Equals boxes both bools and compares their values, so this behaves like a plain
        /// inequality check. A JSON null for "liveHostable" is skipped, keeping false.
        /// </summary>
        [JsonProperty("liveHostable", NullValueHandling = NullValueHandling.Ignore), DefaultValue(false)]
        public bool LiveHostable { get { return liveHostableValue; } set { if (!object.Equals(value, liveHostableValue)) { liveHostableValue = value; NotifyPropertyChanged("LiveHostable"); } } }
        /// <summary>
        /// Optional address, omitted on writing when null. Its setter raises only when the string
        /// changes.
        /// </summary>
        [JsonProperty("liveHostingAddress", NullValueHandling = NullValueHandling.Ignore)]
        public string LiveHostingAddress { get { return liveHostingAddressValue; } set { if (!string.Equals(value, liveHostingAddressValue)) { liveHostingAddressValue = value; NotifyPropertyChanged("LiveHostingAddress"); } } }
        /// <summary>
        /// Optional SDP offer, omitted when null. It is compared by value like the other string
        /// properties.
        /// </summary>
        [JsonProperty("sdpOffer", NullValueHandling = NullValueHandling.Ignore)]
        public string SdpOffer { get { return sdpOfferValue; } set { if (!string.Equals(value, sdpOfferValue)) { sdpOfferValue = value; NotifyPropertyChanged("SdpOffer"); } } }
        /// <summary>
        /// Optional viewer stream, omitted when null. Its setter fires on every assignment because
        /// it holds an object reference.
        /// </summary>
        [JsonProperty("viewerStream", NullValueHandling = NullValueHandling.Ignore)]
        public RealtimeV5ViewerStreamInput ViewerStream { get { return viewerStreamValue; } set { viewerStreamValue = value; NotifyPropertyChanged("ViewerStream"); } }

        object ICloneable.Clone() { return Clone(); }
        /// <summary>
        /// Game and ViewerStream get their own copies through their typed Clone methods, and the
        /// Capabilities array is copied with Array.Clone; null stays null. Defaulted values such as
        /// a Volume of 1.0 or an Unknown role match the new instance's initializers, so those
        /// setters raise nothing.
        /// </summary>
        public RealtimeV5FeedInput Clone()
        {
            return new RealtimeV5FeedInput()
            {
                ID = ID,
                Game = Game?.Clone(),
                Role = Role,
                Volume = Volume,
                SourceConnectionQuality = SourceConnectionQuality,
                Capabilities = Capabilities?.Clone() as RealtimeV5Capability[],
                LiveHostable = LiveHostable,
                LiveHostingAddress = LiveHostingAddress,
                SdpOffer = SdpOffer,
                ViewerStream = ViewerStream?.Clone()
            };
        }

        private void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
    }

    /// <summary>
    /// Game reference inside a feed input, holding only a game id.
    /// </summary>
    public class RealtimeV5GameInput : INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string idValue;

        [JsonProperty("id")]
        public string ID { get { return idValue; } set { if (!string.Equals(value, idValue)) { idValue = value; NotifyPropertyChanged("ID"); } } }

        object ICloneable.Clone() { return Clone(); }
        /// <summary>
        /// Copies the id into a new instance. A null ID leaves the copy's field null and raises no
        /// event.
        /// </summary>
        public RealtimeV5GameInput Clone()
        {
            return new RealtimeV5GameInput()
            {
                ID = ID
            };
        }

        private void NotifyPropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
    }

    #endregion
}
