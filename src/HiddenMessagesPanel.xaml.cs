/*
 * Shows a hidden-message count: the number becomes the base panel's text, followed by a space and
 * a singular or plural label in a fixed colour.
 */
using solrarel.Properties;
using System.Windows.Documents;
using System.Windows.Media;

namespace solrarel
{
    public class HiddenMessagesPanel : SimpleMessagePanel
    {
        public HiddenMessagesPanel(int numMessages) : base(numMessages.ToString())
        {
            this.MessageText.Inlines.Add(new Run(" "));
            // Only a count of exactly 1 picks the singular label; 0 and every other count pick the
            // plural one.
            var messageText = numMessages == 1 ? Properties.Resources.OneHiddenMessage : Properties.Resources.MultipleHiddenMessages;
            this.MessageText.Inlines.Add(new Run(messageText) { Foreground = new SolidColorBrush(Color.FromRgb(153, 153, 153))});
        }
    }
}
