/*
 * Holds a client identifier, a client type and a title, written under clientId, clientType and
 * title. Each setter compares before storing, so PropertyChanged fires only on a real change. A
 * new instance notifies no one until handlers are attached.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents a StartBroadcastVariables
    /// </summary>
    public class RealtimeV5StartBroadcastVariables : INotifyPropertyChanged
    {
        private string clientIDValue;
        private RealtimeV5ClientType clientTypeValue;
        private string titleValue;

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
                // Enums are compared by value, and a fresh instance already holds the zero member,
                // so assigning that member first raises nothing.
                if ((value != this.clientTypeValue))
                {
                    this.clientTypeValue = value;
                    NotifyPropertyChanged("ClientType");
                }
            }
        }

        [JsonProperty("title")]
        public string Title
        {
            get
            {
                return this.titleValue;
            }
            set
            {
                // The comparison is ordinal and null-safe: changing "Show" to "show" notifies, but
                // setting null on a fresh instance does not.
                if ((string.Equals(value, this.titleValue) == false))
                {
                    this.titleValue = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
