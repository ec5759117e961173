/*
 * Holds a version string and report text that Newtonsoft.Json maps to the JSON keys "version" and
 * "report", and raises PropertyChanged so bound listeners see updates. Each setter stores the
 * value and notifies only when it differs from the current one by ordinal string comparison.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    public class ProblemReportDetails : INotifyPropertyChanged
    {
        private string versionValue;
        [JsonProperty("version")]
        public string Version
        {
            get { return versionValue; }
            set
            {
                // Assigning equal text again, or null over null, stores nothing and raises no
                // event.
                if (!string.Equals(value, versionValue))
                {
                    versionValue = value;
                    NotifyPropertyChanged("Version");
                }
            }
        }

        private string reportValue;
        [JsonProperty("report")]
        public string Report
        {
            get { return reportValue; }
            set
            {
                if (!string.Equals(value, reportValue))
                {
                    reportValue = value;
                    NotifyPropertyChanged("Report");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional call skips raising the event when no handler is subscribed.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
