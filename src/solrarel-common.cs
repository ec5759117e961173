/*
 * Two pieces live here. The first is a fixed set of named string constants for events, which can
 * be used wherever a string is expected or given a process-id suffix. The second is a User model
 * that wraps the REST API user, raises change notifications on the UI dispatcher, and keeps
 * follow, ignore and wallet data fresh by polling. StartPolling runs one poll at once and then one
 * every 30 seconds until StopPolling. Each poll replaces the followed and ignored sets and the
 * wallet credits with server data. It also reacts when the server's maintenance flag changes.
 */
namespace solrarel
{
	/// <summary>
	/// The constructor is private, so the static fields below are the only instances that can
	/// exist.
	/// </summary>
	class SolrarelStringConstant
	{
		private string _value;
		private SolrarelStringConstant(string value)
		{
			_value = value;
		}

		/// <summary>
		/// Lets a constant be passed directly where a string parameter is expected.
		/// </summary>
		public static implicit operator string(SolrarelStringConstant c)
		{
			return c.ToString();
		}

		public string FormatWithPID(int pid)
		{
			// With pid 1234 this gives "SolrarelEvtHeartbeat_1234".
			return string.Format("{0}_{1}", this, pid);
		}

		public override string ToString()
		{
			return _value;
		}

		public static readonly SolrarelStringConstant kSolrarelEvtCheckConfiguration = new SolrarelStringConstant("SolrarelEvtCheckConfiguration");
		public static readonly SolrarelStringConstant kSolrarelEvtEnableAutoReaction = new SolrarelStringConstant("SolrarelEvtEnableAutoReaction");
		public static readonly SolrarelStringConstant kSolrarelEvtDisableAutoReaction = new SolrarelStringConstant("SolrarelEvtDisableAutoReaction");
		public static readonly SolrarelStringConstant kSolrarelEvtStartStreaming = new SolrarelStringConstant("SolrarelEvtStartStreaming");
		public static readonly SolrarelStringConstant kSolrarelEvtStopStreaming = new SolrarelStringConstant("SolrarelEvtStopStreaming");
		public static readonly SolrarelStringConstant kSolrarelEvtUnsupportedAspectRatio = new SolrarelStringConstant("SolrarelEvtUnsupportedAspectRatio");
		public static readonly SolrarelStringConstant kSolrarelEvtSettings = new SolrarelStringConstant("SolrarelEvtSettings");
		public static readonly SolrarelStringConstant kSolrarelEvtTweetNow = new SolrarelStringConstant("SolrarelEvtTweetNow");
		public static readonly SolrarelStringConstant kSolrarelEvtConfigurationOK = new SolrarelStringConstant("SolrarelEvtConfigurationOK");
		public static readonly SolrarelStringConstant kSolrarelEvtHeartbeat = new SolrarelStringConstant("SolrarelEvtHeartbeat");
		public static readonly SolrarelStringConstant kSolrarelEvtAPIHookInstalled = new SolrarelStringConstant("SolrarelAPIHookInstalled");
		public static readonly SolrarelStringConstant kSolrarelEvtToggleOverlay = new SolrarelStringConstant("SolrarelEvtToggleOverlay");
	}
}

namespace solrarel
{
	using Solrarel;
	using Solrarel.Diagnostics;
	using Solrarel.Net.RestApi;
	using Solrarel.UIDependencies;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows.Threading;

	/// <summary>
	/// Wraps the API user and supplies change notifications for its derived properties. The poll
	/// fields are static, so every User instance shares one poll loop.
	/// </summary>
	public class User : INotifyPropertyChanged
	{
		private static readonly TimeSpan kPollInterval = TimeSpan.FromSeconds(30);

		private Solrarel.Net.RestApi.User apiUserValue;

		private HashSet<string> _followedUsers;
		private HashSet<string> _ignoredUsers;
		private long? _walletCredits;

		private static CancellationTokenSource _pollCancelSource;
		private static SolrarelTimer _pollTimer;

		public event PropertyChangedEventHandler PropertyChanged;

		public Solrarel.Net.RestApi.User ApiUser
		{
			get => apiUserValue;
			// Each property listed here reads through ApiUser, so replacing the object must raise
			// a notification for every one of them. A property missing from this list would keep
			// showing the old user's value.
			set
			{
				apiUserValue = value;
				NotifyPropertyChanged("CAID");
				NotifyPropertyChanged("StageID");
				NotifyPropertyChanged("Username");
				NotifyPropertyChanged("Email");
				NotifyPropertyChanged("EmailVerified");
				NotifyPropertyChanged("Badge");
				NotifyPropertyChanged("CanBroadcast");
				NotifyPropertyChanged("AvatarImagePath");
				NotifyPropertyChanged("ConnectedAccounts");
				NotifyPropertyChanged("AutoTweet");
			}
		}

