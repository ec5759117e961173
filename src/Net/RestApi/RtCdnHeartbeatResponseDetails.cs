#region Imports

using Newtonsoft.Json;
using System;
using System.ComponentModel;

#endregion Imports

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// Reply to a CDN stream heartbeat: the stage and stream it belongs to and how well the stream
	/// arrives ("GOOD" or "POOR").
	/// </summary>
	public class RtCdnHeartbeatResponseDetails : INotifyPropertyChanged
	{
		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Events

		#region Fields

		string stageIDValue;
		string idValue;
		string connectionQualityValue;

		#endregion Fields

		#region Properties

		[JsonProperty("stage_id")]
		public string StageID { get { return this.stageIDValue; } set { if (!string.Equals(value, this.stageIDValue)) { this.stageIDValue = value; NotifyPropertyChanged("StageID"); } } }
		[JsonProperty("id")]
		public string ID { get { return this.idValue; } set { if (!string.Equals(value, this.idValue)) { this.idValue = value; NotifyPropertyChanged("ID"); } } }
		[JsonProperty("connection_quality")]
		public string ConnectionQuality { get { return this.connectionQualityValue; } set { if (!string.Equals(value, this.connectionQualityValue)) { this.connectionQualityValue = value; NotifyPropertyChanged("ConnectionQuality"); } } }

		#endregion Properties

		#region Methods

		void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion Methods
	}
}
