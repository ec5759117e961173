#pragma warning disable 1591

namespace solrarel {
    
    
    /// <summary>
    /// SolrarelMainWindow
    /// </summary>
    public partial class SolrarelMainWindow : System.Windows.Window, IVirtualMinimizeWindow, Solrarel.UIDependencies.IUISolrarelMainWindow, System.Windows.Markup.IComponentConnector {
        
        
        #line 41 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Viewbox viewboxResizer;
        
        #line default
        #line hidden
        
        
        #line 42 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Image imageResizer;
        
        #line default
        #line hidden
        
        
        #line 46 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Border borderContent;
        
        #line default
        #line hidden
        
        
        #line 54 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Grid Chrome;
        
        #line default
        #line hidden
        
        
        #line 56 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Shapes.Rectangle DragCanvas;
        
        #line default
        #line hidden
        
        
        #line 62 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Border CloseButton;
        
        #line default
        #line hidden
        
        
        #line 63 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Image CloseButtonImg;
        
        #line default
        #line hidden
        
        
        #line 72 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Border ReadyToStreamTab;
        
        #line default
        #line hidden
        
        
        #line 73 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Image RTSImage;
        
        #line default
        #line hidden
        
        
        #line 97 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Border TwitterTab;
        
        #line default
        #line hidden
        
        
        #line 98 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Image TwitterImage;
        
        #line default
        #line hidden
        
        
        #line 121 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Border FacebookTab;
        
        #line default
        #line hidden
        
        
        #line 122 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Image FacebookImage;
        
        #line default
        #line hidden
        
        
        #line 145 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Border HelpTab;
        
        #line default
        #line hidden
        
        
        #line 146 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Image HelpImage;
        
        #line default
        #line hidden
        
        
        #line 169 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Border SettingsTab;
        
        #line default
        #line hidden
        
        
        #line 170 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Image SettingsImage;
        
        #line default
        #line hidden
        
        
        #line 193 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Grid TabPanel;
        
        #line default
        #line hidden
        
        
        #line 198 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Primitives.Thumb ThumbLeft;
        
        #line default
        #line hidden
        
        
        #line 201 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Primitives.Thumb ThumbTop;
        
        #line default
        #line hidden
        
        
        #line 204 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Primitives.Thumb ThumbRight;
        
        #line default
        #line hidden
        
        
        #line 207 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Primitives.Thumb ThumbBottom;
        
        #line default
        #line hidden
        
        
        #line 215 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Primitives.Thumb ThumbTopLeftCorner;
        
        #line default
        #line hidden
        
        
        #line 219 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Primitives.Thumb ThumbBottomLeftCorner;
        
        #line default
        #line hidden
        
        
        #line 223 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Primitives.Thumb ThumbTopRightCorner;
        
        #line default
        #line hidden
        
        
        #line 227 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
        internal System.Windows.Controls.Primitives.Thumb ThumbBottomRightCorner;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "5.0.1.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/solrarel-ui;component/solrarelmainwindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "5.0.1.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.Activated += new System.EventHandler(this.Window_Activated);
            return;
            case 2:
            this.viewboxResizer = ((System.Windows.Controls.Viewbox)(target));
            return;
            case 3:
            this.imageResizer = ((System.Windows.Controls.Image)(target));
            return;
            case 4:
            this.borderContent = ((System.Windows.Controls.Border)(target));
            return;
            case 5:
            this.Chrome = ((System.Windows.Controls.Grid)(target));
            return;
            case 6:
            this.DragCanvas = ((System.Windows.Shapes.Rectangle)(target));
            
            #line 56 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.DragCanvas.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.DragCanvas_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 7:
            this.CloseButton = ((System.Windows.Controls.Border)(target));
            
            #line 61 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.CloseButton.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.CloseButton_MouseLeftButtonDown);
            
            #line default
            #line hidden
            
            #line 61 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.CloseButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.CloseButton_MouseEnter);
            
            #line default
            #line hidden
            
            #line 61 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.CloseButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.CloseButton_MouseLeave);
            
            #line default
            #line hidden
            
            #line 61 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.CloseButton.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CloseButton_MouseLeftButtonUp);
            
            #line default
            #line hidden
            return;
            case 8:
            this.CloseButtonImg = ((System.Windows.Controls.Image)(target));
            return;
            case 9:
            this.ReadyToStreamTab = ((System.Windows.Controls.Border)(target));
            
            #line 72 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.ReadyToStreamTab.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.TabButtonMouseDown);
            
            #line default
            #line hidden
            
            #line 72 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.ReadyToStreamTab.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.TabButtonMouseUp);
            
            #line default
            #line hidden
            
            #line 72 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.ReadyToStreamTab.MouseEnter += new System.Windows.Input.MouseEventHandler(this.TabButtonEnter);
            
            #line default
            #line hidden
            
            #line 72 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.ReadyToStreamTab.MouseLeave += new System.Windows.Input.MouseEventHandler(this.TabButtonLeave);
            
            #line default
            #line hidden
            return;
            case 10:
            this.RTSImage = ((System.Windows.Controls.Image)(target));
            return;
            case 11:
            this.TwitterTab = ((System.Windows.Controls.Border)(target));
            