		public string CAID => ApiUser?.CAID;

		public string StageID => ApiUser?.StageID;

		public string Username => ApiUser?.Username;

		public string Email => ApiUser?.Email;

		public string Badge => ApiUser?.Badge;

		public bool EmailVerified => ApiUser?.EmailVerified ?? false;

		public bool CanBroadcast => ApiUser?.CanBroadcast ?? false;

		public string AvatarImagePath => ApiUser?.AvatarImagePath;

		public UserIdentitiesDetail ConnectedAccounts
		{
			get => ApiUser?.ConnectedAccounts;
			// A null ApiUser makes the assignment a silent no-op rather than an error.
			set { if (ApiUser != null) { ApiUser.ConnectedAccounts = value; } }
		}

		public delegate void FollowedUsersUpdatedDelegate();

		public event FollowedUsersUpdatedDelegate FollowedUsersUpdated;

		public delegate void IgnoredUsersUpdatedDelegate();

		public event IgnoredUsersUpdatedDelegate IgnoredUsersUpdated;

		public delegate void WalletUpdatedDelegate();

		public event WalletUpdatedDelegate WalletUpdated;

		public bool MaintenanceMode { get; private set; }

		public HashSet<string> FollowedUsers
		{
			get => _followedUsers;
			private set
			{
				_followedUsers = value;
				// Dispatcher.Invoke runs the handlers on the UI thread and blocks the caller until
				// they finish.
				UIApp.Current.Dispatcher.Invoke(() => FollowedUsersUpdated?.Invoke());
			}
		}

		public HashSet<string> IgnoredUsers
		{
			get => _ignoredUsers;
			private set
			{
				_ignoredUsers = value;
				UIApp.Current.Dispatcher.Invoke(() => IgnoredUsersUpdated?.Invoke());
			}
		}

