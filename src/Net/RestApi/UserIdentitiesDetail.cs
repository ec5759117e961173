using System;
using System.ComponentModel;
using System.Linq;

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// A user's connected social accounts, one identity per provider, grouped from the identities
	/// the service lists. Built on the client only; it is never sent.
	/// </summary>
	public class UserIdentitiesDetail : INotifyPropertyChanged
	{
		public const string kTwitterProvider = "twitter";
		public const string kFacebookProvider = "facebook";

		public event PropertyChangedEventHandler PropertyChanged;

		private IdentityDetails twitterValue;
		public IdentityDetails Twitter
		{
			get { return twitterValue; }
			set
			{
				twitterValue = value;
				NotifyPropertyChanged("Twitter");
			}
		}

		private IdentityDetails facebookValue;
		public IdentityDetails Facebook
		{
			get { return facebookValue; }
			set
			{
				facebookValue = value;
				NotifyPropertyChanged("Facebook");
			}
		}

		/// <summary>
		/// Providers are matched case-insensitively; a null list gives no connected accounts.
		/// </summary>
		public static UserIdentitiesDetail FromIdentities(IdentityDetails[] identities)
		{
			Func<string, IdentityDetails> find = provider => identities?.FirstOrDefault(x => string.Equals(x.Provider, provider, StringComparison.OrdinalIgnoreCase));
			return new UserIdentitiesDetail
			{
				Twitter = find(kTwitterProvider),
				Facebook = find(kFacebookProvider)
			};
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
