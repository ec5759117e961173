/*
 * Broadcast details mapped to JSON keys through Json.NET, with each string setter raising
 * PropertyChanged only when the value changes under ordinal comparison. Only "name" is required.
 * The other keys may be absent and then leave null.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	public class BroadcastUpdateDetails : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private string nameValue;
		/// <summary>
		/// Required.Always makes deserialization fail when "name" is missing or null. It also makes
		/// serialization fail when Name is null.
		/// </summary>
		[JsonProperty("name", Required = Required.Always)]
		public string Name
		{
			get { return nameValue; }
			set
			{
				if (!String.Equals(value, nameValue, StringComparison.Ordinal))
				{
					nameValue = value;
					NotifyPropertyChanged("Name");
				}
			}
		}

		private string descriptionValue;
		/// <summary>
		/// Unlike GameID, a null Description is still written out as "description": null.
		/// </summary>
		[JsonProperty("description")]
		public string Description
		{
			get { return descriptionValue; }
			set
			{
				if (!String.Equals(value, descriptionValue, StringComparison.Ordinal))
				{
					descriptionValue = value;
					NotifyPropertyChanged("Description");
				}
			}
		}

		private string contentRatingValue;
		[JsonProperty("content_rating")]
		public string ContentRating
		{
			get { return contentRatingValue; }
			set
			{
				if (!String.Equals(value, contentRatingValue, StringComparison.Ordinal))
				{
					contentRatingValue = value;
					NotifyPropertyChanged("ContentRating");
				}
			}
		}

		private string platformValue;
		[JsonProperty("platform")]
		public string Platform
		{
			get { return platformValue; }
			set
			{
				if (!String.Equals(value, platformValue, StringComparison.Ordinal))
				{
					platformValue = value;
					NotifyPropertyChanged("Platform");
				}
			}
		}

		private string stateValue;
		[JsonProperty("state")]
		public string State
		{
			get { return stateValue; }
			set
			{
				if (!String.Equals(value, stateValue, StringComparison.Ordinal))
				{
					stateValue = value;
					NotifyPropertyChanged("State");
				}
			}
		}

		private string gameIDValue;
		/// <summary>
		/// When GameID is null, serialization leaves out the "game_id" key entirely instead of
		/// writing null.
		/// </summary>
		[JsonProperty("game_id", NullValueHandling = NullValueHandling.Ignore)]
		public string GameID
		{
			get { return gameIDValue; }
			set
			{
				if (!String.Equals(value, gameIDValue, StringComparison.Ordinal))
				{
					gameIDValue = value;
					NotifyPropertyChanged("GameID");
				}
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
