/*
 * Holds one address string as a bindable IRealtimeV5LiveHost model, which Newtonsoft.Json maps to
 * the "address" key. Setting Address raises PropertyChanged only when the new value differs from
 * the stored one. Clone copies the address into a fresh instance.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents a Live Hostable
    /// </summary>
    public class RealtimeV5LiveHostable : IRealtimeV5LiveHost, INotifyPropertyChanged, System.ICloneable
    {
        public const string TypeNameValue = "LiveHostable";

        private string addressValue;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("address")]
        public string Address
        {
            get
            {
                return this.addressValue;
            }
            set
            {
                // string.Equals treats two nulls as equal and compares ordinally, so assigning the
                // same text or null a second time raises no event.
                if ((string.Equals(value, this.addressValue) == false))
                {
                    this.addressValue = value;
                    NotifyPropertyChanged("Address");
                }
            }
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public RealtimeV5LiveHostable Clone()
        {
            // The copy starts with no PropertyChanged subscribers.
            return new RealtimeV5LiveHostable() { Address = Address };
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
