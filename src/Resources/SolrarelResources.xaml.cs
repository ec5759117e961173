/*
 * Event handlers for a shared resource dictionary that let an element drag or close whichever
 * window contains it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Solrarel.Resources
{
    public partial class SolrarelResources : ResourceDictionary
    {
        private void DragCanvas_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The window is found from the sender, so the same template works in every window that
            // uses it.
            Window.GetWindow(sender as UIElement).DragMove();
            e.Handled = true;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(sender as UIElement).Close();
            e.Handled = true;
        }
    }
}
