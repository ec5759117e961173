/*
 * Carries a client identifier and a feed identifier, written as clientId and feedId. The setters
 * raise PropertyChanged only on a real change, using a null-safe ordinal comparison. Unlike
 * RealtimeV5RequestViewerStreamPayload, it does not implement ICloneable.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents a RequestViewerStreamVariables
    /// </summary>
    public class RealtimeV5RequestViewerStreamVariables : INotifyPropertyChanged
    {
        private string clientIDValue;
        /// <summary>
        /// Backs FeedId. Both strings start as null and, with no NullValueHandling given, are
        /// written as null until set, unless serializer settings say otherwise.
        /// </summary>
        private string feedValue;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("clientId")]
        public string ClientID
        {
            get
            {
                return this.clientIDValue;
            }
            set
            {
                if ((string.Equals(value, this.clientIDValue) == false))
                {
                    this.clientIDValue = value;
                    NotifyPropertyChanged("ClientID");
                }
            }
        }

        [JsonProperty("feedId")]
        public string FeedId
        {
            get
            {
                return this.feedValue;
            }
            set
            {
                if ((string.Equals(value, this.feedValue) == false))
                {
                    this.feedValue = value;
                    NotifyPropertyChanged("FeedId");
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
