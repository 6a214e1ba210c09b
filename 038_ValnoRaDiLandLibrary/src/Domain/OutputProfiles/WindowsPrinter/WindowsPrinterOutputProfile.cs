/*
 * Persistent output profile that prints to a local Windows printer identified by PrinterName.
 * Setting PrinterName outside loading also renames the profile. GenerateChannels reads the
 * printer's resolution and creates one fixed-size channel per reported paper size. GetProcessJob
 * hands envelopes to WindowsPrinterProcessOrderEnvelopeJob. RefreshPrinterQueuePrinterRegistry
 * registers the printer in the queue registry and derives its status from the Windows print queue.
 */
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Printing;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.WindowsPrinter
{
    [MapInheritance(MapInheritanceType.OwnTable)]
    [CreableType("Windows Printer")]
    public class WindowsPrinterOutputProfile : OutputProfile, IWindowsPrinterOutputProfile
    {
        #region Constructors

        public WindowsPrinterOutputProfile(Session session)
            : base(session)
        {
        }

        #endregion Constructors

        #region Properties

        public override bool ComposeAllPagesBeforeProcess
        {
            //false: to enable return of order envelope 'not sent' page in webkiosk in case of no available space in server station
            get { return false; }
        }

        /// <summary>
        /// PrinterName is not an XPO column; it is kept through the custom property store under the
        /// key "PrinterName", which GetCustomFields also lists.
        /// </summary>
        [NonPersistent]
        [DomainField("S_Config_OutputProfiles_WindowsPrinter_PrinterName", DomainFieldType.PrinterName, Mandatory = true)]
        [Exportable]
        public string PrinterName
        {
            get { return GetCustomPropertyValue<string>("PrinterName", null); }
            set
            {
                SetCustomPropertyValue<string>("PrinterName", value);
                // While the object is loading, the stored Name is kept as is instead of being
                // overwritten by the printer name.
                if (!IsLoading)
                {
                    Name = PrinterName;
                }
            }
        }

        public override bool SupportsChannelsGeneration
        {
            get { return true; }
        }

        public override bool SupportsPrintingProgress
        {
            get { return true; }
        }

        #endregion Properties

        #region Methods

        public override bool ApplyWhiteBorders()
        {
            return true;
        }

        public override bool CanEnlarge()
        {
            return true;
        }

        public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
        {
            return true;
        }

        public override bool CanReduce()
        {
            return true;
        }

        public override void GenerateChannels(FileInfoEx file)
        {
            // Without a printer name, no channels are generated and DpiX/DpiY keep their previous
            // values.
            if (!string.IsNullOrEmpty(PrinterName))
            {
                PrinterSettings printerSettings = new PrinterSettings();
                printerSettings.PrinterName = PrinterName;

                using (var graphics = printerSettings.CreateMeasurementGraphics())
                {
                    DpiX = Convert.ToInt32(graphics.DpiX);
                    DpiY = Convert.ToInt32(graphics.DpiY);

                    foreach (PaperSize paperSize in printerSettings.PaperSizes)
                    {
                        // PaperSize dimensions are in hundredths of an inch, so multiplying by
                        // 0.254 gives millimetres. For example, 850 becomes 215.9 and rounds to
                        // 216.
                        int widthInMm = Convert.ToInt32(paperSize.Width * 0.254);
                        int heightInMm = Convert.ToInt32(paperSize.Height * 0.254);

                        // Each channel uses the paper name as its format, with the measured
                        // millimetre size as both its minimum and maximum.
                        GenerateChannel(paperSize.PaperName,
                            s => new WindowsPrinterOutputProfileChannel(s, paperSize.PaperName, widthInMm, heightInMm));
                    }
                }
            }
        }

        public override string GetCustomFields()
        {
            return "PrinterName";
        }

        public override Type GetOutputProfileChannelType()
        {
            return typeof(WindowsPrinterOutputProfileChannel);
        }

        public override IEnumerable<OutputProfileType> GetOutputProfileTypes()
        {
            yield return OutputProfileType.LocalPrinter;
        }

        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            return new WindowsPrinterProcessOrderEnvelopeJob(orderEnvelopeKey);
        }

        /// <summary>
        /// Exactly one entry is returned, keyed by PrinterName with an empty channel parameter. Its
        /// document printer type is WindowsPrinterPrinterQueueDocumentPrinter, with the printer
        /// name as parameter.
        /// </summary>
        public override IEnumerable<PrinterQueuePrinter> RefreshPrinterQueuePrinterRegistry(PrinterQueuePrinterRegistry registry)
        {
            List<PrinterQueuePrinter> printers = new List<PrinterQueuePrinter>();
            PrinterQueuePrinter printer = registry.GetOrCreatePrinterQueuePrinter(PrinterName, string.Empty);
            printer.OutputProfileKey = Oid;
            printer.OutputProfileChannelParameter = string.Empty; //LogicalDevice Name
            printer.DocumentPrinterTypeFullName = typeof(WindowsPrinterPrinterQueueDocumentPrinter).FullName;
            printer.DocumentPrinterParameter = PrinterName;
            printers.Add(printer);

            try
            {
                PrintQueue printQueue = PrintingUtils.GetPrintQueueByFullName(PrinterName);
                if (printQueue != null)
                {
                    // A queue with pending jobs reports Printing, and an empty queue reports
                    // Ready. A queue that is not found, or a lookup that throws, reports Error;
                    // the exception is logged.
                    if (printQueue.NumberOfJobs > 0)
                    {
                        printer.Status = PrinterQueuePrinterStatus.Printing;
                    }
                    else
                    {
                        printer.Status = PrinterQueuePrinterStatus.Ready;
                    }
                }
                else
                {
                    printer.Status = PrinterQueuePrinterStatus.Error;
                }
            }
            catch (Exception ex)
            {
                ValnoRa.Base.Logging.LogManager.GenericLogger.Error(ex);
                printer.Status = PrinterQueuePrinterStatus.Error;
            }

            return printers;
        }

        public override bool SuspendProcessingOrderLine(OrderLine orderLine)
        {
            return true;
        }

        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);

            // Base validation runs first, so this error key is added after any inherited ones.
            if (string.IsNullOrEmpty(PrinterName))
            {
                add("S_Config_OutputProfiles_WindowsPrinter_Errors_PrinterNameIsMandatory");
            }
        }

        #endregion Methods
    }
}
