/*
 * Represents a stream by id and url as an IRealtimeV5Stream, with a typed Clone and change
 * notification that fires only when a string value differs.
 */
namespace Solrarel.Net.RestApi
{
#region RealtimeV5.UnknownStream

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

public class RealtimeV5UnknownStream : IRealtimeV5Stream, INotifyPropertyChanged, ICloneable
{
    #region Constructors

    public RealtimeV5UnknownStream()
    {
    }

    #endregion
    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region ID

    /// <summary>
    /// Both keys are optional, so JSON lacking id or url leaves that property null rather than
    /// failing deserialization.
    /// </summary>
    [JsonProperty(PropertyName = "id")]
    public string ID
    {
        get => this.idValue;
        set
        {
            // Ordinal, null-tolerant comparison: assigning an identical id raises nothing, while a
            // change only in letter case does notify.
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
    #region IClonable implementation

    object ICloneable.Clone()
    {
        return this.Clone();
    }

    /// <summary>
    /// Both strings are copied by reference, which is enough because strings are immutable; event
    /// subscribers are not carried over.
    /// </summary>
    public RealtimeV5UnknownStream Clone()
    {
        return new RealtimeV5UnknownStream
        {
            ID = this.ID,
            Url = this.Url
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