		public long? WalletCredits
		{
			get => _walletCredits;
			private set
			{
				// Credits can be set to a value but never cleared back to null. PollInfoAsync
				// relies on this, using null to mean "no wallet fetched yet".
				if (!value.HasValue)
				{
					throw new ArgumentNullException("Can't remove value from cumulative credits");
				}
				_walletCredits = value;
				UIApp.Current.Dispatcher.Invoke(() => WalletUpdated?.Invoke());
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			UIApp.Current.Dispatcher.Invoke(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
		}

		/// <summary>
		/// The sets start null and are only assigned by a successful poll, so this needs a poll to
		/// have completed first. The update event fires even when nothing changed.
		/// </summary>
		public void SetFollowed(string caid, bool isFollowed)
		{
			bool wasFollowed = _followedUsers.Contains(caid);
			if (isFollowed && !wasFollowed)
			{
				_followedUsers.Add(caid);
			}
			else if (!isFollowed && wasFollowed)
			{
				_followedUsers.Remove(caid);
			}
			UIApp.Current.Dispatcher.Invoke(() => FollowedUsersUpdated?.Invoke());
		}

		public void SetIgnored(string caid, bool isIgnored)
		{
			bool wasIgnored = _ignoredUsers.Contains(caid);
			if (isIgnored && !wasIgnored)
			{
				// Ignoring a user also unfollows them, so FollowedUsersUpdated fires before
				// IgnoredUsersUpdated.
				SetFollowed(caid, false);
				_ignoredUsers.Add(caid);
			}
			else if (!isIgnored && wasIgnored)
			{
				_ignoredUsers.Remove(caid);
			}
			UIApp.Current.Dispatcher.Invoke(() => IgnoredUsersUpdated?.Invoke());
		}

		/// <summary>
		/// Sends the whole ApiUser back to the server. Failures are only logged, so the caller
		/// cannot tell whether the save succeeded.
		/// </summary>
		public async Task Update()
		{
			try
			{
				await Api.PutUserAsync(new UserDetails
				{
					User = ApiUser
				}, SolrarelUser.AccessToken, SolrarelUser.Credential);
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}
		}

		public void StartPolling()
		{
			// A non-null cancel source marks polling as active, so repeated calls do nothing.
			if (_pollCancelSource == null)
			{
				_pollCancelSource = new CancellationTokenSource();
				PollInfoAsync(null, null);
				_pollTimer = SolrarelTimer.RegisterTimer(kPollInterval, async delegate(object sender, EventArgs e)
				{
					await PollInfoAsync(sender, e);
				}, DispatcherPriority.Normal, true, true);
			}
		}

		public void StopPolling()
		{
			if (_pollCancelSource != null)
			{
				// The timer is stopped first so no new poll starts. Cancelling afterwards makes an
				// in-flight poll drop its results. Setting the source to null lets StartPolling
				// start again.
				_pollTimer.Invalidate();
				_pollTimer = null;
				_pollCancelSource.Cancel();
				_pollCancelSource.Dispose();
				_pollCancelSource = null;
			}
		}

		private async Task PollInfoAsync(object sender, EventArgs e)
		{
			try
			{
				// The token is captured before the awaits, so a StopPolling that happens during
				// the requests is still seen afterwards.
				CancellationToken cancelToken = _pollCancelSource.Token;
				Task<UserFollowingFollowersDetail[]> followedCaidsTask = Api.GetUserFollowingAsync(CAID, SolrarelUser.AccessToken, SolrarelUser.Credential);
				Task<UserFollowingFollowersDetail[]> ignoredCaidsTask = Api.GetUserIgnoresAsync(CAID, SolrarelUser.AccessToken, SolrarelUser.Credential);
				Task<WalletDetails> getWalletTask = Solrarel.Net.RestApi.PaymentsApi.GetStoreWalletAsync(SolrarelUser.AccessToken, SolrarelUser.Credential);
				long cumulativeCredits = 0L;
				bool maintenanceMode = false;
				try
				{
					// The three requests run concurrently. A failure in one is swallowed here so
					// that each task's own outcome can be checked below, and a single failed
					// request does not discard the others.
					await Task.WhenAll(followedCaidsTask, ignoredCaidsTask, getWalletTask);
				}
				catch (Exception)
				{
				}
				if (cancelToken.IsCancellationRequested)
				{
					return;
				}
				if (followedCaidsTask.GetIsCompletedSuccessfully())
				{
					FollowedUsers = followedCaidsTask.Result.Select((UserFollowingFollowersDetail x) => x.CAID).ToHashSet();
				}
				else
				{
					Log.Debug("Failed to fetch followed users list");
				}
				if (ignoredCaidsTask.GetIsCompletedSuccessfully())
				{
					IgnoredUsers = ignoredCaidsTask.Result.Select((UserFollowingFollowersDetail x) => x.CAID).ToHashSet();
				}
				else
				{
					Log.Debug("Failed to fetch ignored users list");
				}
				if (getWalletTask.GetIsCompletedSuccessfully())
				{
					// Captured before WalletCredits is assigned, so it is true only on the first
					// successful wallet fetch.
					bool wasCumulativeCreditsNull = !WalletCredits.HasValue;
					cumulativeCredits = getWalletTask.Result.CumulativeCredits;
					maintenanceMode = getWalletTask.Result.MaintenanceMode;
					WalletCredits = cumulativeCredits;
					// MaintenanceMode starts false, so a first poll that reports false triggers
					// nothing. The notifications below fire only on an actual change.
					if (maintenanceMode != MaintenanceMode)
					{
						MaintenanceMode = maintenanceMode;
						InjectedGame capturedGame = BroadcastManager.Broadcast.CapturedGame;
						if (capturedGame != null)
						{
							// When a game is captured, the overlay shows the state in place of a
							// notification window.
							UIInstructionOverlayWindow.MaintenanceMode(capturedGame, MaintenanceMode);
						}
						else if (wasCumulativeCreditsNull)
						{
							// Example: the first poll reports maintenance true and no game is
							// captured, so the notification appears 3 seconds later rather than
							// immediately.
							ThreadUtilities.Defer(TimeSpan.FromSeconds(3.0), delegate
							{
								UINotificationWindow.MaintenanceMode(MaintenanceMode);
							});
						}
						else
						{
							UINotificationWindow.MaintenanceMode(MaintenanceMode);
						}
						WalletUpdated?.Invoke();
					}
				}
				else
				{
					Log.Debug("Failed to fetch wallet");
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}

		/// <summary>
		/// True only when a Twitter entry exists and its Reauthorize is false. A null anywhere in
		/// the chain gives false.
		/// </summary>
		public bool CanTweet => ConnectedAccounts?.Twitter?.Reauthorize == false;

		public bool AutoTweet
		{
			get => ApiUser?.TwitterAutoPostOnline ?? false;
			set
			{
				// Unlike the getter, which falls back to false, the setter refuses to work without
				// an ApiUser because there is nowhere to store the value.
				if (ApiUser == null)
				{
					throw new InvalidOperationException("ApiUser is currently null");
				}
				ApiUser.TwitterAutoPostOnline = value;
				NotifyPropertyChanged("AutoTweet");
			}
		}

		public bool IsFacebookConnected => ConnectedAccounts?.Facebook != null;
	}
}
