using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Solrarel;
using Solrarel.Diagnostics;

namespace solrarel
{
    /// <summary>
    /// Interaction logic for ViewerControl.xaml
    /// </summary>
    public partial class ViewerControl : UserControl
    {
        /// <summary>
        /// Stays null until the user task completes, so a click before then opens the menu with no
        /// CAID.
        /// </summary>
        private string caid;

        public ViewerControl(Task<User> userTask)
        {
            InitializeComponent();
            AwaitUser(userTask);
        }

        /// <summary>
        /// async void: runs from the constructor without blocking it; an exception from the user
        /// task is not caught here.
        /// </summary>
        private async void AwaitUser(Task<User> userTask)
        {
            // Kept hidden until the user resolves, so an empty row never shows.
            Visibility = Visibility.Hidden;

            // Clear out any stale info until we fetch the user
            Username.Text = "";

            BadgePartner1.Visibility = Visibility.Hidden;
            BadgePartner2.Visibility = Visibility.Hidden;
            BadgePartner3.Visibility = Visibility.Hidden;
            BadgeVerified.Visibility = Visibility.Hidden;
            BadgeCaster.Visibility = Visibility.Hidden;

            // Resumes on the UI thread, so the control can be touched directly afterwards.
            User user = await userTask;

            // Remove ourselves from the parent control if the user fetch failed
            if (user == null)
            {
                Log.Debug("Got null user; removing from viewer list");
                (Parent as StackPanel)?.Children?.Remove(this);
                return;
            }

            // Only one badge is shown; an unknown or null badge shows none.
            caid = user.CAID;
            Username.Text = user.Username;
            switch (user.Badge)
            {
            case BadgeConstants.CASTER:
                BadgeCaster.Visibility = Visibility.Visible;
                break;
            case BadgeConstants.PARTNER1:
                BadgePartner1.Visibility = Visibility.Visible;
                break;
            case BadgeConstants.PARTNER2:
                BadgePartner2.Visibility = Visibility.Visible;
                break;
            case BadgeConstants.PARTNER3:
                BadgePartner3.Visibility = Visibility.Visible;
                break;
            case BadgeConstants.VERIFIED:
                BadgeVerified.Visibility = Visibility.Visible;
                break;
            default:
                break;
            }

            // Highlight the username if we're following this user
            UpdateFollowed();

            Visibility = Visibility.Visible;
            // Subscribed only after a successful fetch; a control removed for a null user never
            // hooks the shared event.
            Unloaded += ViewerControl_Unloaded;
            // The shared user object holds this handler, so Unloaded must remove it or the control
            // stays alive. It is added now if the control is loaded, else when it loads, so one
            // already unloaded while the fetch was pending (the viewer left, the broadcast went
            // offline) never hooks it.
            Loaded += ViewerControl_Loaded;
            if (IsLoaded)
                SolrarelUser.User.FollowedUsersUpdated += UpdateFollowed;
        }

        private void ViewerControl_Loaded(object sender, RoutedEventArgs e)
        {
            SolrarelUser.User.FollowedUsersUpdated += UpdateFollowed;
        }

        private void UpdateFollowed()
        {
            // Called again from the followed-users event whenever that list changes.
            if (SolrarelUser.User.FollowedUsers.Contains(caid))
            {
                Username.Foreground = (Brush)FindResource("SolrarelCyanBrush");
            }
            else
            {
                Username.Foreground = Brushes.White;
            }
        }

        private void ViewerControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SolrarelUser.User.FollowedUsersUpdated -= UpdateFollowed;
        }

        private void ViewerControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var userMenu = new UserContextMenu(caid, Username.Text, sender as UIElement);
            userMenu.Show();
        }
    }
}
