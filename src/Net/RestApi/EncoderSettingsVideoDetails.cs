/*
 * Four integer video parameters mapped to JSON keys. A missing key leaves 0. Each setter raises
 * PropertyChanged only when the number changes, so assigning the current value is silent.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	public class EncoderSettingsVideoDetails : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private int widthValue;
		/// <summary>
		/// A JSON null for this key or any of the other three cannot be stored in a non-nullable
		/// int, so Json.NET reports an error instead of leaving 0.
		/// </summary>
		[JsonProperty("width")]
		public int Width
		{
			get { return widthValue; }
			set
			{
				if (value != widthValue)
				{
					widthValue = value;
					NotifyPropertyChanged("Width");
				}
			}
		}

		private int heightValue;
		[JsonProperty("height")]
		public int Height
		{
			get { return heightValue; }
			set
			{
				if (value != heightValue)
				{
					heightValue = value;
					NotifyPropertyChanged("Height");
				}
			}
		}

		private int bitRateValue;
		[JsonProperty("bitrate")]
		public int BitRate
		{
			get { return bitRateValue; }
			set
			{
				if (value != bitRateValue)
				{
					bitRateValue = value;
					NotifyPropertyChanged("BitRate");
				}
			}
		}

		private int frameRateValue;
		[JsonProperty("framerate")]
		public int FrameRate
		{
			get { return frameRateValue; }
			set
			{
				if (value != frameRateValue)
				{
					frameRateValue = value;
					NotifyPropertyChanged("FrameRate");
				}
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
