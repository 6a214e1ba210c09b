/*
 * Guides the user to connect the printer the license is bound to, or binds the license to a
 * printer when no serial number is stored yet. The template supplies a message text block, which
 * OnLoaded fills from GetMessage. Confirm decides whether navigation may continue. When a serial
 * number is stored, Confirm passes only if that device is present; otherwise it inspects all
 * connected printers and, for exactly one, asks for confirmation before storing its serial number
 * and advancing itself.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class ConnectPrinterToLicenseView : OrderViewBase, IConfirmable
    {
        private TextBlock messageTextBlock;

        static ConnectPrinterToLicenseView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectPrinterToLicenseView), new FrameworkPropertyMetadata(typeof(ConnectPrinterToLicenseView)));
        }

        public ConnectPrinterToLicenseView() : base(null)
        {
        }

        public bool Confirm()
        {
            // A stored serial number means the license is already bound; an empty one leads to the
            // binding path below.
            var serialNumber = DiLandApp.Core.LicenseSettings.IxvonoSerialNumber;
            if(!string.IsNullOrEmpty(serialNumber))
            {
                if(!IxvonoHelper.ExistsSerialNumber(serialNumber))
                {
                    var message = ViewState.LocManager.GetString("S_Views_ConnectPrinterToLicense_PrinterBySerialNumberIsNotConnected", serialNumber);
                    this.ShowMessage(message, MessageBoxButton.OK, result => { });
                    return false;
                }
                return true;
            }

            // Zero or several printers cannot be bound unambiguously, so both cases only show a
            // message and leave the license unbound.
            var printers = IxvonoHelper.GetPrinters(IxvonoPrinterType.All);
            if(printers.Count == 0)
            {
                this.DisplayMessage("S_Views_ConnectPrinterToLicense_NoPrintersConnected");
            }
            else if(printers.Count > 1)
            {
                var message = ViewState.LocManager.GetString("S_Views_ConnectPrinterToLicense_MoreThanOnePrintersConnected", printers.Count);
                this.ShowMessage(message, MessageBoxButton.OK, result => { });
            }
            else
            {
                var printer = printers.Single();
                var message = ViewState.LocManager.GetString("S_Views_ConnectPrinterToLicense_SingleConnectedPrinterLicenseWarning", printer.ReadableDeviceName, printer.SerialNumber);
                // Confirm returns false on this path too, so the next view is reached only through
                // ActivateNextView after the user accepts, and only then is the serial number
                // written.
                this.ShowConfirmation(message, () =>
                    {
                        DiLandApp.Core.LicenseSettings.IxvonoSerialNumber = printer.SerialNumber;
                        ViewNavigator.ActivateNextView();
                    });
            }
            return false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
           
            this.messageTextBlock = (TextBlock)GetTemplateChild("PART_MessageTextBlock");
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            this.messageTextBlock.Text = GetMessage();
        }

        /// <summary>
        /// Asks for the specific printer when the stored serial number is not found, and for any
        /// printer otherwise, which includes the case where the bound printer is already present.
        /// </summary>
        private string GetMessage()
        {
            var serialNumber = DiLandApp.Core.LicenseSettings.IxvonoSerialNumber;
            if(!string.IsNullOrEmpty(serialNumber))
            {
                if(!IxvonoHelper.ExistsSerialNumber(serialNumber))
                {
                    return ViewState.LocManager.GetString("S_Views_ConnectPrinterToLicense_ConnectPrinterBySerialNumber", serialNumber);
                }
            }

            return ViewState.LocManager.GetString("S_Views_ConnectPrinterToLicense_ConnectAPrinter");
        }
    }
}
