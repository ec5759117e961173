/*
 * Maps a JSON response carrying auth_url and longpoll_url into two observable string properties,
 * each raising PropertyChanged only when an assignment changes its value.
 */
namespace Solrarel.Net.RestApi
{
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class OAuthProviderUrlResponseDetails : INotifyPropertyChanged
{
    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region AuthUrl

    /// <summary>
    /// Neither key is required, so a response missing either leaves that property null instead of
    /// failing deserialization; the URLs are kept as raw strings and nothing here parses or
    /// validates them.
    /// </summary>
    [JsonProperty(PropertyName = "auth_url")]
    public string AuthUrl
    {
        get => this.authUrlValue;
        set
        {
            if (!string.Equals(value, this.authUrlValue))
            {
                this.authUrlValue = value;
                this.NotifyPropertyChanged("AuthUrl");
            }
        }
    }

    private string authUrlValue;

    #endregion
    #region LongPollUrl

    [JsonProperty(PropertyName = "longpoll_url")]
    public string LongPollUrl
    {
        get => this.longPollUrlValue;
        set
        {
            if (!string.Equals(value, this.longPollUrlValue))
            {
                this.longPollUrlValue = value;
                this.NotifyPropertyChanged("LongPollUrl");
            }
        }
    }

    private string longPollUrlValue;

    #endregion
    #region Private helper methods

    /// <summary>
    /// Protected, so a derived response type can raise notifications for properties it adds.
    /// </summary>
    protected void NotifyPropertyChanged(string propertyName)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
}
}
