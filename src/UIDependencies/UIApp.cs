/*
 * Exposes the current app, version, log folder and connection checks as static members backed by
 * delegates that the UI layer supplies through Init. Init must run first, because until then every
 * field is null and any member throws NullReferenceException. Nothing is cached, so each read
 * calls its delegate again.
 */
namespace Solrarel.UIDependencies
{
	using System;
	using System.Threading.Tasks;

	public class UIApp
	{
		public static void Init(
			Func<IUIApp> fnGetCurrent,
			Func<string> fnGetVersion,
			Func<string> fnGetLogDirectory,
			Func<bool> fnCheckSolrarelConnection,
			Func<Task<bool>> fnCheckInternetConnectionAsync,
			Func<string> fnGetkSelfUpdateArg)
		{
			UIApp.fnGetCurrent = fnGetCurrent;
			UIApp.fnGetVersion = fnGetVersion;
			UIApp.fnGetLogDirectory = fnGetLogDirectory;
			UIApp.fnCheckSolrarelConnection = fnCheckSolrarelConnection;
			UIApp.fnCheckInternetConnectionAsync = fnCheckInternetConnectionAsync;
			UIApp.fnGetkSelfUpdateArg = fnGetkSelfUpdateArg;
		}

		public static IUIApp Current => fnGetCurrent();
		/// <summary>
		/// Returns the same object as Current under a second name.
		/// </summary>
		public static IUIApp CurrentApp => Current;
		public static string kSelfUpdateArg => fnGetkSelfUpdateArg();

		public static string Version                                => fnGetVersion();
		public static string LogDirectory                           => fnGetLogDirectory();
		public static bool CheckSolrarelConnection()                => fnCheckSolrarelConnection();
		/// <summary>
		/// Awaits the task produced by the registered delegate, so a fault in that task surfaces
		/// here.
		/// </summary>
		public static async Task<bool> CheckInternetConnectionAsync() => await fnCheckInternetConnectionAsync();

		private static Func<IUIApp>    fnGetCurrent;
		private static Func<string>    fnGetVersion;
		private static Func<string>    fnGetLogDirectory;
		private static Func<bool>      fnCheckSolrarelConnection;
		private static Func<Task<bool>> fnCheckInternetConnectionAsync;
		private static Func<string>    fnGetkSelfUpdateArg;
	}
}
