/*
 * Carries an optional error and a stage through IRealtimeV5StagePayload and
 * IRealtimeV5ErrorPayload, with the same shape as the stop-broadcast, remove-feed and subscription
 * payloads. The setters store references and always raise PropertyChanged. Clone copies each part
 * that is not null.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents an StartBroadcastPayload
    /// </summary>
    public class RealtimeV5StartBroadcastPayload : IRealtimeV5StagePayload, INotifyPropertyChanged, System.ICloneable, IRealtimeV5ErrorPayload
    {
        /// <summary>
        /// Its value is the class name without the RealtimeV5 prefix.
        /// </summary>
        public const string TypeNameValue = "StartBroadcastPayload";

        private IRealtimeV5Error errorValue;
        private RealtimeV5Stage stageValue;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reading this interface-typed key relies on RealtimeV5ErrorJsonConverter, and a null
        /// error is left out on write.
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

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public RealtimeV5StartBroadcastPayload Clone()
        {
            // A null error or stage stays null in the copy, and an error whose Clone result is not
            // an IRealtimeV5Error also becomes null through the as cast.
            return new RealtimeV5StartBroadcastPayload
            {
                Error = this.Error?.Clone() as IRealtimeV5Error,
                Stage = this.Stage?.Clone()
            };
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
