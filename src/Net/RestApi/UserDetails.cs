using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// The container a user is read and written in: {"user":{...}}.
	/// </summary>
	public class UserDetails : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private User userValue;
		[JsonProperty("user")]
		public User User
		{
			get { return userValue; }
			set
			{
				userValue = value;
				NotifyPropertyChanged("User");
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
