using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Components;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views.Stuff;
using ValnoRa.DiLand.WindowsApp;
using Helper = ValnoRa.DiLand.OrderCreation.Helpers.Helper;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class ReceivePhotosFromWiFiView : OrderViewBase, IConfirmable 
    {
        public static readonly DependencyProperty NumberOfReceivedPhotosProperty =
            DependencyProperty.Register("NumberOfReceivedPhotos", typeof(int), typeof(ReceivePhotosFromWiFiView), new UIPropertyMetadata(0));

        public static readonly DependencyProperty UrlToConnectProperty =
            DependencyProperty.Register("UrlToConnect", typeof(String), typeof(ReceivePhotosFromWiFiView), new UIPropertyMetadata(""));

        public static readonly DependencyProperty WiFiNameProperty =
            DependencyProperty.Register("WiFiName", typeof(String), typeof(ReceivePhotosFromWiFiView), new UIPropertyMetadata(""));

        public static readonly DependencyProperty WiFiPasswordProperty =
            DependencyProperty.Register("WiFiPassword", typeof(String), typeof(ReceivePhotosFromWiFiView), new UIPropertyMetadata(""));

        /// <summary>
        /// Started in OnLoaded and stopped in OnUnloaded; each tick only recounts the folder.
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer();
        
        private Image qrCodeImage;
        private Image qrCodeWiFiImage;

        private Panel receivedImagesPanel;
        private ReceivePhotosPreviewController receivePhotosPreviewController;

        static ReceivePhotosFromWiFiView()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ReceivePhotosFromWiFiView), new FrameworkPropertyMetadata(typeof(ReceivePhotosFromWiFiView)));
        }
        public ReceivePhotosFromWiFiView()
            : base(null)
        {
            // Uploads land in BluetoothDirectory, which is emptied here so the count starts at
            // zero for this order.
            DiLandApp.Core.FileSystemEntries.BluetoothDirectory.SafeDeleteContent();

            WiFiDetails details = DiLandApp.Core.GetWiFiDetails();
            WiFiName = details.SSID;
            WiFiPassword = details.Password;
            // The URL is the receive IP reported by the core plus fixed port 9090, and it is also
            // the content of the first QR code.
            UrlToConnect = "http://" + DiLandApp.Core.GetReceivePhotosFromWiFiIp() + ":9090";

            timer.Tick += WhenTimerTick;
            timer.Interval = TimeSpan.FromMilliseconds(1000);
        }
        public int NumberOfReceivedPhotos
        {
            get
            {
                return (int)GetValue(NumberOfReceivedPhotosProperty);
            }
            set
            {
                SetValue(NumberOfReceivedPhotosProperty, value);
            }
        }
        public String UrlToConnect
        {
            get
            {
                return (String)GetValue(UrlToConnectProperty);
            }
            set
            {
                SetValue(UrlToConnectProperty, value);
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
        /// Refuses with a message when nothing has arrived. Otherwise it wraps the receive folder
        /// in a media group: Doc2PrintDirectoryMediaGroup with TryToPresentAllItems off when a
        /// Doc2Print product is selected, else DrariNooryMediaGroup.
        /// </summary>
        public Boolean Confirm()
        {
            if (NumberOfReceivedPhotos > 0)
            {
                var receiveFolder = DiLandApp.Core.FileSystemEntries.BluetoothDirectory.FullName;
                var viewNavigator = ViewState;

                if (ViewState.Doc2PrintProduct != null)
                {
                    Helper.GetDoc2PrintProductDirectoryMediaGroupAcceptor();
                    viewNavigator.MediaGroup = new Doc2PrintDirectoryMediaGroup(viewNavigator.Order, receiveFolder, Helper.GetDoc2PrintProductDirectoryMediaGroupAcceptor()) 
                    { 
                        TryToPresentAllItems = false 
                    };
                }
                else
                {
                    var mediaGroupAcceptor = Helper.GetDrariNooryMediaGroupAcceptor(false);
                    viewNavigator.MediaGroup = new DrariNooryMediaGroup(ViewState.Order, receiveFolder, mediaGroupAcceptor);                    
                }			
                return true;
            }
            else
            {
                ViewUtils.DisplayMessage(this, "S_Views_ReceivePhotosFromBluetooth_NoPhotosReceived");
                return false;
            }
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The panel starts collapsed, and RefreshNumberOfReceivedPhotos shows it once at least
            // one file has arrived.
            receivedImagesPanel = GetTemplateChild("PART_ReceivedImagesPanel") as Panel;
            if (receivedImagesPanel != null)
            {
                //Procedura di robustezza in caso di utilizzo precedente guasto
                receivedImagesPanel.Visibility = Visibility.Collapsed;
            }

            // One encoder with low error correction and a scale factor of 10 serves both QR codes.
            var qrCodeEncoder = new ThoughtWorks.QRCode.Codec.QRCodeEncoder();
            qrCodeEncoder.QRCodeErrorCorrect = ThoughtWorks.QRCode.Codec.QRCodeEncoder.ERROR_CORRECTION.L;
            qrCodeEncoder.QRCodeScale = 10;

            qrCodeImage = GetTemplateChild("PART_Image") as Image;

            // Each QR code is rendered only if its template part exists, so a style that omits
            // either part still works.
            if (qrCodeImage != null)
            {
                String code = UrlToConnect;

                using (var tmp = new TemporaryContext())
                {
                    using (var bmp = qrCodeEncoder.Encode(code))
                    {
                        FileInfoEx fi = tmp.GetFile();
                        bmp.Save(fi.FullName);

                        qrCodeImage.Source = ImagingUtils.GetBitmapImage(fi.FullName);
                    }
                }
            }

            qrCodeWiFiImage = GetTemplateChild("PART_WiFiImage") as Image;
            
            if (qrCodeWiFiImage != null)
            {
				// With the WiFiQRCode feature off, the code is still generated, but the image is
				// Hidden, which keeps its layout space, and the container's background is cleared.
				if (!DiLandApp.Core.Features.WiFiQRCode)
				{
					var wifiContainer = GetTemplateChild("PART_WiFiImageContainer") as Border;
					if(wifiContainer!= null)
					{
						wifiContainer.Background = Brushes.Transparent;
					}
					qrCodeWiFiImage.Visibility = Visibility.Hidden;
				}

				// Uses the common Wi-Fi join format that phone cameras read. For example, SSID
				// "Kiosk" and password "abc" give "WIFI:S:Kiosk;T:WPA;P:abc;;".
				String code = String.Format("WIFI:S:{0};T:WPA;P:{1};;", WiFiName, WiFiPassword);

                using (var tmp = new TemporaryContext())
                {
                    using (var bmp = qrCodeEncoder.Encode(code))
                    {
                        FileInfoEx fi = tmp.GetFile();
                        bmp.Save(fi.FullName);

                        qrCodeWiFiImage.Source = ImagingUtils.GetBitmapImage(fi.FullName);
                    }
                }
            }

            // Watches the same folder that RefreshNumberOfReceivedPhotos counts; it is built even
            // when the panel part is missing.
            receivePhotosPreviewController = new ReceivePhotosPreviewController(receivedImagesPanel, DiLandApp.Core.FileSystemEntries.BluetoothDirectory);
        }
        protected override void OnLoaded()
        {
            base.OnLoaded();

            // A missing web server only produces an error dialog; loading continues.
            if (DiLandApp.Core.WebServer == null)
            {
                DialogUtils.ShowError(this, "L'opzione non è utilizzabile su questa piattaforma (HttpListener.IsSupported == false)");
            }

            // Subscribed only in Kiosk2 mode and removed under the same checks in OnUnloaded, so
            // the handlers are attached only while the view is loaded.
            if (DiLandApp.Core.Settings.KioskMode == KioskMode.Kiosk2)
            {
                if (DiLandApp.Core.WiFiPhotoUploadWebSite != null)
                {
                    DiLandApp.Core.WiFiPhotoUploadWebSite.ConfirmOrder += WhenConfirmOrder;
                    DiLandApp.Core.WiFiPhotoUploadWebSite.CancelOrder += WhenCancelOrder;
                }
            }

            // With a single photo source, the host order view is restyled: its title is blanked,
            // it gets a negative margin and a background image, and this view switches to the
            // "ReceivePhotosFromWiFiSPView" style resource.
            if (DiLandApp.Core.Settings.HasSinglePhotoSource)
            {
                var orderView = WindowsUtils.FindAncestor<OrderView>(this);
                if (orderView != null)
                {
                    orderView.TitleTextBlock.Text = " ";
                    orderView.Margin = new Thickness(-10);

                    orderView.Background = new ImageBrush()
                    {
                        ImageSource = GetImageHelper.GetImage(@"Misc/OFTBackground.png")
                    };
                }

                this.Style = (Style)this.FindResource("ReceivePhotosFromWiFiSPView");
            }

            RefreshNumberOfReceivedPhotos();
            timer.Start();
        }
        protected override void OnUnloaded()
        {
            timer.Stop();

            if (DiLandApp.Core.Settings.KioskMode == KioskMode.Kiosk2)
            {
                if (DiLandApp.Core.WiFiPhotoUploadWebSite != null)
                {
                    DiLandApp.Core.WiFiPhotoUploadWebSite.ConfirmOrder -= WhenConfirmOrder;
                    DiLandApp.Core.WiFiPhotoUploadWebSite.CancelOrder -= WhenCancelOrder;
                }
            }

            base.OnUnloaded();
        }
        /// <summary>
        /// Same counting as the scanner view, but over BluetoothDirectory, plus showing or hiding
        /// the preview panel by count.
        /// </summary>
        private void RefreshNumberOfReceivedPhotos()
        {
            var prev = NumberOfReceivedPhotos;

            NumberOfReceivedPhotos = DiLandApp.Core.FileSystemEntries.BluetoothDirectory.GetFiles("*").Count;

            if (NumberOfReceivedPhotos != prev)
            {
                var orderView = WindowsUtils.FindAncestor<IOrderView>(this);
                if (orderView != null)
                {
                    orderView.StopTimeout();
                    orderView.StartTimeout();
                }                
            }
            
            // Panel visibility follows the count: visible from one file upward, collapsed at zero.
            if (receivedImagesPanel != null)
            {
                if (NumberOfReceivedPhotos > 0)
                {
                    receivedImagesPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    receivedImagesPanel.Visibility = Visibility.Collapsed;
                }
            }

            receivePhotosPreviewController.Update();
        }

        /// <summary>
        /// Shows the cancellation message with a callback that cancels the pending send-and-print
        /// in the preview controller.
        /// </summary>
        private void WhenCancelOrder(Object sender, EventArgs e)
        {
            ViewUtils.DisplayLongMessage(this, "S_Texts_OrderCanceled", () =>
            {
                receivePhotosPreviewController.CancelSendAndPrint();
            });
        }
        /// <summary>
        /// Shows the confirmation message with a callback that commits the pending send-and-print.
        /// </summary>
        private void WhenConfirmOrder(object sender, EventArgs e)
        {
            ViewUtils.DisplayLongMessage(this, "S_Texts_OrderConfirmed", () =>
            {
                receivePhotosPreviewController.CommitSendAndPrint();
            });
        }
        private void WhenTimerTick(Object sender, EventArgs e)
        {
            RefreshNumberOfReceivedPhotos();
        }
    }
}
