using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// One display and its resolution.
	/// </summary>
	public class SysDisplayDetails : INotifyPropertyChanged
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

		private int horizontalResolutionValue;
		[JsonProperty("horizontal_resolution")]
		public int HorizontalResolution
		{
			get { return horizontalResolutionValue; }
			set
			{
				if (value != horizontalResolutionValue)
				{
					horizontalResolutionValue = value;
					NotifyPropertyChanged("HorizontalResolution");
				}
			}
		}

		private int verticalResolutionValue;
		[JsonProperty("vertical_resolution")]
		public int VerticalResolution
		{
			get { return verticalResolutionValue; }
			set
			{
				if (value != verticalResolutionValue)
				{
					verticalResolutionValue = value;
					NotifyPropertyChanged("VerticalResolution");
				}
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
