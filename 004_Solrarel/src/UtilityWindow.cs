using System.Windows;

namespace solrarel
{
    /// <summary>
    /// Invisible window that App shows at start and closes at exit. While it is open the
    /// application always holds a window, so closing the sign-in or main window does not end the
    /// process (the default ShutdownMode is OnLastWindowClose); the app lives on in the tray.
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
