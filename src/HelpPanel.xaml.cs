/*
 * A WPF user control that opens help-related web pages in the default browser when the user
 * left-clicks one of its link elements. Each handler builds a Uri from a string held in the
 * project's resources and passes it to HttpUtilities.LaunchBrowser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace solrarel
{
    public partial class HelpPanel : UserControl
    {
        public HelpPanel()
        {
            // Loads the control's XAML markup, which creates the link elements whose mouse events
            // reach the handlers below.
            InitializeComponent();
        }

        private void HelpCenterLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The Uri constructor throws UriFormatException if the resource string is not a valid
            // absolute URI, and the same holds for every handler here.
            HttpUtilities.LaunchBrowser(new Uri(Properties.Resources.http_HelpCenter));
        }

        private void SupportedGamesLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HttpUtilities.LaunchBrowser(new Uri(Properties.Resources.http_SupportedGames));
        }

        private void CommunityGuidelinesLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HttpUtilities.LaunchBrowser(new Uri(Properties.Resources.http_CommunityGuidelines));
        }

        private void DiscordLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HttpUtilities.LaunchBrowser(new Uri(Properties.Resources.http_Discord));
        }

        private void AskQuestionLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HttpUtilities.LaunchBrowser(new Uri(Properties.Resources.http_AskQuestion));
        }
    }
}
