namespace ValnoRa.DiLand.WindowsApp.Windows
{
    using System;
    using System.Windows;

    public partial class MainWindow : Window
    {
        // Native constants for WM_DEVICECHANGE messages
        private const Int32 DBT_DEVICEARRIVAL = 0x8000;
        private const Int32 WM_DEVICECHANGE = 0x0219;

        #region events

        /// <summary>
        /// Occurs when a new device has arrived.
        /// </summary>
        public event EventHandler DeviceArrival;

        /// <summary>
        /// Occurs when a this administation window should be opened.
        /// </summary>
        public event EventHandler OpenAdministrationRequested;

        /// <summary>
        /// Occurs when a this orders window should be opened.
        /// Currently occurs only when dnpquicklab.
        /// </summary>
        public event EventHandler OpenOrdersRequested;

        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets the visibility of double mouse press element.
        /// </summary>
        /// <remarks>
        /// The double mouse press element is a tiny white elemnt in the 
        /// upper right corner of the window. It appears when a
        /// kiosk eqipped with keyboard covers the display. Double mouse pressing
        /// on this element opens the administration window.
        /// </remarks>
        public Visibility DoubleMousePressElementVisibility
        {
            get
            {
                return (Visibility)this.GetValue(DoubleMousePressElementVisibilityProperty);
            }
            set
            {
                this.SetValue(DoubleMousePressElementVisibilityProperty, value);
            }
        }

        #endregion

        #region public dependency properties

        public static readonly DependencyProperty DoubleMousePressElementVisibilityProperty = DependencyProperty.Register(
            "DoubleMousePressElementVisibility",
            typeof(Visibility),
            typeof(MainWindow),
            new UIPropertyMetadata(Visibility.Collapsed));

        #endregion

        #region constructors

        public MainWindow()
        {
            // Both handlers are attached before InitializeComponent so they are in place before
            // the window's handle is created and its content first rendered.
            this.SourceInitialized += this.WhenSourceInitialized;
            this.ContentRendered += this.WhenContentRendered;
            this.InitializeComponent();

            // SystemEvents holds a static reference to this window through the handler, so the
            // window stays reachable until the handler is removed.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += this.WhenSystemEventsDisplaySettingsChanged;
            
            this.Title = DiLandApp.Core.ApplicationNameAndVersion;
            Size size = DiLandApp.Core.GetMainWindowSize();
            // An empty size leaves the window's own size, state and start location untouched.
            if (!size.IsEmpty)
            {
                this.Height = size.Height;
                this.Width = size.Width;

                this.WindowState = WindowState.Normal;
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            if (DiLandApp.Core.ShowMainWindowBorder())
            {
                this.WindowStyle = WindowStyle.SingleBorderWindow;
            }
            else
            {
                this.WindowStyle = WindowStyle.None;
                // AllowsTransparency is only set for a borderless window with an explicit size;
                // WPF requires WindowStyle.None whenever it is true.
                if (!size.IsEmpty)
                {
                    this.AllowsTransparency = true;
                }
            }

            // The observers are not stored; they stay alive only through whatever handlers they
            // attach to this window.
            new Components.KeyGestureFrameworkElementObserver(
                this,
                this.OnOpenAdministrationRequested,
                new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Escape));

            if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
            {
                // The same double press opens administration in both branches; only the last two
                // arguments differ with the LanleDor setting.
                new Components.DoubleMousePressFrameworkElementObserver(
                    this,
                    this.OnOpenAdministrationRequested,
                    70,
                    1,
                    2);
            }
            else
            {
                new Components.DoubleMousePressFrameworkElementObserver(
                    this,
                    this.OnOpenAdministrationRequested,
                    70,
                    3,
                    4);
            }

            // On a IXVONO QuickLab the orders observer is built with the same arguments as the KIS
            // administration observer, so both may react to the same press.
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                new Components.DoubleMousePressFrameworkElementObserver(
                    this,
                    this.OnOpenOrdersRequested,
                    70,
                    1,
                    2);
            }

            this.Container.Child = DiLandApp.Core.GetMainView();

            if (DiLandApp.Core.SystemSettings.IsQualanex)
            {
                string filePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiLand.ico");
                if (System.IO.File.Exists(filePath))
                {
                    Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(filePath));
                }
            }
            else
            {
                string filePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiLand.ico");
                if (System.IO.File.Exists(filePath))
                {
                    Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(filePath));
                }
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Gets the size of the element that contains licons, buttons and also the savedialog.
        /// </summary>
        /// <returns>
        /// Returns the size of the element that contains licons, buttons and also the savedialog.
        /// </returns>
        public Size GetContainerArea()
        {
            return new Size(this.Container.ActualWidth, this.Container.ActualHeight);
        }

