/*
 * Describes a stage as Newtonsoft.Json binds it: identity, username, title, a live flag, an
 * optional broadcast id and controlling client, and an array of feeds. Scalar setters compare with
 * the stored value and notify only on a change, while the object and array setters notify on every
 * assignment. Clone copies the scalars and calls ControllingClient's own Clone. It copies Feeds
 * with Array.Clone, which is shallow, so the new array holds the same RealtimeV5Feed objects as
 * the original, and editing a feed through either stage shows in both.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents a Stage
    /// </summary>
    public class RealtimeV5Stage : INotifyPropertyChanged, System.ICloneable
    {
        private string idValue;
        private string usernameValue;
        private string titleValue;
        private bool liveValue;
        private string broadcastIDValue;
        private RealtimeV5ControllingClient controllingClientValue;
        private RealtimeV5Feed[] feedsValue;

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

        [JsonProperty("username")]
        public string Username
        {
            get
            {
                return this.usernameValue;
            }
            set
            {
                if ((string.Equals(value, this.usernameValue) == false))
                {
                    this.usernameValue = value;
                    NotifyPropertyChanged("Username");
                }
            }
        }

        [JsonProperty("title")]
        public string Title
        {
            get
            {
                return this.titleValue;
            }
            set
            {
                if ((string.Equals(value, this.titleValue) == false))
                {
                    this.titleValue = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        [JsonProperty("live")]
        public bool Live
        {
            get
            {
                return this.liveValue;
            }
            set
            {
                // A bool starts as false, so assigning false to a new instance raises nothing.
                if ((value != this.liveValue))
                {
                    this.liveValue = value;
                    NotifyPropertyChanged("Live");
                }
            }
        }

        /// <summary>
        /// Required.Default makes broadcastId optional on read, and a null BroadcastID is not
        /// written.
        /// </summary>
        [JsonProperty("broadcastId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string BroadcastID
        {
            get
            {
                return this.broadcastIDValue;
            }
            set
            {
                if ((string.Equals(value, this.broadcastIDValue) == false))
                {
                    this.broadcastIDValue = value;
                    NotifyPropertyChanged("BroadcastID");
                }
            }
        }

        /// <summary>
        /// Gets the same handling as broadcastId: optional on read and left out when null.
        /// </summary>
        [JsonProperty("controllingClient", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public RealtimeV5ControllingClient ControllingClient
        {
            get
            {
                return this.controllingClientValue;
            }
            set
            {
                this.controllingClientValue = value;
                NotifyPropertyChanged("ControllingClient");
            }
        }

        /// <summary>
        /// A null Feeds is written as null under default settings. Only assigning a new array
        /// notifies, so replacing elements in place raises no event.
        /// </summary>
        [JsonProperty("feeds")]
        public RealtimeV5Feed[] Feeds
        {
            get
            {
                return this.feedsValue;
            }
            set
            {
                this.feedsValue = value;
                NotifyPropertyChanged("Feeds");
            }
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public RealtimeV5Stage Clone()
        {
            // The Feeds copy is a new array of the same length that points at the same feed
            // objects; for example, a source holding feeds A and B gives a copy that also holds A
            // and B. The as cast keeps the RealtimeV5Feed[] type.
            return new RealtimeV5Stage
            {
                ID = ID,
                Username = Username,
                Title = Title,
                Live = Live,
                BroadcastID = BroadcastID,
                ControllingClient = ControllingClient?.Clone(),
                Feeds = Feeds?.Clone() as RealtimeV5Feed[]
            };
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
