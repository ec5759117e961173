/*
 * Describes a viewer stream by id, url and an SDP offer string, implementing IRealtimeV5Stream so
 * it fits wherever that interface is expected. Each string setter raises PropertyChanged only when
 * its ordinal value changes, and Clone returns a new instance holding the same three strings.
 */
namespace Solrarel.Net.RestApi
{
#region RealtimeV5.ViewerStream

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

public class RealtimeV5ViewerStream : IRealtimeV5Stream, INotifyPropertyChanged, ICloneable
{
    public const string TypeNameValue = "ViewerStream";

    #region Constructors

    public RealtimeV5ViewerStream()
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

    /// <summary>
    /// The SDP offer is kept as the raw string from the sdpOffer key; nothing here parses it.
    /// </summary>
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
    /// Explicit ICloneable member that forwards to the typed Clone, so interface callers get the
    /// same copy.
    /// </summary>
    object ICloneable.Clone()
    {
        return this.Clone();
    }

    /// <summary>
    /// Strings are immutable, so sharing the references gives a copy that later edits to either
    /// object cannot affect; PropertyChanged subscribers are not copied.
    /// </summary>
    public RealtimeV5ViewerStream Clone()
    {
        return new RealtimeV5ViewerStream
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
