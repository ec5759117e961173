/*
 * Holds a client identifier and an optional keep-live-hosting-feeds flag, serialized as clientId
 * and keepLiveHostingFeeds. Both setters notify only when the value changes.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents a StopBroadcastVariables
    /// </summary>
    public class RealtimeV5StopBroadcastVariables : INotifyPropertyChanged
    {
        private string clientIDValue;
        /// <summary>
        /// Starts as null, which is distinct from an explicit false.
        /// </summary>
        private bool? keepLiveHostingFeedsValue;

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
        /// With no NullValueHandling attribute, a null flag is written as null under default
        /// settings rather than left out.
        /// </summary>
        [JsonProperty("keepLiveHostingFeeds")]
        public bool? KeepLiveHostingFeeds
        {
            get
            {
                return this.keepLiveHostingFeedsValue;
            }
            set
            {
                // This is a lifted bool? comparison: null to null raises nothing, while null to
                // false counts as a change.
                if ((value == this.keepLiveHostingFeedsValue) == false)
                {
                    this.keepLiveHostingFeedsValue = value;
                    NotifyPropertyChanged("KeepLiveHostingFeeds");
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
