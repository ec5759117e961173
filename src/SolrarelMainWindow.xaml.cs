/*
 * The application's main window: it hosts a tab strip whose single content slot in TabPanel is
 * swapped as tabs are clicked, plus a custom close button, drag-to-move and edge and corner resize
 * thumbs. While the ready-to-stream tab is selected, BroadcastManager events switch that slot
 * between the ready-to-stream panel and the reaction panel. Loaded restores the saved geometry
 * from LucioConfig.Persistent and clamps the window's position, and Closing unsubscribes from
 * BroadcastManager and saves the geometry. BeginVirtualMinimize and EndVirtualMinimize must be
 * called as a pair, because the flag they toggle decides whether Closing saves the geometry.
 */
using System;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.ComponentModel;
using Solrarel.UIDependencies;
using Solrarel.Configuration;

namespace solrarel
{
    /// <summary>
    /// Interaction logic for SolrarelMainWindow.xaml
    /// </summary>
    public partial class SolrarelMainWindow : Window, IVirtualMinimizeWindow, IUISolrarelMainWindow
    {
        public Window AsWindow => this;

        /// <summary>
        /// Static brushes shared by every instance: gray marks an unselected tab and blue marks the
        /// selected tab.
        /// </summary>
        public static readonly SolidColorBrush kBrushGray = new SolidColorBrush(Color.FromArgb(255, 26, 26, 26));
        public static readonly SolidColorBrush kBrushSolrarelBlue = new SolidColorBrush(Color.FromArgb(255, 0, 0, 255));

        /// <summary>
        /// Starts at type initialization and is reset to the current time by Window_Activated.
        /// </summary>
        public static DateTime ActivatedTime { get; private set; } = DateTime.Now;

        /// <summary>
        /// Loads the three close-button images from application resources once for all windows; it
        /// needs Application.Current and those keys to exist when the type is first used.
        /// </summary>
        static SolrarelMainWindow()
        { 
            CloseButtonHover = (DrawingImage)Application.Current.FindResource("close_hover");
            CloseButtonPress = (DrawingImage)Application.Current.FindResource("close_press");
            CloseButtonRegular = (DrawingImage)Application.Current.FindResource("close_reg");
        }

        public SolrarelMainWindow()
        {
            InitializeComponent();

            // BroadcastManager's events are static, so they keep this window referenced until
            // Closing removes these same handlers.
            BroadcastManager.Online += new BroadcastManager.BroadcastStateChangedEvent(BroadcastManager_Online);
            BroadcastManager.Offline += new BroadcastManager.BroadcastStateChangedEvent(BroadcastManager_Offline);
            BroadcastManager.StateMachineDidBecomeIdle += BroadcastManager_StateMachineDidBecomeIdle;

            _settingsPanel.SignOut += _settingsPanel_SignOut;

            Closing += SolrarelMainWindow_Closing;
            Loaded += SolrarelMainWindow_Loaded;
        }

        public void GameDidHookOrClose()
        {
            _reactionPanel?.UpdateInstructionsVisibility();
        }

        private void BroadcastManager_StateMachineDidBecomeIdle(object sender)
        {
            // This only swaps when the reaction panel is the visible child, so content shown
            // through ReplaceCurrentTabPanelContent is left in place.
            if (CurrentTabButton == ReadyToStreamTab && TabPanel.Children.Count > 0 && TabPanel.Children[0] == _reactionPanel)
            {
                TabPanel.Children.RemoveAt(0);
                TabPanel.Children.Add(_readyToStreamPanel);
            }
        }

        /// <summary>
        /// Setting Owner keeps the viewer list window tied to this window. Selecting
        /// ReadyToStreamTab here runs while CurrentTabButton is still null, so the first tab always
        /// gets selected.
        /// </summary>
        private void SolrarelMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ((ViewerListWindow)ViewerListWindow).Owner = this;

            // init tab selection state
            this.TabButtonSelected(this.ReadyToStreamTab);

            if (LucioConfig.Persistent.ShouldRestoreDimensions)
            {
                this.Left = LucioConfig.Persistent.WindowLeft;
                this.Top = LucioConfig.Persistent.WindowTop;
                this.Width = LucioConfig.Persistent.WindowWidth;
                this.Height = LucioConfig.Persistent.WindowHeight;
            }

