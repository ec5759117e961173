/*
 * Routes overlay notifications about an InjectedGame to handlers that the UI layer registers. Init
 * stores one delegate per notification in static fields, and each public method forwards its
 * arguments to the matching field unchanged. Init must run before any forwarding method is called,
 * because an unset field is null and invoking it throws NullReferenceException. A later Init call
 * replaces every handler at once.
 */
namespace Solrarel.UIDependencies
{
	using System;
	using solrarel;
	using Solrarel.Net.RestApi;

	public static class UIInstructionOverlayWindow
	{
		/// <summary>
		/// Each argument is stored exactly as given and null is not rejected, so a null handler
		/// fails only when its forwarding method is called.
		/// </summary>
		public static void Init(
			Func<IUIInstructionOverlayWindow> fnCreateInstructionOverlayWindow,
			Action<InjectedGame> fnPreparingStream,
			Action<InjectedGame> fnReadyToBroadcast,
			Action<InjectedGame> fnOnline,
			Action<InjectedGame> fnGameAdded,
			Action<InjectedGame, ProductVersionDetails> fnSoftwareUpdateNotification,
			Action<InstructionOverlayFn, InjectedGame> fnRenderInstruction,
			Action<InjectedGame, bool> fnMaintenanceMode,
			Action<InjectedGame> fnUnsupportedAspectRatio,
			Action<InjectedGame> fnAVDevicesNotSet,
			Action<InjectedGame> fnCameraIsBusy,
			Action<InjectedGame, string, string, string> fnBroadcastFailed,
			Action<InjectedGame> fnOffline)
		{
			UIInstructionOverlayWindow.fnCreateInstructionOverlayWindow = fnCreateInstructionOverlayWindow;
			UIInstructionOverlayWindow.fnPreparingStream = fnPreparingStream;
			UIInstructionOverlayWindow.fnReadyToBroadcast = fnReadyToBroadcast;
			UIInstructionOverlayWindow.fnOnline = fnOnline;
			UIInstructionOverlayWindow.fnGameAdded = fnGameAdded;
			UIInstructionOverlayWindow.fnSoftwareUpdateNotification = fnSoftwareUpdateNotification;
			UIInstructionOverlayWindow.fnRenderInstruction = fnRenderInstruction;
			UIInstructionOverlayWindow.fnMaintenanceMode = fnMaintenanceMode;
			UIInstructionOverlayWindow.fnUnsupportedAspectRatio = fnUnsupportedAspectRatio;
			UIInstructionOverlayWindow.fnAVDevicesNotSet = fnAVDevicesNotSet;
			UIInstructionOverlayWindow.fnCameraIsBusy = fnCameraIsBusy;
			UIInstructionOverlayWindow.fnBroadcastFailed = fnBroadcastFailed;
			UIInstructionOverlayWindow.fnOffline = fnOffline;
		}

		/// <summary>
		/// This is a caller-defined step that takes an overlay window and a game. RenderInstruction
		/// passes the step itself, not its result, so the registered handler decides when and
		/// whether it runs.
		/// </summary>
		public delegate void InstructionOverlayFn(IUIInstructionOverlayWindow w, InjectedGame game);

		public static void RenderInstruction(InstructionOverlayFn fn, InjectedGame g) => fnRenderInstruction(fn, g);

		public static void PreparingStream(InjectedGame g)     => fnPreparingStream(g);
		public static void ReadyToBroadcast(InjectedGame g)    => fnReadyToBroadcast(g);
		public static void Online(InjectedGame g)              => fnOnline(g);
		public static void GameAdded(InjectedGame game)        => fnGameAdded(game);
		public static void SoftwareUpdateNotification(InjectedGame g, ProductVersionDetails version) => fnSoftwareUpdateNotification(g, version);
		/// <summary>
		/// One handler receives both true and false. This class keeps no maintenance state of its
		/// own.
		/// </summary>
		public static void MaintenanceMode(InjectedGame g, bool isInMaintenance)    => fnMaintenanceMode(g, isInMaintenance);
		public static void UnsupportedAspectRatio(InjectedGame g)    => fnUnsupportedAspectRatio(g);
		public static void AVDevicesNotSet(InjectedGame g)           => fnAVDevicesNotSet(g);
		public static void CameraIsBusy(InjectedGame g)              => fnCameraIsBusy(g);
		/// <summary>
		/// Omitted text arguments reach the handler as empty strings, not null. For example,
		/// BroadcastFailed(g, "x") delivers "x", "" and "".
		/// </summary>
		public static void BroadcastFailed(InjectedGame g, string message = "", string subtext = "", string settingsText = "") => fnBroadcastFailed(g, message, subtext, settingsText);
		public static void Offline(InjectedGame g)             => fnOffline(g);

		/// <summary>
		/// These fields stay null until Init assigns them.
		/// </summary>
		private static Func<IUIInstructionOverlayWindow>                   fnCreateInstructionOverlayWindow;
		private static Action<InjectedGame>                                 fnPreparingStream;
		private static Action<InjectedGame>                                 fnReadyToBroadcast;
		private static Action<InjectedGame>                                 fnOnline;
		private static Action<InjectedGame>                                 fnGameAdded;
		private static Action<InjectedGame, ProductVersionDetails>          fnSoftwareUpdateNotification;
		private static Action<InstructionOverlayFn, InjectedGame>           fnRenderInstruction;
		private static Action<InjectedGame, bool>                           fnMaintenanceMode;
		private static Action<InjectedGame>                                 fnUnsupportedAspectRatio;
		private static Action<InjectedGame>                                 fnAVDevicesNotSet;
		private static Action<InjectedGame>                                 fnCameraIsBusy;
		private static Action<InjectedGame, string, string, string>         fnBroadcastFailed;
		private static Action<InjectedGame>                                 fnOffline;
	}
}
