/*
 * Shows one reaction item that records its creation time, displays an endorsement counter and an
 * optional digital item, and lets the viewer open a user context menu on the publisher. The
 * Publisher setter and Border_Click both check IsActionable, so the hand cursor, tooltip and menu
 * appear only for a publisher who has a username and is not the signed-in user.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shapes;
using Solrarel;
using solrarel.Properties;
using Rectangle = System.Windows.Shapes.Rectangle;
using Window = System.Windows.Window;

namespace solrarel
{
	/// <summary>
	/// Just a container for a textreaction, if only it were that simple.
	/// </summary>
	public partial class LucioReaction : UserControl, Solrarel.UIDependencies.IUILucioReaction
	{
		private Publisher _publisher;

		public string ID
		{
			get;
			set;
		}

		public Publisher Publisher
		{
			get { return _publisher; }
			set
			{
				_publisher = value;

				//Enable context menu interactions on the publisher
				if (IsActionable())
				{
					Cursor = Cursors.Hand;
					ToolTip = "Click for options";
				}
			}
		}

		public LucioReaction()
		{
			InitializeComponent();
			// The timestamp is the local time at construction, in short format and lowercased.
			TimestampText.Text = System.DateTime.Now.ToShortTimeString().ToLower();
		}

		private bool IsActionable()
		{
			// False for a null publisher, a blank username, or a publisher whose CAID matches the
			// current user's, so no menu opens on one's own reactions.
			return (_publisher != null && !string.IsNullOrWhiteSpace(_publisher.Username) && _publisher.CAID != SolrarelUser.User.CAID);
		}
		
		private void Border_Click(object sender, MouseButtonEventArgs e)
		{
			if (IsActionable())
			{
				var context = new UserContextMenu(_publisher.CAID, _publisher.Username, sender as UIElement);
				context.Show();
			}
		}

		public int EndorsementCount
		{
			set
			{
				if (value > 0)
				{
					// Counts above 99 are capped, so 150 shows as 99. Zero or negative counts
					// leave the counter untouched. The brush returned through out is not used.
					value = Math.Min(value, 99);
					ImageSource image = TextReaction.ReactionCountImageForEndorsementCount(value, out SolidColorBrush usernameFocusedBrush);
					ReactionCountHex.Source = image;

					ReactionCount.Text = value.ToString();
					ReactionCountCanvas.Visibility = Visibility.Visible;
				}
			}
		}

		public DigitalItem DigitalItem
		{
			set
			{
				if (value == null)
				{
					DigitalItemPanel.Visibility = Visibility.Collapsed;
					return;
				}
				DigitalItemPanel.Item = value;
				DigitalItemPanel.Visibility = Visibility.Visible;
			}
		}
	}
}
