/*
 * Groups a client id, a client type and a feed input under the camelCase keys clientId, clientType
 * and input, raising PropertyChanged when a property is assigned.
 */
namespace Solrarel.Net.RestApi
{
#region RealtimeV5.UpdateFeedVariables

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class RealtimeV5UpdateFeedVariables : INotifyPropertyChanged
{
    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region ClientID

    [JsonProperty(PropertyName = "clientId")]
    public string ClientID
    {
        get => this.clientIDValue;
        set
        {
            if (!string.Equals(value, this.clientIDValue))
            {
                this.clientIDValue = value;
                this.NotifyPropertyChanged("ClientID");
            }
        }
    }

    private string clientIDValue;

    #endregion
    #region ClientType

    /// <summary>
    /// The enum goes through RealtimeV5EnumJsonConverter, so its JSON form is whatever that
    /// converter produces rather than Newtonsoft.Json's default numeric value.
    /// </summary>
    [JsonProperty(PropertyName = "clientType"), JsonConverter(typeof(RealtimeV5EnumJsonConverter<RealtimeV5ClientType>))]
    public RealtimeV5ClientType ClientType
    {
        get => this.clientTypeValue;
        set
        {
            // Enum values compare with !=, so only a different member raises PropertyChanged; a
            // fresh instance starts at the enum's zero value.
            if (value != this.clientTypeValue)
            {
                this.clientTypeValue = value;
                this.NotifyPropertyChanged("ClientType");
            }
        }
    }

    private RealtimeV5ClientType clientTypeValue;

    #endregion
    #region Input

    [JsonProperty(PropertyName = "input")]
    public RealtimeV5FeedInput Input
    {
        get => this.inputValue;
        set
        {
            // Input notifies on every assignment with no equality check, and unlike the payload
            // types this class offers no Clone.
            this.inputValue = value;
            this.NotifyPropertyChanged("Input");
        }
    }

    private RealtimeV5FeedInput inputValue;

    #endregion
    #region Private helper methods

    private void NotifyPropertyChanged(string propertyName)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
}

#endregion
}
