using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// The operating system's name and version.
	/// </summary>
	public class SysOSDetails : INotifyPropertyChanged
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

		private string versionValue;
		[JsonProperty("version")]
		public string Version
		{
			get { return versionValue; }
			set
			{
				if (!String.Equals(value, versionValue, StringComparison.Ordinal))
				{
					versionValue = value;
					NotifyPropertyChanged("Version");
				}
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
