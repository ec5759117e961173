/*
 * Drives the Twitter settings panel: localized labels, editable tweet text saved through
 * LucioConfig, an auto-tweet toggle, a tweet-now button and an account connect control. The Loaded
 * handler subscribes to four static events for broadcast state, broadcast name and identity
 * refresh. Unloaded removes the same four, so a panel that has left the tree no longer reacts to
 * them or stays referenced by them. The tweet button is enabled only while the broadcast state is
 * online, and the post panel shows only while the user can tweet.
 */
using Solrarel;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.UIDependencies;
using solrarel.Properties;
using solrarel.View;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace solrarel
{
    public partial class TwitterPanel : UserControl
    {
        /// <summary>
        /// Text at the moment the box gained focus; on focus loss it is used to skip saving
        /// unchanged text.
        /// </summary>
        private string origText;

        public TwitterPanel()
        {
            InitializeComponent();

            TweetLabel.Text = Properties.Resources.TxtSocialTweet;
            SocialTitle.Text = Properties.Resources.TxtSocialTwitterTitle;
            TweetLink1.Text = Properties.Resources.TxtSocialTweetLink;
            TweetButton.Content = Properties.Resources.TxtSocialTweetNow;
            // Blank or whitespace-only saved text means there is no custom tweet, so the default
            // is shown instead.
            if (string.IsNullOrWhiteSpace(LucioConfig.Persistent.TweetNowText))
                TweetNowTextBox.Text = UITwitterPanel.DefaultTweet;
            else
                TweetNowTextBox.Text = LucioConfig.Persistent.TweetNowText;
            AutoTweetWhenLive.Text = Properties.Resources.TxtSocialAutoTweet;
            AutoTweetWhenLiveInfo.Text = Properties.Resources.TxtSocialAutoTweetInfo;

            TweetOnStreamStart.IsChecked = SolrarelUser.User.AutoTweet;

            // The control receives the identity name, a predicate for the connection state, and
            // the connect and disconnect actions defined below.
            var twitterConnect = new ConnectAccountControl("twitter",
                () => { return SolrarelUser.User.CanTweet; },
                _LaunchTracerConnect,
                _LaunchTracerDisconnect);
            // Keeps the existing left, right and bottom margins and sets only the top to 40.
            twitterConnect.Margin = new Thickness(twitterConnect.Margin.Left, 40, twitterConnect.Margin.Right, twitterConnect.Margin.Bottom);
            MainPanel.Children.Add(twitterConnect);
        }

        private void SolrarelUser_IdentitiesRefreshed()
        {
            UpdatePanelVisibility();
        }

        private void BroadcastProperties_BroadcastNameDidChange(string broadcastName)
        {
            // Refreshes the default only while no custom text is saved, so the user's own tweet
            // text is never replaced.
            if (string.IsNullOrWhiteSpace(LucioConfig.Persistent.TweetNowText))
                TweetNowTextBox.Text = UITwitterPanel.DefaultTweet;
        }

        private void UpdatePanelVisibility()
        {
            TwitterPostPanel.Visibility = SolrarelUser.User.CanTweet ? Visibility.Visible : Visibility.Collapsed;
        }

        private void TwitterPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Set here as well as in the event handlers because the broadcast may already be
            // online or offline before the panel loads.
            TweetButton.IsEnabled = (BroadcastManager.Broadcast.State == Broadcast.kOnline);
            TweetSent.Visibility = Visibility.Hidden;

            UpdatePanelVisibility();

            BroadcastManager.Online += BroadcastManager_Online;
            BroadcastManager.Offline += BroadcastManager_Offline;
            UIBroadcastProperties.BroadcastNameDidChange += BroadcastProperties_BroadcastNameDidChange;
            SolrarelUser.IdentitiesRefreshed += SolrarelUser_IdentitiesRefreshed;
        }

        private void TwitterPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            SolrarelUser.IdentitiesRefreshed -= SolrarelUser_IdentitiesRefreshed;
            UIBroadcastProperties.BroadcastNameDidChange -= BroadcastProperties_BroadcastNameDidChange;
            BroadcastManager.Offline -= BroadcastManager_Offline;
            BroadcastManager.Online -= BroadcastManager_Online;
        }

        private void BroadcastManager_Offline()
        {
            TweetButton.IsEnabled = false;
        }

        private void BroadcastManager_Online()
        {
            TweetButton.IsEnabled = true;
        }

        private void TweetButton_Click(object sender, RoutedEventArgs e)
        {
            // Disables the button and shows "Sent" for 2 seconds. The tick stops its own timer, so
            // it fires once, and enables the button again only while the broadcast is online.
            TweetButton.IsEnabled = false;
            TweetSent.Visibility = Visibility.Visible;
            BroadcastManager.TweetNow();
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += (object s, EventArgs ea) =>
            {
                DispatcherTimer thisTimer = s as DispatcherTimer;
                this.TweetButton.IsEnabled = (BroadcastManager.Broadcast.State == Broadcast.kOnline);
                this.TweetSent.Visibility = Visibility.Hidden;
                thisTimer.Stop();
            };
            timer.Interval = new TimeSpan(0, 0, 0, 2);
            timer.Start();
        }

        private void TweetOnStreamStart_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            // The Value calls assume the toggle is never in the indeterminate (null) state.
            SolrarelUser.User.AutoTweet = button.IsChecked.Value;
            SolrarelUser.User.Update();

            if (button.IsChecked.Value)
            {
                // A null user, a null account list or a missing Twitter entry all count as not
                // connected, and each starts the browser authorisation flow.
                if (SolrarelUser.User?.ConnectedAccounts?.Twitter is null)
                {
                    HttpUtilities.OperationWithRetry(_RedirectToTwitter);
                }
            }
        }

        /// <summary>
        /// Returns true once the browser has been launched; any exception while fetching the URL or
        /// launching is logged and yields false, which is the result handed back to
        /// HttpUtilities.OperationWithRetry.
        /// </summary>
        private async Task<bool> _RedirectToTwitter()
        {
            try
            {
                string url = (await Solrarel.Net.RestApi.Api.GetOAuthTwitterUrlAsync()).AuthUrl;
                HttpUtilities.LaunchBrowser(url);
                return true;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
            return false;
        }


        private void TweetNowTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            origText = TweetNowTextBox.Text;
        }

        private void TweetNowTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leading and trailing spaces are ignored, so an edit that only adds whitespace is not
            // saved; origText comes from GotFocus, which runs before LostFocus.
            if (TweetNowTextBox.Text.Trim() == origText.Trim())
                return;
            LucioConfig.Persistent.TweetNowText = TweetNowTextBox.Text;
            LucioConfig.Save();
            // Empty text is saved as empty, which the constructor later reads as no custom tweet,
            // and the box shows the default again; whitespace-only text is saved and kept as
            // typed.
            if (String.IsNullOrEmpty(TweetNowTextBox.Text))
                TweetNowTextBox.Text = UITwitterPanel.DefaultTweet;
        }

        /// <summary>
        /// Opens the browser and returns true only when a non-blank authorisation URL comes back;
        /// otherwise nothing opens and it returns false.
        /// </summary>
        private async Task<bool> _LaunchTracerConnect()
        {
            var authUrl = await HttpUtilities.RedirectURL("twitter");
            if (!string.IsNullOrWhiteSpace(authUrl))
            {
                HttpUtilities.LaunchBrowser(authUrl);
                return true;
            }
            return false;
        }

        private async Task _LaunchTracerDisconnect()
        {
            await HttpUtilities.DisconnectIdentity("twitter");
        }
    }
}
