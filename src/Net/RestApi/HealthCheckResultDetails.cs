/*
 * Holds a single health flag mapped to the JSON key healthy, and raises PropertyChanged only when
 * an assignment actually flips the stored value, so listeners see real transitions only.
 */
namespace Solrarel.Net.RestApi
{
#region HealthCheckResultDetails

using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class HealthCheckResultDetails : INotifyPropertyChanged
{
    #region Constructors

    public HealthCheckResultDetails()
    {
    }

    #endregion
    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
    #region Healthy

    /// <summary>
    /// Required.Always makes Newtonsoft.Json throw during deserialization when the healthy key is
    /// absent or null, instead of silently leaving the flag at false.
    /// </summary>
    [JsonProperty(PropertyName = "healthy", Required = Required.Always)]
    public bool Healthy
    {
        get => this.healthyValue;
        set
        {
            if (value != this.healthyValue)
            {
                this.healthyValue = value;
                this.NotifyPropertyChanged("Healthy");
            }
        }
    }

    private bool healthyValue;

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
