using System;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using Solrarel.UIDependencies;

namespace solrarel
{
    /// <summary>
    /// One message of the stage's realtime messages socket: a viewer's reaction (text, maybe with a
    /// digital item) or a join, leave or follow. ReactionWindowSource builds its controls.
    /// </summary>
    [DataContract]
    public class Reaction : IUIReaction
    {
        public enum ReactionTypeEnum
        {
            Message,
            Join,
            Leave,
            Follow,
        }

        [DataMember(Name = "id")]
        public string ID { get; set; }

        /// <summary>
        /// "MESSAGE", "JOIN", "LEAVE" or "FOLLOW"; anything else is read as a message.
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "publisher")]
        public Publisher Publisher { get; set; }

        [DataMember(Name = "body")]
        public MessageBody Body { get; set; }

        [DataMember(Name = "endorsement_count")]
        public int EndorsementCount { get; set; }

        IUIPublisher IUIReaction.Publisher
        {
            get { return Publisher; }
            set { Publisher = (Publisher)value; }
        }

        public ReactionTypeEnum ReactionType => Enum.TryParse(Type, true, out ReactionTypeEnum type) ? type : ReactionTypeEnum.Message;

        /// <summary>
        /// Fills the message and user lines of a reaction control. A line with nothing to show is
        /// collapsed, so a digital item sent without text shows no empty line.
        /// </summary>
        public static void UpdateMessage(string message, TextBlock messageText, string user, TextBlock userText, bool hasDigitalItem)
        {
            messageText.Text = message ?? string.Empty;
            messageText.Visibility = string.IsNullOrWhiteSpace(message) && hasDigitalItem ? Visibility.Collapsed : Visibility.Visible;
            userText.Text = user ?? string.Empty;
            userText.Visibility = string.IsNullOrWhiteSpace(user) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
