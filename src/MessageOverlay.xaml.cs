/*
 * A message overlay with a title, sub text and clickable settings line, showing either a supplied
 * icon or an avatar built from an image path; hovering the settings line turns it white until the
 * mouse leaves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace solrarel
{
    /// <summary>
    /// Overlay that gets added to streaming games
    /// </summary>
    public partial class MessageOverlay : UserControl
    {
        private Brush _unfocusedColor;

        public event SettingClicked Click;

        public MessageOverlay(ImageSource image)
        {
            InitializeComponent();
            Image.Source = image;
        }

        /// <summary>
        /// Replaces whatever grdImage holds with an AvatarImage, batching the change between
        /// BeginInit and EndInit.
        /// </summary>
        public MessageOverlay(string avatarImagePath)
        {
            InitializeComponent();
            grdImage.BeginInit();
            grdImage.Children.Clear();
            grdImage.Children.Add(new AvatarImage(avatarImagePath));
            grdImage.EndInit();
        }

        private void SettingsText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Raises Click with empty event args; nothing happens when no handler is attached.
            Click?.Invoke(this, EventArgs.Empty);
        }

        private void SettingsText_MouseEnter(object sender, MouseEventArgs e)
        {
            // Saves the current foreground before turning it white, so that MouseLeave can restore
            // it.
            _unfocusedColor = SettingsText.Foreground;
            SettingsText.Foreground = System.Windows.Media.Brushes.White;
        }

        private void SettingsText_MouseLeave(object sender, MouseEventArgs e)
        {
            SettingsText.Foreground = _unfocusedColor;
        }

        public delegate void SettingClicked(object sender, EventArgs args);
    }
}
