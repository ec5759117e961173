/*
 * Renders status messages for an injected game into a bitmap, hands the pixels to a named shared
 * memory map, and then notifies the game through BroadcastLib. Each public static entry point
 * passes a render function to RenderInstruction. RenderInstruction runs on the UI dispatcher,
 * creates a temporary window, runs the function while holding a lock on the game object, and then
 * closes the window. The render functions fill a MessageOverlay with resource strings, add it to
 * ContentContainer, show the window so layout happens, and call WriteMessage before the broadcast
 * call. The opened map and four shared icons are held in static fields that every window uses.
 */
using solrarel.Properties;
using Solrarel.Diagnostics;
using Solrarel.UIDependencies;
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Size = System.Windows.Size;
using System.Drawing.Imaging;
using Solrarel.Interop;
using Solrarel.Net.RestApi;

namespace solrarel
{
    /// <summary>
    /// Interaction logic for InstructionOverlayWindow.xaml
    /// </summary>
    public partial class InstructionOverlayWindow : System.Windows.Window, IUIInstructionOverlayWindow
    {
        /// <summary>
        /// Set by the first successful OpenExisting in WriteMessage and reused by every later write
        /// that passes no map of its own. Current_Exit disposes and clears it when the application
        /// exits.
        /// </summary>
        private static MemoryMappedFile _memmap;
        /// <summary>
        /// Icons loaded once by the static constructor. Render functions choose among them, while
        /// avatar overlays use the user's image path instead.
        /// </summary>
        static ImageSource _defaultImage;
        static ImageSource _onlineImage;
        static ImageSource _offlineImage;
        static ImageSource _warningImage;

        /// <summary>
        /// Byte count copied into the shared map on every write. A rendered message with fewer
        /// bytes at 4 bytes per pixel is padded with zero (transparent) bytes up to this count.
        /// </summary>
        const uint kInstructionsOverlaySize = 168000;

        /// <summary>
        /// Does nothing when either argument is null. Dispatcher.Invoke is synchronous, so the
        /// caller waits until the window has been rendered, written and closed. The lock on g keeps
        /// two renders for the same game object from interleaving, and the window exists only while
        /// fn runs.
        /// </summary>
        public static void RenderInstruction(UIInstructionOverlayWindow.InstructionOverlayFn fn, InjectedGame g)
        {
            if (g != null && fn != null)
            {
                _InvokeMain(() =>
                {
                    var window = new InstructionOverlayWindow();

                    lock (g)
                    {
                        fn(window, g);
                    }
                    // The window is closed as soon as fn returns; the bytes already copied into
                    // the map do not depend on it.
                    window.Close();
                });
            }
        }
        /// <summary>
        /// Runs on first use of the type and looks the icons up in the application's resources.
        /// FindResource throws if a key is missing, and a throwing static constructor makes the
        /// whole type unusable.
        /// </summary>
        static InstructionOverlayWindow()
        {
            _defaultImage = (ImageSource)System.Windows.Application.Current.FindResource("logo");
            _onlineImage = (ImageSource)System.Windows.Application.Current.FindResource("live_rect");
            _offlineImage = (ImageSource)System.Windows.Application.Current.FindResource("popover_done");
            _warningImage = (ImageSource)System.Windows.Application.Current.FindResource("warning");
        }

        public static void PreparingStream(InjectedGame g)
        {
            RenderInstruction(_PreparingStream, g);
        }

