/*
 * Pairs an optional error with a stage and implements IRealtimeV5StagePayload and
 * IRealtimeV5ErrorPayload, like the broadcast and feed payloads. Both setters store the reference
 * and raise PropertyChanged every time. Clone rebuilds each non-null part through that part's own
 * Clone.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents an StageSubscriptionPayload
    /// </summary>
    public class RealtimeV5StageSubscriptionPayload : IRealtimeV5StagePayload, INotifyPropertyChanged, System.ICloneable, IRealtimeV5ErrorPayload
    {
        public const string TypeNameValue = "StageSubscriptionPayload";

        private IRealtimeV5Error errorValue;
        private RealtimeV5Stage stageValue;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This key is interface-typed, so reading it relies on RealtimeV5ErrorJsonConverter; on
        /// write it is skipped when null.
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
        /// Replacing Stage notifies here, but changes to properties of the Stage object raise
        /// events only on that object.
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

        public RealtimeV5StageSubscriptionPayload Clone()
        {
            // The cloned Stage shares its feed objects with the source's Stage, because
            // RealtimeV5Stage.Clone copies the Feeds array shallowly.
            return new RealtimeV5StageSubscriptionPayload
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
