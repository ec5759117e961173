/*
 * Wraps one IRealtimeV5Error in a payload whose error key is read and written through
 * RealtimeV5ErrorJsonConverter, and clones itself together with a cloned error.
 */
namespace Solrarel.Net.RestApi
{
#region RealtimeV5.UnknownErrorPayload

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

public class RealtimeV5UnknownErrorPayload : IRealtimeV5ErrorPayload, INotifyPropertyChanged, ICloneable
{
    #region Constructors

    public RealtimeV5UnknownErrorPayload()
    {
    }

    #endregion
    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region Error

    /// <summary>
    /// The converter decides how the interface-typed value is read and written, since
    /// Newtonsoft.Json cannot construct an interface on its own; a null error is omitted from the
    /// output.
    /// </summary>
    [JsonProperty(PropertyName = "error", NullValueHandling = NullValueHandling.Ignore)]
    [JsonConverter(typeof(RealtimeV5ErrorJsonConverter))]
    public IRealtimeV5Error Error
    {
        get => this.errorValue;
        set
        {
            this.errorValue = value;
            this.NotifyPropertyChanged("Error");
        }
    }

    private IRealtimeV5Error errorValue;

    #endregion
    #region IClonable implementation

    object ICloneable.Clone()
    {
        return this.Clone();
    }

    /// <summary>
    /// The error's Clone result is cast with as, so a null Error, or a result that is not an
    /// IRealtimeV5Error, leaves the copy's Error null.
    /// </summary>
    public RealtimeV5UnknownErrorPayload Clone()
    {
        return new RealtimeV5UnknownErrorPayload
        {
            Error = this.Error?.Clone() as IRealtimeV5Error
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
