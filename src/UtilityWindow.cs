using System.Windows;

namespace solrarel
{
    /// <summary>
    /// Invisible window that App shows at start and closes at exit. App creates it in a field
    /// initializer, before Application.Current exists, so it is not in Application.Windows; the
    /// app's lifetime comes from ShutdownMode="OnExplicitShutdown" in App.xaml instead.
    /// </summary>
    public class UtilityWindow : Window
    {
        public UtilityWindow()
        {
            // A zero-sized tool window off screen: no taskbar button, no Alt+Tab entry, never
            // takes focus.
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            ShowActivated = false;
            Width = 0;
            Height = 0;
            Left = -32000;
            Top = -32000;
        }
    }
}