        /// <summary>
        /// A height of zero or less collapses the area, so the container row takes the whole
        /// window.
        /// </summary>
        public void SetDisabilityUnusedAreaHeight(double height)
        {
            this.DisabilityUnusedArea.Height = Math.Max(0, height);
            this.DisabilityUnusedArea.Visibility = height > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region protected methods

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The base handlers run first, so a cancel set by them can be overridden here when
            // confirmation is required.
            base.OnClosing(e);

            if (DiLandApp.Core.RequestCloseMainWindowConfirmation)
            {
                string question = Base.Lang.LocManager.GetString("S_Messages_QuitApplication");
                e.Cancel = !Base.Utils.DialogUtils.ShowConfirmation(this, question);
            }

            // The taskbar is restored only when the close goes ahead, so a cancelled quit leaves
            // the kiosk screen as it was.
            if (!e.Cancel)
            {
                ValnoRa.Base.WindowsUtils.ShowOrHideTaskbar(true);
            }
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Ctrl+F12 minimizes on every kiosk, before the IXVONO QuickLab early return below.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F12) && System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)) // F12 + LeftCtrl
            {
                WindowState = WindowState.Minimized;
            }

            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                // due to a IXVONO QuickLab bug
                return;
            }

            // F12 alone leaves kiosk mode: minimize, restore the taskbar and start the shell.
            if (e.Key == System.Windows.Input.Key.F12) // F12
            {
                this.WindowState = WindowState.Minimized;
                Base.WindowsUtils.ShowOrHideTaskbar(true);
                DiLandApp.Core.StartExplorer();
            }
            else if (e.Key == System.Windows.Input.Key.F11) // F11
            {
                DiLandApp.Core.EnqueueExportDataForLocalClients(true);
            }

            // Every key, including F11 and F12, is also passed to the core's global handler; on
            // IXVONO QuickLab no key reaches it.
            DiLandApp.Core.OnGlobalKeyDown(e.Key);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Returns zero without setting handled, so every message still reaches the default
        /// processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only device arrival is reported; removal and other device change codes are ignored.
            if (msg == WM_DEVICECHANGE && wParam.ToInt32() == DBT_DEVICEARRIVAL)
            {
                this.OnDeviceArrival();
            }

            return IntPtr.Zero;
        }

        private void OnDeviceArrival()
        {
            // Raised asynchronously so the window procedure returns without waiting for the
            // handlers.
            Base.Utils.DelegateUtils.InvokeAsync(this.DeviceArrival, this, EventArgs.Empty);
        }

        private void OnOpenAdministrationRequested()
        {
            Base.Utils.DelegateUtils.Invoke(this.OpenAdministrationRequested, this, EventArgs.Empty);
        }

        private void OnOpenOrdersRequested()
        {
            // The orders request is dropped unless delayed-process order confirmation is
            // configured.
            if (DiLandApp.Core.Settings.HasOrderConfirmationModeWithDelayedProcess)
            {
                Base.Utils.DelegateUtils.Invoke(this.OpenOrdersRequested, this, EventArgs.Empty);
            }
        }

        private void WhenContentRendered(object sender, EventArgs e)
        {
            this.Activate();
            // Topmost is set only after the first render, and only in full screen mode.
            this.Topmost = DiLandApp.Core.ShowFullScreen;
        }

        private void WhenSourceInitialized(object sender, EventArgs e)
        {
            // Full screen is applied here because the native handle first exists at this point,
            // before the window is shown.
            if (DiLandApp.Core.ShowFullScreen)
            {
                Base.Helpers.FullScreenHelper.GoFullScreen(this);
            }

            // The hook needs the native window, which exists from SourceInitialized on; the cast
            // assumes a desktop HwndSource.
            System.Windows.Interop.HwndSource source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            source.AddHook(new System.Windows.Interop.HwndSourceHook(this.WndProc));

            // A failure to disable tablet support is logged and does not stop start up.
            try
            {
                if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
                {
                    ValnoRa.Base.WindowsUtils.DisableWPFTabletSupport();
                }
            }
            catch (Exception ex)
            {
                DiLandApp.Core.Logger.Error(ex);
            }
        }

        private void WhenSystemEventsDisplaySettingsChanged(object sender, EventArgs e)
        {
            // Logged at error level on every display change, whatever the kiosk type.
            DiLandApp.Core.Logger.Error("WhenSystemEventsDisplaySettingsChanged");

            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                RotationBug.NativeRotationFix rotationBugFix = new RotationBug.NativeRotationFix(this);
                rotationBugFix.Apply();
                DiLandApp.Core.Logger.Error("NativeRotationFix DONE");
            }
        }

        #endregion
    }
}
