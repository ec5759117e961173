/*
 * Window that lists the viewers of the current broadcast, one ViewerControl per CAID. On load it
 * fills in the count and any existing viewers if a broadcast is active, then subscribes to
 * broadcast state and viewer-list events; unloading unsubscribes. Controls are cached by CAID, so
 * a repeated add is ignored and a removal can find its control. Closing only hides the window, so
 * the same instance is reused, and a broadcast going offline clears the list and hides it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using solrarel.Properties;
using Solrarel.UIDependencies;

namespace solrarel
{
    /// <summary>
    /// Interaction logic for ViewerListWindow.xaml
    /// </summary>
    public partial class ViewerListWindow : Window, IUIViewerListWindow
    {
        // CAID -> ViewerControl
        private Dictionary<string, ViewerControl> _controlCache
            = new Dictionary<string, ViewerControl>();

        public ViewerListWindow()
        {
            InitializeComponent();

            // Starts from a zeroed, empty state; real counts arrive on load or through
            // ViewerCountUpdated.
            ClearViewers();

            Loaded += ViewerListWindow_Loaded;
            Unloaded += ViewerListWindow_Unloaded;
            Closing += ViewerListWindow_Closing;
        }

        private void ViewerListWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Repopulate existing viewers if still online
            if (!BroadcastManager.IsIdle)
            {
                ViewerList_ViewerCountUpdated();
                // Viewers already in the list are replayed through the add handler, which shares
                // the cache used for later events.
                foreach (var (caid, taskUser) in BroadcastManager.Broadcast.ViewerList.Viewers)
                    ViewerList_ViewerAdded(caid, taskUser);
            }
            
            // Subscribed even while idle, so a broadcast that later goes offline still clears and
            // hides the window.
            BroadcastManager.Broadcast.BroadcastStateChanged += Broadcast_BroadcastStateChanged;
            
            var viewerList = BroadcastManager.Broadcast.ViewerList;
            viewerList.ViewerCountUpdated += ViewerList_ViewerCountUpdated;
            viewerList.ViewerAdded += ViewerList_ViewerAdded;
            viewerList.ViewerRemoved += ViewerList_ViewerRemoved;
        }

        private void ViewerListWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the window, its cache and its subscriptions alive; it is
            // hidden and can be shown again.
            e.Cancel = true;
            this.Hide();
        }

        private void ViewerListWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            BroadcastManager.Broadcast.BroadcastStateChanged -= Broadcast_BroadcastStateChanged;

            var viewerList = BroadcastManager.Broadcast.ViewerList;
            viewerList.ViewerCountUpdated -= ViewerList_ViewerCountUpdated;
            viewerList.ViewerAdded -= ViewerList_ViewerAdded;
            viewerList.ViewerRemoved -= ViewerList_ViewerRemoved;
        }

        private void ClearViewers()
        {
            TotalViewerCount.Text = "0";
            TotalViewerText.Text = solrarel.Properties.Resources.MultipleViewers;
            AnonymousViewerCount.Text = "0";
            AnonymousViewerRow.Visibility = Visibility.Collapsed;
            ViewerContainer.Children.Clear();
            _controlCache.Clear();
        }

        private void Broadcast_BroadcastStateChanged(object sender, string currentValue, string oldValue)
        {
            // Only the offline state is handled; other transitions leave the list as it is.
            if (currentValue == Broadcast.kOffline)
            {
                ClearViewers();
                this.Hide();
            }
        }

        private void ViewerList_ViewerAdded(string caid, Task<User> userTask)
        {
            // A CAID already shown is skipped, for example when it arrives both from the load
            // replay and from an event.
            if (_controlCache.ContainsKey(caid))
                return;

            var control = new ViewerControl(userTask);
            // Inserting at index 0 puts the newest viewer at the top.
            ViewerContainer.Children.Insert(0, control);

            _controlCache[caid] = control;
        }

        private void ViewerList_ViewerRemoved(string caid)
        {
            // CAIDs with no cached control are ignored.
            if (_controlCache.TryGetValue(caid, out var control))
            {
                ViewerContainer.Children.Remove(control);
                _controlCache.Remove(caid);
            }
        }

        private void ViewerList_ViewerCountUpdated()
        {
            ViewerList viewerList = BroadcastManager.Broadcast.ViewerList;
            TotalViewerCount.Text = $"{viewerList.TotalViewerCount}";
            // Exactly 1 uses the singular text; 0 and every count above 1 use the plural.
            TotalViewerText.Text = viewerList.TotalViewerCount == 1 
                ? solrarel.Properties.Resources.OneViewer 
                : solrarel.Properties.Resources.MultipleViewers;
            AnonymousViewerCount.Text = $"{viewerList.AnonymousViewerCount}";
            // The anonymous row stays collapsed while that count is zero.
            AnonymousViewerRow.Visibility = viewerList.AnonymousViewerCount > 0 
                ? Visibility.Visible 
                : Visibility.Collapsed;
        }
    }
}
