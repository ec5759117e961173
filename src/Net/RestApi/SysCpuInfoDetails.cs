using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// The processor; ClockSpeed is in MHz.
	/// </summary>
	public class SysCpuInfoDetails : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private string nameValue;
		[JsonProperty("name")]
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

		private int numberOfCoresValue;
		[JsonProperty("number_of_cores")]
		public int NumberOfCores
		{
			get { return numberOfCoresValue; }
			set
			{
				if (value != numberOfCoresValue)
				{
					numberOfCoresValue = value;
					NotifyPropertyChanged("NumberOfCores");
				}
			}
		}

		private int numberOfLogicalProcessorsValue;
		[JsonProperty("number_of_logical_processors")]
		public int NumberOfLogicalProcessors
		{
			get { return numberOfLogicalProcessorsValue; }
			set
			{
				if (value != numberOfLogicalProcessorsValue)
				{
					numberOfLogicalProcessorsValue = value;
					NotifyPropertyChanged("NumberOfLogicalProcessors");
				}
			}
		}

		private int clockSpeedValue;
		[JsonProperty("clock_speed")]
		public int ClockSpeed
		{
			get { return clockSpeedValue; }
			set
			{
				if (value != clockSpeedValue)
				{
					clockSpeedValue = value;
					NotifyPropertyChanged("ClockSpeed");
				}
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
