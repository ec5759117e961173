/*
 * Holds two flags telling whether a feed offers audio and video, read from JSON and cloned as
 * plain values. Setters raise PropertyChanged only when a flag actually changes.
 */
#region Imports

using Newtonsoft.Json;
using System;
using System.ComponentModel;

#endregion Imports

namespace Solrarel.Net.RestApi
{
	public class RealtimeV4StagePayloadFeedCapabilitiesDetails : INotifyPropertyChanged, ICloneable
	{
		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Events

		#region Fields

		bool audioValue;
		bool videoValue;

		#endregion Fields

		#region Properties

		[JsonProperty("audio")]
		public bool Audio { get { return this.audioValue; } set { if (value != this.audioValue) { this.audioValue = value; NotifyPropertyChanged("Audio"); } } }
		[JsonProperty("video")]
		public bool Video { get { return this.videoValue; } set { if (value != this.videoValue) { this.videoValue = value; NotifyPropertyChanged("Video"); } } }

		#endregion Properties

		#region Methods

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		/// <summary>
		/// The copy has the same two flags and no subscribers, so changing it never notifies
		/// listeners of the original.
		/// </summary>
		public RealtimeV4StagePayloadFeedCapabilitiesDetails Clone()
		{
			return new RealtimeV4StagePayloadFeedCapabilitiesDetails()
			{
				Audio = this.Audio,
				Video = this.Video
			};
		}

		void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion Methods
	}
}
