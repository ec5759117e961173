/*
 * Generic envelope that serializes an event as event_type, event_source and environment plus an
 * optional typed data payload. Subclasses fix the event type through the base constructor and
 * choose the payload type T. String properties notify only on change, while Data notifies on every
 * assignment.
 */
namespace Solrarel.Net.RestApi
{
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

#region MegamanEvent

public class MegamanEventBase<T> : INotifyPropertyChanged
{
    #region Constructors

    /// <summary>
    /// Assigns through the setters, but no handler can be attached yet, so construction raises no
    /// observable events; data falls back to default(T) when omitted.
    /// </summary>
    public MegamanEventBase(string type, string source, string environment, T data = default(T))
    {
        this.Type = type;
        this.Source = source;
        this.Environment = environment;
        this.Data = data;
    }

    #endregion
    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region Type

    [JsonProperty(PropertyName = "event_type", Required = Required.Always)]
    public string Type
    {
        get => this.typeValue;
        set
        {
            if (!string.Equals(value, this.typeValue))
            {
                this.typeValue = value;
                this.NotifyPropertyChanged("Type");
            }
        }
    }

    private string typeValue;

    #endregion
    #region Source

    [JsonProperty(PropertyName = "event_source", Required = Required.Always)]
    public string Source
    {
        get => this.sourceValue;
        set
        {
            if (!string.Equals(value, this.sourceValue))
            {
                this.sourceValue = value;
                this.NotifyPropertyChanged("Source");
            }
        }
    }

    private string sourceValue;

    #endregion
    #region Environment

    [JsonProperty(PropertyName = "environment", Required = Required.Always)]
    public string Environment
    {
        get => this.environmentValue;
        set
        {
            if (!string.Equals(value, this.environmentValue))
            {
                this.environmentValue = value;
                this.NotifyPropertyChanged("Environment");
            }
        }
    }

    private string environmentValue;

    #endregion
    #region Data

    /// <summary>
    /// DefaultValueHandling.Ignore drops the data key from the output when Data equals default(T),
    /// for example null for a class payload or 0 for an int payload.
    /// </summary>
    [JsonProperty(PropertyName = "data", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public T Data
    {
        get => this.dataValue;
        set
        {
            // Unlike the string setters there is no equality check, so reassigning the same
            // payload still raises PropertyChanged.
            this.dataValue = value;
            this.NotifyPropertyChanged("Data");
        }
    }

    private T dataValue;

    #endregion
    #region Private helper methods

    /// <summary>
    /// Protected, so subclasses can raise notifications for properties they add.
    /// </summary>
    protected void NotifyPropertyChanged(string propertyName)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
}

#endregion
}
