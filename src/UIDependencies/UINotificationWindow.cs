/*
 * Holds UI callbacks in static fields and exposes them as static methods, so non-UI code can raise
 * notifications without referencing the interface layer. Init must run first to store the nine
 * delegates; after that each public method invokes its stored hook with the arguments unchanged.
 */
namespace Solrarel.UIDependencies
{
	using System;

	/// <summary>
	/// Notification hooks supplied by the interface layer; each method forwards to its hook and
	/// throws before Init.
	/// </summary>
	public static class UINotificationWindow
	{
		/// <summary>
		/// Assigns every hook in one step; calling Init again replaces all nine, and a null
		/// argument makes its method throw when called.
		/// </summary>
		public static void Init(
			Action fnReadyToBroadcastNotification,
			Action fnOffline,
			Action<string, string, string> fnBroadcastFailed,
			Action<bool> fnMaintenanceMode,
			Action<string, string, string, Action, bool> fnInfo,
			Action<string, string, string, Action, bool> fnWarning,
			Action fnStillLive,
			Action fnStillLiveNoWindow,
			Action fnLive)
		{
			UINotificationWindow.fnReadyToBroadcastNotification = fnReadyToBroadcastNotification;
			UINotificationWindow.fnOffline = fnOffline;
			UINotificationWindow.fnBroadcastFailed = fnBroadcastFailed;
			UINotificationWindow.fnMaintenanceMode = fnMaintenanceMode;
			UINotificationWindow.fnInfo = fnInfo;
			UINotificationWindow.fnWarning = fnWarning;
			UINotificationWindow.fnStillLive = fnStillLive;
			UINotificationWindow.fnStillLiveNoWindow = fnStillLiveNoWindow;
			UINotificationWindow.fnLive = fnLive;
		}

		/// <summary>
		/// Hooks run synchronously on the caller's thread, and any exception they raise passes
		/// straight to the caller.
		/// </summary>
		public static void ReadyToBroadcastNotification() => fnReadyToBroadcastNotification();
		public static void Offline() => fnOffline();
		/// <summary>
		/// Omitted texts arrive as empty strings, never null.
		/// </summary>
		public static void BroadcastFailed(string message = "", string subtext = "", string instruction = "") => fnBroadcastFailed(message, subtext, instruction);
		public static void MaintenanceMode(bool isInMaintenance) => fnMaintenanceMode(isInMaintenance);
		/// <summary>
		/// Action may be null, as the sign-in flow passes; autoDismiss defaults to true.
		/// </summary>
		public static void Info(string title, string message, string instruction, Action action, bool autoDismiss = true) => fnInfo(title, message, instruction, action, autoDismiss);
		/// <summary>
		/// Unlike BroadcastFailed, omitted instruction and action reach the hook as null, so
		/// Warning hooks must accept a null instruction as well as a null action.
		/// </summary>
		public static void Warning(string title, string message, string instruction = null, Action action = null, bool autoDismiss = true) => fnWarning(title, message, instruction, action, autoDismiss);
		public static void StillLive() => fnStillLive();
		public static void StillLiveNoWindow() => fnStillLiveNoWindow();
		public static void Live() => fnLive();

		/// <summary>
		/// Set only by Init and shared process-wide because the fields are static.
		/// </summary>
		private static Action fnReadyToBroadcastNotification;
		private static Action fnOffline;
		private static Action<string, string, string> fnBroadcastFailed;
		private static Action<bool> fnMaintenanceMode;
		private static Action<string, string, string, Action, bool> fnInfo;
		private static Action<string, string, string, Action, bool> fnWarning;
		private static Action fnStillLive;
		private static Action fnStillLiveNoWindow;
		private static Action fnLive;
	}
}
