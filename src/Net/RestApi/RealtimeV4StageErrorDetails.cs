/*
 * Holds the uuid, type and reason of a realtime stage error as read from JSON, with no logic
 * beyond change notification. Unlike the other stage types, it has no Clone.
 */
#region Imports

using Newtonsoft.Json;
using System;
using System.ComponentModel;

#endregion Imports

namespace Solrarel.Net.RestApi
{
    public class RealtimeV4StageErrorDetails : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Fields

        string uuidValue;
        string typeValue;
        string reasonValue;

        #endregion Fields

        #region Properties

        /// <summary>
        /// String != compares text, so assigning a new string with the same content raises no
        /// event.
        /// </summary>
        [JsonProperty("uuid")]
        public string Uuid { get { return this.uuidValue; } set { if (value != this.uuidValue) { this.uuidValue = value; NotifyPropertyChanged("Uuid"); } } }
        [JsonProperty("type")]
        public string Type { get { return this.typeValue; } set { if (value != this.typeValue) { this.typeValue = value; NotifyPropertyChanged("Type"); } } }
        [JsonProperty("reason")]
        public string Reason { get { return this.reasonValue; } set { if (value != this.reasonValue) { this.reasonValue = value; NotifyPropertyChanged("Reason"); } } }

        #endregion Properties

        #region Methods

        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Methods
    }
}
