/*
 * Waits on screen for an image device to be plugged in (isInserting true), or asks for it to be
 * removed (false). In inserting mode two paths look for a device. A JobScheduler calls
 * VerifyConnectedDevices every second with no ID. The WiaManager connection event queues the same
 * method on the thread pool with the event's device ID. VerifyConnectedDevices runs under a lock
 * on background threads and connects through WIA; when the device exposes at least one item it
 * stores a WiaDeviceMediaGroup in the view state and moves to the next view on the dispatcher. A
 * DispatcherTimer repeats a not-ready hint while waiting, and OnUnloaded releases the manager,
 * scheduler and timer.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Jobs;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Logging;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Libraries;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base;
using System.Threading.Tasks;
using ValnoRa.DiLand.WindowsApp.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// View used to wait for a Smartphone device connection.
    /// </summary>
    public class WiaDeviceConnectionView : OrderViewBase, IConfirmable
    {
        #region Variables

        /// <summary>
        /// Chooses between waiting for a device (true) and asking for its removal (false); fixed at
        /// construction and read by every handler.
        /// </summary>
        private readonly bool isInserting;
        private readonly Logger logger;
        /// <summary>
        /// Created and started only in inserting mode, so it is null otherwise; OnUnloaded checks
        /// for null before disposing it.
        /// </summary>
        private readonly JobScheduler scheduler;
        /// <summary>
        /// Always created so OnUnloaded can stop it, but the tick handler is wired and the timer
        /// started only in inserting mode.
        /// </summary>
        private readonly DispatcherTimer suggestionTimer;
        
        /// <summary>
        /// Serializes VerifyConnectedDevices between the scheduler job and thread-pool calls from
        /// device events, so only one connection attempt runs at a time and deviceFound is read and
        /// set under the same lock.
        /// </summary>
        private readonly object verifyConnectedDevicesSyncObject = new object();
        
        /// <summary>
        /// Source of the connect and disconnect events; ReleaseWiaManager sets it to null, which
        /// makes any later release a no-op.
        /// </summary>
        private WiaManager wiaManager = new WiaManager();
        private Image backgroundImage;
        private bool deviceEventReceived;

        /// <summary>
        /// Set once a device with items is reached; later calls to VerifyConnectedDevices return at
        /// once, so navigation happens only once.
        /// </summary>
        private bool deviceFound;
        private TextBlock messageTextBlock;
        private Image overlayImage;
        /// <summary>
        /// Lets the locked-device popup appear only once per view; afterwards the text block keeps
        /// showing that message instead.
        /// </summary>
        private bool showMessageToUnlock = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Static initializer.
        /// </summary>
        static WiaDeviceConnectionView()
        {
            // Makes WPF look up the default template keyed by this type; that template supplies
            // the PART_ elements read in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (WiaDeviceConnectionView),
                            new FrameworkPropertyMetadata(typeof (WiaDeviceConnectionView)));
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public WiaDeviceConnectionView(bool isInserting)
            : base(null)
        {
            this.isInserting = isInserting;
            logger = LogManager.GetLogger(this);

            if (isInserting)
            {
                scheduler = new JobScheduler();
                // An empty ID makes VerifyConnectedDevices take the first device WIA lists instead
                // of looking up a specific one.
                scheduler.ScheduleEvery(TimeSpan.FromSeconds(1), new RelayJob(() => VerifyConnectedDevices(string.Empty)));
                scheduler.Start();
            }

            // The setting is read as seconds; with a value of 30 the hint appears every 30 seconds
            // while the timer runs.
            suggestionTimer = new DispatcherTimer
                                  {Interval = TimeSpan.FromSeconds(DiLandApp.Core.Settings.SmartphoneSuggestionTimeout)};

            if (isInserting)
            {
                suggestionTimer.Tick += WhenSuggestionTimerTick;
                suggestionTimer.Start();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes confirmation.
        /// </summary>
        /// <returns><c>True</c> if the operation can continue, <c>false</c> otherwise.</returns>
        public bool Confirm()
        {
            // In inserting mode confirming never moves on: the not-ready message is shown and
            // false is returned, so only a found device advances the view. In removal mode
            // confirmation always passes.
            if (isInserting)
            {
                // Stopping and restarting around the message restarts the countdown, so the
                // timer's own hint does not follow right after this one.
                suggestionTimer.Stop();
                var message = LocManager.GetString("S_TheSmartphoneDeviceIsNotReady");

                // Falls back to a generic resource key when the smartphone-specific text is empty.
                if (StringUtils.HasContent(message))
                {
                    ViewUtils.DisplayLongMessage(this, message);
                }
                else
                {
                    ViewUtils.DisplayMessage(this, "S_TheDeviceIsNotReady");
                }

                suggestionTimer.Start();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called when a control template becomes available.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Each part is optional; a missing one leaves its field null and OnLoaded skips it.
            backgroundImage = GetTemplateChild("PART_Image") as Image;
            overlayImage = GetTemplateChild("PART_OverlayImage") as Image;
            messageTextBlock = GetTemplateChild("PART_MessageTextBlock") as TextBlock;
        }

        /// <summary>
        /// Called when the main UI element is loaded.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            // These handlers are removed again in ReleaseWiaManager, called from OnUnloaded or
            // once a device is found.
            wiaManager.DeviceConnected += WhenDeviceConnected;
            wiaManager.DeviceDisconnected += WhenDeviceDisconnected;
            // Background and overlay images are set only when the reader model is not WiaDevice or
            // the Lanledor is supported. The message text is set in every case.
            var isReaderSupported = DiLandApp.Core.Settings.CardReaderModel != CardReaderModel.ImageDevice ||
                                    DiLandApp.Core.SystemSettings.SupportsLanleDor;

            if (isReaderSupported)
            {
            if (backgroundImage != null)
            {
                // The picture depends on the configured reader model; MaxWidth and MaxHeight cap
                // the control at the bitmap's own size.
                var image = GetImageHelper.GetImage("Backgrounds", GetBackgroundImageName());
                backgroundImage.Source = image;
                backgroundImage.MaxWidth = image.Width;
                backgroundImage.MaxHeight = image.Height;
            }

            if (overlayImage != null)
            {
                var image = GetImageHelper.GetImage("Backgrounds", GetOverlayImageName());
                overlayImage.Source = image;
                overlayImage.MaxWidth = image.Width;
                overlayImage.MaxHeight = image.Height;
            }
            }

            // The text depends on the mode, see GetMessage.
            if (messageTextBlock != null)
                messageTextBlock.Text = GetMessage();
        }

        /// <summary>
        /// Called when the main UI element is collapsed.
        /// </summary>
        protected override void OnUnloaded()
        {
            // Unsubscribes from device events first so no new check is queued while the view is
            // being torn down.
            ReleaseWiaManager();

            if (scheduler != null)
            {
                scheduler.Dispose();
            }

            suggestionTimer.Stop();
            base.OnUnloaded();
        }

        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke from VerifyConnectedDevices; returns
        /// without navigating when no OrderViewState navigator is found for this view.
        /// </summary>
        private void ConnectToDeviceAndContinue(string deviceID)
        {
            var navigator = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);

            if (navigator == null)
            {
                return;
            }

            var viewState = ViewNavigator.ViewState;

            // Records in the shared view state, before navigating, that the device has to be
            // removed.
            viewState.HasToRemoveWiaDevice = true;

            // Passa al successivo passando il MediaGroup per inizare a scaricare le immagini dalla fotocamera WIA
            viewState.MediaGroup = new MediaLoading.WiaDeviceMediaGroup(viewState.Order, deviceID);
            ViewNavigator.ActivateNextView();
        }

        private string GetBackgroundImageName()
        {
            switch (DiLandApp.Core.Settings.CardReaderModel)
            {
                case CardReaderModel.AtechDr7:
                    return "AtechDR-7WiaDevice.png";
                case CardReaderModel.AtechExS3:
                    return "AtechEX-S3WiaDevice.png";
                case CardReaderModel.AtechExS3C:
                    return "AtechEX-S3CWiaDevice.png";
                default:
                    // Any other reader model, including ImageDevice, gets the generic picture.
                    return "WiaDevice.png"; // Se non viene riconosciuto il tipo di device carica il dipositivo di default
            }
        }

        private string GetMessage()
        {
            return ViewState.LocManager.GetString(isInserting
                                                      ? "S_Views_WiaDeviceConnection_ConnectionMessage"
                                                      : "S_RemoveYourDevice");
        }

        private string GetOverlayImageName()
        {
            // The overlay shows either the insert or the remove gesture, matching the message.
            return isInserting ? "WiaDeviceIn.png" : "WiaDeviceOut.png";
        }

        /// <summary>
        /// Unsubscribes before disposing so no event reaches a disposed manager; nulling the field
        /// makes repeat calls harmless, as both OnUnloaded and a successful VerifyConnectedDevices
        /// call it.
        /// </summary>
        private void ReleaseWiaManager()
        {
            if (wiaManager != null)
            {
                wiaManager.DeviceConnected -= WhenDeviceConnected;
                wiaManager.DeviceDisconnected -= WhenDeviceDisconnected;
                wiaManager.Dispose();
                wiaManager = null;
            }
        }

        /// <summary>
        /// Runs off the UI thread, so every access to UI objects goes through Dispatcher.Invoke.
        /// With an empty deviceID it takes the first device WIA lists; with an ID it looks up that
        /// device only.
        /// </summary>
        private void VerifyConnectedDevices(string deviceID)
        {
            lock (verifyConnectedDevicesSyncObject)
            {
                if (deviceFound)
                {
                    logger.Info("Dispositivo trovato => esce");
                    return;
                }

                logger.Info("VerifyConnectedDevices");

                // A separate short-lived manager used only for the lookup; the finally block
                // disposes it when no device was found.
                var wiaManager = new WiaManager();

                try
                {
                    Task<WIA.Device> task = null;

                    WIA.DeviceInfo deviceInfo;

                    if (string.IsNullOrEmpty(deviceID))
                    {
                        deviceInfo = wiaManager.GetDeviceInfos().FirstOrDefault();

                        if (deviceInfo == null)
                        {
                            logger.Info("Nessun device trovato durante la ricerca generica (nessun risultato per GetDeviceInfos)");
                        }
                    }
                    else
                    {
                        logger.Info("Ricerca su DeviceID", LogParams.Add("DeviceID", deviceID));
                        deviceInfo = wiaManager.GetDeviceInfo(deviceID);

                        if (deviceInfo == null)
                        {
                            logger.Error("Device connesso ma non trovato tramite DeviceID (GetDeviceInfo ha restituito null)");
                        }
                    }

                    if (deviceInfo != null)
                    {
                        WIA.Device device = null;

                        try
                        {
                            // Stops the hint timer on the UI thread before connecting so no hint
                            // pops up during the attempt.
                            Dispatcher.Invoke(new Action(() => suggestionTimer.Stop()));

                            // Connect runs in its own task so this thread can notice a slow
                            // connection; exceptions inside are logged and turned into a null
                            // result.
                            task = new Task<WIA.Device>(() =>
                            {
                                try
                                {
                                    return deviceInfo.Connect();
                                }
                                catch (Exception ex)
                                {
                                    logger.Error(ex);
                                }

                                return null;
                            });

                            task.Start();

                            // If Connect has not finished within 200 ms the owner view's wait
                            // indicator is shown; task.Result then blocks until Connect returns.
                            if (!task.Wait(200))
                            {
                                Dispatcher.Invoke(new Action(() =>
                                    {
                                        var ownerView = WindowsUtils.FindAncestor<IOrderView>(this);

                                        if (ownerView != null)
                                        {
                                            ownerView.DisplayWait();
                                        }
                                    }));
                            }

                            device = task.Result;
                        }
                        finally
                        {
                            // Task.Result ha restituito null
                            if (device == null)
                            {
                                logger.Error("Connect() ha restituito device == null");
                                // Waits 1.5 s while still holding the lock, which also delays any
                                // queued check, then hides the wait indicator; the next scheduler
                                // tick retries.
                                Thread.Sleep(1500);
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    var ownerView = WindowsUtils.FindAncestor<IOrderView>(this);

                                    if (ownerView != null)
                                    {
                                        ownerView.HideWait();
                                    }
                                }));
                            }
                            else
                            {
                                logger.Info("Connect() ha restituito un oggetto", LogParams.Add("Items.Count", device.Items.Count));

                                // At least one item counts as found; zero items means the device
                                // answered but exposes nothing, which is reported as locked.
                                if (device.Items.Count > 0)
                                {
                                    deviceFound = true;
                                    // Releases the event manager before navigating so no further
                                    // connection events queue checks.
                                    ReleaseWiaManager();
                                    Dispatcher.Invoke(new Action(() => ConnectToDeviceAndContinue(deviceInfo.DeviceID)));
                                }
                                else
                                {
                                    Thread.Sleep(1500);
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        var ownerView = WindowsUtils.FindAncestor<IOrderView>(this);

                                        if (ownerView != null)
                                        {
                                            ownerView.HideWait();

                                            if (showMessageToUnlock)
                                            {
                                                ViewUtils.DisplayLongMessage(this, "S_TheDeviceIsLocked");
                                                showMessageToUnlock = false;
                                                messageTextBlock.Text = ViewNavigator.ViewState.LocManager.GetString("S_TheDeviceIsLocked");
                                            }
                                        }
                                    }));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure during lookup or connection is logged and swallowed; deviceFound
                    // stays false, so the scheduler tries again on its next tick.
                    logger.Error("Eccezione", ex);
                }
                finally
                {
                    // When a device was found this local manager is left undisposed here.
                    if (!deviceFound && wiaManager != null)
                    {
                        wiaManager.Dispose();
                        wiaManager = null;
                    }
                }
            }
        }

        private void WhenDeviceConnected(object sender, WiaManager.WiaDeviceEventArgs e)
        {
            if (isInserting)
            {
                // Queued to the thread pool so the event's thread does not wait on the lock and
                // the connection; the event's device ID gives a targeted lookup.
                ThreadPool.QueueUserWorkItem(state => VerifyConnectedDevices(e.DeviceID));
            }
        }

        private void WhenDeviceDisconnected(object sender, WiaManager.WiaDeviceEventArgs e)
        {
        }

        /// <summary>
        /// Fires on every interval while the timer runs; an empty text shows nothing, with no
        /// fallback unlike Confirm.
        /// </summary>
        private void WhenSuggestionTimerTick(object sender, EventArgs e)
        {
            if (isInserting)
            {
                var message = LocManager.GetString("S_TheSmartphoneDeviceIsNotReady");

                if (StringUtils.HasContent(message))
                {
                    ViewUtils.DisplayLongMessage(this, message);
                }
            }
        }

        #endregion
    }
}
