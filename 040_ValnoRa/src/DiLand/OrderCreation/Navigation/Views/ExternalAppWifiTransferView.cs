/*
 * Runs a kiosk screen that guides a phone user through sending photos over Wi-Fi and gathers the
 * received photos in a hot folder. The constructor empties the hot folder. In connect-app mode it
 * also creates a UDP sender and schedules a background loop. That loop polls each address the
 * sender reports over HTTP, downloads new photos to a temporary directory, converts non-JPEG files
 * when HEIC support is on, confirms reception and copies each photo into the hot folder. A
 * one-second UI timer counts the hot folder's files, updates the preview and restarts the
 * enclosing order view's timeout when the count changes. Unloading sets a flag that ends the loop.
 */
using ValnoRa.Base;
using ValnoRa.Base.Components;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Workers;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views.Stuff;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Components;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using ThoughtWorks.QRCode.Codec;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class ExternalAppWifiTransferView : OrderViewBase, ValnoRa.Base.ComponentModel.IConfirmable
    {
        /// <summary>
        /// Registered so the template can bind to the count; the default of 0 makes Confirm refuse
        /// until a refresh finds a file.
        /// </summary>
        public static readonly DependencyProperty NumberOfReceivedPhotosProperty = DependencyProperty.Register("NumberOfReceivedPhotos", typeof(int), typeof(ExternalAppWifiTransferView), new PropertyMetadata(0));
        private readonly DiLandKioskConnectAppServer appServer;
        private readonly DirectoryInfoEx hotFolderDirectory;
        private readonly DispatcherTimer timer;

        /// <summary>
        /// Ids of photos already handled, checked before each download so a photo the phone lists
        /// again on later polls is fetched only once.
        /// </summary>
        private readonly ICollection<string> downloadedPhotos = new HashSet<string>();
        private DiLandKioskConnectAppUdpSender appUdpSender;
        /// <summary>
        /// Written on the UI thread by OnUnloaded and read by the background download loop, which
        /// checks it between rounds and between photos.
        /// </summary>
        private volatile bool isUnloading;
        private Panel receivedImagesPanel;
        private ReceivePhotosPreviewController receivePhotosPreviewController;
        /// <summary>
        /// Owns the temporary download directory and converted JPEG files; it is disposed in
        /// OnUnloaded.
        /// </summary>
        private readonly TemporaryContext temporaryContext = new TemporaryContext();
        private DirectoryInfoEx temporaryDir;
        private ValnoRa.Base.Jobs.JobScheduler scheduler = new ValnoRa.Base.Jobs.JobScheduler();

        static ExternalAppWifiTransferView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExternalAppWifiTransferView), new FrameworkPropertyMetadata(typeof(ExternalAppWifiTransferView)));
        }

        public ExternalAppWifiTransferView(ExternalAppWifiTransferViewDetails details, string hotFolder, bool useDiLandConnect) : base(null)
        {
            if (useDiLandConnect)
            {
                // Must run before the template is applied, so that OnApplyTemplate finds the QR
                // and preview parts of this style.
                Style = (Style)FindResource("DiLandKioskConnectAppQRWifiTransferView");
            }
            Details = details;
            hotFolderDirectory = new DirectoryInfoEx(hotFolder, true);
            // Clears photos left by an earlier session so they are neither counted nor attached; a
            // failure is only logged and the view still opens.
            try
            {
                hotFolderDirectory.SafeDeleteContent();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            // A DispatcherTimer ticks on the UI thread, so the tick handler can set the dependency
            // property directly.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1.0);
            timer.Tick += WhenTimerTick;

            if (useDiLandConnect)
            {
                appUdpSender = new DiLandKioskConnectAppUdpSender(details.KioskID, DiLandApp.Core.GetWifiIp());
                // The job waits for the scheduler, which starts in OnLoaded, and then loops until
                // isUnloading is set.
                scheduler.ScheduleAfter(TimeSpan.FromSeconds(1), new RelayJob(DownloadPhotos));
            }

        }

        /// <summary>
        /// Exact, case-sensitive match: any value other than "Android" collapses the element, and a
        /// null OS throws.
        /// </summary>
        public Visibility AndroidVisibility
        {
            get
            {
                if (!Details.OS.Equals("Android"))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility AppleVisibility
        {
            get
            {
                if (!Details.OS.Equals("Apple"))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public ExternalAppWifiTransferViewDetails Details { get; set; }

        /// <summary>
        /// Fills the localized text with AppName, Store and OS as format arguments in that order;
        /// the resource text decides where each one appears.
        /// </summary>
        public string IxvonoQuickLabStep1
        {
            get
            {
                return LocManager.GetString("S_Views_ExternalAppWifiTransfer_IxvonoQuickLab_Step1", new object[]
                {
                    Details.AppName,
                    Details.Store,
                    Details.OS
                });
            }
        }

        public string IxvonoQuickLabStep2
        {
            get
            {
                return LocManager.GetString("S_Views_ExternalAppWifiTransfer_IxvonoQuickLab_Step2", new object[]
                {
                    Details.OS,
                    Details.SSID
                });
            }
        }

        public string IxvonoQuickLabStep3
        {
            get
            {
                return LocManager.GetString("S_Views_ExternalAppWifiTransfer_IxvonoQuickLab_Step3", new object[]
                {
                    Details.AppName,
                    Details.OS
                });
            }
        }

        public string IxvonoQuickLabStep4
        {
            get
            {
                return LocManager.GetString("S_Views_ExternalAppWifiTransfer_IxvonoQuickLab_Step4", new object[]
                {
                    Details.AppName
                });
            }
        }

        public string IxvonoQuickLabStep6
        {
            get
            {
                return LocManager.GetString("S_Views_ExternalAppWifiTransfer_IxvonoQuickLab_Step6", new object[0]);
            }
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

        public string Step1
        {
            get
            {
                // Any OS other than exactly "Android" gets the iOS wording.
                if (Details.OS.Equals("Android"))
                {
                    return LocManager.GetString("S_Views_ReceivePhotosFromKioskConnect_Step1", new object[0]);
                }
                return LocManager.GetString("S_Views_ReceivePhotosFromKioskConnect_iOS_Step1", new object[0]);
            }
        }

        public string Step2
        {
            get
            {
                if (Details.OS.Equals("Android"))
                {
                    return LocManager.GetString("S_Views_ReceivePhotosFromKioskConnect_Step2", new object[0]);
                }
                return LocManager.GetString("S_Views_ReceivePhotosFromKioskConnect_iOS_Step2", new object[0]);
            }
        }

        /// <summary>
        /// The count comes from the last timer refresh, so it can lag the folder by up to a second.
        /// The media group is built from the whole hot folder path, so every file in it is
        /// included. Returning false keeps the user on this view after the message.
        /// </summary>
        public bool Confirm()
        {
            if (NumberOfReceivedPhotos > 0)
            {
                DrariNooryMediaGroupAcceptor drariNooryMediaGroupAcceptor =
                    Helpers.Helper.GetDrariNooryMediaGroupAcceptor(false);
                ViewState.MediaGroup = new DrariNooryMediaGroup(ViewState.Order,
                    hotFolderDirectory.FullName, drariNooryMediaGroupAcceptor, null);
                return true;
            }
            ViewUtils.DisplayMessage(this, "S_Views_ReceivePhotosFromBluetooth_NoPhotosReceived", null);
            return false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            receivedImagesPanel = GetTemplateChild("PART_ReceivedImagesPanel") as Panel;
            // Created here and used by every refresh, so the template must be applied before
            // OnLoaded's first refresh.
            receivePhotosPreviewController = new ReceivePhotosPreviewController(receivedImagesPanel,
                hotFolderDirectory);

            var imgWifi = GetTemplateChild("PART_WiFiImage") as Image;
            // Encodes the standard Wi-Fi join string, so a phone scanning the code can join SSID
            // with WPA and the password. Error correction level L is used, at 10 pixels per
            // module.
            if (imgWifi != null)
            {
                var enc = new QRCodeEncoder();
                enc.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.L;
                enc.QRCodeScale = 10;
                var elem = GetTemplateChild("PART_WiFiImageContainer");
                // The bitmap is saved to a file owned by this short-lived context and loaded back
                // as the image source.
                using (var tmp = new TemporaryContext())
                {
                    using (var data = enc.Encode($"WIFI:S:{Details.SSID};T:WPA;P:{Details.Password};;"))
                    {
                        var img = tmp.GetFile(null);
                        data.Save(img.FullName);
                        imgWifi.Source = ImagingUtils.GetBitmapImage(img.FullName, true);
                    }
                }
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Refreshes at once so the count and preview are correct before the first tick.
            RefreshNumberOfReceivedPhotos();
            timer.Start();
            scheduler.Start();

            if (appUdpSender != null)
            {
                appUdpSender.Start();
            }

        }

        protected override void OnUnloaded()
        {
            // Set first so the download loop sees it at its next check.
            isUnloading = true;

            timer.Stop();
            scheduler.Stop();
            temporaryContext.Dispose();

            // A failure while stopping the sender is logged so base.OnUnloaded still runs.
            try
            {
                if (appUdpSender != null)
                {
                    appUdpSender.Stop();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            base.OnUnloaded();
        }

        protected override void RegisterCommands(ValnoRa.Base.Commanding.CommandRegistry r)
        {
            base.RegisterCommands(r);

            // The template calls this command name to open the app installation dialog.
            r.Register("ShowAppInstallation", ShowAppInstallation, null);
        }


        /// <summary>
        /// Each round creates a fresh web client and asks every address from the UDP sender for its
        /// selected photos. It downloads each photo id not yet handled and sleeps two seconds
        /// before the next round. An exception is logged and skips the rest of that address's list
        /// for the round. Photos not yet added to downloadedPhotos are tried again in a later
        /// round.
        /// </summary>
        private void DownloadPhotos()
        {
            while (true)
            {
                if (isUnloading)
                {
                    return;
                }

                using (var webClient = new WebClientEx(10000))
                {
                    // Response strings are decoded as UTF-16.
                    webClient.Encoding = Encoding.Unicode;

                    foreach (var ip in appUdpSender.GetValidIPs())
                    {
                        try
                        {
                            var rootUri = $"http://{ip}:{52000}/";
                            var uri = rootUri + "getSelectedPhotos";
                            var json = webClient.DownloadString(uri);
                            // The text held in json is parsed as XML, and Photo elements are
                            // collected at any depth.
                            var xml = XElement.Parse(json);
                            var photos = xml.Descendants("Photo");
                            foreach (var photo in photos)
                            {
                                if (isUnloading)
                                {
                                    return;
                                }

                                // A missing Id or Name attribute throws here, which ends this
                                // address's list for the round.
                                var id = photo.Attribute("Id").Value;
                                var name = GetPhotoFileName(photo.Attribute("Name").Value);
                                if (string.IsNullOrEmpty(name))
                                {
                                    // Falls back to a timestamp name down to milliseconds when the
                                    // sent name leaves nothing usable.
                                    name = DateTime.Now.ToString("yyyyMMddT-HHmmss-fff") + ".jpg";
                                }

                                // get file + send confirmation

                                if (!downloadedPhotos.Contains(id))
                                {
                                    // Both requests are built on the same root, with the photo id
                                    // as a parameter.
                                    var getPhotoUri = rootUri + $"getPhoto&photoId={id}&photoType=original";
                                    var receptionConfirmationUri = rootUri + $"sendPhotoReceptionConfirmation&photoId={id}";

                                    // Created on the first new photo and reused for the rest of
                                    // the view's life.
                                    if (temporaryDir == null)
                                    {
                                        temporaryDir = temporaryContext.GetDirectory();
                                    }

                                    var temporaryFile = temporaryDir.GetUniqueChildFile(name);
                                    webClient.DownloadFile(getPhotoUri, temporaryFile.FullName);
                                    // With HEIC support on, a file without a JPEG header is
                                    // converted to a randomly named temporary JPEG. That JPEG is
                                    // copied back over the download, keeping the original name and
                                    // extension.
                                    if (DiLandApp.Core.Features.SupportsHeicFormat && !ImagingUtils.ContainsJpegHeader(temporaryFile.FullName))
                                    {
                                        var jpegFile = temporaryContext.GetFile(Path.ChangeExtension(Path.GetRandomFileName(), ".jpg"));
                                        ImagingUtils.Magick(temporaryFile.FullName, jpegFile.FullName, null);
                                        File.Copy(jpegFile.FullName, temporaryFile.FullName, true);
                                    }
                                    // Confirmation is sent only after the download and any
                                    // conversion succeed; if either throws, the id is not recorded
                                    // and the photo is retried next round.
                                    webClient.DownloadString(receptionConfirmationUri);

                                    // Recorded before the hot folder copy, so if that copy throws
                                    // the photo is not downloaded again.
                                    downloadedPhotos.Add(id);

                                    var destinationFile = hotFolderDirectory.GetUniqueChildFile(name);
                                    temporaryFile.CopyThroughtTo(destinationFile.FullName);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }
                }

                // Stopping can take up to this sleep plus any web requests in progress before the
                // flag is checked again.
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Keeps only the text after the last slash or backslash, removes characters invalid in
        /// file names and trims whitespace. Null or empty input is returned unchanged. A result
        /// made only of dots, or empty, becomes null. For example, "DCIM/100/IMG:1.jpg" gives
        /// "IMG1.jpg", while ".." and "a/" give null.
        /// </summary>
        private static string GetPhotoFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            var lastPart = name.Split('/', '\\').Last();
            var invalidChars = Path.GetInvalidFileNameChars();
            var fileName = new string(lastPart.Where(c => !invalidChars.Contains(c)).ToArray()).Trim();
            if (fileName.Trim('.').Length == 0)
            {
                return null;
            }
            return fileName;
        }

        /// <summary>
        /// Counts every file in the hot folder, whatever its type. When the count changes, the
        /// nearest IOrderView ancestor's timeout is stopped and started again, so arriving photos
        /// keep the session alive. The preview updates on every call.
        /// </summary>
        private void RefreshNumberOfReceivedPhotos()
        {
            var previousValue = NumberOfReceivedPhotos;
            NumberOfReceivedPhotos = hotFolderDirectory.GetFiles("*").Count;
            if (NumberOfReceivedPhotos != previousValue)
            {
                var fea = this.FindAncestor<IOrderView>();
                if (fea != null)
                {
                    fea.StopTimeout();
                    fea.StartTimeout();
                }
            }
            receivePhotosPreviewController.Update();
        }

        private void ShowAppInstallation()
        {
            FrameworkElement content = new DownloadAppView(Details);
            // On windows lower than 800, a new view wrapped in a Viewbox is shown so it scales to
            // fit; the first instance is then not used.
            if (Application.Current.MainWindow.Height < 800)
            {
                content = new Viewbox
                {
                    Child = new DownloadAppView(Details),
                };
            }
            ViewUtils.OpenDialog(this, "S_Views_DownloadApp_Title", content, () =>
            {

            }, null, null);
        }

        /// <summary>
        /// Copies the temporary image into the hot folder under a timestamp name with a .jpg
        /// extension, where the next timer tick counts it.
        /// </summary>
        private void WhenImageReceived(object sender, ImageReceivedEventArgs e)
        {
            var temporaryFile = new FileInfoEx(e.TempPath);
            var destinationPath = Path.Combine(hotFolderDirectory.FullName, DateTime.Now.ToString("yyyyMMddT-HHmmss-fff") + ".jpg");
            temporaryFile.CopyThroughtTo(destinationPath);
        }

        private void WhenTimerTick(object sender, EventArgs e)
        {
            RefreshNumberOfReceivedPhotos();
        }
    }
}
