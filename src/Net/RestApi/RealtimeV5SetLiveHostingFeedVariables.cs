/*
 * Holds a client identifier, a client type and a RealtimeV5FeedInput object, serialized under
 * clientId, clientType and input. The scalar setters compare before notifying, while Input raises
 * PropertyChanged on every assignment. Changes made inside the Input object itself raise nothing
 * on this class. No Clone is offered.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents a SetLiveHostingFeedVariables
    /// </summary>
    public class RealtimeV5SetLiveHostingFeedVariables : INotifyPropertyChanged
    {
        private string clientIDValue;
        private RealtimeV5ClientType clientTypeValue;
        /// <summary>
        /// Held by reference, so the object the caller assigns is the one that gets serialized.
        /// </summary>
        private RealtimeV5FeedInput inputValue;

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
        /// ClientType is serialized through RealtimeV5EnumJsonConverter instead of the default enum
        /// handling.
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
                if ((value != this.clientTypeValue))
                {
                    this.clientTypeValue = value;
                    NotifyPropertyChanged("ClientType");
                }
            }
        }

        [JsonProperty("input")]
        public RealtimeV5FeedInput Input
        {
            get
            {
                return this.inputValue;
            }
            set
            {
                // There is no equality check, so assigning the same instance again still raises
                // PropertyChanged.
                this.inputValue = value;
                NotifyPropertyChanged("Input");
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
