/*
 * Builds one chat-bubble reaction with a user name, message text, at most one badge, an optional
 * endorsement count with its image and an optional digital item. A static constructor loads four
 * count images from application resources once, and every instance shares them. The instance
 * constructor first reorders the panels and swaps their side margins when
 * ApplicationMonitor.OverlayAlignment is 1. It then fills in text and styling, and finally narrows
 * MessageText.MaxWidth by each optional element it shows so that the message leaves room for them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace solrarel
{
    public partial class TextReaction : UserControl
    {
        static TextReaction()
        {
            // FindResource throws if a key is missing, so all four images must exist in
            // application resources before this type is first used.
            _hex_0_9_votes = (ImageSource)Application.Current.FindResource("upvote_0_9");
            _hex_10_99_votes = (ImageSource)Application.Current.FindResource("upvote_10_99");
            _hex_100_999_votes = (ImageSource)Application.Current.FindResource("upvote_100_999");
            _hex_gte1k_votes_or_white = (ImageSource)Application.Current.FindResource("upvote_1k_plus_and_white");
        }

        /// <summary>
        /// Picks an image by count tier, and the brush is always black. For example, 0 or a
        /// negative count gives the 0–9 image, 42 the 10–99 image, 500 the 100–999 image and 1000
        /// or more the last one.
        /// </summary>
        public static ImageSource ReactionCountImageForEndorsementCount(int count, out SolidColorBrush brush)
        {
            brush = Brushes.Black;
            if (count <= 9)
                return _hex_0_9_votes;
            if (count <= 99)
                return _hex_10_99_votes;
            if (count <= 999)
                return _hex_100_999_votes;
            return _hex_gte1k_votes_or_white;
        }

        /// <summary>
        /// Ignores the count and always returns the last image with a black brush; this is the
        /// variant the constructor uses.
        /// </summary>
        public static ImageSource ReactionCountImageForOverlayEndorsementCount(int count, out SolidColorBrush brush)
        {
            brush = Brushes.Black;
            return _hex_gte1k_votes_or_white;
        }

        public TextReaction(string message, string user, bool fromFollowedUser,
            int endorsementCount, string badge, DigitalItem digitalItem)
        {
            InitializeComponent();



            if (ApplicationMonitor.OverlayAlignment == 1)
            {
                // Clearing comes before re-adding because a WPF element can have only one logical
                // parent, so adding a child the panel still holds would throw.
                ContentPanel.BeginInit();
                ContentPanel.Children.Clear();

                UserTextPanel.BeginInit();
                UserTextPanel.Children.Clear();

                this.MessageText.TextAlignment = TextAlignment.Left;

                // Swaps each element's left and right margins, so 4,0,10,0 becomes 10,0,4,0 and
                // the spacing follows the new child order.
                this.Endorsement.Margin = new System.Windows.Thickness(this.Endorsement.Margin.Right, this.Endorsement.Margin.Top, this.Endorsement.Margin.Left, this.Endorsement.Margin.Bottom);
                this.DigitalItemPanel.Margin = new System.Windows.Thickness(this.DigitalItemPanel.Margin.Right, this.DigitalItemPanel.Margin.Top, this.DigitalItemPanel.Margin.Left, this.DigitalItemPanel.Margin.Bottom);
                this.MessagePanel.Margin = new System.Windows.Thickness(this.MessagePanel.Margin.Right, this.MessagePanel.Margin.Top, this.MessagePanel.Margin.Left, this.MessagePanel.Margin.Bottom);

                // Children are re-added in this order, which sets their order within ContentPanel
                // for this alignment.
                ContentPanel.Children.Add(Endorsement);
                ContentPanel.Children.Add(DigitalItemPanel);
                ContentPanel.Children.Add(MessagePanel);
                ContentPanel.EndInit();

                this.BadgeCaster.Margin = new System.Windows.Thickness(this.BadgeCaster.Margin.Right, this.BadgeCaster.Margin.Top, this.BadgeCaster.Margin.Left, this.BadgeCaster.Margin.Bottom);
                // Badges go before UserText, each with swapped margins; the switch below makes
                // only the chosen one visible.
                UserTextPanel.Children.Add(this.BadgeCaster);

                
                this.BadgePartner1.Margin = new System.Windows.Thickness(this.BadgePartner1.Margin.Right, this.BadgePartner1.Margin.Top, this.BadgePartner1.Margin.Left, this.BadgePartner1.Margin.Bottom);
                UserTextPanel.Children.Add(this.BadgePartner1);

                this.BadgePartner2.Margin = new System.Windows.Thickness(this.BadgePartner2.Margin.Right, this.BadgePartner2.Margin.Top, this.BadgePartner2.Margin.Left, this.BadgePartner2.Margin.Bottom);
                UserTextPanel.Children.Add(this.BadgePartner2);

                this.BadgePartner3.Margin = new System.Windows.Thickness(this.BadgePartner3.Margin.Right, this.BadgePartner3.Margin.Top, this.BadgePartner3.Margin.Left, this.BadgePartner3.Margin.Bottom);
                UserTextPanel.Children.Add(this.BadgePartner3);

                this.BadgeVerified.Margin = new System.Windows.Thickness(this.BadgeVerified.Margin.Right, this.BadgeVerified.Margin.Top, this.BadgeVerified.Margin.Left, this.BadgeVerified.Margin.Bottom);
                UserTextPanel.Children.Add(this.BadgeVerified);

                UserTextPanel.Children.Add(UserText);


                UserTextPanel.EndInit();

            }

            // Caps the count at 99 so the text never has more than two digits; 250 is shown as 99.
            endorsementCount = Math.Min(endorsementCount, 99);

            UserText.Text = user;
            // A followed user gets a cyan name, a different bubble background and lighter digital
            // item text.
            if (fromFollowedUser)
            {
                UserText.Foreground = (Brush)this.FindResource("SolrarelCyanBrush");
                ControlBorder.Background = (Brush)this.FindResource("FollowedChatBubbleBrush");
                DigitalItemPanel.LightenText();
            }

            Reaction.UpdateMessage(message, MessageText, user, UserText, digitalItem != null);

            // At most one badge is shown; a null or unrecognised badge falls to default and leaves
            // every badge hidden.
            switch (badge)
            {
                case BadgeConstants.CASTER:
                    BadgeCaster.Visibility = Visibility.Visible;
                    break;
                case BadgeConstants.PARTNER1:
                    BadgePartner1.Visibility = Visibility.Visible;
                    break;
                case BadgeConstants.PARTNER2:
                    BadgePartner2.Visibility = Visibility.Visible;
                    break;
                case BadgeConstants.PARTNER3:
                    BadgePartner3.Visibility = Visibility.Visible;
                    break;
                case BadgeConstants.VERIFIED:
                    BadgeVerified.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            };

            if (endorsementCount > 0)
            {
                SolidColorBrush brush;
                // The overlay variant is used here, so the image does not change with the count.
                var img = ReactionCountImageForOverlayEndorsementCount(endorsementCount, out brush);


                EndorsementCount.Text = string.Format("{0}", endorsementCount);
                EndorsementCount.Foreground = brush;
                EndorsementImage.Source = img;

                Endorsement.Visibility = Visibility.Visible;

                // shorten message by the size of endorsement
                MessageText.MaxWidth -= this.Endorsement.Width;
            }

            if (digitalItem != null)
            {
                DigitalItemPanel.Item = digitalItem;
                DigitalItemPanel.Visibility = Visibility.Visible;
                // Measuring with unlimited space gives the panel's natural width now, because
                // before a layout pass its DesiredSize would still be zero; an infinite MaxWidth
                // stays infinite after these subtractions.
                DigitalItemPanel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                // shorten message by the size of digital item
                MessageText.MaxWidth -= DigitalItemPanel.DesiredSize.Width;
            }
        }



        /// <summary>
        /// Shared by every instance and set once by the static constructor.
        /// </summary>
        static ImageSource _hex_0_9_votes;
        static ImageSource _hex_10_99_votes;
        static ImageSource _hex_100_999_votes;
        static ImageSource _hex_gte1k_votes_or_white;
    }
}
