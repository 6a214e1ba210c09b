/*
 * Holds the receipt printer settings: the constructor reads them from the attributes of an XML
 * "Printer" element, and ToString writes them back out by reflecting over the properties marked
 * with DomainFieldAttribute. The ReceiptPrinter string decides which connection kind is in use,
 * through ReceiptPrinterType. IsFieldVisible combines that kind with the chosen Windows printer
 * type to decide which settings apply. Changing ReceiptPrinter or ReceiptWindowsPrinterType raises
 * FieldsChanged, so a listener can ask for visibility again. Validate reports when no printer has
 * been chosen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Documents;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using System.Xml.Linq;

namespace ValnoRa.DiLand.WindowsApp {
    public class FullReceiptPrinter : IValidable, IDomainFieldsController {
        private string _receiptPrinter;
        private ReceiptWindowsPrinterType _receiptWindowsPrinterType;

        /// <summary>
        /// A null or empty parameters string leaves an empty element, so every property takes the
        /// fallback value given here. Non-empty text that is not well-formed XML makes
        /// XElement.Parse throw.
        /// </summary>
        public FullReceiptPrinter(string parameters) {
            XElement p = new XElement("Printer");
            if (!string.IsNullOrEmpty(parameters)) {
                p = XElement.Parse(parameters);
            }
            ReceiptNetworkPrinterHost = p.GetAttributeValueOrDefault("ReceiptNetworkPrinterHost", "192.168.1.87");
            ReceiptNetworkPrinterPort = p.GetAttributeValueOrDefault("ReceiptNetworkPrinterPort", 9100);
            // This assignment and the one to ReceiptWindowsPrinterType go through setters that
            // raise FieldsChanged, but no handler can be attached to an instance that is still
            // being constructed.
            ReceiptPrinter = p.GetAttributeValueOrDefault("ReceiptPrinter", "");
            ReceiptRtfMargin = p.GetAttributeValueOrDefault("ReceiptRtfMargin", 10);
            ReceiptRtfPadding = p.GetAttributeValueOrDefault("ReceiptRtfPadding", 0);
            ReceiptSerialPortBaudRate = p.GetAttributeValueOrDefault("ReceiptSerialPortBaudRate", 9600);
            ReceiptSerialPortName = p.GetAttributeValueOrDefault("ReceiptSerialPortName", "COM1");
            ReceiptServerName = p.GetAttributeValueOrDefault("ReceiptServerName", String.Empty);
            ReceiptWindowsPrinterType = p.GetAttributeEnumValueOrDefault("ReceiptWindowsPrinterType", ReceiptWindowsPrinterType.CutOnlyWhenBufferIsFull);
            ReceiptAdditionalBottomMarginInMm = p.GetAttributeValueOrDefault("ReceiptAdditionalBottomMarginInMm", 0);
            ReceiptMarginInMm = p.GetAttributeValueOrDefault("ReceiptMarginInMm", 0);
            ReceiptMaxWidthInMm = p.GetAttributeValueOrDefault< int>("ReceiptMaxWidthInMm",80);
        }

        /// <summary>
        /// Only the ReceiptPrinter and ReceiptWindowsPrinterType setters raise this event; the
        /// auto-properties change silently.
        /// </summary>
        public event EventHandler FieldsChanged;
        [DomainField(LabelId = "S_Config_Settings_ReceiptAdditionalBottomMarginInMm",FieldType = DomainFieldType.Integer),DefaultValue(20)]
        public int ReceiptAdditionalBottomMarginInMm { get; set; }
        [DomainField(LabelId = "S_Config_Settings_ReceiptMarginInMm", FieldType = DomainFieldType.Integer),DefaultValue(8)]
        public int ReceiptMarginInMm { get; set; }
        [DomainField(LabelId = "S_Config_Settings_ReceiptMaxWidthInMm", FieldType = DomainFieldType.Integer), DefaultValue(80)]
        public int ReceiptMaxWidthInMm { get; set; }
        [DomainField(LabelId = "S_Config_Settings_ReceiptNetworkPrinterHost", FieldType = DomainFieldType.Text)]
        public string ReceiptNetworkPrinterHost { get; set; }
        [DomainField(LabelId = "S_Config_Settings_ReceiptNetworkPrinterPort", FieldType = DomainFieldType.Integer)]
        public int ReceiptNetworkPrinterPort { get; set; }
        [DomainField(LabelId = "S_Config_Settings_ReceiptPrinter", HelpId = "S_Config_Settings_ReceiptPrinter_Help", FieldType = DomainFieldType.Selection)]
        public string ReceiptPrinter {
          get { return _receiptPrinter; }
          set {
            _receiptPrinter = value;
            OnFieldsChanged();
          }
        }

        /// <summary>
        /// This property is read-only and carries no DomainField, so ToString does not serialize
        /// it; it is always derived from ReceiptPrinter. An empty string gives None, while any name
        /// not listed here gives WindowsPrinter. That includes null, because a null string matches
        /// no case in a switch.
        /// </summary>
        public ReceiptPrinterType ReceiptPrinterType {
            get {
                switch (ReceiptPrinter) {
                    case "Server":
                        return ReceiptPrinterType.Server;
                    case "80 Thermal Printer":
                        return ReceiptPrinterType.NetworkPrinter;
                    case "Custom ESC-POS":
                    case "Custom ESC-POS 2":
                    case "Zebra LP 2824":
                        return ReceiptPrinterType.SerialPort;
                    case "":
                        return ReceiptPrinterType.None;
                    default:
                        return ReceiptPrinterType.WindowsPrinter;
                }
            }
        }

        [DomainField(LabelId = "S_Config_Settings_ReceiptRtfMargin", HelpId = "S_Config_Settings_ReceiptRtfMargin_Help", FieldType = DomainFieldType.Integer)]
        public int ReceiptRtfMargin { get; set; }
        [DomainField(LabelId = "S_Config_Settings_ReceiptRtfPadding", HelpId = "", FieldType = DomainFieldType.Integer)]
        public int ReceiptRtfPadding { get; set; }
        [DomainField(LabelId = "S_Config_Settings_ReceiptSerialPortBaudRate", HelpId = "S_Config_Settings_ReceiptSerialPortBaudRate_Help", FieldType = DomainFieldType.Integer)]
        public int ReceiptSerialPortBaudRate { get; set; }
        [DomainField(LabelId = "S_Config_Settings_ReceiptSerialPortName", HelpId = "S_Config_Settings_ReceiptSerialPortName_Help", FieldType = DomainFieldType.Text)]
        public string ReceiptSerialPortName { get; set; }
        [DomainField(LabelId = "S_Config_Settings_ReceiptServerName", FieldType = DomainFieldType.Text)]
        public string ReceiptServerName { get; set; }
        [DomainField(LabelId = "S_Config_Settings_ReceiptWindowsPrinterType", FieldType = DomainFieldType.ReceiptWindowsPrinterType),DefaultValue(ReceiptWindowsPrinterType.CutOnlyWhenBufferIsFull)]
        public ReceiptWindowsPrinterType ReceiptWindowsPrinterType {
          get{ return _receiptWindowsPrinterType;}
          set {
              _receiptWindowsPrinterType = value;
              OnFieldsChanged();
            }
        }

        public bool IsFieldVisible(string field) {
            // The Windows printer type is worked out once, before the switch, and only the two
            // WindowsPrinter branches use it.
            var rw = DiLandApp.Core.GetReceiptWindowsPrinterTypeToUse(ReceiptPrinter, ReceiptWindowsPrinterType);
            switch (field) {
                case "ReceiptMarginInMm":
                case "ReceiptMaxWidthInMm":
                case "ReceiptAdditionalBottomMarginInMm":
                    // For example, with a Windows printer and OneStripInAFile, the three
                    // millimetre fields are shown and ReceiptRtfMargin is hidden; with RTF it is
                    // the other way round.
                    return ReceiptPrinterType == ReceiptPrinterType.WindowsPrinter && rw == ReceiptWindowsPrinterType.OneStripInAFile;
                case "ReceiptNetworkPrinterHost":
                case "ReceiptNetworkPrinterPort":
                    return ReceiptPrinterType == ReceiptPrinterType.NetworkPrinter;
                case "ReceiptServerName":
                    return ReceiptPrinterType == ReceiptPrinterType.Server;
                case "ReceiptSerialPortName":
                case "ReceiptSerialPortBaudRate":
                    return ReceiptPrinterType == ReceiptPrinterType.SerialPort;
                case "ReceiptRtfMargin":
                    return ReceiptPrinterType == ReceiptPrinterType.WindowsPrinter && rw == ReceiptWindowsPrinterType.RTF;
            }
            // Any field not named above is always visible, such as ReceiptPrinter,
            // ReceiptRtfPadding and ReceiptWindowsPrinterType.
            return true;
        }

        /// <summary>
        /// The attribute names are the property names, which are the same keys the constructor
        /// reads, so passing this output back to the constructor restores the settings.
        /// </summary>
        public override string ToString() {
            XElement p = new XElement("Printer");
            foreach (PropertyInfo prop in GetType().GetProperties()) {
                // A property needs a getter, a setter and DomainFieldAttribute to be written. A
                // null value makes the XAttribute constructor throw ArgumentNullException, for
                // example a ReceiptServerName that was set to null.
                if (prop.CanRead && prop.CanWrite && prop.GetCustomAttributes(typeof(DomainFieldAttribute), true).HasElements())
                    p.Add(new XAttribute(prop.Name, prop.GetValue(this,null)));
            }
            return p.ToString();
        }

        /// <summary>
        /// Returns text IDs, and an empty list means the settings pass. The only check made is that
        /// a receipt printer has been selected.
        /// </summary>
        public ICollection<string> Validate() {
            List<string> res = new List<string>();
            if (ReceiptPrinter.IsNullOrEmpty()) {
                res.Add("S_Texts_ReceiptPrinterIsNotConfigured");
            }
            return res;
        }

        #region IDomainFieldsChanger Members

        /// <summary>
        /// The event is handed to DelegateUtils.Invoke with this instance as the sender and
        /// EventArgs.Empty as the arguments.
        /// </summary>
        protected void OnFieldsChanged() {
            DelegateUtils.Invoke(FieldsChanged, new object[] { this, EventArgs.Empty });
        }

        #endregion
    }
}
