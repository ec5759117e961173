using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// One memory module.
	/// </summary>
	public class SysMemoryDetails : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private long capacityBytesValue;
		[JsonProperty("capacity_bytes")]
		public long CapacityBytes
		{
			get { return capacityBytesValue; }
			set
			{
				if (value != capacityBytesValue)
				{
					capacityBytesValue = value;
					NotifyPropertyChanged("CapacityBytes");
				}
			}
		}

		private int speedValue;
		[JsonProperty("speed")]
		public int Speed
		{
			get { return speedValue; }
			set
			{
				if (value != speedValue)
				{
					speedValue = value;
					NotifyPropertyChanged("Speed");
				}
			}
		}

		private int widthBitsValue;
		[JsonProperty("width_bits")]
		public int WidthBits
		{
			get { return widthBitsValue; }
			set
			{
				if (value != widthBitsValue)
				{
					widthBitsValue = value;
					NotifyPropertyChanged("WidthBits");
				}
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
