/*
 * Receipt printer settings are read from an XML "Printer" element string and written back to one.
 * The constructor reads each attribute or uses a default. ToString writes every readable and
 * writable property that has a DomainFieldAttribute, so its output can be fed back to the
 * constructor. ReceiptPrinterType picks the connection kind from the printer name, and
 * IsFieldVisible uses that kind to show only the matching fields. Setting ReceiptPrinter raises
 * FieldsChanged so an editor can ask about visibility again.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Utils;
using System.Xml.Linq;
using System.Collections;
using System.Reflection;

namespace ValnoRa.DiLand.WindowsApp
{
    public class FullReceiptPrinter : IValidable, IDomainFieldsController
    {
        private string _receiptPrinter;

        public FullReceiptPrinter(string parameters)
        {
            // A null or empty string leaves an empty element, so every property below gets its
            // default. Malformed XML makes XElement.Parse throw.
            var element = new XElement("Printer");
            if (!string.IsNullOrEmpty(parameters))
                element = XElement.Parse(parameters);
            // Any attribute missing from the element falls back to the default given here.
            ReceiptNetworkPrinterHost = element.GetAttributeValueOrDefault("ReceiptNetworkPrinterHost", "192.168.1.87");
            ReceiptNetworkPrinterPort = element.GetAttributeValueOrDefault("ReceiptNetworkPrinterPort", 9100);
            ReceiptPrinter = element.GetAttributeValueOrDefault("ReceiptPrinter", "Custom ESC-POS 2");
            ReceiptRtfMargin = element.GetAttributeValueOrDefault("ReceiptRtfMargin", 10);
            ReceiptRtfPadding = element.GetAttributeValueOrDefault("ReceiptRtfPadding", 0);
            ReceiptSerialPortBaudRate = element.GetAttributeValueOrDefault("ReceiptSerialPortBaudRate", 9600);
            ReceiptSerialPortName = element.GetAttributeValueOrDefault("ReceiptSerialPortName", "COM1");
            ReceiptServerName = element.GetAttributeValueOrDefault("ReceiptServerName", string.Empty);
        }

        [DomainField("S_Config_Settings_ReceiptNetworkPrinterHost", DomainFieldType.String)]
        public string ReceiptNetworkPrinterHost { get; set; }

        [DomainField("S_Config_Settings_ReceiptNetworkPrinterPort", DomainFieldType.Int)]
        public int ReceiptNetworkPrinterPort { get; set; }

        [DomainField("S_Config_Settings_ReceiptPrinter", "S_Config_Settings_ReceiptPrinter_Help", DomainFieldType.Printer)]
        public string ReceiptPrinter
        {
            get { return _receiptPrinter; }
            set
            {
                _receiptPrinter = value;
                OnFieldsChanged();
            }
        }

        public ReceiptPrinterType ReceiptPrinterType
        {
            get
            {
                // Known names map to a connection kind: for example "Zebra LP 2824" gives
                // SerialPort and "Server" gives Server. Any other name, including null, falls
                // through to WindowsPrinter.
                switch (ReceiptPrinter)
                {
                    case "Server":
                        return ReceiptPrinterType.Server;
                    case "80 Thermal Printer":
                        return ReceiptPrinterType.NetworkPrinter;
                    case "Custom ESC-POS":
                    case "Custom ESC-POS 2":
                    case "Zebra LP 2824":
                        return ReceiptPrinterType.SerialPort;
                }
                return ReceiptPrinterType.WindowsPrinter;
            }
        }

        [DomainField("S_Config_Settings_ReceiptRtfMargin", "S_Config_Settings_ReceiptRtfMargin_Help", DomainFieldType.Int)]
        public int ReceiptRtfMargin { get; set; }

        [DomainField("S_Config_Settings_ReceiptRtfPadding", "", DomainFieldType.Int)]
        public int ReceiptRtfPadding { get; set; }

        [DomainField("S_Config_Settings_ReceiptSerialPortBaudRate", "S_Config_Settings_ReceiptSerialPortBaudRate_Help", DomainFieldType.Int)]
        public int ReceiptSerialPortBaudRate { get; set; }

        [DomainField("S_Config_Settings_ReceiptSerialPortName", "S_Config_Settings_ReceiptSerialPortName_Help", DomainFieldType.String)]
        public string ReceiptSerialPortName { get; set; }

        [DomainField("S_Config_Settings_ReceiptServerName", "S_Config_Settings_ReceiptServerName_Help", DomainFieldType.String)]
        public string ReceiptServerName { get; set; }

        /// <summary>
        /// Each connection field is visible only for its printer kind, and ReceiptRtfMargin only
        /// for a Windows printer. Names not listed, such as ReceiptPrinter or ReceiptRtfPadding,
        /// are always visible.
        /// </summary>
        public bool IsFieldVisible(string field)
        {
            switch (field)
            {
                case "ReceiptNetworkPrinterHost":
                case "ReceiptNetworkPrinterPort":
                    return ReceiptPrinterType == ReceiptPrinterType.NetworkPrinter;
                case "ReceiptServerName":
                    return ReceiptPrinterType == ReceiptPrinterType.Server;
                case "ReceiptSerialPortName":
                case "ReceiptSerialPortBaudRate":
                    return ReceiptPrinterType == ReceiptPrinterType.SerialPort;
                case "ReceiptRtfMargin":
                    return ReceiptPrinterType == ReceiptPrinterType.WindowsPrinter;
            }
            return true;
        }

        public override string ToString()
        {
            var result = new XElement("Printer");
            // ReceiptPrinterType is left out because it is read-only and has no
            // DomainFieldAttribute. Attribute names are the property names, which the constructor
            // reads back.
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                if (property.CanRead && property.CanWrite)
                {
                    var atts = property.GetCustomAttributes(typeof(DomainFieldAttribute), true);
                    if (atts.HasElements())
                    {
                        result.Add(new XAttribute(property.Name, property.GetValue(this, null)));
                    }
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// No rules are checked, so the list is always empty.
        /// </summary>
        public ICollection<string> Validate()
        {
            var errors = new List<string>();
            return errors;
        }

        #region IDomainFieldsController

        public event EventHandler FieldsChanged;

        protected void OnFieldsChanged()
        {
            // Raised from the ReceiptPrinter setter, including the assignment made in the
            // constructor.
            DelegateUtils.Invoke(FieldsChanged, new object[] { this, EventArgs.Empty });
        }
        #endregion
    }
}
