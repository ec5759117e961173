#region Imports

using Newtonsoft.Json;
using System;
using System.ComponentModel;

#endregion Imports

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// What a feed shows: an ID and its type, "game" for a game.
	/// </summary>
	public class RealtimeV4StagePayloadFeedContentDetails : INotifyPropertyChanged, ICloneable
	{
		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Events

		#region Fields

		string idValue;
		string typeValue;

		#endregion Fields

		#region Properties

		[JsonProperty("id")]
		public string ID { get { return this.idValue; } set { if (!string.Equals(value, this.idValue)) { this.idValue = value; NotifyPropertyChanged("ID"); } } }
		[JsonProperty("type")]
		public string Type { get { return this.typeValue; } set { if (!string.Equals(value, this.typeValue)) { this.typeValue = value; NotifyPropertyChanged("Type"); } } }

		#endregion Properties

		#region Methods

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		public RealtimeV4StagePayloadFeedContentDetails Clone()
		{
			return new RealtimeV4StagePayloadFeedContentDetails()
			{
				ID = this.ID,
				Type = this.Type
			};
		}

		void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion Methods
	}
}
