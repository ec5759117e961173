/*
 * Models an error with a title and a message and implements IRealtimeV5Error, the type of the
 * Error property on the payload classes. The setters raise PropertyChanged only when the string
 * actually changes. Clone returns a new instance holding the same two string values.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// Represents an OutOfCapacityError
    /// </summary>
    public class RealtimeV5OutOfCapacityError : IRealtimeV5Error, INotifyPropertyChanged, System.ICloneable
    {
        public const string TypeNameValue = "OutOfCapacityError";

        private string titleValue;
        private string messageValue;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// On read, Newtonsoft requires the "title" key to be present, though its value may be
        /// null; on write, a null Title is left out rather than written as null.
        /// </summary>
        [JsonProperty("title", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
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

        /// <summary>
        /// Unlike Title, "message" uses default handling: it is optional on read and is written
        /// even when null, unless serializer settings change that.
        /// </summary>
        [JsonProperty("message")]
        public string Message
        {
            get
            {
                return this.messageValue;
            }
            set
            {
                if ((string.Equals(value, this.messageValue) == false))
                {
                    this.messageValue = value;
                    NotifyPropertyChanged("Message");
                }
            }
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public RealtimeV5OutOfCapacityError Clone()
        {
            return new RealtimeV5OutOfCapacityError() { Title = Title, Message = Message };
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
