/*
 * Lets a user receive photos by scanning a QR code whose text arrives in a text box. On Enter, the
 * http URL is cut out of that text and downloaded asynchronously into the shared Bluetooth
 * directory. When the download completes, a JPEG file is copied to a .jpg file, or a JPEG embedded
 * in an SVG is decoded into one. Any SVG metadata is then reported to a confirmation endpoint on a
 * background task. A one-second timer refreshes the preview and counts the .jpg files in that
 * directory, and Confirm turns the directory into the order's media group. OnApplyTemplate must
 * run before OnLoaded and the first tick, since both use the parts and controller it sets up.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    using ValnoRa.Base;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Imaging;
    using ValnoRa.Base.Logging;
    using ValnoRa.DiLand.OrderCreation.Helpers;
    using ValnoRa.DiLand.OrderCreation.MediaLoading;
    using ValnoRa.DiLand.OrderCreation.Navigation;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views.Stuff;
    using ValnoRa.DiLand.WindowsApp;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using System.Xml.Linq;
    using Helper = ValnoRa.DiLand.OrderCreation.Helpers.Helper;

    public class ReceivePhotosFromQRView : OrderViewBase, IConfirmable, IBarcodeReceiver
    {
        static ReceivePhotosFromQRView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ReceivePhotosFromQRView), new FrameworkPropertyMetadata(typeof(ReceivePhotosFromQRView)));
        }

        public ReceivePhotosFromQRView()
            : base(null)
        {
            // Empties the shared directory first, because every tick counts all .jpg files in it
            // and the preview shows its contents; leftovers from earlier use would otherwise count
            // as received.
            DiLandApp.Core.FileSystemEntries.BluetoothDirectory.SafeDeleteContent();
            timer.Tick += WhenTimerTick;
            timer.Interval = TimeSpan.FromMilliseconds(1000);
        }

        /// <summary>
        /// Written only by the timer tick from the .jpg count; Confirm proceeds only when it is
        /// above zero.
        /// </summary>
        public static readonly DependencyProperty NumberOfReceivedPhotosProperty = DependencyProperty.Register(
            "NumberOfReceivedPhotos",
            typeof(int),
            typeof(ReceivePhotosFromQRView),
            new UIPropertyMetadata(0));

        public int NumberOfReceivedPhotos
        {
            get
            {
                return (int)this.GetValue(NumberOfReceivedPhotosProperty);
            }
            set
            {
                this.SetValue(NumberOfReceivedPhotosProperty, value);
            }
        }

        /// <summary>
        /// Zero means idle. Key handling sets it to 1 once the typed text contains "http", download
        /// progress updates it, and completion or a synchronous failure resets it to 0.
        /// </summary>
        public static readonly DependencyProperty ProgressPercentageProperty = DependencyProperty.Register(
            "ProgressPercentage",
            typeof(int),
            typeof(ReceivePhotosFromQRView),
            new UIPropertyMetadata(0));

        public int ProgressPercentage
        {
            get
            {
                return (int)this.GetValue(ProgressPercentageProperty);
            }
            set
            {
                this.SetValue(ProgressPercentageProperty, value);
            }
        }

        /// <summary>
        /// Returns true only once at least one .jpg has arrived. The media group type depends on
        /// whether the view state has a Doc2Print product, but both read the same directory.
        /// Otherwise it shows a message and returns false, so navigation can stay on this view.
        /// </summary>
        public bool Confirm()
        {
            if (this.NumberOfReceivedPhotos > 0)
            {
                string directory = DiLandApp.Core.FileSystemEntries.BluetoothDirectory.FullName;
                var viewState = this.ViewState;
                if (viewState.Doc2PrintProduct != null)
                {
                    Helper.GetDoc2PrintProductDirectoryMediaGroupAcceptor();
                    viewState.MediaGroup = new Doc2PrintDirectoryMediaGroup(viewState.Order, directory, Helper.GetDoc2PrintProductDirectoryMediaGroupAcceptor(), null)
                                               {
                                                   TryToPresentAllItems = false
                                               };
                }
                else
                {
                    DrariNooryMediaGroupAcceptor mediaGroupAcceptor = Helper.GetDrariNooryMediaGroupAcceptor(false);
                    viewState.MediaGroup = new DrariNooryMediaGroup(this.ViewState.Order, directory, mediaGroupAcceptor, null);
                }

                return true;
            }

            this.DisplayMessage("S_Views_ReceivePhotosFromBluetooth_NoPhotosReceived");
            return false;
        }

        /// <summary>
        /// Accepts every barcode without acting on it; photo URLs come in through the QR text box
        /// instead.
        /// </summary>
        public bool ManageBarcode(string barcode)
        {
            return true;
        }

        private readonly DispatcherTimer timer = new DispatcherTimer();
        private Image backgroundImage;
        private TextBox qrTextBox;
        private Panel receivedImagesPanel;
        private Stuff.ReceivePhotosPreviewController receivePhotosPreviewController;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The text box part is required: a missing or wrong part fails here. The image and
            // panel parts are fetched with as, and only the image is null-checked later.
            this.qrTextBox = (TextBox)this.GetTemplateChild("PART_QRTextBox");
            this.qrTextBox.PreviewKeyDown += WhenQRTextBoxPreviewKeyDown;
            this.backgroundImage = this.GetTemplateChild("PART_Image") as Image;

            this.receivedImagesPanel = this.GetTemplateChild("PART_ReceivedImagesPanel") as Panel;
            this.receivePhotosPreviewController = new Stuff.ReceivePhotosPreviewController(this.receivedImagesPanel, DiLandApp.Core.FileSystemEntries.BluetoothDirectory);
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            this.qrTextBox.Focus();

            // Pauses the app-wide barcode scanner while this view is shown; OnUnloaded starts it
            // again, so the two calls must stay paired.
            DiLandApp.Core.BarcodeScanner.Stop();

            if (this.backgroundImage != null)
            {
                var bitmapSource = GetImageHelper.GetImage("Backgrounds", "QR.png", false);
                this.backgroundImage.Source = bitmapSource;
                // Capping the size at the bitmap's own size keeps the background from being scaled
                // up beyond its natural size.
                this.backgroundImage.MaxWidth = bitmapSource.Width;
                this.backgroundImage.MaxHeight = bitmapSource.Height;
                this.backgroundImage.Visibility = Visibility.Visible;
            }

            this.timer.Start();
        }

        protected override void OnUnloaded()
        {
            this.timer.Stop();

            DiLandApp.Core.BarcodeScanner.Start();

            base.OnUnloaded();
        }

        private void DownloadFile(string url)
        {
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    // The name is the URL's hash with .dat, so the same URL always maps to the
                    // same file, e.g. "<hash>.dat", and its extracted image becomes "<hash>.jpg".
                    string fileName = System.IO.Path.ChangeExtension(StringUtils.Hash(url), ".dat");
                    var fileInfo = DiLandApp.Core.FileSystemEntries.BluetoothDirectory.GetChildFile(fileName);

                    wc.DownloadProgressChanged += (sender, e) =>
                    {
                        this.ProgressPercentage = e.ProgressPercentage;
                    };

                    // Runs after the download finishes. Only a successful download is extracted,
                    // and the tick then picks up the new .jpg.
                    wc.DownloadFileCompleted += (sender, e) =>
                        {
                            this.ProgressPercentage = 0;
                            if (e.Error != null)
                            {
                                Logger.Error(e.Error);
                                this.ShowMessage("S_Views_ReceivePhotosFromQR_FileError");
                            }
                            else
                            {
                                Logger.Info("OK");
                                ExtractFile(fileInfo.FullName, fileInfo.GetFileWithChangedExtension(".jpg").FullName);
                            }
                        };

                    Logger.Info("DownloadFileAsync", LogParams.Add("Url", url));
                    wc.DownloadFileAsync(
                        new Uri(url, UriKind.Absolute),
                        fileInfo.FullName);
                }
            }
            catch (Exception exc)
            {
                // Reached only for synchronous failures such as an invalid absolute URI. Errors
                // during the transfer arrive in the completion handler instead.
                this.ProgressPercentage = 0;
                Logger.Error(exc);
            }
        }

        /// <summary>
        /// A file with a JPEG header is copied, overwriting any earlier copy. An SVG is parsed for
        /// an embedded image and metadata. Any other content writes nothing, so no .jpg appears and
        /// the count stays the same.
        /// </summary>
        private void ExtractFile(string path, string pathOut)
        {
            if (ImagingUtils.ContainsJpegHeader(path))
            {
                File.Copy(path, pathOut, true);
            }
            else if (FileUtils.IsSvgFile(path))
            {
                try
                {
                    var content = File.ReadAllText(path);
                    // The image is written before the metadata is parsed, so a malformed metadata
                    // block still leaves the extracted .jpg in place.
                    this.ExtractImageFromSvgContent(content, pathOut);

                    var metadata = this.ExtractMetadataFromSvgContent(content);
                    if (metadata.Count > 0)
                    {
                        // Runs on a background task so the network call does not block the UI
                        // thread. URLs are tried in order, stopping at the first that answers;
                        // each failure is logged and the next is tried. The metadata must contain
                        // id, timestamp and email keys, otherwise every attempt throws and is
                        // logged.
                        System.Threading.Tasks.Task.Run(() =>
                        {
                        using (var wc = new System.Net.WebClient())
                        {
                            string[] urls = new string[]
                                                {
                                                    "https://printservice.example/api/printed?code=YOUR_FUNCTION_KEY",
                                                    "https://printservice-test.example/api/printed?code=YOUR_TEST_FUNCTION_KEY",
                                                };

                            foreach (var url in urls)
                            {
                                try
                                {
                                    string requestUrl = url;
                                    requestUrl += "&id=" + Uri.EscapeDataString(metadata["id"]);
                                    requestUrl += "&t=" + Uri.EscapeDataString(metadata["timestamp"]);
                                    requestUrl += "&e=" + Uri.EscapeDataString(metadata["email"]);

                                    // Only the part before '?' is logged, so the query string of
                                    // the endpoint is left out of the log.
                                    var logParams = LogParams.Add("Get", url.Substring(0, url.IndexOf('?')));
                                    foreach (var x in metadata)
                                    {
                                        logParams = logParams.And(x.Key, x.Value);
                                    }

                                    Logger.Info("Confirmation", logParams);
                                    wc.DownloadString(requestUrl);
                                    Logger.Info("OK");
                                    break;
                                }
                                catch (Exception exc)
                                {
                                    Logger.Error(exc);
                                }
                            }
                        }
                        });
                    }
                }
                catch (Exception exc)
                {
                    Logger.Error(exc);
                }
            }
        }

        /// <summary>
        /// Takes the text after the first "data:image/jpeg;base64," prefix up to the next double
        /// quote and decodes it. A missing prefix or invalid Base64 throws, and ExtractFile catches
        /// and logs it.
        /// </summary>
        private void ExtractImageFromSvgContent(string svgContent, string pathOut)
        {
            int index1 = svgContent.IndexOf("data:image/jpeg;base64,") + "data:image/jpeg;base64,".Length;
            int index2 = svgContent.IndexOf("\"", index1);
            string base64content = svgContent.Substring(index1, index2 - index1);

            byte[] fileContent = Convert.FromBase64String(base64content);
            File.WriteAllBytes(pathOut, fileContent);
        }

        /// <summary>
        /// Cuts from the first &lt;mbf&gt; through the following &lt;/mbf&gt;, tags included, and
        /// parses that as XML. Each child element becomes a name/value pair, with a repeated name
        /// keeping its last value; e.g. "&lt;mbf&gt;&lt;id&gt; 7 &lt;/id&gt;&lt;/mbf&gt;" gives
        /// {id: "7"}. A missing tag yields an empty dictionary, which skips the confirmation.
        /// </summary>
        private Dictionary<string, string> ExtractMetadataFromSvgContent(string svgContent)
        {
            const string search1 = "<mbf>";
            const string search2 = "</mbf>";

            var dict = new Dictionary<string, string>();

            int index1 = svgContent.IndexOf(search1);
            if (index1 < 0)
            {
                return dict;
            }

            int index2 = svgContent.IndexOf(search2, index1);
            if (index2 < 0)
            {
                return dict;
            }

            string xmlstring = svgContent.Substring(index1, index2 - index1 + search2.Length);
            XElement xelement = XElement.Parse(xmlstring);

            foreach (var xx in xelement.Elements())
            {
                dict[xx.Name.ToString()] = xx.Value.Trim();
            }

            return dict;
        }

        private void WhenQRTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;

                string rawUrl = this.qrTextBox.Text;
                this.qrTextBox.Text = string.Empty;
                int i = rawUrl.IndexOf("http", StringComparison.OrdinalIgnoreCase);
                if (i == -1)
                {
                    this.ShowMessage("S_Views_ReceivePhotosFromQR_QRError");
                }
                else
                {
                    string purgedUrl = rawUrl.Substring(i);
                    Logger.Info("DownloadFile", LogParams.Add("purgedUrl", purgedUrl).And("rawUrl", rawUrl));

                    this.DownloadFile(purgedUrl);
                }
            }
            else
            {
                if (this.qrTextBox.Text.ToLowerInvariant().Contains("http") && this.ProgressPercentage == 0)
                {
                    this.ProgressPercentage = 1;
                }
            }
        }

        /// <summary>
        /// Polls the directory once a second rather than reacting to the download callback, so the
        /// preview and count also follow files written by the background extraction.
        /// </summary>
        private void WhenTimerTick(object sender, EventArgs e)
        {
            this.receivePhotosPreviewController.Update();
            this.NumberOfReceivedPhotos = DiLandApp.Core.FileSystemEntries.BluetoothDirectory.GetFiles("*.jpg").Count;
        }
    }
}
