/*
 * Combines an optional error, a stage and a feed into one payload that implements
 * IRealtimeV5StagePayload and IRealtimeV5ErrorPayload. All three properties hold references, and
 * their setters raise PropertyChanged on every assignment without comparing values. Clone calls
 * each part's own Clone and leaves null parts null.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents an SetLiveHostingFeedPayload
    /// </summary>
    public class RealtimeV5SetLiveHostingFeedPayload : IRealtimeV5StagePayload, INotifyPropertyChanged, System.ICloneable, IRealtimeV5ErrorPayload
    {
        /// <summary>
        /// As with the other payloads' TypeNameValue, the value is the class name without its
        /// RealtimeV5 prefix.
        /// </summary>
        public const string TypeNameValue = "SetLiveHostingFeedPayload";

        private IRealtimeV5Error errorValue;
        private RealtimeV5Stage stageValue;
        private RealtimeV5Feed feedValue;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// As in the other payloads, this interface-typed key is read through
        /// RealtimeV5ErrorJsonConverter and left out on write when null.
        /// </summary>
        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(RealtimeV5ErrorJsonConverter))]
        public IRealtimeV5Error Error
        {
            get
            {
                return this.errorValue;
            }
            set
            {
                this.errorValue = value;
                NotifyPropertyChanged("Error");
            }
        }

        [JsonProperty("stage")]
        public RealtimeV5Stage Stage
        {
            get
            {
                return this.stageValue;
            }
            set
            {
                this.stageValue = value;
                NotifyPropertyChanged("Stage");
            }
        }

        /// <summary>
        /// Unlike error, a null feed is still written as "feed": null under default serializer
        /// settings.
        /// </summary>
        [JsonProperty("feed")]
        public RealtimeV5Feed Feed
        {
            get
            {
                return this.feedValue;
            }
            set
            {
                this.feedValue = value;
                NotifyPropertyChanged("Feed");
            }
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public RealtimeV5SetLiveHostingFeedPayload Clone()
        {
            return new RealtimeV5SetLiveHostingFeedPayload
            {
                Error = this.Error?.Clone() as IRealtimeV5Error,
                Stage = this.Stage?.Clone(),
                Feed = this.Feed?.Clone()
            };
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
