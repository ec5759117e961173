using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// One video adapter.
	/// </summary>
	public class SysGpuInfoDetails : INotifyPropertyChanged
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

		private long memoryBytesValue;
		[JsonProperty("memory_bytes")]
		public long MemoryBytes
		{
			get { return memoryBytesValue; }
			set
			{
				if (value != memoryBytesValue)
				{
					memoryBytesValue = value;
					NotifyPropertyChanged("MemoryBytes");
				}
			}
		}

		private string driverVersionValue;
		[JsonProperty("driver_version")]
		public string DriverVersion
		{
			get { return driverVersionValue; }
			set
			{
				if (!String.Equals(value, driverVersionValue, StringComparison.Ordinal))
				{
					driverVersionValue = value;
					NotifyPropertyChanged("DriverVersion");
				}
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
