/*
 * Carries an address, a volume and two owner identifiers for an IRealtimeV5LiveHost, mapped to
 * camelCase JSON keys by Newtonsoft.Json. Each setter compares the new value with the stored field
 * and raises PropertyChanged with the property's name only when they differ, so bindings see one
 * event per real update. Clone builds a new instance through the same setters, and because the
 * copy has no subscribers yet, those assignments notify no one.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents a Live Hosting
    /// </summary>
    public class RealtimeV5LiveHosting : IRealtimeV5LiveHost, INotifyPropertyChanged, System.ICloneable
    {
        /// <summary>
        /// Its value is the class name without the RealtimeV5 prefix; because it is const, its
        /// value is compiled into any caller that reads it.
        /// </summary>
        public const string TypeNameValue = "LiveHosting";

        private string addressValue;
        private double volumeValue;
        private string ownerIdValue;
        private string ownerUsernameValue;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("address")]
        public string Address
        {
            get
            {
                return this.addressValue;
            }
            set
            {
                if ((string.Equals(value, this.addressValue) == false))
                {
                    this.addressValue = value;
                    NotifyPropertyChanged("Address");
                }
            }
        }

        [JsonProperty("volume")]
        public double Volume
        {
            get
            {
                return this.volumeValue;
            }
            set
            {
                // This is a plain double inequality: setting 1.0 and then 1.0 again raises
                // nothing, but NaN never equals itself, so assigning NaN raises the event on every
                // set.
                if ((value != this.volumeValue))
                {
                    this.volumeValue = value;
                    NotifyPropertyChanged("Volume");
                }
            }
        }

        [JsonProperty("ownerId")]
        public string OwnerId
        {
            get
            {
                return this.ownerIdValue;
            }
            set
            {
                // The comparison is null-safe and ordinal, so a case difference such as "Bob"
                // versus "bob" counts as a change and notifies.
                if ((string.Equals(value, this.ownerIdValue) == false))
                {
                    this.ownerIdValue = value;
                    NotifyPropertyChanged("OwnerId");
                }
            }
        }

        [JsonProperty("ownerUsername")]
        public string OwnerUsername
        {
            get
            {
                return this.ownerUsernameValue;
            }
            set
            {
                if ((string.Equals(value, this.ownerUsernameValue) == false))
                {
                    this.ownerUsernameValue = value;
                    NotifyPropertyChanged("OwnerUsername");
                }
            }
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public RealtimeV5LiveHosting Clone()
        {
            return new RealtimeV5LiveHosting()
            {
                Address = Address,
                Volume = Volume,
                OwnerId = OwnerId,
                OwnerUsername = OwnerUsername
            };
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // The null-conditional reads the delegate once, and when there are no subscribers it
            // neither invokes anything nor builds the event args.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
