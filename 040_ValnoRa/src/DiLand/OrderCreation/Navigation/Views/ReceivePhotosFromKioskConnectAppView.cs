/*
 * Shows a QR code that points to the phone app's store page for the chosen platform, plus the
 * Wi-Fi name and password to join, then waits for a "WiFiIpSent" event from the event aggregator
 * carrying the phone's address. When that event arrives, a background task tests a
 * KioskConnectAppServer at that address. On success, the view puts a KioskConnectAppMediaGroup in
 * the view state, sets IsKioskConnectAppConnectionCodePresent and moves to the next view. The user
 * can instead confirm or run the "InsertConnectionCode" command, which moves on without a
 * connection and leaves that flag false. Events are handled only between OnLoaded and OnUnloaded.
 */
using System; 
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows; 
using System.Windows.Controls;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Components;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.OrderCreation.Navigation.Views.Stuff;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.OrderCreation.Helpers;
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class ReceivePhotosFromKioskConnectAppView : OrderViewBase,IConfirmable
    {
        /// <summary>
        /// Bound by the template; both Wi-Fi properties default to an empty string until the
        /// constructor fills them.
        /// </summary>
        public static readonly DependencyProperty WiFiNameProperty =
            DependencyProperty.Register("WiFiName", typeof(String), typeof(ReceivePhotosFromKioskConnectAppView), new UIPropertyMetadata(""));

        public static readonly DependencyProperty WiFiPasswordProperty =
            DependencyProperty.Register("WiFiPassword", typeof(String), typeof(ReceivePhotosFromKioskConnectAppView), new UIPropertyMetadata(""));
        
        /// <summary>
        /// Chooses both the store link for the QR code and the localized step texts; any value
        /// other than Android takes the iOS branch.
        /// </summary>
        private KioskConnectAppPhotoSourceType appType;

        /// <summary>
        /// Set once the view has moved on, either manually or after a successful test; after that,
        /// further WiFiIpSent events are ignored.
        /// </summary>
        private Boolean confirmed;
        /// <summary>
        /// Written on the background test task and read on the UI thread. It becomes true when a
        /// test starts, stays true after a success, and goes back to false after a failure so a
        /// later event can try again.
        /// </summary>
        private volatile Boolean isRunning;
        private Image qrCodeImage;
        static ReceivePhotosFromKioskConnectAppView()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ReceivePhotosFromKioskConnectAppView), new FrameworkPropertyMetadata(typeof(ReceivePhotosFromKioskConnectAppView)));
            
          
        }
        public ReceivePhotosFromKioskConnectAppView(KioskConnectAppPhotoSourceType appType)
            : base(null)
        {
            this.appType = appType;            

            // In Normal mode the credentials shown come from the settings; in any other mode they
            // are read from the hosted network manager's SSID and Password.
            if (DiLandApp.Core.Settings.WiFiMode == WiFiMode.Normal)
            {
                WiFiName = DiLandApp.Core.Settings.WiFiName;
                WiFiPassword = DiLandApp.Core.Settings.WiFiPassword;
            }
            else
            {
                var mgr = new WlanManager.WlanHostedNetworkManager();

                WiFiName = mgr.SSID;
                WiFiPassword = mgr.Password;
            }
        }

        /// <summary>
        /// The displayed app name depends only on the IsLanrenex system flag, not on the platform.
        /// </summary>
        public String AppName
        {
            get
            {
                if (DiLandApp.Core.SystemSettings.IsLanrenex)
                {
                    return "Lanrenex Life Connect";
                }
                else
                {
                    return "DiLand Kiosk Connect";
                }
            }
        }

        /// <summary>
        /// Localized first instruction; the resource key is chosen by appType, as in Step2.
        /// </summary>
        public String Step1
        {
            get
            {
                if (appType == KioskConnectAppPhotoSourceType.Android)
                {
                    return LocManager.GetString("S_Views_ReceivePhotosFromKioskConnect_Step1");
                }
                else
                {
                    return LocManager.GetString("S_Views_ReceivePhotosFromKioskConnect_iOS_Step1");
                }
            }
        }
        public String Step2
        {
            get
            {
                if (appType == KioskConnectAppPhotoSourceType.Android)
                {
                    return LocManager.GetString("S_Views_ReceivePhotosFromKioskConnect_Step2");
                }
                else
                {
                    return LocManager.GetString("S_Views_ReceivePhotosFromKioskConnect_iOS_Step2");
                }
            }
        }
        public String WiFiName
        {
            get
            {
                return (String)GetValue(WiFiNameProperty);
            }
            set
            {
                SetValue(WiFiNameProperty, value);
            }
        }
        public String WiFiPassword
        {
            get
            {
                return (String)GetValue(WiFiPasswordProperty);
            }
            set
            {
                SetValue(WiFiPasswordProperty, value);
            }
        }

        /// <summary>
        /// Takes the manual path, which has already activated the next view, and then reports false
        /// to the caller.
        /// </summary>
        public Boolean Confirm()
        {
            InsertConnectionCode();
            return false;
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            qrCodeImage = GetTemplateChild("PART_Image") as Image;

            // The encoder uses the lowest error-correction level and a scale factor of 10 for the
            // rendered bitmap.
            var qrCodeEncoder = new ThoughtWorks.QRCode.Codec.QRCodeEncoder();
            qrCodeEncoder.QRCodeErrorCorrect = ThoughtWorks.QRCode.Codec.QRCodeEncoder.ERROR_CORRECTION.L;
            qrCodeEncoder.QRCodeScale = 10;

            string code = string.Empty;
            
            // The store link is picked first by platform and then by the IsLanrenex flag, so there
            // are four possible codes.
            if (appType == KioskConnectAppPhotoSourceType.Android)
            {
                code = "https://play.google.com/store/apps/details?id=com.valnora.dilandkioskconnect";                
                if (DiLandApp.Core.SystemSettings.IsLanrenex)
                {
                    code = "https://play.google.com/store/apps/details?id=com.valnora.dalvovikconnect";
                }
            }
            else
            {
                code = "https://itunes.apple.com/us/app/diland-kiosk-connect/id816323752?l=it&ls=1&mt=8";
                if (DiLandApp.Core.SystemSettings.IsLanrenex)
                {
                    code = "https://itunes.apple.com/us/app/lanrenex-life-connect/id818272017?l=it&ls=1&mt=8";
                }
            }

            // The encoded bitmap is saved to a file obtained from the TemporaryContext and then
            // loaded back as the image source for PART_Image. The file's lifetime is tied to the
            // using block.
            using (var tmpContext = new TemporaryContext())
            {
                using (var bmp = qrCodeEncoder.Encode(code))
                {
                    FileInfoEx fi = tmpContext.GetFile();
                    bmp.Save(fi.FullName);

                    qrCodeImage.Source = ImagingUtils.GetBitmapImage(fi.FullName);
                }
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Cleared on every load so that a success recorded during an earlier visit does not
            // carry over.
            ViewNavigator.ViewState.IsKioskConnectAppConnectionCodePresent = false;
            
            // Paired with the removal in OnUnloaded, so a view that is no longer loaded stops
            // reacting to phone announcements.
            EventAggregator.Instance.EventRaised += WhenEventRaised;
        }
        protected override void OnUnloaded()
        {
            base.OnUnloaded();

            EventAggregator.Instance.EventRaised -= WhenEventRaised;
        }
        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);

            // Exposes the manual path as a named command for the template.
            r.Register("InsertConnectionCode", () => InsertConnectionCode());
        }

        /// <summary>
        /// Manual path: marks the view confirmed so that any later WiFiIpSent events are ignored,
        /// then navigates on.
        /// </summary>
        private void InsertConnectionCode()
        {
            confirmed = true;
            ViewNavigator.ActivateNextView();
        }
        private void WhenEventRaised(Object sender, EventAggregatorEventArgs e)
        {

            String data;

            // Event names are matched case-insensitively; every other event is ignored.
            if ("WiFiIpSent".Equals(e.Name, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Info("WiFiIpSent", LogParams.Add("Parameter", e.Parameter));

                // A test already in progress, or one that has already succeeded, blocks a second
                // server from being created.
                if (isRunning)
                {
                    return;
                }

                if (confirmed)
                {
                    return;
                }

                Logger.Info("WiFiIpSent Test");

                data = Convert.ToString(e.Parameter);

                // The phone's address from the event and port 52000 identify the server to test.
                var server = new KioskConnectAppServer(data, 52000);

                // The test runs on a pool thread so the UI stays responsive. isRunning is set
                // inside the task, not before it is queued.
                Task.Factory.StartNew(() =>
                {
                    isRunning = true;
                    return server.Test();
                })
                .ContinueWith(task =>
                {
                    // This continuation is scheduled on the synchronization context captured here,
                    // so it can use ViewNavigator and dependency properties.
                    if (task.Result)
                    {
                        confirmed = true;

                        var viewNavigator = ViewNavigator;
                        // The media group wraps the tested server, which later photo loading goes
                        // through.
                        viewNavigator.ViewState.MediaGroup = new KioskConnectAppMediaGroup(viewNavigator.ViewState.Order, server);

                        viewNavigator.ViewState.IsKioskConnectAppConnectionCodePresent = true;
                        viewNavigator.ActivateNextView();
                    }
                    else
                    {
                        Logger.Info("Test failed");
                        // Re-enables handling so that the next WiFiIpSent event starts a fresh
                        // test.
                        isRunning = false;
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }
    }
}
