/*
 * Associates an id with a RealtimeV5ViewerStreamInput, serialized as id and viewerStream, and is
 * the element type of the ViewerStreams array in RealtimeV5StageSubscriptionVariables. ID notifies
 * only when its string changes, while ViewerStream notifies on every assignment. Clone copies the
 * id and clones the nested viewer stream when one is present.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents an StageSubscriptionViewerStreamInput
    /// </summary>
    public class RealtimeV5StageSubscriptionViewerStreamInput : INotifyPropertyChanged, System.ICloneable
    {
        private string idValue;
        private RealtimeV5ViewerStreamInput viewerStreamValue;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("id")]
        public string ID
        {
            get
            {
                return this.idValue;
            }
            set
            {
                if ((string.Equals(value, this.idValue) == false))
                {
                    this.idValue = value;
                    NotifyPropertyChanged("ID");
                }
            }
        }

        [JsonProperty("viewerStream")]
        public RealtimeV5ViewerStreamInput ViewerStream
        {
            get
            {
                return this.viewerStreamValue;
            }
            set
            {
                // Stored by reference without comparison, so assigning the same instance still
                // notifies.
                this.viewerStreamValue = value;
                NotifyPropertyChanged("ViewerStream");
            }
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public RealtimeV5StageSubscriptionViewerStreamInput Clone()
        {
            // RealtimeV5StageSubscriptionVariables.Clone copies its array shallowly, so calling
            // this Clone on each element is the way to get elements independent of the source.
            return new RealtimeV5StageSubscriptionViewerStreamInput
            {
                ID = ID,
                ViewerStream = ViewerStream?.Clone()
            };
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
