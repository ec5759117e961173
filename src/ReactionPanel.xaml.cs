using System.Windows;
using System.Windows.Controls;
using Solrarel.UIDependencies;

namespace solrarel
{
    /// <summary>
    /// The Ready tab's content while live: the viewer count (a click opens the viewer list), a hint
    /// while no game is in the stream, the broadcast's name and rating (a change updates the live
    /// broadcast), and the reactions of the broadcast, newest first.
    /// </summary>
    public partial class ReactionPanel : UserControl
    {
        public ReactionPanel()
        {
            InitializeComponent();

            InstructionsText.Text = Properties.Resources.StartGameToAddToStream;
            ViewerList_ViewerCountUpdated();
            UpdateInstructionsVisibility();

            // The panel lives as long as the main window, so it follows the feed even while another
            // tab is showing.
            UIReactionWindowSource.MessageReceived += UIReactionWindowSource_MessageReceived;
            BroadcastManager.Online += BroadcastManager_Online;
            BroadcastManager.Broadcast.ViewerList.ViewerCountUpdated += ViewerList_ViewerCountUpdated;
        }

        /// <summary>
        /// The hint to start a game shows only while no game is captured.
        /// </summary>
        public void UpdateInstructionsVisibility()
        {
            InstructionsText.Visibility = BroadcastManager.Broadcast.CapturedGame == null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A new broadcast starts with an empty feed.
        /// </summary>
        private void BroadcastManager_Online()
        {
            ReactionContainer.Children.Clear();
            UpdateInstructionsVisibility();
        }

        private void UIReactionWindowSource_MessageReceived(IUIOverlayMessage message)
        {
            if (message.BuildLucioControl() is UIElement control)
            {
                ReactionContainer.Children.Insert(0, control);
            }
        }

        private void ViewerList_ViewerCountUpdated()
        {
            int count = BroadcastManager.Broadcast.ViewerList.TotalViewerCount;
            ViewerCountText.Text = $"{count} {(count == 1 ? Properties.Resources.OneViewer : Properties.Resources.MultipleViewers)}";
        }

        private void ViewerCountButton_Click(object sender, RoutedEventArgs e)
        {
            UISolrarelMainWindowController.MainWindow?.ViewerListWindow.Show();
        }
    }
}
