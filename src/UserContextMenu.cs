/*
 * Builds and opens a context menu for another user, with follow or unfollow, ignore and report
 * entries. Each network action calls the REST API with the signed-in user's token and credential.
 * Only if the task completes successfully does it update the local SolrarelUser state on the
 * target element's dispatcher, so a failure leaves local state unchanged and shows nothing.
 */
using Solrarel.Net.RestApi;
using solrarel.Properties;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TaskExtensions = Solrarel.TaskExtensions;

namespace solrarel
{
    class UserContextMenu
    {
        /// <summary>
        /// Right-clicks within this time after the main window was activated are ignored.
        /// </summary>
        private static readonly TimeSpan kInputDelayTime = TimeSpan.FromMilliseconds(500);

        private string _caid;
        private string _username;
        private UIElement _target;

        public UserContextMenu(string caid, string username, UIElement target)
        {
            _caid = caid;
            _username = username;
            _target = target;
        }

        void Follow_Click(object sender, RoutedEventArgs e)
        {
            // The continuation may run off the UI thread, so the local follow state is set through
            // the target's Dispatcher; the unfollow and ignore handlers below follow the same
            // pattern.
            Api.FollowUserAsync(SolrarelUser.User.CAID, _caid, SolrarelUser.AccessToken, SolrarelUser.Credential)
                .ContinueWith(t =>
                {
                    if (TaskExtensions.GetIsCompletedSuccessfully(t))
                    {
                        _target.Dispatcher.InvokeAsync(() =>
                        {
                            SolrarelUser.User.SetFollowed(_caid, true);
                        });
                    }
                });
        }

        void Unfollow_Click(object sender, RoutedEventArgs e)
        {
            Api.UnfollowUserAsync(SolrarelUser.User.CAID, _caid, SolrarelUser.AccessToken, SolrarelUser.Credential)
                .ContinueWith(t =>
                {
                    if (TaskExtensions.GetIsCompletedSuccessfully(t))
                    {
                        _target.Dispatcher.InvokeAsync(() =>
                        {
                            SolrarelUser.User.SetFollowed(_caid, false);
                        });
                    }
                });
        }

        void Ignore_Click(object sender, RoutedEventArgs e)
        {
            Api.IgnoreUserAsync(SolrarelUser.User.CAID, _caid, SolrarelUser.AccessToken, SolrarelUser.Credential)
                .ContinueWith(t =>
                {
                    if (TaskExtensions.GetIsCompletedSuccessfully(t))
                    {
                        _target.Dispatcher.InvokeAsync(() =>
                        {
                            SolrarelUser.User.SetIgnored(_caid, true);
                        });
                    }
                });
        }

        void Report_Click(object sender, RoutedEventArgs e)
        {
            new ReportWindow(_username, _caid).Show();
        }

        /// <summary>
        /// The header is formatStr with the username as argument {0}, and items appear in the order
        /// Show adds them.
        /// </summary>
        MenuItem AddMenuItem(ContextMenu menu, string formatStr, string username, RoutedEventHandler clickHandler)
        {
            MenuItem item = new MenuItem();
            item.Click += clickHandler;
            item.Header = string.Format(formatStr, username);
            menu.Items.Add(item);
            return item;
        }

        public void Show()
        {
            // A missing target, id or name means no menu is shown.
            if (_target == null || string.IsNullOrWhiteSpace(_caid) || string.IsNullOrWhiteSpace(_username))
            {
                return;
            }

            // For example, activation at 12.000 s and a click at 12.300 s are 300 ms apart, below
            // 500 ms, so no menu opens.
            if ((DateTime.Now - SolrarelMainWindow.ActivatedTime) < kInputDelayTime)
            {
                return;
            }

            // WPF treats a single underscore in a header as an access-key marker, so each one is
            // doubled to show it literally; user_name becomes user__name.
            string escapedUsername = _username.Replace("_", "__");

            var menu = new ContextMenu();

            // Only one of follow or unfollow is offered, depending on whether the id is already in
            // FollowedUsers.
            if (SolrarelUser.User.FollowedUsers.Contains(_caid))
                AddMenuItem(menu, Resources.UnfollowUser, escapedUsername, Unfollow_Click);
            else
                AddMenuItem(menu, Resources.FollowUser, escapedUsername, Follow_Click);

            menu.Items.Add(new Separator());
            AddMenuItem(menu, Resources.IgnoreUser, escapedUsername, Ignore_Click);
            AddMenuItem(menu, Resources.ReportUser, escapedUsername, Report_Click);

            // The menu is positioned against _target and opened directly by setting IsOpen,
            // without being assigned to the element's ContextMenu property.
            menu.PlacementTarget = _target;
            menu.IsOpen = true;
        }
    }
}
