/*
 * Wraps a single feed identifier in a bindable, cloneable model read from JSON. FeedId raises
 * PropertyChanged only when its string changes. Clone copies the identifier into a new instance
 * that has no subscribers.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents a RequestViewerStreamPayload
    /// </summary>
    public class RealtimeV5RequestViewerStreamPayload : INotifyPropertyChanged, System.ICloneable
    {
        private string feedIdValue;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The feedId key must be present on read but may be null; a null FeedId is dropped on
        /// write.
        /// </summary>
        [JsonProperty("feedId", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string FeedId
        {
            get
            {
                return this.feedIdValue;
            }
            set
            {
                if ((string.Equals(value, this.feedIdValue) == false))
                {
                    this.feedIdValue = value;
                    NotifyPropertyChanged("FeedId");
                }
            }
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public RealtimeV5RequestViewerStreamPayload Clone()
        {
            // There is only one field, so this copy holds all of the instance's data.
            return new RealtimeV5RequestViewerStreamPayload() { FeedId = FeedId };
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
