/*
 * Drives the startup flows after authentication and creates the sign-in and OTP windows through
 * factories registered by Init. After sign-in, FirstLaunchFlow and RelaunchFlow initialize the
 * client and then check the user and the supported games list. Depending on the result, they show
 * the main window, show a ready notification, or start a delayed shutdown. _resendAddress links
 * the first-launch flow to ShowSignIn so a sign-out for an unverified email can offer to resend
 * verification.
 */
namespace Solrarel.UIDependencies
{
	using System;
	using System.Threading.Tasks;
	using solrarel;
	using Solrarel.Configuration;
	using Solrarel.Diagnostics;

	public class UIWindowController
	{
		/// <summary>
		/// This is the delay passed to StartShutdownSequence, leaving time to read the warning
		/// before shutdown.
		/// </summary>
		private static readonly TimeSpan kShutdownMessageDelay = TimeSpan.FromSeconds(3);

		public static void Init(Func<bool, IUIAuthenticationWindow> fnCreateAuthenticationWindow, Func<string, string, bool, IUIOTPWindow> fnCreateOTPWindow)
		{
			UIWindowController.fnCreateAuthenticationWindow = fnCreateAuthenticationWindow;
			UIWindowController.fnCreateOTPWindow = fnCreateOTPWindow;
		}

		public static void Start()
		{
			AuthenticationManager.GetInstance().Authenticate(null, null, null);
		}

		public static void FirstLaunchFlow()
		{
			UIApp.CurrentApp.InitializeClient();
			_FirstLaunchFlow();
		}

		public static void RelaunchFlow()
		{
			UIApp.CurrentApp.InitializeClient();
			_ReLaunchFlow();
		}

		internal static async Task<bool> CheckGamesList()
		{
			// This waits for the monitor's initialization; a false result means the games list is
			// unavailable.
			bool canStart = await ApplicationMonitor.InitializationTask;

			if (!canStart)
			{
				Log.Info("Supported games list is unavailable");
				UINotificationWindow.Warning(
					solrarel.Properties.Resources.NoGamesListTitle, 
					solrarel.Properties.Resources.NoGamesListMessage, 
					solrarel.Properties.Resources.NoGamesListInstruction, 
					null, true);
			}
			return canStart;
		}

		// First launch flow for a user after Authenticated.
		internal static async void _FirstLaunchFlow()
		{
			if (!SolrarelUser.User.EmailVerified)
			{
				Log.Info("Email not verified");
				// The address is kept so ShowSignIn, which runs when fromState is Authenticated,
				// can offer to resend verification after this sign-out.
				_resendAddress = SolrarelUser.User.Email;
				AuthenticationManager.GetInstance().SignOut();
				return;
			}

			// The address is cleared so a later sign-in does not offer a resend for a verified
			// user.
			_resendAddress = null;
			if (!SolrarelUser.User.CanBroadcast)
			{
				Log.Info("User cannot broadcast");

				UINotificationWindow.Warning(
					solrarel.Properties.Resources.EntertainerOnlyTitle, 
					solrarel.Properties.Resources.EnterntainerOnlyMessage,
					solrarel.Properties.Resources.EntertainerOnlyInstruction, 
					() =>
					{
						Log.Info("User clicked cannot broadcast link.");
						HttpUtilities.LaunchBrowser("https://www.streaming-service.example/golive");
					});

				AuthenticationManager.GetInstance().SignOut();
				// Signs out first, then shuts down after kShutdownMessageDelay.
				UIApp.Current.StartShutdownSequence(kShutdownMessageDelay);
				return;
			}

			var canStart = await CheckGamesList();
			if (canStart == false)
			{
				UIApp.Current.StartShutdownSequence(kShutdownMessageDelay);
				return;
			}

			UISolrarelMainWindowController.ShowMainWindow();
			_Uploads();
		}

		// Subsequent launches. Authenticated.
		internal static async void _ReLaunchFlow()
		{
			var canStart = await CheckGamesList();
			if (canStart == false)
			{
				UIApp.Current.StartShutdownSequence(kShutdownMessageDelay);
				return;
			}

			// The main window opens if the ShowWindow argument is set, no camera is selected, or
			// the selected microphone is invalid. Otherwise only the ready-to-broadcast
			// notification appears. Every path that gets past the games check calls _Uploads.
			if (AppArgs.ShowWindow)
			{
				UISolrarelMainWindowController.ShowMainWindow();
				_Uploads();
				return;
			}

			if ((AudioVisualDevices.SelectedCameraName == AudioVisualDevices.NoCameraSelected) || !AudioVisualDevices.IsSelectedMicValid())
			{
				UISolrarelMainWindowController.ShowMainWindow();
				_Uploads();
				return;
			}

			UINotificationWindow.ReadyToBroadcastNotification();
			_Uploads();
		}

		internal static void _Uploads()
		{
			// When DisableUpload is set, both system data gathering and the log upload are
			// skipped.
			if (!LucioConfig.Profiles.Active.Logging.DisableUpload)
			{
				SystemInfo.GatherSystemDataAsync();
				Log.UploadAsync(true);
			}
		}

		public static void ShowSignIn(AuthenticationState fromState)
		{
			// Authenticating maps to a failed attempt, and Authenticated maps to a sign-out after
			// success; any other state sets neither flag.
			bool wasFailed = fromState == AuthenticationState.Authenticating;
			bool wasAuthenticated = fromState == AuthenticationState.Authenticated;
			// Invoke blocks until the window is created on the UI thread, and each call replaces
			// _authenticationWindow with a new window.
			UIApp.Current.Dispatcher.Invoke(() =>
			{
				{
					_authenticationWindow = fnCreateAuthenticationWindow(wasFailed);
					_authenticationWindow.Show();

					if (wasAuthenticated && !string.IsNullOrEmpty(_resendAddress))
						_authenticationWindow.ShowResendVerification(_resendAddress);
				}
			});
		}

		internal static void ShowOTP(string username, string password, bool wasFailed)
		{
			// The OTP window is not kept in a field, so nothing here can reach it later.
			fnCreateOTPWindow(username, password, wasFailed).Show();
		}

		internal static void ShowResendVerification(string userEmail)
		{
			// Opens a fresh window that is not marked as failed, then switches it to the resend
			// view for this address.
			_authenticationWindow = fnCreateAuthenticationWindow(false); 
			_authenticationWindow.Show();
			_authenticationWindow.ShowResendVerification(userEmail);
		}

		internal static void ShowTooManyRequestsMessage()
		{
			// Opens a fresh window that is not marked as failed, then shows the too-many-requests
			// message in it.
			_authenticationWindow = fnCreateAuthenticationWindow(false);
			_authenticationWindow.Show();
			_authenticationWindow.ShowTooManyRequestsMessage();
		}

		private static Func<bool, IUIAuthenticationWindow> fnCreateAuthenticationWindow;
		private static Func<string, string, bool, IUIOTPWindow>  fnCreateOTPWindow;

		private static IUIAuthenticationWindow _authenticationWindow;
		private static string _resendAddress;
	}
}
