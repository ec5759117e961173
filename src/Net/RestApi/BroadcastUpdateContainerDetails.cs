/*
 * A JSON wrapper object whose "broadcast" key must be present and non-null. Otherwise Json.NET
 * fails the deserialization.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	public class BroadcastUpdateContainerDetails : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private BroadcastUpdateDetails broadcastValue;
		[JsonProperty("broadcast", Required = Required.Always)]
		public BroadcastUpdateDetails Broadcast
		{
			get { return broadcastValue; }
			// Unlike the string setters elsewhere, this one raises PropertyChanged on every
			// assignment, even of the same reference.
			set
			{
				broadcastValue = value;
				NotifyPropertyChanged("Broadcast");
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
