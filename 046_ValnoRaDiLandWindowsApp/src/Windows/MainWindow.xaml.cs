/*
 * Hosts the core's main view in a window configured from core settings: margins in millimetres, a
 * fixed size, the border, full screen, gestures for administration and orders, and the icon. Once
 * the native handle exists, it hooks the message loop and turns device arrival and WM_SETTEXT
 * messages into the DeviceArrival and SetText events. Keyboard shortcuts minimise the window,
 * start Explorer or queue a data export, and each key then passes to the core. Closing can require
 * confirmation and restores the taskbar.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using ValnoRa.Base.Helpers;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.Base;
using ValnoRa.DiLand.WindowsApp.Components;
using System.IO;

namespace ValnoRa.DiLand.WindowsApp.Windows
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Carries the WM_SETTEXT text to SetText subscribers; because SetText is a plain
		/// EventHandler, subscribers receive EventArgs and must cast it to read Text.
		/// </summary>
		public class SetTextEventArgs : EventArgs
		{
			public string Text { get; set; }
		}

		/// <summary>
		/// Dependency property backing DoubleMousePressElementVisibility so it can be bound;
		/// defaults to Collapsed.
		/// </summary>
		public static readonly DependencyProperty DoubleMousePressElementVisibilityProperty = DependencyProperty.Register("DoubleMousePressElementVisibility", typeof(Visibility), typeof(MainWindow), new UIPropertyMetadata(Visibility.Collapsed));
		private const int DBT_DEVICEARRIVAL = 32768;
		private const int WM_DEVICECHANGE = 537;
		private const int WM_SETTEXT = 12;
		public event EventHandler DeviceArrival;

		public event EventHandler OpenAdministrationRequested;

		public event EventHandler OpenOrdersRequested;

		public event EventHandler SetText;
		public Visibility DoubleMousePressElementVisibility
		{
			get
			{
				return (Visibility)GetValue(DoubleMousePressElementVisibilityProperty);
			}
			set
			{
				SetValue(DoubleMousePressElementVisibilityProperty, value);
			}
		}

		public MainWindow()
		{
			// SourceInitialized fires once the native handle exists, which is the earliest point
			// at which the message hook can be added; ContentRendered fires after the first
			// render.
			this.SourceInitialized += new EventHandler(WhenSourceInitialized);
			this.ContentRendered += new EventHandler(WhenContentRendered);

			InitializeComponent();

			Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(WhenSystemEventsDisplaySettingsChanged);

			this.Title = DiLandApp.Core.ApplicationNameAndVersion;

			AppReadOnlySettings settings = DiLandApp.Core.ReadOnlySettings;

			// Margins apply only if at least one of the four values is positive; once one is, all
			// four are converted. For example, a top of 5 mm with the other three at 0 gives a top
			// of ConvertMmToPx(5) and zero on the other sides.
			var others = new double[] { settings.ScreenMarginFromBottom, settings.ScreenMarginFromTop, settings.ScreenMarginFromLeft, settings.ScreenMarginFromRight };
			if (others.Any(x => x > 0))
			{
				// Thickness takes left, top, right, bottom, hence the reordering from the array
				// above.
				this.mainGrid.Margin = new Thickness(
					MeasureUtils.ConvertMmToPx(settings.ScreenMarginFromLeft),
					MeasureUtils.ConvertMmToPx(settings.ScreenMarginFromTop),
					MeasureUtils.ConvertMmToPx(settings.ScreenMarginFromRight),
					MeasureUtils.ConvertMmToPx(settings.ScreenMarginFromBottom)
				);
			}

			// An empty Size means no fixed size, so the window keeps the size and state it already
			// has. Otherwise the window opens in the Normal state, centred, at that size.
			Size size = DiLandApp.Core.GetMainWindowSize();
			if (!size.IsEmpty)
			{
				Height = size.Height;
				Width = size.Width;

				this.WindowState = WindowState.Normal;
				this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}

			if (DiLandApp.Core.ShowMainWindowBorder())
			{
				WindowStyle = WindowStyle.SingleBorderWindow;
			}
			else
			{
				WindowStyle = WindowStyle.None;
				if (!size.IsEmpty)
				{
					// WPF allows AllowsTransparency only with WindowStyle.None, which this branch
					// has just set; it must also be set before the window is shown.
					AllowsTransparency = true;
				}
			}

			new KeyGestureFrameworkElementObserver(this, OnOpenAdministrationRequested, new KeyGesture(Key.Escape));

			// SupportsLanleDor wins over IsGalvorio when both are set.
			if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
			{
				new DoubleMousePressFrameworkElementObserver(this, OnOpenAdministrationRequested, 70, 1, 2);
			}
			else if (DiLandApp.Core.SystemSettings.IsGalvorio)
			{
				new DoubleMousePressFrameworkElementObserver(this, OnOpenAdministrationRequested, 150, 1, 2);
			}
			else
			{
				new DoubleMousePressFrameworkElementObserver(this, OnOpenAdministrationRequested, 70, 3, 4);
			}
			// IsIxvonoQuickLab adds a separate orders gesture on top of the administration gesture
			// chosen above. OnOpenOrdersRequested still checks HasToOpenOrdersRequested before
			// raising its event.
			if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
			{
				new DoubleMousePressFrameworkElementObserver(this, OnOpenOrdersRequested, 70, 1, 2);
			}

			this.Container.Child = DiLandApp.Core.GetMainView();

			try
			{
				if (DiLandApp.Core.SystemSettings.IsQualanex)
				{
					// The icon is loaded only if DiLand.ico exists in the application base
					// directory; load errors are logged, so the window still opens.
					string something = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "DiLand.ico");
					if (System.IO.File.Exists(something))
					{
						this.Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(something));
					}
				}
				else
				{
					string something = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "DiLand.ico");
					if (File.Exists(something))
					{
						this.Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(something));
					}
				}
			}
			catch (Exception ex)
			{
				DiLandApp.Core.Logger.Error(ex);
			}
		}

		/// <summary>
		/// Returns the container's rendered size; before the first layout pass both values are
		/// zero.
		/// </summary>
		public Size GetContainerArea()
		{
			return new Size(this.Container.ActualWidth, this.Container.ActualHeight);
		}

		/// <summary>
		/// Negative heights are clamped and collapse the area: -10 gives Height 0 and Collapsed,
		/// while 120 gives Height 120 and Visible.
		/// </summary>
		public void SetDisabilityUnusedAreaHeight(double height)
		{
			this.DisabilityUnusedArea.Height = Math.Max(0, height);
			this.DisabilityUnusedArea.Visibility = (height > 0) ? Visibility.Visible : Visibility.Collapsed;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			if (DiLandApp.Core.RequestCloseMainWindowConfirmation)
			{
				string message = LocManager.GetString("S_Messages_QuitApplication");
				e.Cancel = !DialogUtils.ShowConfirmation(this, message);
			}

			// The taskbar is shown again only when the close goes ahead, so a declined
			// confirmation leaves the taskbar as it was.
			if (!e.Cancel)
			{
				WindowsUtils.ShowOrHideTaskbar(true);
			}
		}

		/// <summary>
		/// Ctrl+F12 is read from the keyboard state and works only with the left Ctrl key. It
		/// minimises the window even under IsIxvonoQuickLab, which returns before the other
		/// shortcuts and before the core sees the key. In other configurations, Ctrl+F12 also
		/// matches the plain F12 branch below.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			// Minimize window with CTRL+F12
			if (Keyboard.IsKeyDown(Key.F12) && Keyboard.IsKeyDown(Key.LeftCtrl))
			{
				WindowState = WindowState.Minimized;
			}

			if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
			{
				return;
			}

			if (e.Key == Key.F12)
			{
				WindowState = WindowState.Minimized;
				WindowsUtils.ShowOrHideTaskbar(true);

				DiLandApp.Core.StartExplorer();
			}

			// Export data
			if (e.Key == Key.F11)
			{
				DiLandApp.Core.EnqueueExportDataForLocalClients(true);
			}

			// Every key that is not stopped by the IsIxvonoQuickLab return reaches the core,
			// including F11 and F12.
			DiLandApp.Core.OnGlobalKeyDown(e.Key);
		}

		private void OnDeviceArrival()
		{
			DelegateUtils.InvokeAsync(this.DeviceArrival, this, EventArgs.Empty);
		}

		private void OnOpenAdministrationRequested()
		{
			DelegateUtils.Invoke(this.OpenAdministrationRequested, this, EventArgs.Empty);
		}

		/// <summary>
		/// The gesture always calls this method, but the event is raised only if
		/// HasToOpenOrdersRequested is set at that moment.
		/// </summary>
		private void OnOpenOrdersRequested()
		{
			if (DiLandApp.Core.Settings.HasToOpenOrdersRequested)
			{
				DelegateUtils.Invoke(this.OpenOrdersRequested, this, EventArgs.Empty);
			}
		}

		private void OnSetText(string text)
		{
			DelegateUtils.InvokeAsync(this.SetText, this, new SetTextEventArgs() { Text = text });
		}

		private void WhenContentRendered(object sender, EventArgs e)
		{
			// This functions are necessary in KISK because sometimes the window is not on top, maximized, focused.

			this.Activate();
			// Topmost follows ShowFullScreen, so a windowed run does not stay above other windows.
			this.Topmost = DiLandApp.Core.ShowFullScreen;
		}

		private void WhenSourceInitialized(object sender, EventArgs e)
		{
			if (DiLandApp.Core.ShowFullScreen)
			{
				FullScreenHelper.GoFullScreen(this);
			}

			// The Minimized command-line flag is applied after full screen, so the window starts
			// minimised even in full-screen mode.
			if (DiLandApp.Core.CommandLineArgs.Minimized)
			{
				this.WindowState = WindowState.Minimized;
			}

			// ApplyDeviceChange event...
			HwndSource hwndSource = PresentationSource.FromVisual(this) as HwndSource;
			// FromVisual returns an HwndSource only once the handle exists, which is why the hook
			// is added here and not in the constructor.
			hwndSource.AddHook(WndProc);

			try
			{
				// Tablets & Mouse right-click
				if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
				{
					WindowsUtils.DisableWPFTabletSupport();
				}
			}
			catch (Exception ex)
			{
				DiLandApp.Core.Logger.Error(ex);
			}

			if (DiLandApp.Core.SystemSettings.IsBramerenLab)
			{
				// Under IsBramerenLab, this divides out the device scale so content renders at
				// physical pixel size. For example, at 150% scaling M11 is 1.5, and the scale
				// becomes 1/1.5, about 0.667.
				Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
				double dpiX = m.M11;
				double dpiY = m.M22;
				this.mainGrid.LayoutTransform = new ScaleTransform(1d / dpiX, 1d / dpiY);
			}
		}

		private void WhenSystemEventsDisplaySettingsChanged(object sender, EventArgs e)
		{
			// Logs every display change at error level, then applies NativeRotationFix to this
			// window only under IsIxvonoQuickLab.
			DiLandApp.Core.Logger.Error("WhenSystemEventsDisplaySettingsChanged", null, null);
			if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
			{
				RotationBug.NativeRotationFix fix = new RotationBug.NativeRotationFix(this);
				fix.Apply();

				DiLandApp.Core.Logger.Error("NativeRotationFix DONE", null, null);
			}
		}

		/// <summary>
		/// Acts on two messages only. Device arrival is left unhandled, so default processing still
		/// sees it. WM_SETTEXT is marked handled, so the default handler does not change the window
		/// title; its lParam text is logged and raised through SetText.
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == WM_DEVICECHANGE)
			{
				// wParam carries the device event type; only arrivals raise DeviceArrival, and all
				// other device events are ignored.
				if (wParam.ToInt32() == DBT_DEVICEARRIVAL)
				{
					OnDeviceArrival();
				}
			}
			else if (msg == WM_SETTEXT)
			{
				handled = true;

				// lParam points to the new text, which PtrToStringAuto reads as a null-terminated
				// string.
				var text = System.Runtime.InteropServices.Marshal.PtrToStringAuto(lParam);
				DiLandApp.Core.Logger.Info("WM_SETTEXT " + text, null, null);
				OnSetText(text);
			}

			return IntPtr.Zero;
		}
	}
}
