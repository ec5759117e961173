/*
 * Base panel that shows a text message and mirrors its layout when overlay alignment is 1.
 * ErrorMessagePanel is the same panel with a yellow decoration background.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace solrarel
{
    public partial class SimpleMessagePanel : UserControl
    {
        public SimpleMessagePanel(string message)
        {
            InitializeComponent();

            // With alignment 1, a ScaleX of -1 flips the border and message panel horizontally,
            // and the text is aligned left.
            if (ApplicationMonitor.OverlayAlignment == 1)
            {
                ScaleTransform flipHoriz = new ScaleTransform();
                flipHoriz.ScaleX = -1.0;

                ControlBorder.HorizontalAlignment = MessagePanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                MessageText.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                MessageText.TextAlignment = System.Windows.TextAlignment.Left;
                MessagePanel.RenderTransform = 
                    ControlBorder.RenderTransform = flipHoriz;
            }

            // Assigning Text resets the content, so subclasses that add Inlines after the base
            // constructor append to this text.
            this.MessageText.Text = message; 
        }

    }

    public class ErrorMessagePanel : SimpleMessagePanel
    {
        public ErrorMessagePanel(string message)
            : base(message)
        {
            this.Decoration.Background = new SolidColorBrush(Colors.Yellow);
        }

    }
}