            #line 97 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.TwitterTab.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.TabButtonMouseDown);
            
            #line default
            #line hidden
            
            #line 97 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.TwitterTab.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.TabButtonMouseUp);
            
            #line default
            #line hidden
            
            #line 97 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.TwitterTab.MouseEnter += new System.Windows.Input.MouseEventHandler(this.TabButtonEnter);
            
            #line default
            #line hidden
            
            #line 97 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.TwitterTab.MouseLeave += new System.Windows.Input.MouseEventHandler(this.TabButtonLeave);
            
            #line default
            #line hidden
            return;
            case 12:
            this.TwitterImage = ((System.Windows.Controls.Image)(target));
            return;
            case 13:
            this.FacebookTab = ((System.Windows.Controls.Border)(target));
            
            #line 121 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.FacebookTab.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.TabButtonMouseDown);
            
            #line default
            #line hidden
            
            #line 121 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.FacebookTab.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.TabButtonMouseUp);
            
            #line default
            #line hidden
            
            #line 121 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.FacebookTab.MouseEnter += new System.Windows.Input.MouseEventHandler(this.TabButtonEnter);
            
            #line default
            #line hidden
            
            #line 121 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.FacebookTab.MouseLeave += new System.Windows.Input.MouseEventHandler(this.TabButtonLeave);
            
            #line default
            #line hidden
            return;
            case 14:
            this.FacebookImage = ((System.Windows.Controls.Image)(target));
            return;
            case 15:
            this.HelpTab = ((System.Windows.Controls.Border)(target));
            
            #line 145 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.HelpTab.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.TabButtonMouseDown);
            
            #line default
            #line hidden
            
            #line 145 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.HelpTab.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.TabButtonMouseUp);
            
            #line default
            #line hidden
            
            #line 145 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.HelpTab.MouseEnter += new System.Windows.Input.MouseEventHandler(this.TabButtonEnter);
            
            #line default
            #line hidden
            
            #line 145 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.HelpTab.MouseLeave += new System.Windows.Input.MouseEventHandler(this.TabButtonLeave);
            
            #line default
            #line hidden
            return;
            case 16:
            this.HelpImage = ((System.Windows.Controls.Image)(target));
            return;
            case 17:
            this.SettingsTab = ((System.Windows.Controls.Border)(target));
            
            #line 169 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.SettingsTab.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.TabButtonMouseDown);
            
            #line default
            #line hidden
            
            #line 169 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.SettingsTab.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.TabButtonMouseUp);
            
            #line default
            #line hidden
            
            #line 169 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.SettingsTab.MouseEnter += new System.Windows.Input.MouseEventHandler(this.TabButtonEnter);
            
            #line default
            #line hidden
            
            #line 169 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.SettingsTab.MouseLeave += new System.Windows.Input.MouseEventHandler(this.TabButtonLeave);
            
            #line default
            #line hidden
            return;
            case 18:
            this.SettingsImage = ((System.Windows.Controls.Image)(target));
            return;
            case 19:
            this.TabPanel = ((System.Windows.Controls.Grid)(target));
            return;
            case 20:
            this.ThumbLeft = ((System.Windows.Controls.Primitives.Thumb)(target));
            
            #line 198 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.ThumbLeft.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(this.ThumbLeft_DragDelta);
            
            #line default
            #line hidden
            return;
            case 21:
            this.ThumbTop = ((System.Windows.Controls.Primitives.Thumb)(target));
            
            #line 201 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.ThumbTop.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(this.ThumbTop_DragDelta);
            
            #line default
            #line hidden
            return;
            case 22:
            this.ThumbRight = ((System.Windows.Controls.Primitives.Thumb)(target));
            
            #line 204 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.ThumbRight.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(this.ThumbRight_DragDelta);
            
            #line default
            #line hidden
            return;
            case 23:
            this.ThumbBottom = ((System.Windows.Controls.Primitives.Thumb)(target));
            
            #line 207 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.ThumbBottom.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(this.ThumbBottom_DragDelta);
            
            #line default
            #line hidden
            return;
            case 24:
            this.ThumbTopLeftCorner = ((System.Windows.Controls.Primitives.Thumb)(target));
            
            #line 215 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.ThumbTopLeftCorner.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(this.ThumbTopLeftCorner_DragDelta);
            
            #line default
            #line hidden
            return;
            case 25:
            this.ThumbBottomLeftCorner = ((System.Windows.Controls.Primitives.Thumb)(target));
            
            #line 219 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.ThumbBottomLeftCorner.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(this.ThumbBottomLeftCorner_DragDelta);
            
            #line default
            #line hidden
            return;
            case 26:
            this.ThumbTopRightCorner = ((System.Windows.Controls.Primitives.Thumb)(target));
            
            #line 223 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.ThumbTopRightCorner.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(this.ThumbTopRightCorner_DragDelta);
            
            #line default
            #line hidden
            return;
            case 27:
            this.ThumbBottomRightCorner = ((System.Windows.Controls.Primitives.Thumb)(target));
            
            #line 227 "..\..\..\..\src\solrarel-ui\SolrarelMainWindow.xaml"
            this.ThumbBottomRightCorner.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(this.ThumbBottomRightCorner_DragDelta);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
