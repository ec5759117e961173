/*
 * Shows the Facebook social panel with a connect/disconnect control and a post button. Connecting
 * asks for a redirect URL and opens it in the browser only if the URL is not blank. The post
 * button is enabled only while the broadcast is online, tracked through BroadcastManager events
 * subscribed on Loaded and removed on Unloaded. After a click the button is disabled and
 * re-enabled two seconds later.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using solrarel.View;

namespace solrarel
{
    /// <summary>
    /// Interaction logic for FacebookPanel.xaml
    /// </summary>

    public partial class FacebookPanel : UserControl
    {
        public FacebookPanel()
        {
            InitializeComponent();
            FacebookTitle.Text = solrarel.Properties.Resources.TxtSocialFacebookTitle;
            // The control receives the service name, a check for the current connection status, a
            // connect action and a disconnect action.
            var facebookConnect = new ConnectAccountControl("facebook",
                () => SolrarelUser.User.IsFacebookConnected,
                async () => 
                {
                    var url = await HttpUtilities.RedirectURL("facebook");
                    if (!String.IsNullOrWhiteSpace(url))
                    {
                        HttpUtilities.LaunchBrowser(url);
                    }
                },
                async () => await HttpUtilities.DisconnectIdentity("facebook"));

            MainPanel.Children.Add(facebookConnect);
        }

        private void FacebookPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the initial state before subscribing; later changes come from the Online and
            // Offline events.
            PostToFacebookButton.IsEnabled = BroadcastManager.Broadcast.State == Broadcast.kOnline;
            BroadcastManager.Online += BroadcastManager_Online;
            BroadcastManager.Offline += BroadcastManager_Offline;
        }

        private void BroadcastManager_Offline()
        {
            PostToFacebookButton.IsEnabled = false;
        }

        private void BroadcastManager_Online()
        {
            PostToFacebookButton.IsEnabled = true;
        }

        private void PostMessageButton_Click(object sender, RoutedEventArgs e)
        {
            // Prevent the user from posting it repeatedly
            this.PostToFacebookButton.IsEnabled = false;
            BroadcastManager.PostToFacebook();
            // A one-shot timer: the tick handler stops the timer after re-enabling the button.
            var timer = new DispatcherTimer();
            timer.Tick += (s, ea) =>
            {
                var thisTimer = s as DispatcherTimer;
                this.PostToFacebookButton.IsEnabled = true;
                thisTimer.Stop();
            };
            // Two seconds (days, hours, minutes, seconds).
            timer.Interval = new TimeSpan(0, 0, 0, 2);
            timer.Start();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching here keeps BroadcastManager's events from reaching this panel after it is
            // unloaded.
            BroadcastManager.Online -= BroadcastManager_Online;
            BroadcastManager.Offline -= BroadcastManager_Offline;
        }
    }
}
