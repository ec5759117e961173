/*
 * Shows the signed-in username and start instructions, and swaps the Go Live button for a spinner
 * while a broadcast runs. Loaded resets the panel to the button state and subscribes to
 * BroadcastManager.Offline, and Unloaded drops that subscription. StartStream hides the button
 * after a successful StartBroadcast, and the Offline handler brings it back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Solrarel.UIDependencies;
using solrarel.Properties;

namespace solrarel
{
    public partial class ReadyToStreamPanel : UserControl
    {
        public ReadyToStreamPanel()
        {
            InitializeComponent();

            StartInstructionsTB.Text = Properties.Resources.TxtRTSStartNowOrInGame;
            UsernameTB.Text = SolrarelUser.User.Username;

            // Subscribing to Offline waits for Loaded, so only a panel in the visual tree reacts
            // to a broadcast ending.
            Loaded += ReadyToStreamPanel_Loaded;
            Unloaded += ReadyToStreamPanel_Unloaded;
        }

        void ReadyToStreamPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            BroadcastManager.Offline -= BroadcastManager_Offline;
        }

        void ReadyToStreamPanel_Loaded(object sender, RoutedEventArgs e)
        {
            Spinner.Visibility = Visibility.Hidden;
            GoLive.Visibility = Visibility.Visible;

            // Each Loaded adds one handler and each Unloaded removes one, so a reloaded panel is
            // not subscribed twice.
            BroadcastManager.Offline += BroadcastManager_Offline;

            GoLive.Content = Properties.Resources.StartStream;
        }

        private void _CheckStreamerReady(object sender, EventArgs e)
        {
            // Resets the label and enables the button while holding a lock on the panel.
            lock (this)
            {
                GoLive.Content = Properties.Resources.StartStream;
                GoLive.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns the panel to the state set on Loaded, so another broadcast can be started.
        /// </summary>
        void BroadcastManager_Offline()
        {
            Spinner.Visibility = Visibility.Hidden;
            GoLive.Visibility = Visibility.Visible;
            GoLive.Content = Properties.Resources.StartStream;
        }

        void StartStream(object sender, RoutedEventArgs e)
        {
            // The cast throws if this handler is wired to anything other than a Button.
            Button button = (Button)sender;
            // On success the button stays hidden behind the spinner until BroadcastManager raises
            // Offline. On failure it stays visible so the user can try again.
            if (BroadcastManager.StartBroadcast())
            {
                button.Visibility = Visibility.Hidden;
                Spinner.Visibility = Visibility.Visible;
            }
            else
            {
                button.Visibility = Visibility.Visible;
                Spinner.Visibility = Visibility.Hidden;
            }
        }


    }
}
