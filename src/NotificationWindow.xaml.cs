/*
 * Shows small toast-style notification windows in the bottom-right corner of the primary screen.
 * Each public static method picks an icon resource and texts, creates a window through the private
 * constructor, fills it with InitializeNotification and shows it. When the window loads, it
 * positions itself from the screen's working area. If auto-dismiss is on, it fades out and closes
 * six seconds later. If a click action is supplied, a mouse-up on the window dismisses it and runs
 * the action once.
 */
using Solrarel.UIDependencies;
using System.Windows;
using System.Windows.Media;
using System.Threading.Tasks;
using System;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace solrarel
{
    /// <summary>
    /// Interaction logic for NotificationWindow.xaml
    /// </summary>
    public partial class NotificationWindow : Window
    {
        private NotificationWindow()
        {
            InitializeComponent();
            // Positioning is deferred to Loaded because ActualWidth, ActualHeight and the
            // PresentationSource are only available once the window has been laid out and shown.
            Loaded += NotificationWindow_Loaded;
        }

        private static Once _once = new Once();
        private bool _autoDismiss = true;
        private Action _action;

        /// <summary>
        /// Must run before Show, since the Loaded handler reads _autoDismiss and the overlay must
        /// already be in Container when layout sizes the window.
        /// </summary>
        private void InitializeNotification(ImageSource img, string notification, string notificationSubText, string instruction, Action action, bool autoDismiss = true)
        {
            MessageOverlay overlay = new MessageOverlay(img);
            overlay.MessageText.Text = notification;
            overlay.SubText.Text = notificationSubText;
            // Null or blank instructions become an empty line, so callers such as MaintenanceMode
            // can pass null.
            overlay.SettingsText.Text = string.IsNullOrWhiteSpace(instruction) ? string.Empty : instruction;

            // The click handler is only attached when there is an action, so _action is never null
            // when NotificationWindow_MouseUp runs.
            if (action != null)
            {
                _action = action;
                MouseUp += NotificationWindow_MouseUp;
            }

            Container.Children.Add(overlay);

            _autoDismiss = autoDismiss;
        }

        private void NotificationWindow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // With auto-dismiss on, the window is hidden and the timer closes it later; otherwise
            // nothing else would close it, so it is closed here.
            if (_autoDismiss)
                Visibility = Visibility.Hidden;
            else
                Close();
            // Detaching before invoking means the action runs at most once for this window.
            MouseUp -= NotificationWindow_MouseUp;
            _action.Invoke();
        }

        /// <summary>
        /// The following factories all use auto-dismiss and no click action. Only their icon
        /// resource and texts differ.
        /// </summary>
        public static void ReadyToBroadcastNotification()
        {
            var img = (DrawingImage)System.Windows.Application.Current.FindResource("logo");

            var notification = new NotificationWindow();
            notification.InitializeNotification(img, solrarel.Properties.Resources.ReadyToStream, solrarel.Properties.Resources.TxtRTSStartNowOrInGame,
                string.Empty, null, true);
            notification.Show();
        }

        public static void Offline()
        {
            var img = (DrawingImage)System.Windows.Application.Current.FindResource("popover_done");

            var notification = new NotificationWindow();
            notification.InitializeNotification(img, solrarel.Properties.Resources.OfflineMessage, string.Empty, string.Empty, null, true);
            notification.Show();
        }

        /// <summary>
        /// Blank arguments fall back to the generic failure title and message from resources. For
        /// example, BroadcastFailed("", "x") shows the default title with subtext "x".
        /// </summary>
        public static void BroadcastFailed(string message = "", string subtext = "", string instruction = "")
        {
            var img = (DrawingImage)System.Windows.Application.Current.FindResource("warning");

            var notification = new NotificationWindow();
            message = string.IsNullOrWhiteSpace(message) ? solrarel.Properties.Resources.FailedBroadcastTitle : message;
            subtext = string.IsNullOrWhiteSpace(subtext) ? solrarel.Properties.Resources.FailedBroadcastMessage : subtext;
            instruction = string.IsNullOrWhiteSpace(instruction) ? string.Empty : instruction;

            notification.InitializeNotification(img, message, subtext, instruction, null, true);
            notification.Show();
        }

        /// <summary>
        /// A true argument shows the warning icon with the maintenance texts. A false argument
        /// shows the logo with the maintenance-over texts.
        /// </summary>
        public static void MaintenanceMode(bool isInMaintenance)
        {
            ImageSource src;
            string message;
            string submessage;

            if(isInMaintenance)
            {
                src = (DrawingImage)System.Windows.Application.Current.FindResource("warning");
                message = solrarel.Properties.Resources.MaintenanceModeTitle;
                submessage = solrarel.Properties.Resources.MaintenanceModeMessage;
            }
            else
            {
                src = (DrawingImage)System.Windows.Application.Current.FindResource("logo");
                message = solrarel.Properties.Resources.MaintenanceModeOverTitle;
                submessage = solrarel.Properties.Resources.MaintenanceModeOverMessage;
            }

            var notification = new NotificationWindow();
            notification.InitializeNotification(src, message, submessage, null, null, true);
            notification.Show();
        }

        /// <summary>
        /// Info and Warning differ only in the icon. They are the two factories that pass through a
        /// caller-supplied action and autoDismiss flag.
        /// </summary>
        public static void Info(string title, string message, string instruction = null, Action action = null, bool autoDismiss = true)
        {

            var img = (DrawingImage)System.Windows.Application.Current.FindResource("logo");

            var notification = new NotificationWindow();
            notification.InitializeNotification(img, title, message, instruction, action, autoDismiss);
            notification.Show();
        }

        public static void Warning(string title, string message, string instruction = null, Action action = null, bool autoDismiss = true)
        {
            var img = (DrawingImage)System.Windows.Application.Current.FindResource("warning");

            var notification = new NotificationWindow();
            notification.InitializeNotification(img, title, message, instruction, action, autoDismiss);
            notification.Show();
        }

        public static void StillLive()
        {
            // Dispatcher.Invoke runs the window creation on the UI thread and blocks the caller
            // until it returns, so this can be called from a background thread.
            UIApp.Current.Dispatcher.Invoke(() =>
            {
                _StillLive();
            });
        }

        private static void _StillLive()
        {
            var img = (DrawingImage)System.Windows.Application.Current.FindResource("live_rect");

            var notification = new NotificationWindow();
            // Clicking this notification stops the broadcast through BroadcastManager.
            notification.InitializeNotification(img, solrarel.Properties.Resources.TxtStillLiveMessage,
                solrarel.Properties.Resources.TxtStillLiveSubText, solrarel.Properties.Resources.TxtStillLiveSettings, () =>
            {
                BroadcastManager.StopBroadcast();
            }, true);
            notification.Show();
        }

        public static void StillLiveNoWindow()
        {
            UIApp.Current.Dispatcher.Invoke(() =>
            {
                _StillLiveNoWindow();
            });
        }

        private static void _StillLiveNoWindow()
        {
            var img = (DrawingImage)System.Windows.Application.Current.FindResource("live_rect");

            var notification = new NotificationWindow();
            // Same message as _StillLive, but a click shows the main window instead of stopping
            // the broadcast.
            notification.InitializeNotification(img, solrarel.Properties.Resources.TxtStillLiveMessage,
                solrarel.Properties.Resources.TxtStillLiveNoWindowSubText, solrarel.Properties.Resources.TxtStillLiveNoWindowSettings, () =>
                {
                    UISolrarelMainWindowController.ShowMainWindow();
                }, true);
            notification.Show();
        }

        public static void Live()
        {
            var img = (DrawingImage)System.Windows.Application.Current.FindResource("live_rect");

            var notification = new NotificationWindow();
            notification.InitializeNotification(img, solrarel.Properties.Resources.OnlineMessage, solrarel.Properties.Resources.StartGameToAddToStream, string.Empty, null, true);
            notification.Show();
        }

        private void NotificationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Position the window above the systray
            System.Drawing.Rectangle r = Screen.PrimaryScreen.WorkingArea;
            // Screen.WorkingArea is in device pixels, while Left and Top are in device-independent
            // units, so the corner is converted with the visual's TransformFromDevice matrix.
            var m = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            var corner = m.Transform(new System.Windows.Point(r.Right, r.Bottom));

            // There is a margin of 20 units from the right and bottom of the working area. For
            // example, at 150% scaling a 1920x1040 pixel working area maps to 1280x693.3. A
            // 300-wide window then gets Left = 1280 - 300 - 20 = 960.
            Left = corner.X - this.ActualWidth - 20;
            Top = corner.Y - this.ActualHeight - 20;

            // close automatically after 6 seconds
            if (_autoDismiss)
            {
                // With auto-dismiss off, the click handler is the only place in this class that
                // closes the window.
                _CloseInMS(6000);
            }
        }

        /// <summary>
        /// The await resumes on the UI thread's context, so the animation and Close run on the
        /// window's thread. The window stays fully visible for ms, then fades over another 300 ms.
        /// </summary>
        async private void _CloseInMS(int ms)
        {
            await Task.Delay(ms);
            var anim = new DoubleAnimation(0,
                                            TimeSpan.FromMilliseconds(300));
            // Close is deferred to the animation's Completed event so the fade to opacity 0
            // finishes first.
            anim.Completed += (object s, EventArgs _) => this.Close();

            this.BeginAnimation(UIElement.OpacityProperty, anim);
        }
    }
}
