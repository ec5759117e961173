/*
 * Carries id, url and an SDP offer mapped to the id, url and sdpOffer keys. It has the same
 * members as RealtimeV5ViewerStream but does not implement IRealtimeV5Stream, so the two are not
 * interchangeable through that interface.
 */
namespace Solrarel.Net.RestApi
{
#region RealtimeV5.ViewerStreamInput

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class RealtimeV5ViewerStreamInput : INotifyPropertyChanged, ICloneable
{
    #region Constructors

    public RealtimeV5ViewerStreamInput()
    {
    }

    #endregion
    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region ID

    [JsonProperty(PropertyName = "id")]
    public string ID
    {
        get => this.idValue;
        set
        {
            // Ordinal, null-tolerant comparison, so assigning the current id again raises no
            // event, while assigning null over a value does.
            if (!string.Equals(value, this.idValue))
            {
                this.idValue = value;
                this.NotifyPropertyChanged("ID");
            }
        }
    }

    private string idValue;

    #endregion
    #region Url

    [JsonProperty(PropertyName = "url")]
    public string Url
    {
        get => this.urlValue;
        set
        {
            if (!string.Equals(value, this.urlValue))
            {
                this.urlValue = value;
                this.NotifyPropertyChanged("Url");
            }
        }
    }

    private string urlValue;

    #endregion
    #region SdpOffer

    [JsonProperty(PropertyName = "sdpOffer")]
    public string SdpOffer
    {
        get => this.sdpOfferValue;
        set
        {
            if (!string.Equals(value, this.sdpOfferValue))
            {
                this.sdpOfferValue = value;
                this.NotifyPropertyChanged("SdpOffer");
            }
        }
    }

    private string sdpOfferValue;

    #endregion
    #region IClonable implementation

    /// <summary>
    /// Lets code holding only ICloneable obtain the typed copy.
    /// </summary>
    object ICloneable.Clone()
    {
        return this.Clone();
    }

    /// <summary>
    /// Builds the copy through the setters, which raises nothing observable because the new object
    /// has no subscribers yet; a null field stays null in the copy.
    /// </summary>
    public RealtimeV5ViewerStreamInput Clone()
    {
        return new RealtimeV5ViewerStreamInput
        {
            ID = this.ID,
            Url = this.Url,
            SdpOffer = this.SdpOffer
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
