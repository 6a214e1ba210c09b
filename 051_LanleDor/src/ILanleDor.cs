using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace LanleDor
{
    /// <summary>
    /// Ticket counter pair for receipts; IncreaseTicketInfo returns the advanced values.
    /// </summary>
    public class TicketInfo
    {
        public int TicketNumber { get; set; }
        public int OrderNumber { get; set; }

    }
    /// <summary>
    /// Raised per finished job; JobId matches the PrintJobId set on the submitted PrintJob.
    /// </summary>
    public class DravezaJobPrintedEventArgs : EventArgs
    {
        public DravezaJobPrintedEventArgs(string jobId)
        {
            JobId = jobId;
        }

        public string JobId { get; private set; }
    }

    /// <summary>
    /// Event containing a session where its process is finished.
    /// </summary>
    public class DravezaSessionFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// HasError reports whether the session ended in failure; the Guid identifies the session
        /// that finished.
        /// </summary>
        public DravezaSessionFinishedEventArgs(Guid sessionGuid, bool hasError)
        {
            this.sessionGuid = sessionGuid;
            this.HasError = hasError;
        }

        /// <summary>
        /// Lower-case name is part of the public contract; renaming breaks every subscriber.
        /// </summary>
        public Guid sessionGuid { get; private set; }
        public bool HasError { get; private set; }
    }

    /// <summary>
    /// Event containing the new status.
    /// </summary>
    public class DravezaStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="newStatus">New status.</param>
        public DravezaStatusChangedEventArgs(EPaymentStatus newStatus)
        {
            // Status stays settable, so a handler can overwrite what later handlers see.
            Status = newStatus;
        }

        /// <summary>
        /// Current status.
        /// </summary>
        public EPaymentStatus Status { get; set; }
    }

    /// <summary>
    /// Event containing informations about the money has been inserted.
    /// </summary>
    public class DravezaMoneyInsertedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="amount">Amount inserted</param>
        /// <param name="device">Device used for payment</param>
        /// <param name="debitInformations">Informations about the payment</param>
        public DravezaMoneyInsertedEventArgs(decimal amount, EPaymentDeviceType device, Dictionary<string, string> debitInformations)
        {
            // The dictionary is stored as given, not copied; later edits by the raiser show
            // through to handlers.
            Amount = amount;
            Device = device;
            DebitInformations = debitInformations;
        }

        /// <summary>
        /// Amount inserted.
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Device used for payment.
        /// </summary>
        public EPaymentDeviceType Device { get; set; }

        /// <summary>
        /// Informations about the payment.
        /// </summary>
        public Dictionary<string, string> DebitInformations { get; set; }
    }
    /// <summary>
    /// Event raised at the beginning of an Payment process resume
    /// </summary>
    public class DravezaPaymentRestartStartEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="amount">Amount to recall</param>
        /// <param name="paymentTypes">Payment types used for payment</param>
        public DravezaPaymentRestartStartEventArgs(decimal amount, List<EPaymentType> paymentTypes)
        {
            // Amount and PaymentTypes describe the session being restarted after a device
            // disconnection.
            Amount = amount;
            PaymentTypes = paymentTypes;
        }

        /// <summary>
        /// Amount to recall.
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Payment types used for payment.
        /// </summary>
        public List<EPaymentType> PaymentTypes { get; set; }
    }

    /// <summary>
    /// Event raised at the end of an Payment process resume
    /// </summary>
    public class DravezaPaymentRestartEndEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="amount">Amount to recall</param>
        /// <param name="paymentTypes">Payment types used for payment</param>

        public DravezaPaymentRestartEndEventArgs(decimal amount, List<EPaymentType> paymentTypes)
        {
            // Carries the same amount and types as the matching start event so handlers can pair
            // them.
            Amount = amount;
            PaymentTypes = paymentTypes;
        }


        /// <summary>
        /// Amount to recall.
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Payment types used for payment.
        /// </summary>
        public List<EPaymentType> PaymentTypes { get; set; }
    }

    /// <summary>
    /// Describes one printer and the formats it can serve.
    /// </summary>
    public class Printer
    {
        public Printer()
        {
            // Starts with an empty format list and an unknown, unavailable state so consumers
            // never meet a null list.
            Formats = new List<PrintFormat>();
            IsAvailable = false;
            Status = EPrinterStatus.UNKNOWN;
            // Empty rather than null so callers can display it without a check.
            SerialNumber = "";
        }
        /// <summary>
        /// Formats managed by this printer.
        /// </summary>
        public List<PrintFormat> Formats { get; set; }
        /// <summary>
        /// Kept separately from Status; a printer may report a status while still flagged
        /// unavailable.
        /// </summary>
        public bool IsAvailable { get; set; }

        /// <summary>
        /// Informations about the printer.
        /// </summary>
        public string PrinterId { get; set; }
        /// <summary>
        /// Free-text name and type, shown as given; no format is enforced.
        /// </summary>
        public string PrinterName { get; set; }
        public string PrinterType { get; set; }

        /// <summary>
        /// Available informations about the printer.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Status of the printer.
        /// </summary>
        public EPrinterStatus Status { get; set; }
        /// <summary>
        /// Id of the status.
        /// KO / OK / BUSY etc...
        /// </summary>
        public int StatusId { get; set; }
    }

    /// <summary>
    /// Print format easily describing a format.
    /// </summary>
    public class PrintFormat
    {
        /// <summary>
        /// DPI of the printer for this format.
        /// </summary>
        public double DpiX { get; set; }

        /// <summary>
        /// DPI of the printer for this format.
        /// </summary>
        public double DpiY { get; set; }

        /// <summary>
        /// Width then height for this format in mm.
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// Height in mm.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Defines if the format can be printed with the gloss setting on.
        /// </summary>
        public bool IsGlossySupported { get; set; }

        /// <summary>
        /// Defines if the format can be printed with the matte setting on.
        /// </summary>
        public bool IsMatteSupported { get; set; }

        /// <summary>
        /// Approximative print time for this format in µs.
        /// </summary>
        public uint PrintingDelay { get; set; }

        /// <summary>
        /// Printing capacity.
        /// </summary>
        public int PrintsPerSheet { get; set; }

        /// <summary>
        /// Number of prints left untill a refill is needed.
        /// </summary>
        public int RemainingPaper { get; set; }

        /// <summary>
        /// Width in mm.
        /// </summary>
        public double Width { get; set; }
    }

    /// <summary>
    /// Print job. Contains informations and status about a print job.
    /// </summary>
    public class PrintJob
    {
        /// <summary>
        /// Composition function of the image.
        /// This function compose the image which will be printed and generate a temporary file.
        /// This allow us to only generate the file which will be printed, thus preventing 
        /// certain restrictions while preparing multiple jobs before printing.
        /// </summary>
        public Func<string> ComposeImage { get; set; }

        /// <summary>
        /// Format of the print job.
        /// </summary>
        public string FormatId { get; set; }

        /// <summary>
        /// Glossy/Matte setting used when printing.
        /// </summary>
        public PaperType PaperType { get; set; }

        /// <summary>
        /// Printer which printed.
        /// </summary>
        public string PrinterId { get; set; }

        /// <summary>
        /// Id of the print job.
        /// </summary>
        public string PrintJobId { get; set; }

        /// <summary>
        /// Status of the print job.
        /// </summary>
        public PrintJobStatus PrintJobStatus { get; set; }

        /// <summary>
        /// Number of prints.
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// Tag. Adding any personnal information to identify this print job.
        /// </summary>
        public string Tag { get; set; }
    }

    /// <summary>
    /// One selectable coin, note or card entry for a currency; values are kept as strings.
    /// </summary>
    public class MoneyInfos
    {

        public string Value { get; set; }

        public string ImagePath { get; set; }

        public bool IsSelected { get; set; }

        public string Channel { get; set; }

        /// <summary>
        /// Pulse is the device pulse string paired with this denomination.
        /// </summary>
        public string Pulse { get; set; }
    }
    /// <summary>
    /// One selectable entry in a smartphone application or language list, with an optional store
    /// path.
    /// </summary>
    public class LanguageInfos
    {

        public string Name { get; set; }

        public string FlagPath { get; set; }

        public bool IsSelected { get; set; }

        public string StoreAppPath { get; set; }
    }
    /// <summary>
    /// UnitCredit is in device pulse units, matching SmartCardWriteCardStructure and
    /// SmartCardDebit.
    /// </summary>
    public class SmartCardInsertedEventArgs : EventArgs
    {
        public SmartCardInsertedEventArgs(string cardId, int unitCredit)
        {
            CardId = cardId;
            UnitCredit = unitCredit;
        }
        public string CardId { get; private set; }
        public int UnitCredit { get; private set; }
    }
    public class SmartCardRemovedEventArgs : EventArgs
    {
        public SmartCardRemovedEventArgs(string cardId)
        {
            CardId = cardId;
        }
        public string CardId { get; private set; }
    }


    /// <summary>
    /// Life Id event
    /// </summary>
    public class LifeIdEventArgs : System.EventArgs
    {
        /// <summary>
        /// When Cancelled is true, Format and Photo may carry no usable result.
        /// </summary>
        public LifeIdEventArgs(bool cancelled, string format, Bitmap photo)
        {
            this.Cancelled = cancelled;
            this.Format = format;
            this.Photo = photo;
        }
        public bool Cancelled { get; private set; }
        public string Format { get; private set; }
        /// <summary>
        /// Bitmap is disposable; whoever keeps it after the event must dispose it.
        /// </summary>
        public Bitmap Photo { get; private set; }
    }

    /// <summary>
    /// Price is a double, unlike the decimal amounts used by payment events.
    /// </summary>
    public class ProductInformations
    {
        /// <summary>
        /// The misspelled names are the public contract and are kept as they stand.
        /// </summary>
        public string ProducName { get; set; }
        public string ProducDescription { get; set; }
        public int Quantity { get; set; }
        public double Price { get; set; }
    }
}
