using System;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// One sheet of a printer queue document: the order page it prints (or a layout made for the
    /// printer), where it stands in the queue and whether, and by which device, it was printed.
    /// </summary>
    public class PrinterQueueDocumentPage : DomainObject
    {
        public PrinterQueueDocumentPage(Session session)
            : base(session)
        { }

        [Association]
        public PrinterQueueDocument Document
        {
            get { return GetPropertyValue<PrinterQueueDocument>("Document"); }
            set { SetPropertyValue("Document", value); }
        }

        public Guid DuplexPrintPairGuid
        {
            get { return GetPropertyValue<Guid>("DuplexPrintPairGuid"); }
            set { SetPropertyValue("DuplexPrintPairGuid", value); }
        }

        public int DuplexPrintPairId
        {
            get { return GetPropertyValue<int>("DuplexPrintPairId"); }
            set { SetPropertyValue("DuplexPrintPairId", value); }
        }

        public decimal EpsonSureLabPageID
        {
            get { return GetPropertyValue<decimal>("EpsonSureLabPageID"); }
            set { SetPropertyValue("EpsonSureLabPageID", value); }
        }

        public bool EpsonSureLabPrinted
        {
            get { return GetPropertyValue<bool>("EpsonSureLabPrinted"); }
            set { SetPropertyValue("EpsonSureLabPrinted", value); }
        }

        public bool IsBlank
        {
            get { return GetPropertyValue<bool>("IsBlank"); }
            set { SetPropertyValue("IsBlank", value); }
        }

        public bool IsDuplex
        {
            get { return GetPropertyValue<bool>("IsDuplex"); }
            set { SetPropertyValue("IsDuplex", value); }
        }

        public bool IsFront
        {
            get { return GetPropertyValue<bool>("IsFront"); }
            set { SetPropertyValue("IsFront", value); }
        }

        public int IxvonoInitialRemainingPrints
        {
            get { return GetPropertyValue<int>("IxvonoInitialRemainingPrints"); }
            set { SetPropertyValue("IxvonoInitialRemainingPrints", value); }
        }

        public bool IxvonoPrinted
        {
            get { return GetPropertyValue<bool>("IxvonoPrinted"); }
            set { SetPropertyValue("IxvonoPrinted", value); }
        }

        [Size(SizeAttribute.Unlimited)]
        public string LayoutXml
        {
            get { return GetPropertyValue<string>("LayoutXml"); }
            set { SetPropertyValue("LayoutXml", value); }
        }

        public int OrderLineKey
        {
            get { return GetPropertyValue<int>("OrderLineKey"); }
            set { SetPropertyValue("OrderLineKey", value); }
        }

        public OrderPage OrderPage
        {
            get { return GetPropertyValue<OrderPage>("OrderPage"); }
            set { SetPropertyValue("OrderPage", value); }
        }

        public int Position
        {
            get { return GetPropertyValue<int>("Position"); }
            set { SetPropertyValue("Position", value); }
        }

        /// <summary>
        /// The seconds the printer is expected to take for the page.
        /// </summary>
        public double PrintingTime
        {
            get { return GetPropertyValue<double>("PrintingTime"); }
            set { SetPropertyValue("PrintingTime", value); }
        }

        public bool Printed
        {
            get { return GetPropertyValue<bool>("Printed"); }
            set { SetPropertyValue("Printed", value); }
        }

        public string PrinterDriverJobId
        {
            get { return GetPropertyValue<string>("PrinterDriverJobId"); }
            set { SetPropertyValue("PrinterDriverJobId", value); }
        }

        public bool PrinterDriverPrinted
        {
            get { return GetPropertyValue<bool>("PrinterDriverPrinted"); }
            set { SetPropertyValue("PrinterDriverPrinted", value); }
        }

        public string PrinterDriverTag
        {
            get { return GetPropertyValue<string>("PrinterDriverTag"); }
            set { SetPropertyValue("PrinterDriverTag", value); }
        }

        public int SetMiniLabSerialNo
        {
            get { return GetPropertyValue<int>("SetMiniLabSerialNo"); }
            set { SetPropertyValue("SetMiniLabSerialNo", value); }
        }

        [Size(SizeAttribute.Unlimited)]
        public string SpecialLayout
        {
            get { return GetPropertyValue<string>("SpecialLayout"); }
            set { SetPropertyValue("SpecialLayout", value); }
        }

        /// <summary>
        /// Printed, and confirmed by the device that reports its own prints (Epson SureLab,
        /// IXVONO, a printer driver) when the page went to one.
        /// </summary>
        public bool IsReallyPrinted
        {
            get
            {
                if (EpsonSureLabPageID != 0)
                {
                    return EpsonSureLabPrinted;
                }
                if (IxvonoInitialRemainingPrints > 0)
                {
                    return IxvonoPrinted;
                }
                if (!String.IsNullOrEmpty(PrinterDriverJobId))
                {
                    return PrinterDriverPrinted;
                }
                return Printed;
            }
        }

        /// <summary>
        /// The order line: the order page's, else the document's.
        /// </summary>
        public OrderLine OrderLine
        {
            get
            {
                if (OrderPage != null)
                {
                    return OrderPage.OrderLine;
                }
                return Document != null ? Document.OrderLine : null;
            }
        }

        /// <summary>
        /// The image to print: the order page composed (again when forced or when missing).
        /// </summary>
        public FileInfoEx Compose(bool force)
        {
            if (!force && OrderPage.ComposedFile.Exists)
            {
                return OrderPage.ComposedFile;
            }
            return OrderPage.Compose();
        }
    }
}
