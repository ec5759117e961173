#region Imports

using Newtonsoft.Json;
using System;
using System.ComponentModel;

#endregion Imports

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// One local ICE candidate sent to the CDN stream in a trickle.
	/// </summary>
	public class RtCdnIceCandidate : INotifyPropertyChanged
	{
		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Events

		#region Fields

		string candidateValue;
		string sdpMidValue;
		int sdpMLineIndexValue;

		#endregion Fields

		#region Properties

		[JsonProperty("candidate")]
		public string Candidate { get { return this.candidateValue; } set { if (!string.Equals(value, this.candidateValue)) { this.candidateValue = value; NotifyPropertyChanged("Candidate"); } } }
		[JsonProperty("sdpMid")]
		public string SdpMid { get { return this.sdpMidValue; } set { if (!string.Equals(value, this.sdpMidValue)) { this.sdpMidValue = value; NotifyPropertyChanged("SdpMid"); } } }
		[JsonProperty("sdpMLineIndex")]
		public int SdpMLineIndex { get { return this.sdpMLineIndexValue; } set { if (value != this.sdpMLineIndexValue) { this.sdpMLineIndexValue = value; NotifyPropertyChanged("SdpMLineIndex"); } } }

		#endregion Properties

		#region Methods

		void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion Methods
	}
}
