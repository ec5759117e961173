#region Imports

using Solrarel.Broadcasting;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

#endregion Imports

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// Stream of one feed: the client sends its SDP offer, the service answers with the stream ID,
	/// the CDN URL and the SDP answer.
	/// </summary>
	public class RealtimeV4StagePayloadFeedStreamDetails : INotifyPropertyChanged, ICloneable, IStageFeedStreamDetails
	{
		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Events

		#region Fields

		string idValue;
		string sourceIDValue;
		string urlValue;
		string sdpOfferValue;
		string sdpAnswerValue;

		#endregion Fields

		#region Properties

		[JsonProperty("id")]
		public string ID { get { return this.idValue; } set { if (!string.Equals(value, this.idValue)) { this.idValue = value; NotifyPropertyChanged("ID"); } } }
		[JsonProperty("source_id")]
		public string SourceID { get { return this.sourceIDValue; } set { if (!string.Equals(value, this.sourceIDValue)) { this.sourceIDValue = value; NotifyPropertyChanged("SourceID"); } } }
		[JsonProperty("url")]
		public string Url { get { return this.urlValue; } set { if (!string.Equals(value, this.urlValue)) { this.urlValue = value; NotifyPropertyChanged("Url"); } } }
		[JsonProperty("sdp_offer")]
		public string SdpOffer { get { return this.sdpOfferValue; } set { if (!string.Equals(value, this.sdpOfferValue)) { this.sdpOfferValue = value; NotifyPropertyChanged("SdpOffer"); } } }
		[JsonProperty("sdp_answer")]
		public string SdpAnswer { get { return this.sdpAnswerValue; } set { if (!string.Equals(value, this.sdpAnswerValue)) { this.sdpAnswerValue = value; NotifyPropertyChanged("SdpAnswer"); } } }

		#endregion Properties

		#region Methods

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		public RealtimeV4StagePayloadFeedStreamDetails Clone()
		{
			return new RealtimeV4StagePayloadFeedStreamDetails()
			{
				ID = this.ID,
				SourceID = this.SourceID,
				Url = this.Url,
				SdpOffer = this.SdpOffer,
				SdpAnswer = this.SdpAnswer
			};
		}

		void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion Methods
	}
}
