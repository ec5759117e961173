/*
 * Combines an optional error, a stage and a feed in one payload that can stand both as a stage
 * payload and as an error payload through its two interfaces. Error is read and written through
 * RealtimeV5ErrorJsonConverter, while stage and feed use default mapping. Clone copies each of the
 * three members through its own Clone.
 */
namespace Solrarel.Net.RestApi
{
#region RealtimeV5.UpdateFeedPayload

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

public class RealtimeV5UpdateFeedPayload : IRealtimeV5StagePayload, INotifyPropertyChanged, ICloneable, IRealtimeV5ErrorPayload
{
    public const string TypeNameValue = "UpdateFeedPayload";

    #region Constructors

    public RealtimeV5UpdateFeedPayload()
    {
    }

    #endregion
    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region Error

    /// <summary>
    /// Required.AllowNull makes deserialization fail when the error key is absent but accepts an
    /// explicit null, which NullValueHandling.Ignore then skips instead of assigning.
    /// </summary>
    [JsonProperty(PropertyName = "error", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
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
    #region Stage

    [JsonProperty(PropertyName = "stage")]
    public RealtimeV5Stage Stage
    {
        get => this.stageValue;
        set
        {
            this.stageValue = value;
            this.NotifyPropertyChanged("Stage");
        }
    }

    private RealtimeV5Stage stageValue;

    #endregion
    #region Feed

    [JsonProperty(PropertyName = "feed")]
    public RealtimeV5Feed Feed
    {
        get => this.feedValue;
        set
        {
            this.feedValue = value;
            this.NotifyPropertyChanged("Feed");
        }
    }

    private RealtimeV5Feed feedValue;

    #endregion
    #region IClonable implementation

    object ICloneable.Clone()
    {
        return this.Clone();
    }

    /// <summary>
    /// Each member is cloned behind a null-conditional, so null members stay null; the error's
    /// clone is cast with as, so a result that is not an IRealtimeV5Error also becomes null.
    /// </summary>
    public RealtimeV5UpdateFeedPayload Clone()
    {
        return new RealtimeV5UpdateFeedPayload
        {
            Error = this.Error?.Clone() as IRealtimeV5Error,
            Stage = this.Stage?.Clone(),
            Feed = this.Feed?.Clone()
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
