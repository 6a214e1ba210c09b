using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.IO;
using ValnoRa.Base.Workers;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views.Stuff;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.BluetoothReceivers;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Use this view when you need to receive photos via bluetooth.
    /// </summary>
    public class ReceivePhotosFromBluetoothView : OrderViewBase, IConfirmable
    {
        public static readonly DependencyProperty BluetoothNameProperty = DependencyProperty.Register("BluetoothName",
                                                                                                      typeof(string),
                                                                                                      typeof(ReceivePhotosFromBluetoothView),
                                                                                                      new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty BluetoothPinProperty = DependencyProperty.Register("BluetoothPin",
                                                                                                     typeof(string),
                                                                                                     typeof(ReceivePhotosFromBluetoothView),
                                                                                                     new UIPropertyMetadata(""));

        public static readonly DependencyProperty NumberOfReceivedPhotosProperty = DependencyProperty.Register("NumberOfReceivedPhotos",
                                                                                                               typeof(int),
                                                                                                               typeof(ReceivePhotosFromBluetoothView),
                                                                                                               new UIPropertyMetadata(0));

        public static readonly DependencyProperty ProgressPercentageProperty = DependencyProperty.Register("ProgressPercentage",
                                                                                                           typeof(int),
                                                                                                           typeof(ReceivePhotosFromBluetoothView),
                                                                                                           new UIPropertyMetadata(0));

        private readonly System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();

        private Image backgroundImage;
        private BluetoothReceiver bluetoothReceiver;
        private TextBlock instructions;
        private Panel receivedImagesPanel;
        private ReceivePhotosPreviewController receivePhotosPreviewController;
        private System.Windows.Controls.Primitives.UniformGrid stepsGrid;

        /// <summary>
        /// Static constructor.
        /// </summary>
        static ReceivePhotosFromBluetoothView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ReceivePhotosFromBluetoothView),
                                                     new FrameworkPropertyMetadata(typeof(ReceivePhotosFromBluetoothView)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceivePhotosFromBluetoothView"/> class.
        /// </summary>
        public ReceivePhotosFromBluetoothView() : base(null)
        {
            // The receive folder is emptied on construction so that the count and previews only
            // reflect files received by this screen; anything left from an earlier session would
            // otherwise become part of the order.
            DiLandApp.Core.FileSystemEntries.BluetoothDirectory.SafeDeleteContent();
            timer.Tick += WhenTimerTick;
            // One-second refresh of the previews, used only in shutter kiosk mode where the timer
            // is started on load.
            timer.Interval = TimeSpan.FromMilliseconds(1000);
        }

        /// <summary>
        /// Gets or sets the BluetoothName.
        /// </summary>
        public string BluetoothName
        {
            get
            {
                return (string) GetValue(BluetoothNameProperty);
            }
            set
            {
                SetValue(BluetoothNameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the BluetoothPin.
        /// </summary>
        public string BluetoothPin
        {
            get
            {
                return (string) GetValue(BluetoothPinProperty);
            }
            set
            {
                SetValue(BluetoothPinProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the NumberOfReceivedPhotos.
        /// </summary>
        public int NumberOfReceivedPhotos
        {
            get
            {
                return (int) GetValue(NumberOfReceivedPhotosProperty);
            }
            set
            {
                SetValue(NumberOfReceivedPhotosProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the ProgressPercentage.
        /// </summary>
        public int ProgressPercentage
        {
            get
            {
                return (int) GetValue(ProgressPercentageProperty);
            }
            set
            {
                SetValue(ProgressPercentageProperty, value);
            }
        }

        #region IConfirmable Members

        /// <summary>
        /// Confirms that something do what it has to do (like do work, do confirmations, etc).
        /// </summary>
        /// <returns>
        /// <c>true</c> if the something is successful; <c>false</c> otherwise.
        /// </returns>
        public bool Confirm()
        {
            // Zero received photos blocks navigation with a message; the media group is only built
            // when at least one file has arrived.
            if (NumberOfReceivedPhotos > 0)
            {
                string folderLocation = DiLandApp.Core.FileSystemEntries.BluetoothDirectory.FullName;

                var viewState = ViewState;

                // The whole receive folder becomes the source, so every file in it is offered, not
                // only those counted by the receiver.
                string docFilePath = folderLocation;

                Doc2PrintProduct docProduct = viewState.Doc2PrintProduct;

                // A document product selects the document media group; otherwise the folder is
                // treated as photos.
                if (docProduct != null)
                {
                    var acceptor = Helpers.Helper.GetDoc2PrintProductDirectoryMediaGroupAcceptor();
                    viewState.MediaGroup = new Doc2PrintDirectoryMediaGroup(viewState.Order,
                                                                            docFilePath,
                                                                            acceptor,
                                                                            null)
                                               {
                                                   TryToPresentAllItems = false
                                               };
                }
                else
                {
                    var acceptor = Helpers.Helper.GetDrariNooryMediaGroupAcceptor(false);

                    viewState.MediaGroup = new DrariNooryMediaGroup(ViewState.Order,
                                                                        docFilePath,
                                                                        acceptor,
                                                                        null);
                }

                return true;
            }
            else
            {
                ViewUtils.DisplayMessage(this, "S_Views_ReceivePhotosFromBluetooth_NoPhotosReceived");
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Called when the internal tree has been created.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            backgroundImage = GetTemplateChild("PART_Image") as Image;
            receivedImagesPanel = GetTemplateChild("PART_ReceivedImagesPanel") as Panel;
            stepsGrid = GetTemplateChild("PART_StepsGrid") as System.Windows.Controls.Primitives.UniformGrid;
            instructions = GetTemplateChild("PART_Intructions") as TextBlock;

            // The preview controller is created here because it needs the templated panel; it
            // reads the same folder the receiver writes to and the order later uses.
            receivePhotosPreviewController = new ReceivePhotosPreviewController(receivedImagesPanel,
                                                                                DiLandApp.Core.FileSystemEntries.BluetoothDirectory);
        }

        /// <summary>
        /// Called when the view is loaded.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            bluetoothReceiver = DiLandApp.Core.CreateBluetoothReceiver();

            // The receiver is created fresh on every load and disposed on unload, so name and pin
            // are read again each time.
            bluetoothReceiver.Start();
            // The handler is attached after Start, so a file completed in between would not raise
            // an update here.
            bluetoothReceiver.FileReceived += WhenFileReceived;

            // Progress is only wired when the receiver reports it; otherwise ProgressPercentage
            // stays at its last value, normally zero.
            if (bluetoothReceiver.SupportsProgress)
            {
                bluetoothReceiver.ProgressChanged += WhenBluetoothReceiverProgressChanged;
            }

            BluetoothName = bluetoothReceiver.BluetoothName;
            BluetoothPin = bluetoothReceiver.BluetoothPin;

            if (backgroundImage != null)
            {
                BitmapSource image = GetImageHelper.GetImage("Backgrounds", "Bluetooth.png", false);
                backgroundImage.Source = image;
                // The image is capped at its own pixel size so the template can shrink it but
                // never enlarge it.
                backgroundImage.MaxWidth = image.Width;
                backgroundImage.MaxHeight = image.Height;
            }

            // These settings swap the picture and text instructions for the steps grid.
            if (DiLandApp.Core.SystemSettings.IsSLPro || DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro)
            {
                if (backgroundImage != null)
                {
                    backgroundImage.Visibility = Visibility.Hidden;
                }

                if (instructions != null)
                {
                    instructions.Visibility = Visibility.Hidden;
                }

                if (stepsGrid != null)
                {
                    stepsGrid.Visibility = Visibility.Visible;
                }
            }

            if (DiLandApp.Core.Settings.KioskMode == KioskMode.Shutter)
            {
                timer.Start();
            }
        }

        /// <summary>
        /// Called when the view is unloaded.
        /// </summary>
        protected override void OnUnloaded()
        {
            if (bluetoothReceiver != null)
            {
                // Only FileReceived is detached explicitly; the receiver is disposed and dropped
                // right after, so later events cannot reach this view through the field.
                bluetoothReceiver.FileReceived -= WhenFileReceived;
                bluetoothReceiver.Stop();
                bluetoothReceiver.Dispose();
                bluetoothReceiver = null;
            }

            // Stopped whether or not it was started; stopping an idle DispatcherTimer does
            // nothing.
            timer.Stop();

            base.OnUnloaded();
        }

        private void WhenBluetoothReceiverProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            IOrderView orderView = this.FindAncestor<IOrderView>();
            // Any progress above zero means a transfer is under way, so the inactivity timeout is
            // paused; the next completed file restarts it.
            if (e.ProgressPercentage > 0)
            {
                orderView.StopTimeout();
            }
            ProgressPercentage = e.ProgressPercentage;
        }

        private void WhenFileReceived(object sender, EventArgs e)
        {
            // Completing a file restarts the timeout and marks the order as needing confirmation
            // before cancelling, since there is now received content to lose.
            IOrderView orderView = this.FindAncestor<IOrderView>();
            orderView.StartTimeout();
            ViewNavigator.ViewState.RequiresCancelConfirmation = true;
            // The count comes from the receiver's own list rather than the folder contents.
            NumberOfReceivedPhotos = bluetoothReceiver.ReceivedFiles.Count;
            // Progress goes back to zero between files.
            ProgressPercentage = 0;
            receivePhotosPreviewController.Update();
        }

        private void WhenTimerTick(object sender, EventArgs e)
        {
            receivePhotosPreviewController.Update();
        }
    }
}
