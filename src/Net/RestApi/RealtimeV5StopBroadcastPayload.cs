/*
 * Pairs an optional error with a stage and implements IRealtimeV5StagePayload and
 * IRealtimeV5ErrorPayload, with the same members as the start-broadcast payload. The reference
 * setters notify on each assignment, and Clone copies the parts that are not null.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents an StopBroadcastPayload
    /// </summary>
    public class RealtimeV5StopBroadcastPayload : IRealtimeV5StagePayload, INotifyPropertyChanged, System.ICloneable, IRealtimeV5ErrorPayload
    {
        public const string TypeNameValue = "StopBroadcastPayload";

        private IRealtimeV5Error errorValue;
        private RealtimeV5Stage stageValue;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This key is interface-typed, so it is read through RealtimeV5ErrorJsonConverter, and it
        /// is left out on write when null.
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

        /// <summary>
        /// A null stage is still written as "stage": null under default serializer settings.
        /// </summary>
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

        public RealtimeV5StopBroadcastPayload Clone()
        {
            // The stage in the copy comes from RealtimeV5Stage.Clone, so its feed objects are
            // shared with this payload's stage.
            return new RealtimeV5StopBroadcastPayload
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
