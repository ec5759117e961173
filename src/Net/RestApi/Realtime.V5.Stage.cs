/*
 * Models the takedown stage payload as a single success flag that notifies listeners only when the
 * flag flips and can be cloned into an independent copy.
 */
namespace Solrarel.Net.RestApi
{
#region RealtimeV5.TakedownStagePayload

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class RealtimeV5TakedownStagePayload : INotifyPropertyChanged, ICloneable
{
    #region Constructors

    public RealtimeV5TakedownStagePayload()
    {
    }

    #endregion
    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region Success

    /// <summary>
    /// DefaultValue(false) matches bool's default, and NullValueHandling.Ignore skips a JSON null
    /// instead of assigning it, so a missing or null success reads as false on a fresh instance.
    /// </summary>
    [JsonProperty(PropertyName = "success", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore), DefaultValue(false)]
    public bool Success
    {
        get => this.successValue;
        set
        {
            if (value != this.successValue)
            {
                this.successValue = value;
                this.NotifyPropertyChanged("Success");
            }
        }
    }

    private bool successValue;

    #endregion
    #region IClonable implementation

    object ICloneable.Clone()
    {
        return this.Clone();
    }

    /// <summary>
    /// The copy starts with no PropertyChanged subscribers, because events are not carried over to
    /// the new object.
    /// </summary>
    public RealtimeV5TakedownStagePayload Clone()
    {
        return new RealtimeV5TakedownStagePayload
        {
            Success = this.Success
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
