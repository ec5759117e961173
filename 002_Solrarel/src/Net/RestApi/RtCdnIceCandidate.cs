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
		string spdMidValue;
		int spdMLineIndexValue;

		#endregion Fields

		#region Properties

		[JsonProperty("candidate")]
		public string Candidate { get { return this.candidateValue; } set { if (!string.Equals(value, this.candidateValue)) { this.candidateValue = value; NotifyPropertyChanged("Candidate"); } } }
		[JsonProperty("sdpMid")]
		public string SpdMid { get { return this.spdMidValue; } set { if (!string.Equals(value, this.spdMidValue)) { this.spdMidValue = value; NotifyPropertyChanged("SpdMid"); } } }
		[JsonProperty("sdpMLineIndex")]
		public int SpdMLineIndex { get { return this.spdMLineIndexValue; } set { if (value != this.spdMLineIndexValue) { this.spdMLineIndexValue = value; NotifyPropertyChanged("SpdMLineIndex"); } } }

		#endregion Properties

		#region Methods

		void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion Methods
	}
}
