#region Imports

using Solrarel.Helpers;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

#endregion Imports

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// One feed of a stage payload, kept in Feeds under its own ID. Each new instance starts with a
	/// fresh ID from UuidHelpers, empty capabilities and an empty stream.
	/// </summary>
	public class RealtimeV4StagePayloadFeedDetails : INotifyPropertyChanged, ICloneable
	{
		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Events

		#region Fields

		/// <summary>
		/// AddFeed reads ID right after construction, so a new ID is made here. Deserialising or
		/// cloning then replaces it through the setter.
		/// </summary>
		string idValue = UuidHelpers.NewRealtimeV4Uuid();
		string clientIDValue;
		string clientTypeValue;
		string roleValue;
		/// <summary>
		/// Null means the feed shows no content.
		/// </summary>
		RealtimeV4StagePayloadFeedContentDetails contentValue;
		RealtimeV4StagePayloadFeedCapabilitiesDetails capabilitiesValue = new RealtimeV4StagePayloadFeedCapabilitiesDetails();
		RealtimeV4StagePayloadFeedStreamDetails streamValue = new RealtimeV4StagePayloadFeedStreamDetails();

		#endregion Fields

		#region Properties

		[JsonProperty("id")]
		public string ID { get { return this.idValue; } set { if (!string.Equals(value, this.idValue)) { this.idValue = value; NotifyPropertyChanged("ID"); } } }
		[JsonProperty("client_id")]
		public string ClientID { get { return this.clientIDValue; } set { if (!string.Equals(value, this.clientIDValue)) { this.clientIDValue = value; NotifyPropertyChanged("ClientID"); } } }
		[JsonProperty("client_type")]
		public string ClientType { get { return this.clientTypeValue; } set { if (!string.Equals(value, this.clientTypeValue)) { this.clientTypeValue = value; NotifyPropertyChanged("ClientType"); } } }
		[JsonProperty("role")]
		public string Role { get { return this.roleValue; } set { if (!string.Equals(value, this.roleValue)) { this.roleValue = value; NotifyPropertyChanged("Role"); } } }
		[JsonProperty("content")]
		public RealtimeV4StagePayloadFeedContentDetails Content { get { return this.contentValue; } set { if (value != this.contentValue) { this.contentValue = value; NotifyPropertyChanged("Content"); } } }
		[JsonProperty("capabilities")]
		public RealtimeV4StagePayloadFeedCapabilitiesDetails Capabilities { get { return this.capabilitiesValue; } set { if (value != this.capabilitiesValue) { this.capabilitiesValue = value; NotifyPropertyChanged("Capabilities"); } } }
		[JsonProperty("stream")]
		public RealtimeV4StagePayloadFeedStreamDetails Stream { get { return this.streamValue; } set { if (value != this.streamValue) { this.streamValue = value; NotifyPropertyChanged("Stream"); } } }

		#endregion Properties

		#region Methods

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		/// <summary>
		/// The copy keeps this ID and gets its own content, capabilities and stream objects.
		/// </summary>
		public RealtimeV4StagePayloadFeedDetails Clone()
		{
			return new RealtimeV4StagePayloadFeedDetails()
			{
				ID = this.ID,
				ClientID = this.ClientID,
				ClientType = this.ClientType,
				Role = this.Role,
				Content = this.Content?.Clone(),
				Capabilities = this.Capabilities?.Clone(),
				Stream = this.Stream?.Clone()
			};
		}

		void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion Methods
	}
}
