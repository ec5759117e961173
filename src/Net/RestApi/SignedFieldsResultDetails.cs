using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// Where a file upload goes: the URL to post the form to and the form fields to send with
	/// the file.
	/// </summary>
	public class SignedFieldsResultDetails : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private string urlValue;
		[JsonProperty("url")]
		public string Url
		{
			get { return urlValue; }
			set
			{
				if (!String.Equals(value, urlValue, StringComparison.Ordinal))
				{
					urlValue = value;
					NotifyPropertyChanged("Url");
				}
			}
		}

		private Dictionary<string, string> fieldsValue;
		[JsonProperty("fields")]
		public Dictionary<string, string> Fields
		{
			get { return fieldsValue; }
			set
			{
				fieldsValue = value;
				NotifyPropertyChanged("Fields");
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
