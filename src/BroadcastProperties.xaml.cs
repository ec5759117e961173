/*
 * User control for editing the broadcast name and rating, both stored in LucioConfig.Persistent
 * and saved as soon as they change. A name edit is committed when the text box loses focus, when
 * Return is pressed, when the owning window is deactivated, or when the control is hidden. Each
 * commit or rating change notifies listeners and reloads the fields from settings. The window's
 * Deactivated handler is attached on Loaded and removed on Unloaded.
 */
using Solrarel;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.UIDependencies;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Solrarel.Properties;
using System.Windows.Controls;

namespace solrarel
{
  public partial class BroadcastProperties : UserControl
  {
    /// <summary>
    /// Window hosting the control, captured on Loaded so the Deactivated subscription can be undone
    /// on Unloaded.
    /// </summary>
    private Window ownerWindow = null;

    public BroadcastProperties()
    {
      InitializeComponent();
      BroadcastNamePlaceholderText.Text = Properties.Resources.TxtRTSBRoadcastNameDefaultText;
      this.Loaded += BroadcastProperties_Loaded;
      this.Unloaded += BroadcastProperties_Unloaded;
    }

    private void BroadcastProperties_Loaded(object sender, RoutedEventArgs e)
    {
      if (this.GetIsInDesignMode())
      {
        // Settings are not loaded inside the designer.
        return;
      }

      _LoadSettings();
      ownerWindow = Window.GetWindow(this);
      this.ownerWindow.Deactivated += BroadcastProperties_Deactivated;
    }

    private void BroadcastProperties_Unloaded(object sender, RoutedEventArgs e)
    {
      // Null when Loaded returned early in design mode.
      if (this.ownerWindow != null)
        this.ownerWindow.Deactivated -= BroadcastProperties_Deactivated;
    }

    private void BroadcastProperties_Deactivated(object sender, System.EventArgs e)
    {
      // Commit the name being edited when the window loses focus.
      if (BroadcastName.IsKeyboardFocused)
      {
        Keyboard.ClearFocus();
        _CommitName();
      }
    }

    private void _LoadSettings()
    {
      string broadcastName = LucioConfig.Persistent.BroadcastName;
      // An empty stored name shows the default name in the box; the placeholder follows the stored
      // value, not the text shown.
      BroadcastName.Text = string.IsNullOrEmpty(broadcastName) ? Properties.Resources.DefaultBroadcastName : broadcastName;
      BroadcastNamePlaceholderText.Visibility = (string.IsNullOrWhiteSpace(broadcastName) ? Visibility.Visible : Visibility.Hidden);
      RatingComboBox.SelectedIndex = LucioConfig.Persistent.BroadcastRating;
    }

    private void BroadcastName_GotFocus(object sender, RoutedEventArgs e)
    {
      BroadcastNamePlaceholderText.Visibility = Visibility.Hidden;
    }

    private void BroadcastName_LostFocus(object sender, RoutedEventArgs e)
    {
      _CommitName();
    }

    private void _CommitName()
    {
      // Show prompt if input empty
      if (string.IsNullOrWhiteSpace(BroadcastName.Text))
      {
        BroadcastNamePlaceholderText.Visibility = Visibility.Visible;
      }
      // Config is saved and listeners notified only when the text differs from the stored name, so
      // repeated commits of the same text do nothing.
      if (LucioConfig.Persistent.BroadcastName != BroadcastName.Text)
      {
        LucioConfig.Persistent.BroadcastName = BroadcastName.Text;
        LucioConfig.Save();

        _BroadcastNameDidChange();
      }
    }

    private void _BroadcastNameDidChange()
    {
      //After the broadcast name and rating has changed we should notify the UI
      UIBroadcastProperties.InvokeBroadcastNameDidChange(Broadcast.Name);
      _LoadSettings();
    }

    private void BroadcastName_KeyUp(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.Return:
          Keyboard.ClearFocus();
          _CommitName();
          break;
        case Key.Escape:
          Keyboard.ClearFocus();
          // Escape discards the edit by restoring the stored name.
          BroadcastName.Text = LucioConfig.Persistent.BroadcastName; // Reset to initial value
          break;
        default:
          // Uh-oh
          if (BroadcastName.Text.Length == 60)
          {
            // Fires on each key release while the text length is exactly 60, fading the border
            // from red to translucent white over 1.5 seconds.
            _AnimateTextBorder();
          }
          break;
      }
    }

    private void _AnimateTextBorder()
    {
      ColorAnimation animation = new ColorAnimation();
      animation.From = Colors.Red;
      animation.To = Color.FromArgb(170, 255, 255, 255);
      animation.Duration = new Duration(System.TimeSpan.FromMilliseconds(1500));
      try
      {
        BroadcastNameBorder.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
      }
      catch(System.Exception e)
      {
        Log.Debug(e.Message);
      }
    }

    // Attempt to fix broadcast name not being properly initialized when broadcast properties are displayed initially.
    private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Becoming visible reloads the stored values; becoming hidden commits the name through the
      // lost-focus handler, which ignores its arguments.
      if ((bool)e.OldValue == false)
      {
        _LoadSettings();
      }
      else
      {
        BroadcastName_LostFocus(this, null);
      }
    }

    private void RatingComboBox_DropDownClosed(object sender, System.EventArgs e)
    {
      // Rating is stored as the combo box index and goes through the same notify-and-reload path
      // as a name change.
      if (RatingComboBox.SelectedIndex != LucioConfig.Persistent.BroadcastRating)
      {
        LucioConfig.Persistent.BroadcastRating = RatingComboBox.SelectedIndex;
        LucioConfig.Save();

        _BroadcastNameDidChange();
      }
    }
  }
}
