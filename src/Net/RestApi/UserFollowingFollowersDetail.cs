using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// One entry of a user's following, followers or ignores list.
	/// </summary>
	public class UserFollowingFollowersDetail : INotifyPropertyChanged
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

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
