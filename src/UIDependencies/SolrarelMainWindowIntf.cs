/*
 * Interfaces over the application object and its windows. They cover the app's dispatcher,
 * cancellation token, startup, shutdown, reset and tray icon, along with the sign-in, main, OTP,
 * instruction overlay and viewer list windows. Overlay messages build their own controls.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Solrarel.UIDependencies
{
    /// <summary>
    /// Handler type for overlay messages; each message arrives as an IUIOverlayMessage.
    /// </summary>
    public delegate void MessageReceivedDelegate(IUIOverlayMessage message);

    public interface IUIApp
    {
        event ExitEventHandler Exit;

        Dispatcher Dispatcher { get; }
        CancellationToken ApplicationCancellationToken { get; }

        void InitializeClient();
        void StartShutdownSequence();
        void StartShutdownSequence(TimeSpan waitTime);

        void ResetClient();

        void CreateSystemTrayIcon();
        void RemoveSystemTrayIcon();
    }

    public interface IUIAuthenticationWindow
    {
        void ShowResendVerification(string userEmail);

        void ShowTooManyRequestsMessage();

        void Show();
    }

    public delegate void BroadcastNameChanged(string broadcastName);

    public interface IUISolrarelMainWindow
    {
        Boolean Topmost { get; set; }
        WindowState WindowState { get; set; }

        void Show();
        void Close();

        void GameDidHookOrClose();

        void RefreshSettingsTabPanel();

        /// <summary>
        /// Returns the same window as a WPF Window, for APIs that take that type.
        /// </summary>
        Window AsWindow { get; }

        IUIViewerListWindow ViewerListWindow { get; }
    }

    public interface IUIInstructionOverlayWindow
    {
        void Close();
    }

    public interface IUIOTPWindow
    {
        void Show();
    }

    /// <summary>
    /// Each message builds two views: a UserControl for the overlay and an IUILucioReaction.
    /// </summary>
    public interface IUIOverlayMessage
    {
        UserControl BuildOverlayControl();

        IUILucioReaction BuildLucioControl();
    }

    public interface IUIPublisher
    {
        string CAID { get; set; }
    }

    public interface IUIReaction
    {
        IUIPublisher Publisher { get; set; }
    }

    public interface IUIViewerListWindow
    {
        Boolean Focus();

        void Show();
    }
}
