using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// An object representing the details of a Solrarel user report.
    /// </summary>
    public class UserReportDetails : INotifyPropertyChanged
    {
        private string reportLocationValue;
        private string reasonValue;
        private string descriptionValue;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the report location.
        /// </summary>
        [JsonProperty("report_location")]
        public string ReportLocation
        {
            get
            {
                return this.reportLocationValue;
            }
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal. Assigning the
                // stored value again, or null over null, raises no event.
                if (!string.Equals(value, this.reportLocationValue))
                {
                    this.reportLocationValue = value;
                    // The name passed must match the property name exactly, or listeners bound to
                    // ReportLocation will not refresh.
                    this.NotifyPropertyChanged("ReportLocation");
                }
            }
        }

        /// <summary>
        /// A string that specifies the type of user report.
        /// </summary>
        [JsonProperty("reason")]
        public string Reason
        {
            get
            {
                return this.reasonValue;
            }
            set
            {
                // A change that differs only in letter case still counts as a change and raises
                // the event.
                if (!string.Equals(value, this.reasonValue))
                {
                    this.reasonValue = value;
                    this.NotifyPropertyChanged("Reason");
                }
            }
        }

        /// <summary>
        /// A string that describes why the report was made.
        /// </summary>
        [JsonProperty("description")]
        public string Description
        {
            get
            {
                return this.descriptionValue;
            }
            set
            {
                if (!string.Equals(value, this.descriptionValue))
                {
                    this.descriptionValue = value;
                    this.NotifyPropertyChanged("Description");
                }
            }
        }

        // This method is called by the Set accessor of each property.
        protected void NotifyPropertyChanged(string propertyName)
        {
            // This method is protected so derived classes can raise the event for their own
            // properties. The event is null while unsubscribed, and invoking it would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
