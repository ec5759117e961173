/*
 * Models one realtime stage message: a cursor, a retry delay, two status flags, and nested client
 * and payload objects. Clone makes a deep copy by cloning both nested objects, so changes to the
 * copy's client or payload leave the original untouched.
 */
#region Imports

using Newtonsoft.Json;
using System;
using System.ComponentModel;

#endregion Imports

namespace Solrarel.Net.RestApi
{
	public class RealtimeV4StageDetails : INotifyPropertyChanged, ICloneable
	{
		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Events

		#region Fields

		string cursorValue;
		/// <summary>
		/// Used until JSON or a caller sets retry_in.
		/// </summary>
		int retryInValue = 5000;
		bool updatedSucceededValue;
		bool terminateValue;
		RealtimeV4StageClientDetails clientValue = new RealtimeV4StageClientDetails();
		RealtimeV4StagePayloadDetails payloadValue = new RealtimeV4StagePayloadDetails();

		#endregion Fields

		#region Properties

		[JsonProperty("cursor")]
		public string Cursor { get { return this.cursorValue; } set { if (!string.Equals(value, this.cursorValue)) { this.cursorValue = value; NotifyPropertyChanged("Cursor"); } } }
		[JsonProperty("retry_in")]
		public int RetryIn { get { return this.retryInValue; } set { if (value != this.retryInValue) { this.retryInValue = value; NotifyPropertyChanged("RetryIn"); } } }
		[JsonProperty("update_succeeded")]
		public bool UpdateSucceeded { get { return this.updatedSucceededValue; } set { if (value != this.updatedSucceededValue) { this.updatedSucceededValue = value; NotifyPropertyChanged("UpdateSucceeded"); } } }
		[JsonProperty("terminate")]
		public bool Terminate { get { return this.terminateValue; } set { if (value != this.terminateValue) { this.terminateValue = value; NotifyPropertyChanged("Terminate"); } } }

		/// <summary>
		/// Client and Payload have no equality check, so their setters raise PropertyChanged on
		/// every assignment, even when the same instance is assigned again.
		/// </summary>
		[JsonProperty("client")]
		public RealtimeV4StageClientDetails Client { get { return this.clientValue; } set { this.clientValue = value; NotifyPropertyChanged("Client"); } }
		[JsonProperty("payload")]
		public RealtimeV4StagePayloadDetails Payload { get { return this.payloadValue; } set { this.payloadValue = value; NotifyPropertyChanged("Payload"); } }

		#endregion Properties

		#region Methods

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		/// <summary>
		/// Client and Payload must be non-null here, because each is copied through its own Clone
		/// method. The four scalar values are copied as they are.
		/// </summary>
		public RealtimeV4StageDetails Clone()
		{
			return new RealtimeV4StageDetails()
			{
				Cursor = this.Cursor,
				RetryIn = this.RetryIn,
				UpdateSucceeded = this.UpdateSucceeded,
				Terminate = this.Terminate,
				Client = this.Client.Clone(),
				Payload = this.Payload.Clone()
			};
		}

		void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion Methods
	}
}
