/*
 * Waits until a portable device or USB phone disk is plugged in, or taken out, and then moves
 * navigation on. After loading, a JobScheduler runs VerifyConnectedDevices every 400 ms. That
 * method records connectionStatus, the first connected portable device and any USB directory
 * found. A 100 ms DispatcherTimer calls CheckAndContinue, which reads that state. When the wanted
 * condition holds, it sets up the media group and activates the next view. During insertion a
 * second timer repeats CheckAndContinue with messages enabled, so the user gets hints. Confirm
 * lets the user ask to continue by hand. The operationDone flag ensures the view moves on at most
 * once.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Libraries.PortableDeviceLib;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.WindowsApp;
using Helper = ValnoRa.DiLand.OrderCreation.Helpers.Helper;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class WpdDeviceConnectionView : OrderViewBase, IConfirmable
    {
        #region Costruttori

        static WpdDeviceConnectionView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WpdDeviceConnectionView), new FrameworkPropertyMetadata(typeof(WpdDeviceConnectionView)));
        }

        /// <summary>
        /// isInserting fixes the direction of the whole view: true waits for a device to appear,
        /// false waits for it to go.
        /// </summary>
        public WpdDeviceConnectionView(bool isInserting)
            : base(null)
        {
            this.isInserting = isInserting;

            this.checkTimer = new DispatcherTimer();
            this.checkTimer.Interval = TimeSpan.FromMilliseconds(100);
            this.checkTimer.Tick += this.WhenCheckTimerTick;
            // The check timer starts before the view is loaded. Its ticks return early until the
            // first poll changes connectionStatus from Unknown.
            this.checkTimer.Start();

            this.suggestionTimer = new DispatcherTimer();
            // The hint interval is read from settings in seconds; the timer is only started when
            // inserting.
            this.suggestionTimer.Interval = TimeSpan.FromSeconds(DiLandApp.Core.Settings.SmartphoneSuggestionTimeout);
            if (isInserting)
            {
                this.suggestionTimer.Tick += this.WhenSuggestionTimerTick;
                this.suggestionTimer.Start();
            }
        }

        #endregion

        #region Proprietà

        /// <summary>
        /// When false, the USB disk is never scanned, so foundDirectory stays null and only
        /// portable devices count.
        /// </summary>
        private bool HasToVerifyUsbConnection
        {
            get
            {
                // Nel caso si lavori in "IXVONO QuickLab" non viene considerata/verificata la connessione da USB (poiché la
                // si usa come cassetto di "output" per la stampante).
                if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
                {
                    return false;
                }

                return true;
            }
        }

        private bool IsAndroid
        {
            get
            {
                // The device kind comes from the type of the current photo source; Android is
                // tested before WP8 wherever both are checked.
                return (ViewNavigator.ViewState.PhotoSource is AndroidDevicePhotoSource);
            }
        }
        private bool IsWP8
        {
            get
            {
                return (ViewNavigator.ViewState.PhotoSource is WP8DevicePhotoSource);
            }
        }

        #endregion

        #region Implementazione IConfirmable

        /// <summary>
        /// Returns true only when the view may be left at once, which is removal outside IXVONO
        /// QuickLab. Otherwise it shows a wait, checks again after 2 seconds with messages enabled
        /// and returns false. In that case the navigation happens from CheckAndContinue. Once
        /// operationDone is set it always returns false, so a second confirmation cannot move on
        /// twice.
        /// </summary>
        public bool Confirm()
        {
            // Shares its lock with the check-timer tick, so a manual confirmation and a timed
            // check cannot interleave.
            lock (this.continueSyncObject)
            {
                // Se è stata già eseguita l'operazione...
                if (this.operationDone)
                {
                    return false;
                }

                // ...altrimenti...
                bool hasToWait = true;
                // Waiting is the default; only removal outside IXVONO QuickLab skips it.
                if (!isInserting)
                {
                    if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
                    {
                        // In "IXVONO QuickLab" anche nel caso di rimozione è necessario attendere.
                        hasToWait = true;
                    }
                    else
                    {
                        // Diversamente no.
                        hasToWait = false;
                    }
                }

                // Si mostra l'attesa...
                if (hasToWait)
                {
                    this.FindAncestor<IOrderView>().DisplayWait();

                    // ...e, dopo una breve pausa, si verifica la connessione.
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        Thread.Sleep(2000);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.FindAncestor<IOrderView>().HideWait();
                            this.CheckAndContinue(true);
                        }));
                    });
                    return false;
                }
                else
                {
                    // Senza aspettare, è stata eseguita l'operazione.
                    this.operationDone = true;
                    return true;
                }
            }
        }

        #endregion

        #region OnApplyTemplate

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.backgroundImage = this.GetTemplateChild("PART_Image") as Image;
            this.overlayImage = this.GetTemplateChild("PART_OverlayImage") as Image;
            this.messageTextBlock = this.GetTemplateChild("PART_MessageTextBlock") as TextBlock;
        }

        #endregion

        #region OnLoaded

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Without a navigator or view state the scheduler is never started. connectionStatus
            // then stays Unknown and the view never moves on by itself.
            if (ViewNavigator == null)
            {
                return;
            }
            if (ViewNavigator.ViewState == null)
            {
                return;
            }

            // The background and overlay pictures are used only with a card reader other than none
            // (a keyboard) or with KIS support, and never on AlviVik. The message text is set in every
            // case.
            bool checkImage;
            if ((DiLandApp.Core.Settings.CardReaderModel != CardReaderModel.None) 
                || DiLandApp.Core.SystemSettings.SupportsLanleDor)
            {
                checkImage = true;
            }
            else
            {
                checkImage = false;
            }
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
                checkImage = false;
            }

            if (checkImage)
            {
                if (this.backgroundImage != null)
                {
                    BitmapSource backgroundBitmap = GetImageHelper.GetImage("Backgrounds", this.GetBackgroundImageName(), false);
                    this.backgroundImage.Source = backgroundBitmap;
                    // The image is capped at the bitmap's own pixel size, so the layout can shrink
                    // it but never enlarge it.
                    this.backgroundImage.MaxWidth = backgroundBitmap.Width;
                    this.backgroundImage.MaxHeight = backgroundBitmap.Height;
                }
                if (this.overlayImage != null)
                {
                    BitmapSource overlayBitmap = GetImageHelper.GetImage("Backgrounds", this.GetOverlayImageName(), false);
                    this.overlayImage.Source = overlayBitmap;
                    this.overlayImage.MaxWidth = overlayBitmap.Width;
                    this.overlayImage.MaxHeight = overlayBitmap.Height;
                }
            }

            if (this.messageTextBlock != null)
            {
                this.messageTextBlock.Text = this.GetMessage();
            }

            // Cleared while this view is shown; it is set again, to the insertion flag, only when
            // the view moves on.
            ViewNavigator.ViewState.CheckMediaGroupIsConnectedOrDefault = false;
            // Polling starts only once the view is loaded, and OnUnloaded stops it.
            this.scheduler.ScheduleEvery(TimeSpan.FromMilliseconds(400), new RelayJob(this.VerifyConnectedDevices));
        }

        #endregion

        #region OnUnloaded

        protected override void OnUnloaded()
        {
            // All three sources of checks are stopped, so no poll or tick runs for a view that is
            // no longer shown.
            this.scheduler.Stop();
            this.checkTimer.Stop();
            this.suggestionTimer.Stop();
            base.OnUnloaded();
        }

        #endregion

        #region Metodi (private)

        private void CheckAndContinue(bool showMessage)
        {
            if (this.operationDone)
            {
                return;
            }

            // Nothing is decided until the first poll has finished without an exception.
            if (this.connectionStatus == WpdConnectionStatus.Unknown)
            {
                return;
            }

            OrderViewState viewState = ViewNavigator.ViewState;
            bool activateNextView = false;

            // When inserting, a connected portable device wins first, then a locked one, then a
            // USB directory. Otherwise the user gets a hint. A locked phone with a USB disk
            // present therefore only shows the lock message.
            if (this.isInserting)
            {
                if (this.connectionStatus == WpdConnectionStatus.Connected)
                {
                    viewState.HasToRemoveWpdDevice = true;

                    bool isMobileDevice = (IsAndroid || IsWP8);
                    // The media group reads from the root of the first connected portable device.
                    // It is marked as mobile for Android and WP8 photo sources.
                    viewState.MediaGroup = new WpdDeviceMediaGroup(viewState.Order, this.currentConnectedDevice.GetRoot(), true, null, isMobileDevice);
                    activateNextView = true;
                }
                else if (this.connectionStatus == WpdConnectionStatus.Locked)
                {
                    // showMessageToUnlock starts true, so the first lock detection shows the long
                    // message even from a silent check. After that the message only appears on
                    // checks with messages enabled.
                    if (showMessage || this.showMessageToUnlock)
                    {
                        ViewUtils.DisplayLongMessage(this, "S_TheDeviceIsLocked");
                        this.showMessageToUnlock = false;
                    }

                    this.messageTextBlock.Text = ViewNavigator.ViewState.LocManager.GetString("S_TheDeviceIsLocked");
                }
                else if (this.foundDirectory != null && this.foundDirectory.Exists)
                {
                    viewState.HasToRemoveWpdDevice = true;

                    // The same media group kind is used for the USB disk, with full presentation
                    // and local copying before thumbnails turned off.
                    DrariNooryMediaGroupAcceptor acceptor = Helper.GetDrariNooryMediaGroupAcceptor(true);
                    viewState.MediaGroup = new DrariNooryMediaGroup(viewState.Order, this.foundDirectory.FullName, acceptor)
                    {
                        TryToPresentAllItems = false,
                        CopyLocalBeforeBetterThumb = false
                    };
                    activateNextView = true;
                }
                else
                {
                    if (showMessage)
                    {
                        // The hint timer is stopped and started again around the message, so its
                        // next tick comes a full interval later.
                        this.suggestionTimer.Stop();

                        string suggestionText = LocManager.GetString("S_TheSmartphoneDeviceIsNotReady");
                        // When the smartphone text is empty, the shorter device-not-ready message
                        // is shown instead.
                        if (StringUtils.HasContent(suggestionText))
                        {
                            ViewUtils.DisplayLongMessage(this, suggestionText);
                        }
                        else
                        {
                            ViewUtils.DisplayMessage(this, "S_TheDeviceIsNotReady");
                        }
                        this.suggestionTimer.Start();
                    }
                }
            }
            else
            {
                // When removing, a locked device counts as gone as well; only Connected or an
                // unchanged Unknown keeps the view waiting.
                if ((this.connectionStatus == WpdConnectionStatus.Disconnected) || (this.connectionStatus == WpdConnectionStatus.Locked))
                {
                    activateNextView = true;
                }
                else if (showMessage)
                {
                    ViewUtils.DisplayMessage(this, "S_TheDeviceIsAlreadyReady");
                }
            }

            if (activateNextView)
            {
                // Both timers stop before the flag is checked again, so no further ticks reach
                // this point.
                this.checkTimer.Stop();
                this.suggestionTimer.Stop();
                if (this.operationDone)
                {
                    return;
                }

                this.operationDone = true;
                // A successful insertion asks the following views to check the media group's
                // connection; a removal does not.
                ViewNavigator.ViewState.CheckMediaGroupIsConnectedOrDefault = this.isInserting;
                ViewNavigator.ActivateNextView();
            }
        }

        private string GetBackgroundImageName()
        {
            string prefix = this.GetPrefix();

            // Example: an Android source with an AtechDr7 reader gives
            // "AtechDR-7AndroidDevice.png". Any other reader model with a WIA source gives
            // "WiaDevice.png".
            switch (DiLandApp.Core.Settings.CardReaderModel)
            {
                case CardReaderModel.AtechDr7:
                    return string.Format("AtechDR-7{0}Device.png", prefix);
                case CardReaderModel.AtechExS3:
                    return string.Format("AtechEX-S3{0}Device.png", prefix);
                case CardReaderModel.AtechExS3C:
                    return string.Format("AtechEX-S3C{0}Device.png", prefix);
                default:
                    return string.Format("{0}Device.png", prefix);
            }
        }

        /// <summary>
        /// AlviVik always uses the plain insert or remove text. A IXVONO QuickLab insertion uses the
        /// USB text for Android and WP8 sources, and the Apple text for any other source.
        /// </summary>
        private string GetMessage()
        {
            // The key depends only on direction; AlviVik returns it unchanged, and only a IXVONO
            // QuickLab insertion replaces it.
            string senseOfUse = this.isInserting ? "S_Views_WpdDeviceConnection_ConnectionMessage" : "S_RemoveYourDevice";

            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
                return ViewState.LocManager.GetString(senseOfUse);
            }

            if (this.isInserting && DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                if (IsAndroid || IsWP8)
                {
                    senseOfUse = "S_Views_WpdDeviceConnection_ConnectionMessage_Usb";
                }
                else
                {
                    senseOfUse = "S_Views_WpdDeviceConnection_ConnectionMessage_Apple";
                }
            }

            return ViewState.LocManager.GetString(senseOfUse);
        }

        private string GetOverlayImageName()
        {
            if (this.isInserting)
            {
                return "WiaDeviceIn.png";
            }

            return "WiaDeviceOut.png";
        }

        private string GetPrefix()
        {
            // Android is tested before WP8, and any other source falls back to the "Wia" prefix.
            if (IsAndroid)
            {
                return "Android";
            }
            if (IsWP8)
            {
                return "WP8";
            }
            return "Wia";
        }

        private void VerifyConnectedDevices()
        {
            // After the view has moved on, polls do nothing, even if the scheduler fires again
            // before it is stopped.
            if (this.operationDone)
            {
                return;
            }

            try
            {
                // The lock keeps two polls from updating the device state at the same time.
                lock (this.verifyConnectedDevicesSyncObject)
                {
                    UsbDeviceRemovableMediaBehaviour usbDevice = new UsbDeviceRemovableMediaBehaviour();

                    // Se è da verificare la connessione nel caso di iDevice...
                    if (this.HasToVerifyUsbConnection)
                    {
                        // ...si verifica se è collegato il cavo USB ed è stato trovato un disco.
                        this.foundDirectory = usbDevice.GetDirectory();
                    }

                    // The device collection is created on the first poll and reused, with Refresh
                    // bringing it up to date on every poll.
                    if (this.deviceCollection == null)
                    {
                        this.deviceCollection = new PortableDeviceCollection();
                    }
                    this.deviceCollection.Refresh();

                    // Only the first connected device is considered; whether it is unlocked
                    // decides between Connected and Locked.
                    this.currentConnectedDevice = PortableDevice.GetFirstConnected(this.deviceCollection);
                    if (this.currentConnectedDevice != null)
                    {
                        bool isUnlocked = this.currentConnectedDevice.IsUnlocked();
                        if (isUnlocked)
                        {
                            this.connectionStatus = WpdConnectionStatus.Connected;
                        }
                        else
                        {
                            this.connectionStatus = WpdConnectionStatus.Locked;
                        }
                    }
                    else
                    {
                        this.connectionStatus = WpdConnectionStatus.Disconnected;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed poll is logged and skipped. connectionStatus keeps its previous value,
                // and the next poll tries again.
                LogManager.GenericLogger.Error("VerifyConnectedDevices", ex);
            }
        }

        #endregion

        #region Gestori eventi

        private void WhenCheckTimerTick(object sender, EventArgs e)
        {
            // The silent check runs under the same lock as Confirm.
            lock (this.continueSyncObject)
            {
                this.CheckAndContinue(false);
            }
        }

        private void WhenSuggestionTimerTick(object sender, EventArgs e)
        {
            // The hint tick runs the check with messages enabled, so the user is told why the view
            // is still waiting.
            this.CheckAndContinue(true);
        }

        #endregion

        #region Campi

        private readonly DispatcherTimer checkTimer;

        private readonly object continueSyncObject = new object();
        private readonly bool isInserting;

        private readonly JobScheduler scheduler = new JobScheduler();

        private readonly DispatcherTimer suggestionTimer;

        private Image backgroundImage;
        /// <summary>
        /// Written by the polls and read by the timer ticks and Confirm's follow-up, hence
        /// volatile.
        /// </summary>
        private volatile WpdConnectionStatus connectionStatus = WpdConnectionStatus.Unknown;
        private PortableDevice currentConnectedDevice;

        private PortableDeviceCollection deviceCollection;

        private volatile DirectoryInfoEx foundDirectory;

        private TextBlock messageTextBlock;

        /// <summary>
        /// Once true it is never cleared, so the view can move on at most once.
        /// </summary>
        private volatile bool operationDone;

        private Image overlayImage;

        /// <summary>
        /// Allows one lock message without user action and is cleared after that message is shown.
        /// </summary>
        private bool showMessageToUnlock = true;
        private object verifyConnectedDevicesSyncObject = new object();
        /// <summary>
        /// Unknown holds only until the first completed poll; the other three values are set by
        /// VerifyConnectedDevices.
        /// </summary>
        private enum WpdConnectionStatus
        {
            Unknown,
            Disconnected,
            Locked,
            Connected
        }
        #endregion
    }
}
