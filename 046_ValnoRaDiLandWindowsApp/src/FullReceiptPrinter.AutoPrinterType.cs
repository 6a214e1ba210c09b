/*
 * Holds receipt-printer settings that the constructor reads from the attributes of an XML element
 * and that ToString writes back as a Printer element with one attribute per property. The text in
 * ReceiptPrinter picks a printer kind through ReceiptPrinterType. IsFieldVisible combines that
 * kind with the Windows rendering mode resolved by DiLandApp.Core to decide which settings apply
 * to the current choice. Setting ReceiptPrinter or ReceiptWindowsPrinterType raises FieldsChanged,
 * so a listener can ask IsFieldVisible again. Validate checks only that a printer has been chosen.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
namespace ValnoRa.DiLand.WindowsApp
{
    public class FullReceiptPrinter : IValidable, IDomainFieldsController
    {
        #region Constructors
        public FullReceiptPrinter(string parameters)
        {
            // A null or empty parameter string leaves this empty element in place, so every read
            // below falls back to its default value.
            var parametersAsXElement = new XElement("Printer");
            if (!string.IsNullOrEmpty(parameters))
            {
                // Malformed XML makes XElement.Parse throw, and the exception is not caught here.
                parametersAsXElement = XElement.Parse(parameters);
            }

            // Each attribute is looked up by the property's own name, which is the name ToString
            // writes, and a missing attribute takes the default given here. For example, the input
            // <Printer ReceiptPrinter="Server"/> sets ReceiptPrinter to "Server" and leaves the
            // port at 9100 and the baud rate at 9600.
            ReceiptNetworkPrinterHost = parametersAsXElement.GetAttributeValueOrDefault<string>("ReceiptNetworkPrinterHost", "192.168.1.87");
            ReceiptNetworkPrinterPort = parametersAsXElement.GetAttributeValueOrDefault<int>("ReceiptNetworkPrinterPort", 9100);
            // This assignment goes through the setter and raises FieldsChanged, but no handler can
            // be attached while the constructor is still running.
            ReceiptPrinter = parametersAsXElement.GetAttributeValueOrDefault<string>("ReceiptPrinter", "");
            ReceiptRtfMargin = parametersAsXElement.GetAttributeValueOrDefault<int>("ReceiptRtfMargin", 10);
            ReceiptRtfPadding = parametersAsXElement.GetAttributeValueOrDefault<int>("ReceiptRtfPadding", 0);
            ReceiptSerialPortBaudRate = parametersAsXElement.GetAttributeValueOrDefault<int>("ReceiptSerialPortBaudRate", 9600);
            ReceiptSerialPortName = parametersAsXElement.GetAttributeValueOrDefault<string>("ReceiptSerialPortName", "COM1");
            ReceiptServerName = parametersAsXElement.GetAttributeValueOrDefault<string>("ReceiptServerName", string.Empty);
            ReceiptWindowsPrinterType = parametersAsXElement.GetAttributeEnumValueOrDefault("ReceiptWindowsPrinterType", ReceiptWindowsPrinterType.Auto);
            ReceiptAdditionalBottomMarginInMm = parametersAsXElement.GetAttributeValueOrDefault<int>("ReceiptAdditionalBottomMarginInMm", 0);
            ReceiptMarginInMm = parametersAsXElement.GetAttributeValueOrDefault<int>("ReceiptMarginInMm", 0);
            ReceiptMaxWidthInMm = parametersAsXElement.GetAttributeValueOrDefault<int>("ReceiptMaxWidthInMm", 80);
        }
        #endregion
        #region Events
        /// <summary>
        /// Raised after ReceiptPrinter or ReceiptWindowsPrinterType is set, because IsFieldVisible
        /// depends on those two values.
        /// </summary>
        public event EventHandler FieldsChanged;
        #endregion
        #region Fields
        private string _receiptPrinter;
        private ReceiptWindowsPrinterType _receiptWindowsPrinterType;
        #endregion
        #region Properties
        /// <summary>
        /// ToString uses the DomainField attribute to choose which properties to write. A property
        /// without it, such as ReceiptPrinterType, is never written out.
        /// </summary>
        [DomainField("S_Config_Settings_ReceiptAdditionalBottomMarginInMm", DomainFieldType.Int32)]
        [System.ComponentModel.DefaultValue(20)]
        public int ReceiptAdditionalBottomMarginInMm { get; set; }
        [DomainField("S_Config_Settings_ReceiptMarginInMm", DomainFieldType.Int32)]
        [System.ComponentModel.DefaultValue(8)]
        public int ReceiptMarginInMm { get; set; }
        [DomainField("S_Config_Settings_ReceiptMaxWidthInMm", DomainFieldType.Int32)]
        [System.ComponentModel.DefaultValue(80)]
        public int ReceiptMaxWidthInMm { get; set; }
        [DomainField("S_Config_Settings_ReceiptNetworkPrinterHost", DomainFieldType.String)]
        public string ReceiptNetworkPrinterHost { get; set; }
        [DomainField("S_Config_Settings_ReceiptNetworkPrinterPort", DomainFieldType.Int32)]
        public int ReceiptNetworkPrinterPort { get; set; }
        [DomainField("S_Config_Settings_ReceiptPrinter", "S_Config_Settings_ReceiptPrinter_Help", DomainFieldType.ReceiptPrinter)]
        public string ReceiptPrinter
        {
            get { return _receiptPrinter; }
            set
            {
                _receiptPrinter = value;
                OnFieldsChanged();
            }
        }

        /// <summary>
        /// Derived on every read and never stored, so it always follows ReceiptPrinter.
        /// </summary>
        public ReceiptPrinterType ReceiptPrinterType
        {
            get
            {
                // Any text that matches none of the exact, case-sensitive names below stays
                // WindowsPrinter. A null ReceiptPrinter also lands here, because null does not
                // equal string.Empty.
                var printerType = ReceiptPrinterType.WindowsPrinter;
                if (ReceiptPrinter == "Server")
                {
                    printerType = ReceiptPrinterType.Server;
                }
                else if (ReceiptPrinter == "80 Thermal Printer")
                {
                    printerType = ReceiptPrinterType.NetworkPrinter;
                }
                else if (ReceiptPrinter == "Custom ESC-POS" || ReceiptPrinter == "Custom ESC-POS 2" || ReceiptPrinter == "Zebra LP 2824")
                {
                    // For example, "Zebra LP 2824" selects SerialPort, while "zebra lp 2824" does
                    // not match and stays WindowsPrinter.
                    printerType = ReceiptPrinterType.SerialPort;
                }
                else if (ReceiptPrinter == string.Empty)
                {
                    printerType = ReceiptPrinterType.None;
                }

                return printerType;
            }
        }

        [DomainField("S_Config_Settings_ReceiptRtfMargin", "S_Config_Settings_ReceiptRtfMargin_Help", DomainFieldType.Int32)]
        public int ReceiptRtfMargin { get; set; }
        [DomainField("S_Config_Settings_ReceiptRtfPadding", "", DomainFieldType.Int32)]
        public int ReceiptRtfPadding { get; set; }
        [DomainField("S_Config_Settings_ReceiptSerialPortBaudRate", "S_Config_Settings_ReceiptSerialPortBaudRate_Help", DomainFieldType.Int32)]
        public int ReceiptSerialPortBaudRate { get; set; }
        [DomainField("S_Config_Settings_ReceiptSerialPortName", "S_Config_Settings_ReceiptSerialPortName_Help", DomainFieldType.String)]
        public string ReceiptSerialPortName { get; set; }
        [DomainField("S_Config_Settings_ReceiptServerName", DomainFieldType.String)]
        public string ReceiptServerName { get; set; }
        [DomainField("S_Config_Settings_ReceiptWindowsPrinterType", DomainFieldType.ReceiptWindowsPrinterType)]
        [System.ComponentModel.DefaultValue(ReceiptWindowsPrinterType.Auto)]
        public ReceiptWindowsPrinterType ReceiptWindowsPrinterType
        {
            get { return _receiptWindowsPrinterType; }
            set
            {
                _receiptWindowsPrinterType = value;
                OnFieldsChanged();
            }
        }
        #endregion

        #region IDomainFieldController Members

        public bool IsFieldVisible(string field)
        {
            // Resolves the effective Windows rendering mode from the printer name and the stored
            // choice before the switch, so the GdiPlus and Rtf checks compare against the mode
            // actually used rather than the raw setting.
            ReceiptWindowsPrinterType receiptWindowsPrinterType = DiLandApp.Core.GetReceiptWindowsPrinterTypeToUse(ReceiptPrinter, ReceiptWindowsPrinterType);

            switch (field)
            {
                case "ReceiptMarginInMm":
                case "ReceiptMaxWidthInMm":
                case "ReceiptAdditionalBottomMarginInMm":
                    // Margin and width settings are shown only when a Windows printer renders with
                    // GdiPlus.
                    return ReceiptPrinterType == ReceiptPrinterType.WindowsPrinter && receiptWindowsPrinterType == ReceiptWindowsPrinterType.GdiPlus;
                case "ReceiptNetworkPrinterHost":
                case "ReceiptNetworkPrinterPort":
                    return ReceiptPrinterType == ReceiptPrinterType.NetworkPrinter;
                case "ReceiptServerName":
                    return ReceiptPrinterType == ReceiptPrinterType.Server;
                case "ReceiptSerialPortName":
                case "ReceiptSerialPortBaudRate":
                    return ReceiptPrinterType == ReceiptPrinterType.SerialPort;
                case "ReceiptRtfMargin":
                    return ReceiptPrinterType == ReceiptPrinterType.WindowsPrinter && receiptWindowsPrinterType == ReceiptWindowsPrinterType.Rtf;
                // Names not listed above are always visible, including ReceiptPrinter,
                // ReceiptWindowsPrinterType and ReceiptRtfPadding.
                default:
                    return true;
            }

        }
        #endregion

        #region Methods
        /// <summary>
        /// Writes every public property that can be both read and written and carries DomainField,
        /// so the result can be passed back to the constructor.
        /// </summary>
        public override string ToString()
        {
            var parameters = new XElement("Printer");
            foreach (var propertyInfo in this.GetType().GetProperties())
            {
                if (propertyInfo.CanRead && propertyInfo.CanWrite && propertyInfo.GetCustomAttributes(typeof(DomainFieldAttribute), true).HasElements())
                {
                    // XAttribute turns the boxed property value into attribute text.
                    parameters.Add(new XAttribute(propertyInfo.Name, propertyInfo.GetValue(this, null)));
                }
            }

            return parameters.ToString();
        }

        /// <summary>
        /// Returns resource keys rather than display text. An empty list means the settings are
        /// valid.
        /// </summary>
        public ICollection<string> Validate()
        {
            var errors = new List<string>();
            if (StringUtils.IsNullOrEmpty(this.ReceiptPrinter))
            {
                errors.Add("S_Texts_ReceiptPrinterIsNotConfigured");
            }

            return errors;
        }

        /// <summary>
        /// The null check keeps the invoke from failing when nobody has subscribed.
        /// </summary>
        protected void OnFieldsChanged()
        {
            if (this.FieldsChanged != null)
            {
                this.FieldsChanged(this, EventArgs.Empty);
            }
        }
        #endregion

    }
}