        /// <summary>
        /// Uses the current user's avatar instead of an icon, leaves the settings line blank, and
        /// sends the game a warning broadcast.
        /// </summary>
        private static void _PreparingStream(IUIInstructionOverlayWindow iwin, InjectedGame g)
        {
            var msg = new MessageOverlay(SolrarelUser.User.AvatarImagePath);
            msg.MessageText.Text = solrarel.Properties.Resources.StartingYourStream;
            msg.SubText.Text = solrarel.Properties.Resources.StartingYourStreamSubText;
            msg.SettingsText.Text = string.Empty;
            InstructionOverlayWindow w = (InstructionOverlayWindow) iwin;
            w.ContentContainer.Children.Add(msg);
            // Show must come before WriteMessage, because the overlay's RenderSize, which
            // WriteMessage measures against, is only set once the window has laid it out.
            w.Show();
            w.WriteMessage();
            BroadcastLib.BroadcastWarning(g.Handle);
        }
        /// <summary>
        /// Runs the action synchronously on the UI application's dispatcher, so the WPF objects are
        /// created on the thread that owns them.
        /// </summary>
        private static void _InvokeMain(System.Action action)
        {
            Solrarel.UIDependencies.UIApp.Current.Dispatcher.Invoke(action);
        }
        public static void ReadyToBroadcast(InjectedGame g)
        {
            RenderInstruction(_ReadyToBroadcast, g);
        }

        /// <summary>
        /// Same steps as _PreparingStream, but shows the settings hotkey text and sends the
        /// ready-to-stream broadcast.
        /// </summary>
        private static void _ReadyToBroadcast(IUIInstructionOverlayWindow iwin, InjectedGame g)
        {
            var msg = new MessageOverlay(SolrarelUser.User.AvatarImagePath);
            msg.MessageText.Text = solrarel.Properties.Resources.StreamThisGameMessage;
            msg.SubText.Text = solrarel.Properties.Resources.StreamThisGameSubText;
            msg.SettingsText.Text = solrarel.Properties.Resources.SettingsHotKey;
            InstructionOverlayWindow w = (InstructionOverlayWindow) iwin;
            w.ContentContainer.Children.Add(msg);
            w.Show();
            w.WriteMessage();
            BroadcastLib.BroadcastReadyToStream(g.Handle);
        }

        public static void Online(InjectedGame g)
        {
            RenderInstruction(_Online, g);
        }

        private static void _Online(IUIInstructionOverlayWindow iwin, InjectedGame game)
        {
            // RenderInstruction already filters out null games, so this return only matters when
            // the method is called directly.
            if (game == null)
            {
                return;
            }

            var msg = new MessageOverlay(SolrarelUser.User.AvatarImagePath);
            msg.MessageText.Text = solrarel.Properties.Resources.OnlineMessage;
            // The sub text is a fixed address prefix followed by the current user's username.
            msg.SubText.Text = "streams.example/" + SolrarelUser.User.Username;
            msg.SettingsText.Text = solrarel.Properties.Resources.OnlineSettingsText;
            InstructionOverlayWindow w = (InstructionOverlayWindow) iwin;
            w.ContentContainer.Children.Add(msg);
            w.Show();
            w.WriteMessage();
            BroadcastLib.BroadcastOnline(game.Handle);
        }
        
        public static void GameAdded(InjectedGame game)
        {
            RenderInstruction(_GameAdded, game);
        }

        /// <summary>
        /// Shows the online icon rather than the avatar, but ends with the same online broadcast as
        /// _Online.
        /// </summary>
        public static void _GameAdded(IUIInstructionOverlayWindow iwin, InjectedGame game)
        {
            var msg = new MessageOverlay(_onlineImage);
            msg.MessageText.Text = solrarel.Properties.Resources.GameAddedMessage;
            msg.SubText.Text = solrarel.Properties.Resources.GameAddedSubText;
            msg.SettingsText.Text = string.Empty;
            InstructionOverlayWindow w = (InstructionOverlayWindow)iwin;
            w.ContentContainer.Children.Add(msg);
            w.Show();
            w.WriteMessage();
            BroadcastLib.BroadcastOnline(game.Handle);
        }

        public static void SoftwareUpdateNotification(InjectedGame g, ProductVersionDetails version)
        {
            // The lambda ignores its game argument and uses the captured g, which is the same
            // object RenderInstruction passes in. version is inserted into the texts through its
            // ToString.
            RenderInstruction((iwin, _g) => { _SoftwareUpdateNotification(iwin, g, version); }, g);
        }

