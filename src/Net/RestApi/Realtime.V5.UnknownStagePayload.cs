/*
 * Holds one RealtimeV5Stage under the stage key as an IRealtimeV5StagePayload, and clones itself
 * together with its stage.
 */
namespace Solrarel.Net.RestApi
{
#region RealtimeV5.UnknownStagePayload

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class RealtimeV5UnknownStagePayload : IRealtimeV5StagePayload, INotifyPropertyChanged, ICloneable
{
    #region Constructors

    public RealtimeV5UnknownStagePayload()
    {
    }

    #endregion
    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region Stage

    [JsonProperty(PropertyName = "stage")]
    public RealtimeV5Stage Stage
    {
        get => this.stageValue;
        set
        {
            // No equality check, so every assignment, including the same stage again or null,
            // raises PropertyChanged.
            this.stageValue = value;
            this.NotifyPropertyChanged("Stage");
        }
    }

    private RealtimeV5Stage stageValue;

    #endregion
    #region IClonable implementation

    object ICloneable.Clone()
    {
        return this.Clone();
    }

    /// <summary>
    /// The stage is passed through its own Clone, and the null-conditional keeps a null Stage null
    /// in the copy instead of throwing.
    /// </summary>
    public RealtimeV5UnknownStagePayload Clone()
    {
        return new RealtimeV5UnknownStagePayload
        {
            Stage = this.Stage?.Clone()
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
