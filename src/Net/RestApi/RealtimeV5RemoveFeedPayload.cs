/*
 * Pairs an optional error with a stage and exposes both through IRealtimeV5StagePayload and
 * IRealtimeV5ErrorPayload. Unlike the string-backed models, its setters store the reference and
 * raise PropertyChanged on every assignment, even of the same object. Clone copies each part that
 * is present through that part's own Clone.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents an RemoveFeedPayload
    /// </summary>
    public class RealtimeV5RemoveFeedPayload : IRealtimeV5StagePayload, INotifyPropertyChanged, System.ICloneable, IRealtimeV5ErrorPayload
    {
        public const string TypeNameValue = "RemoveFeedPayload";

        private IRealtimeV5Error errorValue;
        private RealtimeV5Stage stageValue;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Newtonsoft cannot create an instance of an interface by itself, so reading this key
        /// depends on RealtimeV5ErrorJsonConverter; a null Error is left out on write.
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

        public RealtimeV5RemoveFeedPayload Clone()
        {
            // The as cast yields null if the error's Clone returns an object that does not
            // implement IRealtimeV5Error, and each ?. keeps a null part null in the copy.
            return new RealtimeV5RemoveFeedPayload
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