        private static void _SoftwareUpdateNotification(IUIInstructionOverlayWindow iwin, InjectedGame game, ProductVersionDetails version)
        {
            var msg = new MessageOverlay(_warningImage);
            msg.MessageText.Text = solrarel.Properties.Resources.UpdateAvailable;
            msg.SubText.Text =  $"{solrarel.Properties.Resources.WindowTitle} {version} {solrarel.Properties.Resources.RequiredToStream}";
            msg.SettingsText.Text = $"{solrarel.Properties.Resources.DownloadSolrarel} {version}";
            InstructionOverlayWindow w = (InstructionOverlayWindow)iwin;
            w.ContentContainer.Children.Add(msg);
            w.Show();
            w.WriteMessage();
            BroadcastLib.BroadcastWarning(game.Handle);
        }

        public static void MaintenanceMode(InjectedGame g, bool isInMaintenance) 
        {
            RenderInstruction((iwin, _g) => { _MaintenanceMode(iwin, g, isInMaintenance); }, g);
        }

        /// <summary>
        /// When isInMaintenance is true, the warning icon and maintenance texts are shown. When it
        /// is false, the default logo and maintenance-over texts are shown. Either way the game
        /// receives a warning broadcast.
        /// </summary>
        private static void _MaintenanceMode(IUIInstructionOverlayWindow iwin, InjectedGame game, bool isInMaintenance)
        {
            ImageSource image;
            string title;
            string message;
            if (isInMaintenance)
            {
                image = _warningImage;
                title = solrarel.Properties.Resources.MaintenanceModeTitle;
                message = solrarel.Properties.Resources.MaintenanceModeMessage;
                
            }
            else
            {
                image = _defaultImage;
                title = solrarel.Properties.Resources.MaintenanceModeOverTitle;
                message = solrarel.Properties.Resources.MaintenanceModeOverMessage;
            }

            var msg = new MessageOverlay(image);
            msg.MessageText.Text = title;
            msg.SubText.Text = message;
            msg.SettingsText.Text = "";
            InstructionOverlayWindow w = (InstructionOverlayWindow)iwin;
            w.ContentContainer.Children.Add(msg);
            w.Show();
            w.WriteMessage();
            // ReactionWindowSource.Defer is called with three seconds after the overlay is written
            // and before the broadcast.
            ReactionWindowSource.Defer(TimeSpan.FromSeconds(3));
            BroadcastLib.BroadcastWarning(game.Handle);
        }

        public static void UnsupportedAspectRatio(InjectedGame g)
        {
            RenderInstruction(_UnsupportedAspectRatio, g);
        }

        private static void _UnsupportedAspectRatio(IUIInstructionOverlayWindow iwin, InjectedGame game)
        {
            var msg = new MessageOverlay(_warningImage);
            msg.MessageText.Text = solrarel.Properties.Resources.UnsupportedAspectRatio;
            msg.SubText.Text = solrarel.Properties.Resources.UnsupportedAspectRatioSubText;
            msg.SettingsText.Text = solrarel.Properties.Resources.UnsupportedAspectRatioSettingsText;
            InstructionOverlayWindow w = (InstructionOverlayWindow) iwin;
            w.ContentContainer.Children.Add(msg);
            w.Show();
            w.WriteMessage();
            // Besides the overlay, the game's name is passed to Megaman.UnsupportedAspectRatio
            // before the warning broadcast.
            Megaman.UnsupportedAspectRatio(game.Name);
            BroadcastLib.BroadcastWarning(game.Handle);
        }

        public static void AVDevicesNotSet(InjectedGame g)
        {
            RenderInstruction(_AVDevicesNotSet, g);
        }

        public static void CameraIsBusy(InjectedGame g)
        {
            RenderInstruction(_CameraIsBusy, g);
        }

