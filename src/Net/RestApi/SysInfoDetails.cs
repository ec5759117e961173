using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// The machine's hardware and OS, as sent to the encoder selection service.
	/// </summary>
	public class SysInfoDetails : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private string caidValue;
		[JsonProperty("caid")]
		public string CAID
		{
			get { return caidValue; }
			set
			{
				if (!String.Equals(value, caidValue, StringComparison.Ordinal))
				{
					caidValue = value;
					NotifyPropertyChanged("CAID");
				}
			}
		}

		private string dateValue;
		[JsonProperty("date")]
		public string Date
		{
			get { return dateValue; }
			set
			{
				if (!String.Equals(value, dateValue, StringComparison.Ordinal))
				{
					dateValue = value;
					NotifyPropertyChanged("Date");
				}
			}
		}

		private SysOSDetails osValue;
		[JsonProperty("os")]
		public SysOSDetails OS
		{
			get { return osValue; }
			set
			{
				osValue = value;
				NotifyPropertyChanged("OS");
			}
		}

		private SysCpuInfoDetails cpuValue;
		[JsonProperty("cpu")]
		public SysCpuInfoDetails Cpu
		{
			get { return cpuValue; }
			set
			{
				cpuValue = value;
				NotifyPropertyChanged("Cpu");
			}
		}

		private SysGpuInfoDetails[] gpuValue;
		[JsonProperty("gpu")]
		public SysGpuInfoDetails[] Gpu
		{
			get { return gpuValue; }
			set
			{
				gpuValue = value;
				NotifyPropertyChanged("Gpu");
			}
		}

		private SysMemoryDetails[] memoryValue;
		[JsonProperty("memory")]
		public SysMemoryDetails[] Memory
		{
			get { return memoryValue; }
			set
			{
				memoryValue = value;
				NotifyPropertyChanged("Memory");
			}
		}

		private SysDisplayDetails[] displaysValue;
		[JsonProperty("displays")]
		public SysDisplayDetails[] Displays
		{
			get { return displaysValue; }
			set
			{
				displaysValue = value;
				NotifyPropertyChanged("Displays");
			}
		}

		/// <summary>
		/// A shallow copy: the nested details are shared with the original.
		/// </summary>
		public SysInfoDetails Clone()
		{
			SysInfoDetails clone = (SysInfoDetails)MemberwiseClone();
			clone.PropertyChanged = null;
			return clone;
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
