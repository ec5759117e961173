using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// A credential issued to a client that is not signed in.
	/// </summary>
	public class AnonymousCredentialsResultDetails : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private string credentialValue;
		[JsonProperty("credential")]
		public string Credential
		{
			get { return credentialValue; }
			set
			{
				if (!String.Equals(value, credentialValue, StringComparison.Ordinal))
				{
					credentialValue = value;
					NotifyPropertyChanged("Credential");
				}
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
