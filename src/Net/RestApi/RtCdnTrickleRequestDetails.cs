#region Imports

using Newtonsoft.Json;
using System;
using System.ComponentModel;

#endregion Imports

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// Body of the trickle PUT to a CDN stream URL.
	/// </summary>
	public class RtCdnTrickleRequestDetails : INotifyPropertyChanged
	{
		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Events

		#region Fields

		RtCdnIceCandidate[] iceCandidatesValue;

		#endregion Fields

		#region Properties

		[JsonProperty("ice_candidates")]
		public RtCdnIceCandidate[] IceCandidates { get { return this.iceCandidatesValue; } set { if (value != this.iceCandidatesValue) { this.iceCandidatesValue = value; NotifyPropertyChanged("IceCandidates"); } } }

		#endregion Properties

		#region Methods

		void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion Methods
	}
}
