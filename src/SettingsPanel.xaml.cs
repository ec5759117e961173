/*
 * Settings view for the signed-in user. It shows the avatar, name and version, toggles for
 * starting at login and hiding messages, and pickers for camera, microphone and overlay alignment.
 * Start-at-login is stored as a value in the current user's Run registry key. The hide-messages
 * flag and device choices go to LucioConfig.Persistent and are saved at once. While the panel is
 * loaded, it follows AudioVisualDevices refresh events, rebuilding both device lists with the
 * selection handlers detached, and each device pick triggers a check of whether broadcasting can
 * start.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.UIDependencies;
using Microsoft.Win32;
using Solrarel;
using System.Windows.Input;
using solrarel.Properties;

namespace solrarel
{
    public partial class SettingsPanel
    {
        /// <summary>
        /// Raised by SignOutButton_Click, and only when no broadcast is in progress.
        /// </summary>
        internal event EventHandler SignOut;

        public SettingsPanel()
        {
            InitializeComponent();

            SettingsTitle.Text = Properties.Resources.TxtSettingsTitle;
            SignOutButton.Content = Properties.Resources.TxtSettingsSignOut;
            AutoLaunchAtStartup.Text = Properties.Resources.TxtSettingsAutoLaunchOnStartup;
            GameOverlayTitle.Text = Properties.Resources.SettingsGameOverlayTitle;

            grdAvatar.BeginInit();
            grdAvatar.Children.Add(new AvatarImage(SolrarelUser.User.AvatarImagePath));
            grdAvatar.EndInit();

            UserName.Text = SolrarelUser.User.Username;

            // A value named "solrarel.tv" under the current user's Run key makes Windows start the
            // app at login. The key is opened writable, although here it is only read.
            var key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

            // Any exception thrown by the lookup leaves this false, so the toggle shows unchecked.
            var autoLaunchValue = false;
            try
            {
                autoLaunchValue = key.GetValue("solrarel.tv") != null;
            }
            catch
            {
                // key does not exist - do nothing
            }
            finally
            {
                key.Dispose();
            }

            this.AutoLaunch.IsChecked = autoLaunchValue;

            this.HideMessages.IsChecked = LucioConfig.Persistent.HideMessages;

            // The device-refresh subscriptions are added on Loaded and removed on Unloaded, so
            // refresh events reach the panel only while it is loaded.
            Loaded += SettingsPanel_Loaded;
            Unloaded += SettingsPanel_Unloaded;

            // These handlers are attached once here. Each device refresh detaches them before
            // rebuilding and reattaches them afterwards, so rebuilding the lists does not run the
            // selection logic and only one subscription stays in place.
            Cameras.SelectionChanged += Combo_SelectionChanged;
            Microphones.SelectionChanged += Combo_SelectionChanged;
            Overlays.SelectionChanged += Combo_OverlaySelectionChanged;
            
            string version = string.Format(Properties.Resources.TxtVersion, UIApp.Version);
            string env     = LucioConfig.Profiles.Active.Net.Environment;
            // The environment name is appended after " - " only when it is non-blank.
            if (!String.IsNullOrWhiteSpace(env)) {
               version += " - " + env;
            }
            this.Version.Text    = version;
        }

        void SettingsPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            AudioVisualDevices.AudioVisualDevicesWillRefresh -= AudioVisualDevices_AudioVisualDevicesWillRefresh;
            AudioVisualDevices.AudioVisualDevicesDidRefresh -= AudioVisualDevices_AudioVisualDevicesDidRefresh;
        }

        void SettingsPanel_Loaded(object sender, RoutedEventArgs e)
        {
            AudioVisualDevices.AudioVisualDevicesWillRefresh += AudioVisualDevices_AudioVisualDevicesWillRefresh;
            AudioVisualDevices.AudioVisualDevicesDidRefresh += AudioVisualDevices_AudioVisualDevicesDidRefresh;

            // Starts the refresh whose WillRefresh and DidRefresh events fill the camera and
            // microphone lists.
            AudioVisualDevices.RefreshDevices();

            // Restores the saved alignment. Setting the index can raise
            // Combo_OverlaySelectionChanged, which writes the same value back.
            this.Overlays.SelectedIndex = UISettingsPanel.OverlayAlignment;
        }

        void SignOutButton_Click(object sender, RoutedEventArgs e)
        {
            // Warn user if a broadcast is in progress via a modal window.
            if (!BroadcastManager.IsIdle)
            {
                var title = "Still broadcasting...";
                var msg = "YOU NEED TO STOP YOUR BROADCAST";
                var instruction = "";
                NotificationWindow.Warning(title, msg, instruction, UISolrarelMainWindowController.ShowMainWindow);

                return;
            }

            // The null check skips raising the event when nothing has subscribed.
            if (SignOut != null)
            {
                SignOut(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A checked toggle writes the entry assembly's path as the Run value, so Windows starts it
        /// at login. An unchecked toggle deletes the value only if it exists, and logs any
        /// exception. Both branches dispose the key.
        /// </summary>
        void AutoLaunch_Click(object sender, RoutedEventArgs e)
        {
            var isChecked = (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked.Value;
            RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

            var appPath = Assembly.GetEntryAssembly().Location;
            if (isChecked)
            {
                key.SetValue("solrarel.tv", appPath);
                key.Dispose();
            }
            else
            {
                try
                {
                    if (key.GetValue("solrarel.tv") != null)
                    {
                        key.DeleteValue("solrarel.tv");
                    }
                }
                catch
                {
                    Log.Error("Attempted to delete a non existant key from the registry.", "AutoLaunch_Click");
                }
                finally
                {
                    key.Dispose();
                }
            }
        }

        void HideMessages_Click(object sender, RoutedEventArgs e)
        {
            var isChecked = (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked.Value;
            // The change is saved right away, not when the panel closes.
            LucioConfig.Persistent.HideMessages = isChecked;
            LucioConfig.Save();
        }

        /// <summary>
        /// Name is what the combo displays, through DisplayMemberPath. Select runs when the item is
        /// picked. A null Select marks the "device not found" placeholder.
        /// </summary>
        public class ComboItem
        {
            public ComboItem(string name, Action select)
            {
                this.Name = name;
                this.Select = select;
            }

            public string Name { get; set; }
            public Action Select { get; set; }
        }

        /// <summary>
        /// If the saved device is missing from the list, a placeholder is put first and selected.
        /// For example, sources ["A","B"] with "B" selected give index 1. With "C" selected, the
        /// items are [not-found C, A, B] and index 0 is selected. A found device keeps its own
        /// index because no placeholder is inserted.
        /// </summary>
        void UpdateCameraCombo(ComboBox combo, List<string> mediaSources, string selected)
        {
            List<ComboItem> items = new List<ComboItem>();

            var selectedIndex = mediaSources.IndexOf(selected);
            if (selectedIndex < 0)
            {
                var notFound = Properties.Resources.DeviceNotFound + " " + selected;
                items.Add(new ComboItem(notFound, null));
                selectedIndex = 0;
            }

            foreach (var source in mediaSources)
            {
                // Each item's action saves its own device as the selected camera and persists it.
                var name = source;
                var newItem = new ComboItem(source, () =>
                {
                    AudioVisualDevices.SelectedCameraName = name;
                    LucioConfig.Persistent.CameraName = name;
                    LucioConfig.Save();
                });

                items.Add(newItem);
            }

            combo.ItemsSource = items;
            combo.DisplayMemberPath = "Name";
            // During a refresh this selection does not run Combo_SelectionChanged, because the
            // handler was detached in WillRefresh.
            combo.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Same layout as UpdateCameraCombo, but the actions store the microphone choice.
        /// </summary>
        void UpdateMicrophoneCombo(ComboBox combo, List<string> mediaSources, string selected)
        {
            List<ComboItem> items = new List<ComboItem>();

            var selectedIndex = mediaSources.IndexOf(selected);
            if (selectedIndex < 0)
            {
                var notFound = Properties.Resources.DeviceNotFound + " " + selected;
                items.Add(new ComboItem(notFound, null));
                selectedIndex = 0;
            }

            foreach (var source in mediaSources)
            {
                var name = source;
                var newItem = new ComboItem(source, () =>
                        {
                            AudioVisualDevices.SelectedMicrophoneName = name;
                            LucioConfig.Persistent.MicrophoneName = name;
                            LucioConfig.Save();
                        });

                items.Add(newItem);
            }

            combo.ItemsSource = items;
            combo.DisplayMemberPath = "Name";
            combo.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Runs before the device lists change. It shows a wait cursor and detaches the selection
        /// handlers until DidRefresh reattaches them.
        /// </summary>
        void AudioVisualDevices_AudioVisualDevicesWillRefresh(List<String> cameras, List<String> mics)
        {
            this.Cursor = Cursors.Wait;
            Cameras.SelectionChanged -= Combo_SelectionChanged;
            Microphones.SelectionChanged -= Combo_SelectionChanged;
        }

        void AudioVisualDevices_AudioVisualDevicesDidRefresh(List<String> cameras, List<String> mics)
        {
            UpdateCameraCombo(Cameras, cameras, AudioVisualDevices.SelectedCameraName);
            UpdateMicrophoneCombo(Microphones, mics, AudioVisualDevices.SelectedMicrophoneName);

            Cameras.SelectionChanged += Combo_SelectionChanged;
            Microphones.SelectionChanged += Combo_SelectionChanged;
            // Restores the normal cursor only after the lists are rebuilt and the handlers
            // reattached.
            this.Cursor = Cursors.Arrow;
        }

        void Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboItem choice = (sender as ComboBox).SelectedItem as ComboItem;
            // Picking the not-found placeholder saves nothing, but the readiness check below still
            // runs.
            if (choice.Select != null)
            {
                choice.Select();
            }

            AreWeReadyToStream();
        }

        void Combo_OverlaySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo's index is stored directly as the alignment value.
            UISettingsPanel.OverlayAlignment = (sender as ComboBox).SelectedIndex;
        }

        /// <summary>
        /// Skips the check while a broadcast is running. Otherwise it warns about an invalid
        /// microphone, then about a placeholder microphone entry, and announces readiness only when
        /// both checks pass. Only the microphone is checked, not the camera.
        /// </summary>
        private void AreWeReadyToStream()
        {
            if (BroadcastManager.IsIdle == false)
            {
                return;
            }

            bool success = AudioVisualDevices.IsSelectedMicValid();
            if (success == false)
            {
                NotificationWindow.Warning(Properties.Resources.NoAVDevicesMessageText, Properties.Resources.NoAVDevicesSubText);
                return;
            }

            ComboItem micItem = Microphones.SelectedItem as ComboItem;
            if (micItem != null && micItem.Select == null)
            {
                NotificationWindow.Warning(Properties.Resources.SettingsMissingDeviceTitle, Properties.Resources.SettingsMissingDeviceMessage); 
                return;
            }

            NotificationWindow.ReadyToBroadcastNotification();
        }
    }
}
