/*
 * Models an identity record mapped to the JSON keys uid, provider, display_name and reauthorize.
 * Each setter compares the new value against its backing field and raises PropertyChanged with the
 * property name only on a real change, so assigning the same value twice notifies once.
 */
namespace Solrarel.Net.RestApi
{
#region IdentityDetails

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class IdentityDetails : INotifyPropertyChanged
{
    #region Constructors

    public IdentityDetails()
    {
    }

    #endregion
    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region Uid

    /// <summary>
    /// Only uid is mandatory: a JSON object without it, or with it set to null, fails
    /// deserialization, while the other three keys may be missing and stay null.
    /// </summary>
    [JsonProperty(PropertyName = "uid", Required = Required.Always)]
    public string Uid
    {
        get => this.uidValue;
        set
        {
            // The static string.Equals is ordinal and accepts nulls, so null over null raises
            // nothing, while null to an empty string does notify.
            if (!string.Equals(value, this.uidValue))
            {
                this.uidValue = value;
                this.NotifyPropertyChanged("Uid");
            }
        }
    }

    private string uidValue;

    #endregion
    #region Provider

    [JsonProperty(PropertyName = "provider")]
    public string Provider
    {
        get => this.providerValue;
        set
        {
            if (!string.Equals(value, this.providerValue))
            {
                this.providerValue = value;
                this.NotifyPropertyChanged("Provider");
            }
        }
    }

    private string providerValue;

    #endregion
    #region DisplayName

    [JsonProperty(PropertyName = "display_name")]
    public string DisplayName
    {
        get => this.displayNameValue;
        set
        {
            if (!string.Equals(value, this.displayNameValue))
            {
                this.displayNameValue = value;
                this.NotifyPropertyChanged("DisplayName");
            }
        }
    }

    private string displayNameValue;

    #endregion
    #region Reauthorize

    [JsonProperty(PropertyName = "reauthorize")]
    public bool? Reauthorize
    {
        get => this.reauthorizeValue;
        set
        {
            // object.Equals on the nullable values treats null, false and true as three distinct
            // states, so clearing a false value to null still raises a notification.
            if (!object.Equals(value, this.reauthorizeValue))
            {
                this.reauthorizeValue = value;
                this.NotifyPropertyChanged("Reauthorize");
            }
        }
    }

    private bool? reauthorizeValue;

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
