/*
 * Keeps one shared main window and shows or closes it. The window is created lazily by the factory
 * passed to Init and stored in MainWindow.
 */
namespace Solrarel.UIDependencies
{
	using System;
	using solrarel;
	using Solrarel.Diagnostics;

	public class UISolrarelMainWindowController
	{
		public static void Init(Func<IUISolrarelMainWindow> fnMainWindowFactory)
		{
			UISolrarelMainWindowController.fnMainWindowFactory = fnMainWindowFactory;
		}

		public static IUISolrarelMainWindow MainWindow { get; set; }

		public static void ShowMainWindow()
		{
			// BeginInvoke only queues the work on the UI dispatcher, so the window may not be
			// shown yet when ShowMainWindow returns.
			UIApp.Current.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					if (SolrarelUser.User == null)
					{
						Log.Error("Trying to show main window without a user");
						return;
					}

					// An existing window is reused; a minimized one is restored first so that Show
					// makes it visible.
					if (MainWindow == null)
					{
						MainWindow = fnMainWindowFactory();
					}
					else if (MainWindow.WindowState == System.Windows.WindowState.Minimized)
					{
						MainWindow.WindowState = System.Windows.WindowState.Normal;
					}

					MainWindow.Show();
					// Setting Topmost to true and then false brings the window to the front
					// without leaving it pinned above other windows.
					MainWindow.Topmost = true;
					MainWindow.Topmost = false;
				}));
		}

		public static void CloseMainWindow(bool shouldAnimate)
		{
			if (MainWindow != null)
			{
				if (shouldAnimate)
				{
					// Close and MainWindowDidClose run in the callback after the minimize
					// completes, so they happen later than in the unanimated branch.
					WindowVirtualMinimizer.Minimize(MainWindow.AsWindow, () =>
					{
						MainWindow.Close();
						BroadcastManager.MainWindowDidClose();
					});
				}
				else
				{
					MainWindow.Close();
					BroadcastManager.MainWindowDidClose();
				}
			}
		}

		public static void GameDidHookOrClose()
		{
			if (MainWindow != null) MainWindow.GameDidHookOrClose();
		}

		private static Func<IUISolrarelMainWindow> fnMainWindowFactory;
	}
}
