/*
 * Holds a client identity and type, an optional metrics client type, a username, two optional
 * flags and an array of viewer stream inputs. Scalar and nullable setters notify only on a change,
 * while ViewerStreams notifies on every assignment. Newtonsoft leaves the three optional members
 * out when they are null, but username and viewerStreams are written even when null under default
 * settings. Clone copies every value and makes a shallow copy of the ViewerStreams array.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents a StageSubscriptionVariables
    /// </summary>
    public class RealtimeV5StageSubscriptionVariables : INotifyPropertyChanged, System.ICloneable
    {
        private string clientIDValue;
        private RealtimeV5ClientType clientTypeValue;
        private string clientTypeForMetricsValue;
        private string usernameValue;
        /// <summary>
        /// Nullable so that an unset value can be told apart from false; when it is null, the key
        /// is left out of the JSON.
        /// </summary>
        private bool? constrainedBaselineValue;
        private RealtimeV5StageSubscriptionViewerStreamInput[] viewerStreamsValue;
        private bool? skipStreamAllocationValue;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("clientId")]
        public string ClientID
        {
            get
            {
                return this.clientIDValue;
            }
            set
            {
                if ((string.Equals(value, this.clientIDValue) == false))
                {
                    this.clientIDValue = value;
                    NotifyPropertyChanged("ClientID");
                }
            }
        }

        /// <summary>
        /// Written through RealtimeV5EnumJsonConverter, like ClientType in the other variables
        /// classes.
        /// </summary>
        [JsonProperty("clientType")]
        [JsonConverter(typeof(RealtimeV5EnumJsonConverter<RealtimeV5ClientType>))]
        public RealtimeV5ClientType ClientType
        {
            get
            {
                return this.clientTypeValue;
            }
            set
            {
                if ((value != this.clientTypeValue))
                {
                    this.clientTypeValue = value;
                    NotifyPropertyChanged("ClientType");
                }
            }
        }

        /// <summary>
        /// A null value here leaves the key out of the JSON instead of writing null.
        /// </summary>
        [JsonProperty("clientTypeForMetrics", NullValueHandling = NullValueHandling.Ignore)]
        public string ClientTypeForMetrics
        {
            get
            {
                return this.clientTypeForMetricsValue;
            }
            set
            {
                if ((string.Equals(value, this.clientTypeForMetricsValue) == false))
                {
                    this.clientTypeForMetricsValue = value;
                    NotifyPropertyChanged("ClientTypeForMetrics");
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

        [JsonProperty("constrainedBaseline", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ConstrainedBaseline
        {
            get
            {
                return this.constrainedBaselineValue;
            }
            set
            {
                // This uses lifted bool? equality: null == null is true, so there is no event, but
                // going from null to false or from true to null counts as a change and notifies.
                if ((value == this.constrainedBaselineValue) == false)
                {
                    this.constrainedBaselineValue = value;
                    NotifyPropertyChanged("ConstrainedBaseline");
                }
            }
        }

        /// <summary>
        /// With no NullValueHandling, a null array is written as "viewerStreams": null under
        /// default settings, and replacing an element inside the array raises no event.
        /// </summary>
        [JsonProperty("viewerStreams")]
        public RealtimeV5StageSubscriptionViewerStreamInput[] ViewerStreams
        {
            get
            {
                return this.viewerStreamsValue;
            }
            set
            {
                this.viewerStreamsValue = value;
                NotifyPropertyChanged("ViewerStreams");
            }
        }

        [JsonProperty("skipStreamAllocation", NullValueHandling = NullValueHandling.Ignore)]
        public bool? SkipStreamAllocation
        {
            get
            {
                return this.skipStreamAllocationValue;
            }
            set
            {
                // Uses the same lifted comparison as ConstrainedBaseline; for example, going from
                // null to false raises PropertyChanged once, and a second false raises nothing.
                if ((value == this.skipStreamAllocationValue) == false)
                {
                    this.skipStreamAllocationValue = value;
                    NotifyPropertyChanged("SkipStreamAllocation");
                }
            }
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public RealtimeV5StageSubscriptionVariables Clone()
        {
            // The copy is built through the setters on an instance with no subscribers, so no
            // events fire. ViewerStreams gets a new array holding the same
            // RealtimeV5StageSubscriptionViewerStreamInput objects, so editing one of them affects
            // both copies.
            return new RealtimeV5StageSubscriptionVariables
            {
                ClientID = ClientID,
                ClientType = ClientType,
                ClientTypeForMetrics = ClientTypeForMetrics,
                Username = Username,
                ConstrainedBaseline = ConstrainedBaseline,
                ViewerStreams = ViewerStreams?.Clone() as RealtimeV5StageSubscriptionViewerStreamInput[],
                SkipStreamAllocation = SkipStreamAllocation
            };
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
