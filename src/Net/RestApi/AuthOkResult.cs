/*
 * A successful authentication result that holds four string values, each raising PropertyChanged
 * only when the new value differs. It overrides no equality members, so two instances compare by
 * reference even when every field matches.
 */
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	public class AuthOkResult : IAuthResult, INotifyPropertyChanged
	{
		public AuthResultTypes ResultType
		{
			get { return AuthResultTypes.Ok; }
		}

		private string accessTokenValue;
		public string AccessToken
		{
			get { return accessTokenValue; }
			set
			{
				// The comparison is ordinal, so a change in letter case alone counts as a change.
				// Setting null over null raises nothing.
				if (!String.Equals(value, accessTokenValue, StringComparison.Ordinal))
				{
					accessTokenValue = value;
					NotifyPropertyChanged("AccessToken");
				}
			}
		}

		private string refreshTokenValue;
		public string RefreshToken
		{
			get { return refreshTokenValue; }
			set
			{
				if (!String.Equals(value, refreshTokenValue, StringComparison.Ordinal))
				{
					refreshTokenValue = value;
					NotifyPropertyChanged("RefreshToken");
				}
			}
		}

		private string caidValue;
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

		private string credentialValue;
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

		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