        private static void _AVDevicesNotSet(IUIInstructionOverlayWindow iwin, InjectedGame g)
        {
            // Null games are skipped here and in _CameraIsBusy. Both show the warning icon with
            // the settings hotkey text, send a warning broadcast, and differ only in their message
            // strings.
            if (g != null)
            {
                var msg = new MessageOverlay(_warningImage);
                msg.MessageText.Text = solrarel.Properties.Resources.NoAVDevicesMessageText;
                msg.SubText.Text = solrarel.Properties.Resources.NoAVDevicesSubText;
                msg.SettingsText.Text = solrarel.Properties.Resources.SettingsHotKey;
                InstructionOverlayWindow w = (InstructionOverlayWindow) iwin;
                w.ContentContainer.Children.Add(msg);
                w.Show();
                w.WriteMessage();
                BroadcastLib.BroadcastWarning(g.Handle);
            }
        }

        private static void _CameraIsBusy(IUIInstructionOverlayWindow iwin, InjectedGame g)
        {
            if (g != null)
            {
                var msg = new MessageOverlay(_warningImage);
                msg.MessageText.Text = solrarel.Properties.Resources.CameraIsBusy;
                msg.SubText.Text = solrarel.Properties.Resources.CameraIsBusySubtext;
                msg.SettingsText.Text = solrarel.Properties.Resources.SettingsHotKey;
                InstructionOverlayWindow w = (InstructionOverlayWindow)iwin;
                w.ContentContainer.Children.Add(msg);
                w.Show();
                w.WriteMessage();
                BroadcastLib.BroadcastWarning(g.Handle);
            }
        }

        /// <remarks>This can be called either while streaming or when we fail to start a stream</remarks>
        public static void BroadcastFailed(InjectedGame g, string message="", string subtext="", string settingsText="")
        {
            // Returns early for a null game, which RenderInstruction would skip as well.
            if (g == null)
            {
                return;
            }

            // A null or empty message or subtext falls back to the failed-broadcast title and
            // message resources, and an empty settingsText leaves the settings line blank. For
            // example, BroadcastFailed(g) with no other arguments shows both default resource
            // texts.
            RenderInstruction(
                (iwin, game) =>
                {
                    var msg = new MessageOverlay(_warningImage);
                    msg.MessageText.Text = string.IsNullOrEmpty(message) ? solrarel.Properties.Resources.FailedBroadcastTitle : message;
                    msg.SubText.Text = string.IsNullOrEmpty(subtext) ? solrarel.Properties.Resources.FailedBroadcastMessage : subtext;
                    msg.SettingsText.Text = string.IsNullOrEmpty(settingsText) ? string.Empty : settingsText;
                    InstructionOverlayWindow w = (InstructionOverlayWindow)iwin;
                    w.ContentContainer.Children.Add(msg);
                    w.Show();
                    w.WriteMessage();
                    BroadcastLib.BroadcastWarning(game.Handle);
                },
                g
                );
        }

        public static void Offline(InjectedGame g)
        {
            RenderInstruction(_Offline, g);
        }

        /// <summary>
        /// Shows the offline icon with the settings hotkey text and sends the offline broadcast;
        /// null games are ignored.
        /// </summary>
        public static void _Offline(IUIInstructionOverlayWindow iwin, InjectedGame g)
        {
            if (g == null)
            {
                return;
            }

            var msg = new MessageOverlay(_offlineImage);
            msg.MessageText.Text = solrarel.Properties.Resources.OfflineMessage;
            msg.SubText.Text = solrarel.Properties.Resources.OfflineSubText;
            msg.SettingsText.Text = solrarel.Properties.Resources.SettingsHotKey;
            InstructionOverlayWindow w = (InstructionOverlayWindow) iwin;
            w.ContentContainer.Children.Add(msg);
            w.Show();
            w.WriteMessage();
            BroadcastLib.BroadcastOffline(g.Handle);
        }

