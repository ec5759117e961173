/*
 * Represents a live host known only by its address string, implementing IRealtimeV5LiveHost with a
 * typed Clone and change notification for Address.
 */
namespace Solrarel.Net.RestApi
{
#region RealtimeV5.UnknownLiveHost

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class RealtimeV5UnknownLiveHost : IRealtimeV5LiveHost, INotifyPropertyChanged, ICloneable
{
    #region Constructors

    public RealtimeV5UnknownLiveHost()
    {
    }

    #endregion
    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region Address

    [JsonProperty(PropertyName = "address")]
    public string Address
    {
        get => this.addressValue;
        set
        {
            // Notifies only on a real change; the ordinal comparison treats null and an empty
            // string as different values.
            if (!string.Equals(value, this.addressValue))
            {
                this.addressValue = value;
                this.NotifyPropertyChanged("Address");
            }
        }
    }

    private string addressValue;

    #endregion
    #region IClonable implementation

    /// <summary>
    /// Explicit interface member that returns the typed copy to callers holding ICloneable.
    /// </summary>
    object ICloneable.Clone()
    {
        return this.Clone();
    }

    /// <summary>
    /// Copies the address into a fresh instance; the copy has no PropertyChanged subscribers, so
    /// listeners must attach to it separately.
    /// </summary>
    public RealtimeV5UnknownLiveHost Clone()
    {
        return new RealtimeV5UnknownLiveHost
        {
            Address = this.Address
        };
    }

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
