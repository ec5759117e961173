using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// An object representing the details of a Solrarel refresh token.
    /// </summary>
    public class RefreshTokenDetails : INotifyPropertyChanged
    {
        private string refreshTokenValue;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A refresh token.
        /// </summary>
        [JsonProperty("refresh_token")]
        public string RefreshToken
        {
            get
            {
                return this.refreshTokenValue;
            }
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so
                // PropertyChanged fires only on a real change, including a change to or from null.
                if (!string.Equals(value, this.refreshTokenValue))
                {
                    this.refreshTokenValue = value;
                    this.NotifyPropertyChanged("RefreshToken");
                }
            }
        }

        // This method is called by the Set accessor of each property.
        private void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and invoking it would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }        
    }
}
