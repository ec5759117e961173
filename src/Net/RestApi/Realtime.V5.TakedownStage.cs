/*
 * Holds the takedown stage variables, a single username serialized under the username key, which
 * raises PropertyChanged only when an assignment changes it.
 */
namespace Solrarel.Net.RestApi
{
#region RealtimeV5.TakedownStage

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class RealtimeV5TakedownStageVariables : INotifyPropertyChanged
{
    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region Username

    [JsonProperty(PropertyName = "username")]
    public string Username
    {
        get => this.usernameValue;
        set
        {
            // Ordinal comparison that tolerates null on either side, so setting the same name
            // again, or null over null, raises no event.
            if (!string.Equals(value, this.usernameValue))
            {
                this.usernameValue = value;
                this.NotifyPropertyChanged("Username");
            }
        }
    }

    private string usernameValue;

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
