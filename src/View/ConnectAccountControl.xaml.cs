/*
 * Shows either a connect panel or a disconnect panel for one named service. The caller supplies
 * delegates that check whether the account is connected, connect it and disconnect it. A button
 * click runs the matching action, then polls the check every few seconds, refreshing identities
 * before each recheck, until the state matches the goal, and only then switches panels. One
 * cancellation source is shared by all actions, so starting a new action or unloading the control
 * stops the earlier action's polling and leaves the cursor and button to whatever cancelled it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using solrarel.Properties;

namespace solrarel.View
{
    /// <summary>
    /// Interaction logic for ConnectAccountControl.xaml
    /// </summary>
    public partial class ConnectAccountControl : UserControl
    {
        private readonly string _serviceName;
        private readonly Func<bool> _isConnectedFn;
        private readonly Func<Task> _connectFn;
        private readonly Func<Task> _disconnectFn;
        /// <summary>
        /// Wait between rechecks of the connection state after an action.
        /// </summary>
        private readonly TimeSpan kCheckConnectionInterval = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Belongs to the newest running action; it is replaced for each action and cancelled on
        /// unload, so only that action updates the panels, cursor and button.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;

        public ConnectAccountControl(string serviceName, Func<bool> isConnectedFn, Func<Task> connectFn, Func<Task> disconnectFn)
        {
            _serviceName = serviceName;
            _isConnectedFn = isConnectedFn;
            _connectFn = connectFn;
            _disconnectFn = disconnectFn;

            InitializeComponent();

            // The service name is the format argument for both resource strings.
            Message.Text = string.Format(solrarel.Properties.Resources.TxtSocialConnectAccountMessage,_serviceName);
            ConnectButton.Content = string.Format(solrarel.Properties.Resources.TxtSocialConnectAccountButtonText, _serviceName);

            Unloaded += ConnectAccountControl_Unloaded;

            // The first panel comes from the connection check made during construction; it is
            // chosen again only after an action finishes without being cancelled.
            SelectPanel();
        }

        private void ConnectAccountControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Cancelling ends any pending poll loop at its next check, and its finally block then
            // skips restoring the cursor, so the wait cursor is cleared here instead.
            _cancelTokenSource?.Cancel();
            _cancelTokenSource?.Dispose();
            Mouse.OverrideCursor = null;
            _cancelTokenSource = null;
        }

        private void SelectPanel()
        {
            if(_isConnectedFn.Invoke())
            {
                ConnectAccountPanel.Visibility = Visibility.Collapsed;
                DisconnectPanel.Visibility = Visibility.Visible;
            }
            else
            {
                ConnectAccountPanel.Visibility = Visibility.Visible;
                DisconnectPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited; DoAccountAction catches its own failures and
            // reports them with a warning notification.
            DoAccountAction(_connectFn, true, "CONNECT FAILED", "Please try again later");
        }

        private void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            DoAccountAction(_disconnectFn, false, "DISCONNECT FAILED", "Please try again later");
        }

        private async Task DoAccountAction(Func<Task> action, bool shouldConnect, string failureMessage, string failureInstruction)
        {
            Dispatcher.Invoke(() =>
            {
                Mouse.OverrideCursor = Cursors.Wait;
                ConnectButton.IsEnabled = false;
            });

            // Cancelling the previous source makes an earlier action that is still polling stop
            // and leave the UI state alone.
            _cancelTokenSource?.Cancel();
            _cancelTokenSource?.Dispose();
            _cancelTokenSource = new CancellationTokenSource();
            var token = _cancelTokenSource.Token;

            try
            {
                // If the action throws, the catch shows the warning and no polling or panel switch
                // happens.
                await action();
                
                var isConnected = _isConnectedFn();
                // For example, after a connect shouldConnect is true, so the loop waits in
                // three-second steps until the check returns true; there is no limit on attempts,
                // and only cancellation ends the loop early.
                while (isConnected != shouldConnect)
                {
                    await Task.Delay(kCheckConnectionInterval);
                    if (token.IsCancellationRequested)
                        break;

                    // An exception from the refresh ends the loop and goes to the catch, which
                    // shows the failure warning.
                    await SolrarelUser.RefreshIdentities();
                    isConnected = _isConnectedFn();
                }

                if (!token.IsCancellationRequested)
                    Dispatcher.Invoke(() => { SelectPanel(); });
            }
            catch (Exception)
            {
                _ = Dispatcher.InvokeAsync(() =>
                {
                    NotificationWindow.Warning("Error", failureMessage,
                        failureInstruction, autoDismiss: false);
                });
            }
            finally
            {
                // Restores the cursor and the button, even after a failure. A cancelled action leaves
                // them to the action that replaced it, or to Unloaded.
                if (!token.IsCancellationRequested)
                    Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = null;
                        ConnectButton.IsEnabled = true;
                    });
            }
        }
    }
}
