/*
 * Pairs an encoder type string with a nested video settings object read from the "encoder_setting"
 * key. The property name Video does not match that key.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	public class EncoderSettingsDetail : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private string encoderTypeValue;
		[JsonProperty("encoder_type")]
		public string EncoderType
		{
			get { return encoderTypeValue; }
			set
			{
				if (!String.Equals(value, encoderTypeValue, StringComparison.Ordinal))
				{
					encoderTypeValue = value;
					NotifyPropertyChanged("EncoderType");
				}
			}
		}

		private EncoderSettingsVideoDetails videoValue;
		[JsonProperty("encoder_setting")]
		public EncoderSettingsVideoDetails Video
		{
			get { return videoValue; }
			// This setter raises PropertyChanged on every assignment. EncoderType raises it only
			// when the string changes ordinally.
			set
			{
				videoValue = value;
				NotifyPropertyChanged("Video");
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
