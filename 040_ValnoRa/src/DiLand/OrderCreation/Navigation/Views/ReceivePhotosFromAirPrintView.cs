/*
 * Runs a screen that takes in photos sent from phones over AirPrint. The constructor empties a hot
 * folder, reads the Wi-Fi and printer details shown to the user, and sets up an AirPrint server on
 * port 631 and a one-second timer. Once loaded, the server copies each received file into the hot
 * folder, and each timer tick recounts that folder, updates the bound count and the preview, and
 * restarts the enclosing order view's timeout when the count changes. Confirm turns the folder
 * into a media group only if it holds at least one file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views.Stuff;
using ValnoRa.DiLand.OrderCreation.Properties;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class ReceivePhotosFromAirPrintView : OrderViewBase, IConfirmable
    {
        #region Fields

        /// <summary>
        /// Bindable count of files in the hot folder, defaulting to 0; it is set only by
        /// RefreshNumberOfReceivedPhotos on the timer or when the view loads.
        /// </summary>
        public static readonly DependencyProperty NumberOfReceivedPhotosProperty = DependencyProperty.Register("NumberOfReceivedPhotos", typeof(int), typeof(ReceivePhotosFromAirPrintView), new PropertyMetadata(0));

        private readonly AirPrintServer airPrintServer;
        private readonly DirectoryInfoEx hotFolderDirectory;
        private readonly DispatcherTimer timer;
        /// <summary>
        /// The template parts and the preview controller stay null until OnApplyTemplate runs.
        /// </summary>
        private Panel receivedImagesPanel;
        private ReceivePhotosPreviewController receivePhotosPreviewController;
        private MediaElement video;

        #endregion

        #region Constructors

        static ReceivePhotosFromAirPrintView()
        {
            // Makes WPF look up this control's template under its own type key.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ReceivePhotosFromAirPrintView), new FrameworkPropertyMetadata(typeof(ReceivePhotosFromAirPrintView)));
        }

        public ReceivePhotosFromAirPrintView(string hotFolder)
            : base(null)
        {
            hotFolderDirectory = new DirectoryInfoEx(hotFolder, true);
            // Emptying the folder makes the count start at zero, so files left from an earlier
            // session are neither counted nor confirmed.
            hotFolderDirectory.SafeDeleteContent();

            //Set timer
            timer = new DispatcherTimer();
            // The file handler does not touch the UI, so the count and preview are refreshed by
            // polling on this dispatcher tick instead.
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += WhenTimerTick;

            //Set GUI
            WiFiDetails wiFiDetails = DiLandApp.Core.GetWiFiDetails();
            WiFiName = wiFiDetails.SSID;
            // On Qualanex systems, a configured network name replaces the SSID that is displayed.
            // The password still comes from the Wi-Fi details.
            if (DiLandApp.Core.SystemSettings.IsQualanex && DiLandApp.Core.Settings.QualanexAirPrintWiFiName.HasContent())
            {
                WiFiName = DiLandApp.Core.Settings.QualanexAirPrintWiFiName;
            }
            WiFiPassword = wiFiDetails.Password;
            PrinterName = DiLandApp.Core.AirPrintPrinterName;
            // A 1920x1080 main window is landscape and gets 1 row; a portrait or square window
            // gets 2.
            bool isLandscape = Application.Current.MainWindow.Width > Application.Current.MainWindow.Height;
            Rows = isLandscape ? 1 : 2;
            // The password line is collapsed when the Wi-Fi details carry no password.
            PasswordVisibility = WiFiPassword.HasContent() ? Visibility.Visible : Visibility.Collapsed;

            //Set AirPrint
            airPrintServer = new AirPrintServer(631);
            airPrintServer.PrinterName = PrinterName;
            airPrintServer.PrinterDescription = string.Empty;
            airPrintServer.FileReceived += WhenAirPrintServerFileReceived;
        }

        #endregion

        #region Public & override properties and methods

        public int NumberOfReceivedPhotos
        {
            get { return (int)GetValue(NumberOfReceivedPhotosProperty); }
            set { SetValue(NumberOfReceivedPhotosProperty, value); }
        }

        public Visibility PasswordVisibility { get; private set; }
        public string PrinterName { get; private set; }
        public int Rows { get; private set; }
        public string WiFiName { get; private set; }
        public string WiFiPassword { get; private set; }

        public bool Confirm()
        {
            // Zero files means nothing has arrived, so a message is shown and navigation is
            // refused.
            if (NumberOfReceivedPhotos > 0)
            {
                DrariNooryMediaGroupAcceptor drariNooryMediaGroupAcceptor = Helpers.Helper.GetDrariNooryMediaGroupAcceptor(false);
                // The media group is built from the folder path, so it takes in whatever files the
                // folder holds at this moment.
                ViewState.MediaGroup = new DrariNooryMediaGroup(ViewState.Order, hotFolderDirectory.FullName, drariNooryMediaGroupAcceptor);
                return true;
            }

            ViewUtils.DisplayMessage(this, "S_Views_ReceivePhotosFromBluetooth_NoPhotosReceived");
            return false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            video = GetTemplateChild("PART_Video") as MediaElement;
            receivedImagesPanel = GetTemplateChild("PART_ReceivedImagesPanel") as Panel;
            // The preview controller reads the same hot folder that the count is taken from.
            receivePhotosPreviewController = new ReceivePhotosPreviewController(receivedImagesPanel, hotFolderDirectory);

            if (video != null)
            {
                // Videos are searched with the language suffix first, then without one. For "de"
                // the order is AirPrint_de.mp4, AirPrint_de.wmv, AirPrint_de.avi, AirPrint.mp4,
                // and so on; the first file that exists is played.
                string[] langSuffixes = new string[] { "_" + LocManager.CurrentLanguage.OrDefault("en"), string.Empty };
                string[] extensions = new string[] { "mp4", "wmv", "avi" };
                foreach (string langSuffix in langSuffixes)
                {
                    foreach (string extension in extensions)
                    {
                        string filePath = ResourceProviderUtils.GetFile("Videos/AirPrint" + langSuffix + "." + extension);
                        if (filePath != null && System.IO.File.Exists(filePath))
                        {
                            video.Source = new Uri(filePath);
                            // With manual behaviour only the Play and Stop calls control playback,
                            // and the MediaEnded handler makes it loop.
                            video.LoadedBehavior = MediaState.Manual;
                            video.UnloadedBehavior = MediaState.Manual;
                            video.MediaEnded += WhenMediaEnded;
                            video.Play();
                            return;
                        }
                    }
                }
            }
        }
        #endregion

        #region Event Handler

        protected override void OnLoaded()
        {
            base.OnLoaded();
            airPrintServer.Start();
            // Refreshing right away shows the current count before the first tick, one second
            // later.
            RefreshNumberOfReceivedPhotos();
            timer.Start();
        }

        protected override void OnUnloaded()
        {
            // Shutdown runs in the reverse order of OnLoaded, so no tick refreshes while the
            // server is stopping.
            timer.Stop();
            if (video != null)
            {
                video.Stop();
            }
            airPrintServer.Stop();
            base.OnUnloaded();
        }

        private void RefreshNumberOfReceivedPhotos()
        {
            // A tick can come before the template is applied; with no controller the refresh is
            // skipped.
            if (receivePhotosPreviewController == null)
            {
                return;
            }

            int before = NumberOfReceivedPhotos;
            // Every file in the folder is counted. If the count goes from 2 to 3, the order view's
            // timeout is restarted, so the user is not timed out while photos are still arriving.
            NumberOfReceivedPhotos = hotFolderDirectory.GetFiles("*").Count;
            if (NumberOfReceivedPhotos != before)
            {
                IOrderView orderView = WindowsUtils.FindAncestor<IOrderView>(this);
                if (orderView != null)
                {
                    orderView.StopTimeout();
                    orderView.StartTimeout();
                }
            }
            receivePhotosPreviewController.Update();
        }

        private void WhenAirPrintServerFileReceived(object sender, FileReceivedEventArgs e)
        {
            FileInfoEx tempFile = new FileInfoEx(e.TempPath);
            // Names are built from the local time down to milliseconds, so they sort by arrival,
            // and each one is given a .jpg extension.
            FileInfoEx targetFile = hotFolderDirectory.GetChildFile(DateTime.Now.ToString("yyyyMMddT-HHmmss-fff") + ".jpg");
            tempFile.CopyThroughtTo(targetFile.FullName);
            tempFile.SafeDelete();
        }

        private void WhenMediaEnded(object sender, RoutedEventArgs e)
        {
            // Seeking back to 1 ms and playing again loops the video.
            video.Position = new TimeSpan(0, 0, 0, 0, 1);
            video.Play();
        }

        private void WhenTimerTick(object sender, EventArgs e)
        {
            RefreshNumberOfReceivedPhotos();
        }
        #endregion
    }
}
