/*
 * Runs a rotation storyboard from the control's resources only while the control is visible, and
 * stops it when the control is hidden or unloaded.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace solrarel
{
    /// <summary>
    /// Interaction logic for Spinner.xaml
    /// </summary>
    public partial class Spinner : UserControl
    {
        private System.Windows.Media.Animation.Storyboard rotationStoryboard;

        public Spinner()
        {
            InitializeComponent();
            // Looked up after InitializeComponent so that the resources declared in the markup are
            // already loaded; FindResource throws if the key is missing.
            rotationStoryboard = (Storyboard)FindResource("rotationStoryboard");
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible) rotationStoryboard.Begin();
            else rotationStoryboard.Stop();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            rotationStoryboard.Stop();
        }
    }
}
