/*
 * Represents a realtime error as a title and message implementing IRealtimeV5Error, with a typed
 * Clone and change notifications that fire only when a string actually differs.
 */
namespace Solrarel.Net.RestApi
{
#region RealtimeV5.UnknownError

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

public class RealtimeV5UnknownError : IRealtimeV5Error, INotifyPropertyChanged, ICloneable
{
    #region Constructors

    public RealtimeV5UnknownError()
    {
    }

    #endregion
    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region Title

    /// <summary>
    /// A null title is left out when serializing and skipped when deserializing, while Message is
    /// written even when it is null.
    /// </summary>
    [JsonProperty(PropertyName = "title", NullValueHandling = NullValueHandling.Ignore)]
    public string Title
    {
        get => this.titleValue;
        set
        {
            if (!string.Equals(value, this.titleValue))
            {
                this.titleValue = value;
                this.NotifyPropertyChanged("Title");
            }
        }
    }

    private string titleValue;

    #endregion
    #region Message

    [JsonProperty(PropertyName = "message")]
    public string Message
    {
        get => this.messageValue;
        set
        {
            if (!string.Equals(value, this.messageValue))
            {
                this.messageValue = value;
                this.NotifyPropertyChanged("Message");
            }
        }
    }

    private string messageValue;

    #endregion
    #region IClonable implementation

    /// <summary>
    /// Explicit ICloneable member that forwards to the typed Clone, so callers holding only the
    /// interface, such as the payload Clone methods, get the same copy.
    /// </summary>
    object ICloneable.Clone()
    {
        return this.Clone();
    }

    /// <summary>
    /// Strings are immutable, so copying the references yields an independent error;
    /// PropertyChanged subscribers are not copied.
    /// </summary>
    public RealtimeV5UnknownError Clone()
    {
        return new RealtimeV5UnknownError
        {
            Title = this.Title,
            Message = this.Message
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
