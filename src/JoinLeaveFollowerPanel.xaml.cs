/*
 * Builds a one-line notice from a bold username, a space and a semibold suffix. When the user is
 * followed, the name and suffix get the stronger brushes.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace solrarel
{
    public class JoinLeaveFollowerPanel : SimpleMessagePanel
    {
        /// <summary>
        /// Static, so every unfollowed suffix on every panel shares this one brush.
        /// </summary>
        static SolidColorBrush _suffixTextColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 153, 153, 153));
        static SolidColorBrush _suffixTextColorFollowed = Brushes.White;

        /// <summary>
        /// The base gets an empty string, so all visible text comes from the inlines added below.
        /// reactionType is accepted but never read here.
        /// </summary>
        public JoinLeaveFollowerPanel(Reaction.ReactionTypeEnum reactionType, string username, bool fromFollowedUser, string suffix)
            : base(string.Empty)
        {
            // FindResource throws if "SolrarelCyanBrush" cannot be found from this control.
            var userBrush = fromFollowedUser ? (Brush) this.FindResource("SolrarelCyanBrush") : Brushes.White;
            
            Bold boldName = new Bold();
            boldName.Inlines.Add(new Run(username) { Foreground = userBrush });
            this.MessageText.Inlines.Add(boldName);
            this.MessageText.Inlines.Add(new Run(" "));
            this.MessageText.Inlines.Add(new Run(suffix) { Foreground = fromFollowedUser ? _suffixTextColorFollowed : _suffixTextColor,
                                                           FontWeight = FontWeights.SemiBold });
        }
    }
}
