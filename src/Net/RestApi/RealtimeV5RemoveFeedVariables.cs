/*
 * Holds a client identifier, a client type and a feed identifier, serialized under the keys
 * clientId, clientType and feedId. Each setter raises PropertyChanged only when the value actually
 * changes. There is no Clone, so a caller that needs an independent copy must build one field by
 * field.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents a RemoveFeedVariables
    /// </summary>
    public class RealtimeV5RemoveFeedVariables : INotifyPropertyChanged
    {
        private string clientIDValue;
        private RealtimeV5ClientType clientTypeValue;
        /// <summary>
        /// feedValue backs the FeedId property, whose JSON key is feedId.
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

        /// <summary>
        /// The enum is serialized through RealtimeV5EnumJsonConverter instead of Newtonsoft's
        /// default integer handling.
        /// </summary>
        [JsonProperty("clientType")]
        [JsonConverter(typeof(RealtimeV5EnumJsonConverter<RealtimeV5ClientType>))]
        public RealtimeV5ClientType ClientType
        {
            get
            {
                return this.clientTypeValue;
            }
            set
            {
                // An unset ClientType holds the enum's zero value, so assigning that value first
                // raises no event.
                if ((value != this.clientTypeValue))
                {
                    this.clientTypeValue = value;
                    NotifyPropertyChanged("ClientType");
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
