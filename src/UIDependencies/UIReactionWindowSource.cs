/*
 * Connects the reaction overlay to the UI layer in two directions. Calls from non-UI code, such as
 * drawing, posting messages, starting or stopping reaction processing and the auto-reactions flag,
 * go to delegates stored by Init. Incoming messages go the other way, through the MessageReceived
 * event. Init must run before any forwarding member is used.
 */
namespace Solrarel.UIDependencies
{
	using System;

	public static class UIReactionWindowSource
	{
		public static event MessageReceivedDelegate MessageReceived;

		/// <summary>
		/// No value is stored here. Both get and set go straight to the registered delegates, so
		/// the flag lives wherever the UI keeps it.
		/// </summary>
		public static bool AutoReactionsEnabled 
		{ 
			get => fnGetAutoReactionsEnabled(); 
			set => fnSetAutoReactionsEnabled(value); 
		}

		public static void Init(
			Action fnDrawOverlay,
			Action<string> fnPostSimpleMessage,
			Action<string> fnPostErrorMessage,
			Func<bool> fnGetAutoReactionsEnabled,
			Action<bool> fnSetAutoReactionsEnabled,
			Action fnStartProcessingReactions,
			Action fnStopProcessingReactions)
		{
			UIReactionWindowSource.fnDrawOverlay = fnDrawOverlay;
			UIReactionWindowSource.fnPostSimpleMessage = fnPostSimpleMessage;
			UIReactionWindowSource.fnPostErrorMessage = fnPostErrorMessage;
			UIReactionWindowSource.fnGetAutoReactionsEnabled = fnGetAutoReactionsEnabled;
			UIReactionWindowSource.fnSetAutoReactionsEnabled = fnSetAutoReactionsEnabled;
			UIReactionWindowSource.fnStartProcessingReactions = fnStartProcessingReactions;
			UIReactionWindowSource.fnStopProcessingReactions = fnStopProcessingReactions;
		}

		public static void DrawOverlay() => fnDrawOverlay();
		public static void PostSimpleMessage(string text) => fnPostSimpleMessage(text);
		public static void PostErrorMessage(string text) => fnPostErrorMessage(text);
		public static void StartProcessingReactions() => fnStartProcessingReactions();
		public static void StopProcessingReactions() => fnStopProcessingReactions();
		
		/// <summary>
		/// With no subscribers, the null-conditional invoke drops the message silently.
		/// </summary>
		public static void InvokeMessageReceived(IUIOverlayMessage message) => MessageReceived?.Invoke(message);

		private static Action fnDrawOverlay;
		private static Action<string> fnPostSimpleMessage;
		private static Action<string> fnPostErrorMessage;
		private static Func<bool> fnGetAutoReactionsEnabled;
		private static Action<bool> fnSetAutoReactionsEnabled;
		private static Action fnStartProcessingReactions;
		private static Action fnStopProcessingReactions;
	}
}