            // Only the top-left corner is clamped to the working area of the screen containing it.
            // For a working area spanning 0 to 1920, a saved Left of -300 becomes 0 and a Left of
            // 2500 becomes 1920.
            var screenRect = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point((int)this.Left, (int)this.Top));
            this.Left = Math.Min(Math.Max(this.Left, screenRect.Left), screenRect.Right);
            this.Top = Math.Min(Math.Max(this.Top, screenRect.Top), screenRect.Bottom);
        }

        private void BroadcastManager_Offline()
        {
            // Unlike the idle handler, this replaces whatever child currently occupies the slot
            // with the ready-to-stream panel.
            if (CurrentTabButton == ReadyToStreamTab)
            {
                TabPanel.Children.RemoveAt(0);
                TabPanel.Children.Add(_readyToStreamPanel);
            }
        }

        private void BroadcastManager_Online()
        {
            if (CurrentTabButton == ReadyToStreamTab)
            {
                TabPanel.Children.RemoveAt(0);
                TabPanel.Children.Add(_reactionPanel);
            }
        }

        /// <summary>
        /// Handlers are removed first, so no broadcast event can touch TabPanel after the window
        /// starts closing.
        /// </summary>
        private void SolrarelMainWindow_Closing(object sender, CancelEventArgs e)
        {
            BroadcastManager.Online -= BroadcastManager_Online;
            BroadcastManager.Offline -= BroadcastManager_Offline;
            BroadcastManager.StateMachineDidBecomeIdle -= BroadcastManager_StateMachineDidBecomeIdle;

            // During a virtual minimize the current geometry is not written, so the geometry from
            // the last ordinary close stays in the config.
            if (!IsVirtualMinimizing)
            {
                LucioConfig.Persistent.WindowLeft = this.Left;
                LucioConfig.Persistent.WindowTop = this.Top;
                LucioConfig.Persistent.WindowWidth = this.Width;
                LucioConfig.Persistent.WindowHeight = this.Height;
                LucioConfig.Persistent.ShouldRestoreDimensions = true;
                LucioConfig.Save();
            }


            // Clears the controller's reference so it no longer points at this window once it
            // closes.
            UISolrarelMainWindowController.MainWindow = null;
        }


        /// <summary>
        /// Closes the main window first and then signs out through the authentication singleton.
        /// </summary>
        void _settingsPanel_SignOut(object sender, EventArgs e)
        {
            UISolrarelMainWindowController.CloseMainWindow(false);
            AuthenticationManager.GetInstance().SignOut();
        }

        /// <summary>
        /// Marks the press as handled so it does not bubble further up the element tree; selection
        /// happens on mouse up instead.
        /// </summary>
        private void TabButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void TabButtonMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Moving is true only while DragMove is running, so a button release that ends a drag
            // does not also select a tab.
            if (this.Moving)
                return;

            TabButtonSelected(sender);

            e.Handled = true;
        }

        private void TabButtonEnter(object sender, MouseEventArgs e)
        {
            // The `as` cast relies on these handlers being attached only to Border elements. The
            // current tab keeps its blue background while hovered.
            Border border = sender as Border;

            if (border != this.CurrentTabButton)
                border.Background = new SolidColorBrush(Color.FromArgb(255, 153, 153, 153));

            e.Handled = true;
        }

        private void TabButtonLeave(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;

            // Restores the resting color: blue for the selected tab, gray for the others.
            if (border == this.CurrentTabButton)
                border.Background = kBrushSolrarelBlue;
            else
                border.Background = kBrushGray;

            e.Handled = true;
        }

        private void TabButtonSelected(object sender)
        {
            Border border = sender as Border;

            // Non-Border senders and clicks on the tab that is already current are ignored, so
            // re-clicking a tab does not rebuild its content.
            if (border != null && border != CurrentTabButton)
            {
                if (CurrentTabButton != null)
                {
                    CurrentTabButton.Background = kBrushGray;
                }

                CurrentTabButton = border;
                CurrentTabButton.Background = kBrushSolrarelBlue;

                // TabPanel holds at most one child, the content of the current tab, so index 0 is
                // always the slot being replaced.
                if (TabPanel.Children.Count > 0)
                    TabPanel.Children.RemoveAt(0);

                if (CurrentTabButton == ReadyToStreamTab)
                {
                    // The ready-to-stream tab shows the reaction panel whenever BroadcastManager
                    // is not idle.
                    if (BroadcastManager.IsIdle)
                        TabPanel.Children.Add(_readyToStreamPanel);
                    else
                        TabPanel.Children.Add(_reactionPanel);
                }
                else if (CurrentTabButton == TwitterTab)
                {
                    // The Twitter and Facebook panels are built fresh on every selection, while
                    // the other tabs reuse the panels held in fields.
                    TabPanel.Children.Add(new TwitterPanel());
                }
                else if (CurrentTabButton == FacebookTab)
                {
                    TabPanel.Children.Add(new FacebookPanel());
                }
                else if (CurrentTabButton == HelpTab)
                {
                    TabPanel.Children.Add(_helpPanel);
                }
                else if (CurrentTabButton == SettingsTab)
                {
                    TabPanel.Children.Add(_settingsPanel);
                }
            }
        }

        /// <summary>
        /// Replaces the slot regardless of which tab is current. The next tab change or broadcast
        /// event puts the tab's own panel back.
        /// </summary>
        public void ReplaceCurrentTabPanelContent(UserControl control)
        {
            if (TabPanel.Children.Count > 0)
                TabPanel.Children.RemoveAt(0);
            TabPanel.Children.Add(control);
        }

        /// <summary>
        /// Swaps in a new SettingsPanel only while the settings tab is active. The new panel gets
        /// the same SignOut handler as _settingsPanel, and a later switch back to the settings tab
        /// shows _settingsPanel again.
        /// </summary>
        public void RefreshSettingsTabPanel()
        {
            if (TabPanel.Children.Count > 0 && CurrentTabButton == SettingsTab)
            {
                TabPanel.Children.RemoveAt(0);
                var settingsPanel = new SettingsPanel();
                settingsPanel.SignOut += _settingsPanel_SignOut;
                TabPanel.Children.Add(settingsPanel);
            }
        }

        private void CloseButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the mouse over the button closes the window through the controller, with
            // true where sign-out passes false.
            UISolrarelMainWindowController.CloseMainWindow(true);
        }

        private void CloseButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The press, leave and enter handlers only swap the image source between the three
            // statically loaded images.
            this.CloseButtonImg.Source = CloseButtonPress;
        }

        private void CloseButton_MouseLeave(object sender, MouseEventArgs e)
        {
            this.CloseButtonImg.Source = CloseButtonRegular;
        }

        private void CloseButton_MouseEnter(object sender, MouseEventArgs e)
        {
            this.CloseButtonImg.Source = CloseButtonHover;
        }

        bool Moving { get; set; }

        /// <summary>
        /// When maximized, the first press only restores the Normal state and does not start a
        /// drag.
        /// </summary>
        private void DragCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
                return;
            }

            this.Moving = true;
            // DragMove returns only after the mouse button is released, so Moving brackets the
            // whole drag.
            DragMove();
            this.Moving = false;

            e.Handled = true;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Updates the shared timestamp each time any instance of this window is activated.
            ActivatedTime = DateTime.Now;
        }

        public void BeginVirtualMinimize()
        {
            IsVirtualMinimizing = true;
            // Snapshots the content at its current size and 96 DPI, with sizes truncated to whole
            // pixels. The bitmap is then shown inside the viewbox while the live content is
            // collapsed.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)borderContent.ActualWidth, (int)borderContent.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(borderContent);
            imageResizer.Source = rtb;
            viewboxResizer.Visibility = Visibility.Visible;
            borderContent.Visibility = Visibility.Collapsed;
        }

        public void EndVirtualMinimize()
        {
            // Restores the live content first and clears the flag last, so a Closing that runs
            // before this line still skips saving the geometry.
            viewboxResizer.Visibility = Visibility.Collapsed;
            borderContent.Visibility = Visibility.Visible;
            IsVirtualMinimizing = false;
        }

        private bool IsVirtualMinimizing { get; set; }

        /// <summary>
        /// Each thumb handler marks its drag handled and forwards the deltas to one or two edge
        /// helpers. The corner handlers combine one vertical edge with one horizontal edge.
        /// </summary>
        private void ThumbBottom_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            e.Handled = true;
            DragResizeBottom(e.VerticalChange);
        }

        private void ThumbTop_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            e.Handled = true;
            DragResizeTop(e.VerticalChange);
        }

        private void ThumbBottomRightCorner_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            e.Handled = true;
            this.DragResizeBottom(e.VerticalChange);
            this.DragResizeRight(e.HorizontalChange);
        }

        private void ThumbTopRightCorner_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            e.Handled = true;
            this.DragResizeTop(e.VerticalChange);
            this.DragResizeRight(e.HorizontalChange);
        }

        private void ThumbTopLeftCorner_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            e.Handled = true;
            this.DragResizeTop(e.VerticalChange);
            this.DragResizeLeft(e.HorizontalChange);
        }

        private void ThumbBottomLeftCorner_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            e.Handled = true;
            this.DragResizeBottom(e.VerticalChange);
            this.DragResizeLeft(e.HorizontalChange);
        }
 
        private void ThumbRight_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            e.Handled = true;
            DragResizeRight(e.HorizontalChange);
        }

        private void ThumbLeft_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            e.Handled = true;
            DragResizeLeft(e.HorizontalChange);
        }



        /// <summary>
        /// Moves the left edge while keeping the right edge fixed. For Left 100, Width 400,
        /// MinWidth 300 and a change of +150, newWidth is 250, clamped to 300, so changeWidth is
        /// -100, Left becomes 200 and the right edge stays at 500.
        /// </summary>
        private void DragResizeLeft(double horizontalChange)
        {
            if (0 != horizontalChange)
            {
                var newWidth = this.Width - horizontalChange;
                newWidth = Math.Max(newWidth, this.MinWidth);

                var changeWidth = newWidth - this.Width;

                this.Left -= changeWidth;
                this.Width = newWidth;
            }
        }

        /// <summary>
        /// Only Width changes, because the left edge stays put. The result never drops below
        /// MinWidth.
        /// </summary>
        private void DragResizeRight(double horizontalChange)
        {
            if (0 != horizontalChange)
            {
                var newWidth = this.Width + horizontalChange;
                newWidth = Math.Max(newWidth, this.MinWidth);

                this.Width = newWidth;
            }
        }

        /// <summary>
        /// Mirrors DragResizeLeft vertically: Top shifts by the clamped height change, so the
        /// bottom edge stays fixed.
        /// </summary>
        private void DragResizeTop(double verticalChange)
        {
            if (0 != verticalChange)
            {
                var newHeight = this.Height - verticalChange;
                newHeight = Math.Max(newHeight, this.MinHeight);

                var changeHeight = newHeight - this.Height;

                this.Top -= changeHeight;
                this.Height = newHeight;
            }
        }

        /// <summary>
        /// Grows or shrinks downward, with the height clamped at MinHeight and Top left unchanged.
        /// </summary>
        private void DragResizeBottom(double verticalChange)
        {
            if (0 != verticalChange)
            {
                var newHeight = this.Height + verticalChange;
                newHeight = Math.Max(newHeight, this.MinHeight);

                this.Height = newHeight;
            }
        }

        /// <summary>
        /// The explicit interface members forward straight to the Window's own properties and
        /// methods, so callers holding IUISolrarelMainWindow act on this same window.
        /// </summary>
        bool IUISolrarelMainWindow.Topmost
        {
            get => Topmost;
            set => Topmost = value;
        }

        WindowState IUISolrarelMainWindow.WindowState
        {
            get => WindowState;
            set => WindowState = value;
        }

        void IUISolrarelMainWindow.Show()
        {
            Show();
        }

        void IUISolrarelMainWindow.Close()
        {
            Close();
        }

        /// <summary>
        /// These panels are created once per window and reused on every selection, so their state
        /// survives switching tabs.
        /// </summary>
        private ReadyToStreamPanel _readyToStreamPanel = new ReadyToStreamPanel();
        private ReactionPanel _reactionPanel = new ReactionPanel();
        private HelpPanel _helpPanel = new HelpPanel();
        private SettingsPanel _settingsPanel = new SettingsPanel();
        /// <summary>
        /// This stays null until Loaded selects ReadyToStreamTab. The tab handlers and broadcast
        /// handlers compare against it to decide colors and content.
        /// </summary>
        private Border CurrentTabButton { get; set; }


        /// <summary>
        /// Created together with this window, and given this window as its Owner in Loaded.
        /// </summary>
        public IUIViewerListWindow ViewerListWindow { get; } = new ViewerListWindow();

        /// <summary>
        /// These are assigned once in the static constructor.
        /// </summary>
        internal static DrawingImage CloseButtonHover { get; set; }
        internal static DrawingImage CloseButtonPress { get; set; }
        internal static DrawingImage CloseButtonRegular { get; set; }
    }


}
