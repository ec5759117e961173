using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// The service's record of a user. ConnectedAccounts is not on the wire: it is filled from
	/// the user's identities after they are fetched.
	/// </summary>
	public class User : INotifyPropertyChanged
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

		private string stageIDValue;
		[JsonProperty("stage_id")]
		public string StageID
		{
			get { return stageIDValue; }
			set
			{
				if (!String.Equals(value, stageIDValue, StringComparison.Ordinal))
				{
					stageIDValue = value;
					NotifyPropertyChanged("StageID");
				}
			}
		}

		private string usernameValue;
		[JsonProperty("username")]
		public string Username
		{
			get { return usernameValue; }
			set
			{
				if (!String.Equals(value, usernameValue, StringComparison.Ordinal))
				{
					usernameValue = value;
					NotifyPropertyChanged("Username");
				}
			}
		}

		private string emailValue;
		[JsonProperty("email")]
		public string Email
		{
			get { return emailValue; }
			set
			{
				if (!String.Equals(value, emailValue, StringComparison.Ordinal))
				{
					emailValue = value;
					NotifyPropertyChanged("Email");
				}
			}
		}

		private string badgeValue;
		[JsonProperty("badge")]
		public string Badge
		{
			get { return badgeValue; }
			set
			{
				if (!String.Equals(value, badgeValue, StringComparison.Ordinal))
				{
					badgeValue = value;
					NotifyPropertyChanged("Badge");
				}
			}
		}

		private bool emailVerifiedValue;
		[JsonProperty("email_verified")]
		public bool EmailVerified
		{
			get { return emailVerifiedValue; }
			set
			{
				if (value != emailVerifiedValue)
				{
					emailVerifiedValue = value;
					NotifyPropertyChanged("EmailVerified");
				}
			}
		}

		private bool canBroadcastValue;
		[JsonProperty("can_broadcast")]
		public bool CanBroadcast
		{
			get { return canBroadcastValue; }
			set
			{
				if (value != canBroadcastValue)
				{
					canBroadcastValue = value;
					NotifyPropertyChanged("CanBroadcast");
				}
			}
		}

		private string avatarImagePathValue;
		[JsonProperty("avatar_image_path")]
		public string AvatarImagePath
		{
			get { return avatarImagePathValue; }
			set
			{
				if (!String.Equals(value, avatarImagePathValue, StringComparison.Ordinal))
				{
					avatarImagePathValue = value;
					NotifyPropertyChanged("AvatarImagePath");
				}
			}
		}

		private UserIdentitiesDetail connectedAccountsValue;
		[JsonIgnore]
		public UserIdentitiesDetail ConnectedAccounts
		{
			get { return connectedAccountsValue; }
			set
			{
				connectedAccountsValue = value;
				NotifyPropertyChanged("ConnectedAccounts");
			}
		}

		private bool twitterAutoPostOnlineValue;
		[JsonProperty("twitter_auto_post_online")]
		public bool TwitterAutoPostOnline
		{
			get { return twitterAutoPostOnlineValue; }
			set
			{
				if (value != twitterAutoPostOnlineValue)
				{
					twitterAutoPostOnlineValue = value;
					NotifyPropertyChanged("TwitterAutoPostOnline");
				}
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
