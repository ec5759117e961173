/*
 * Overlay panel that shows the viewer count and the credits earned. At construction it mirrors its
 * containers horizontally when the overlay is left-aligned. It also swaps the live message for a
 * network warning if the broadcast network is bad at that moment; this is checked only once.
 * Setting CreditsEarned to a positive value reveals either the normal credits container or the
 * maintenance one, depending on the user's maintenance mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using solrarel.Properties;

namespace solrarel
{
    /// <summary>
    /// Interaction logic for ViewerCountPanel.xaml
    /// </summary>
    public partial class ViewerCountPanel : UserControl
    {
        public ViewerCountPanel()
        {
            InitializeComponent();

            // A value of 1 means left alignment.
            if (ApplicationMonitor.OverlayAlignment == 1)
            {
                // (Left align)
                var scale = new ScaleTransform {ScaleX = -1};
                // ScaleX of -1 flips each container horizontally, and the chained assignment gives
                // all four the same transform instance.
                this.HorizontalAlignment = HorizontalAlignment.Left;
                StatusContainer.RenderTransform
                    = CreditsContainer.RenderTransform
                    = ViewerContainer.RenderTransform
                    = Container.RenderTransform = scale;
            }

            if (!BroadcastManager.Broadcast.NetworkGood)
            {
                LiveMessage.Visibility = Visibility.Hidden;
                NetworkIssueMessage.Visibility = Visibility.Visible;
                // An alpha of 191 out of 255 gives roughly 75% opaque black behind the warning.
                StatusBorder.Background = new SolidColorBrush(Color.FromArgb(191, 0, 0, 0));
            }
        }

        public void SetViewerCount(int count)
        {
            ViewerCount.Text = $"{count}";
        }

        public static DependencyProperty CreditsEarnedProperty = DependencyProperty
            .Register("CreditsEarned", typeof(long), typeof(ViewerCountPanel));

        public long CreditsEarned
        {
            get => (long)GetValue(CreditsEarnedProperty);
            set
            {
                // Visibility only changes when the value goes through this wrapper; bindings and
                // direct SetValue calls set the property without running the code below.
                SetValue(CreditsEarnedProperty, value);
                // Zero or negative values are stored but leave both containers as they were;
                // nothing here hides them again.
                if (value > 0)
                {
                    if (SolrarelUser.User.MaintenanceMode)
                    {
                        MaintenanceCreditsContainer.Visibility = Visibility.Visible;
                        CreditsContainer.Visibility = Visibility.Collapsed;
                    }
                    else 
                    {
                        CreditsContainer.Visibility = Visibility.Visible;
                        MaintenanceCreditsContainer.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
    }
}