        public InstructionOverlayWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Renders the first child of ContentContainer, if it is a MessageOverlay, to a bitmap and
        /// writes its pixels to a map. The map defaults to the shared named map, which is opened on
        /// first need; a map passed in is used as given and is not cached. Nothing is written if
        /// the container is empty, its first child is another element type, or the named map cannot
        /// be opened.
        /// </summary>
        public void WriteMessage(System.IO.MemoryMappedFiles.MemoryMappedFile map = null)
        {
            if (ContentContainer.Children.Count > 0)
            {

                MessageOverlay it = ContentContainer.Children[0] as MessageOverlay;
                if (it != null)
                {
                    // NaN width and height restore automatic sizing, so the control is measured to
                    // its content instead of a fixed size.
                    it.Width = double.NaN;
                    it.Height = double.NaN;
                    // RenderSize comes from the layout pass that Show triggered, and it serves as
                    // both the available size for Measure and the arrange rectangle.
                    var size = it.RenderSize;
                    it.Measure(size);
                    it.Arrange(new Rect(size));
                    Log.Debug($"IMAGE IS {size}");
                    // Pixel dimensions are the laid-out size truncated to whole units at 96 DPI,
                    // where one device-independent unit equals one pixel.
                    RenderTargetBitmap rtb = new RenderTargetBitmap((int) it.ActualWidth, (int) it.ActualHeight, 96.0, 96.0, System.Windows.Media.PixelFormats.Default);
                    rtb.Render(it);

                    // The rendered bitmap is encoded as PNG into memory and decoded back into a
                    // BitmapImage, whose pixels are then copied out.
                    PngBitmapEncoder enc = new PngBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create(rtb));

                    using (MemoryStream s = new MemoryStream())
                    {
                        enc.Save(s);
                        s.Seek(0, SeekOrigin.Begin);
                        BitmapImage img = new BitmapImage();


                        img.BeginInit();
                        // OnLoad makes EndInit decode the whole stream at once, so the image stays
                        // usable after the using block disposes the stream.
                        img.CacheOption = BitmapCacheOption.OnLoad;
                        img.StreamSource = s;
                        img.EndInit();
                        // Stride assumes four bytes per pixel, and the buffer is at least
                        // kInstructionsOverlaySize bytes. A 300 by 100 image needs 1200 * 100 =
                        // 120000 bytes, so the array is 168000 long with its last 48000 bytes left
                        // zero. A 400 by 200 image fills 320000 bytes, of which only the first
                        // 168000, the top 105 rows, are written.
                        int stride = (int) img.Width*4;
                        var array = new byte[Math.Max(stride*(int) img.Height, (int) kInstructionsOverlaySize)];
                        img.CopyPixels(array, stride, 0);

                        if (map == null)
                        {
                            if (_memmap == null)
                            {

                                try
                                {
                                    // OpenExisting only succeeds once another party has created a
                                    // map under this name; the writes below need only write
                                    // access.
                                    _memmap = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting("solrarel_instructions_memory", MemoryMappedFileRights.Write);

                                    // The Exit handler is attached after each successful open,
                                    // through the application dispatcher, so the cached map is
                                    // released at shutdown.
                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        Solrarel.UIDependencies.UIApp.Current.Exit += Current_Exit;
                                    });

                                }
                                catch(Exception err)
                                {
                                    // On failure _memmap stays null, so the next call tries to
                                    // open the map again.
                                    Log.Error("Unable to open memory map for overlay, overlay will not be displayed [" + err.Message + "].");
                                    return;
                                }
                            }
                            map = _memmap;
                        }
                        // Each write creates and disposes its own view accessor, while the map
                        // itself stays open for later writes.
                        using (var acc = map.CreateViewAccessor())
                        {
                            // Always writes exactly kInstructionsOverlaySize bytes at offset zero,
                            // which the array's minimum length keeps in range.
                            acc.WriteArray(0, array, 0, (int) kInstructionsOverlaySize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the cached map and clears the field, so any write after exit would try to open
        /// it again.
        /// </summary>
        private static void Current_Exit(object sender, ExitEventArgs e)
        {
            if(_memmap != null)
            {
                _memmap.Dispose();
                _memmap = null;
            }
        }

        /// <summary>
        /// Explicit interface member that lets callers holding only IUIInstructionOverlayWindow
        /// close the WPF window.
        /// </summary>
        void IUIInstructionOverlayWindow.Close()
        {
            Close();
        }
    }
}
