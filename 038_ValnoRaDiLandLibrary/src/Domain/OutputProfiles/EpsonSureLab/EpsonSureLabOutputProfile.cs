/*
 * Configures the SL-D3000 as an output profile: fixed behaviour flags, per-paper colour profiles
 * and options kept as custom properties, a built-in set of variable and fixed print channels, and
 * the job, channel and monitor types. At run time it reports the printer to the print queue from
 * the EpsonSureLabPrinterStatus singleton. It suspends an order line by pausing it while it is
 * pending, or otherwise by cancelling its queued document through the SL-D3000 API.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using System.Collections;
using System.Drawing.Imaging;
using System.Threading;
using DevExpress.Xpo.DB;
using System.Windows;
using ValnoRa.Base.IO;
using System.Printing;
using System.Windows.Media;
using ValnoRa.Base.Utils;
using iTextSharp.text;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab
{
    [MapInheritance(MapInheritanceType.ParentTable), CreableType("Epson SL-D3000")]
    public class EpsonSureLabOutputProfile : OutputProfile
    {
        /// <summary>
        /// Used for both DpiX and DpiY when a new profile is constructed.
        /// </summary>
        public const int DefaultDpi = 360;

        public EpsonSureLabOutputProfile(Session session)
            : base(session)
        {
        }

        public override bool CanSuspendProcessingOrderLines
        {
            get { return true; }
        }

        public override bool ComposeAllPagesBeforeProcess
        {
            get { return false; }
        }

        [Exportable]
        [DomainField("S_Config_OutputProfiles_FlexibleProductsMode", DomainFieldType.FlexibleProductsMode)]
        [NonPersistent]
        public FlexibleProductsMode FlexibleProductsMode
        {
            // Kept as a custom property, because the property itself is NonPersistent; Disabled is
            // returned until a value is set.
            get { return GetCustomPropertyValue("FlexibleProductsMode", FlexibleProductsMode.Disabled); }
            set { SetCustomPropertyValue("FlexibleProductsMode", value); }
        }

        [Exportable(FileInFolder = "ColorProfiles")]
        [DomainField("S_Config_OutputProfiles_GlossyPaperColorProfile", DomainFieldType.ColorProfile)]
        [NonPersistent]
        public string GlossyPaperColorProfile
        {
            // null until set; GetColorProfile returns it for glossy order lines.
            get { return GetCustomPropertyValue<string>("GlossyPaperColorProfile", null); }
            set { SetCustomPropertyValue("GlossyPaperColorProfile", value); }
        }

        [Exportable(FileInFolder = "ColorProfiles")]
        [DomainField("S_Config_OutputProfiles_LusterPaperColorProfile", DomainFieldType.ColorProfile)]
        [NonPersistent]
        public string LusterPaperColorProfile
        {
            // null until set; GetColorProfile returns it for luster order lines.
            get { return GetCustomPropertyValue<string>("LusterPaperColorProfile", null); }
            set { SetCustomPropertyValue("LusterPaperColorProfile", value); }
        }

        [Exportable(FileInFolder = "ColorProfiles")]
        [DomainField("S_Config_OutputProfiles_MattePaperColorProfile", DomainFieldType.ColorProfile)]
        [NonPersistent]
        public string MattePaperColorProfile
        {
            // null until set; GetColorProfile returns it for matte order lines.
            get { return GetCustomPropertyValue<string>("MattePaperColorProfile", null); }
            set { SetCustomPropertyValue("MattePaperColorProfile", value); }
        }

        public static List<int> GetPaperWidths()
        {
            // A new list is built on each call, so a caller's changes do not affect later calls.
            return new List<int>() { 102, 127, 152, 203, 210, 254, 305 };
        }

        public string PrinterName
        {
            // The same text that AfterConstruction gives Name; it is also the print-queue key and
            // the document printer parameter.
            get { return "Epson SL-D3000"; }
        }

        public override bool ProcessAsPending
        {
            get { return true; }
        }

        public override bool SupportsChannelsGeneration
        {
            get { return true; }
        }

        [DomainField("Usa AdobeRGB1998.icc", DomainFieldType.Boolean)]
        [Exportable]
        [NonPersistent]
        public bool UseAdobeRGB1998
        {
            // When true, GetSourceColorContextUri points to the embedded AdobeRGB1998 profile
            // instead of the base choice.
            get { return GetCustomPropertyValue("UseAdobeRGB1998", false); }
            set { SetCustomPropertyValue("UseAdobeRGB1998", value); }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // AfterConstruction runs for newly created objects, so these defaults do not overwrite
            // the values of profiles loaded from the database.
            Name = "Epson SL-D3000";

            DpiX = DefaultDpi;
            DpiY = DefaultDpi;

            // Channels are generated at once, so a new profile starts with its full channel list.
            GenerateChannels(null);
        }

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
            // The base runs first. Each GenerateChannel then pairs a display name with a factory
            // delegate that builds the channel in a given session.
            base.GenerateChannels(file);

            // Labels come from GetTranslated, so threads with an Italian culture get the first
            // text and all others get the English one.
            GenerateChannel(GetTranslated("13 x corto", "13 x small"), delegate(Session s)
            {
                return EpsonSureLabOutputProfileChannel.CreateVariableChannel(s, 127, 102, 127, 127);
            });

            GenerateChannel(GetTranslated("15 x corto", "15 x small"), delegate(Session s)
            {
                return EpsonSureLabOutputProfileChannel.CreateVariableChannel(s, 152, 102, 152, 152);
            });

            GenerateChannel(GetTranslated("20 x corto", "20 x small"), delegate(Session s)
            {
                return EpsonSureLabOutputProfileChannel.CreateVariableChannel(s, 203, 102, 203, 203);
            });

            GenerateChannel(GetTranslated("25 x corto", "25 x small"), delegate(Session s)
            {
                return EpsonSureLabOutputProfileChannel.CreateVariableChannel(s, 254, 102, 254, 254);
            });

            GenerateChannel(GetTranslated("30 x corto", "30 x small"), delegate(Session s)
            {
                return EpsonSureLabOutputProfileChannel.CreateVariableChannel(s, 305, 102, 305, 305);
            });

            GenerateChannel(GetTranslated("10 x lungo", "10 x large"), delegate(Session s)
            {
                // The "large" channels pass 1200 as the third argument, where the "small" ones
                // repeat the first value.
                return EpsonSureLabOutputProfileChannel.CreateVariableChannel(s, 102, 102, 1200, 102);
            });

            GenerateChannel(GetTranslated("13 x lungo", "13 x large"), delegate(Session s)
            {
                return EpsonSureLabOutputProfileChannel.CreateVariableChannel(s, 127, 127, 1200, 127);
            });

            GenerateChannel(GetTranslated("15 x lungo", "15 x large"), delegate(Session s)
            {
                return EpsonSureLabOutputProfileChannel.CreateVariableChannel(s, 152, 152, 1200, 152);
            });

            GenerateChannel(GetTranslated("20 x lungo", "20 x large"), delegate(Session s)
            {
                return EpsonSureLabOutputProfileChannel.CreateVariableChannel(s, 203, 203, 1200, 203);
            });

            GenerateChannel(GetTranslated("25 x lungo", "25 x large"), delegate(Session s)
            {
                return EpsonSureLabOutputProfileChannel.CreateVariableChannel(s, 254, 254, 1200, 254);
            });

            GenerateChannel(GetTranslated("30 x lungo", "30 x large"), delegate(Session s)
            {
                return EpsonSureLabOutputProfileChannel.CreateVariableChannel(s, 305, 305, 1200, 305);
            });

            // Fixed channels take two values, and their names are the same in every language.
            GenerateChannel("10x13", delegate(Session s)
            {
	            return EpsonSureLabOutputProfileChannel.CreateFixedChannel(
            s, 102, 127);
            });

            GenerateChannel("10x15", delegate(Session s)
            {
	            return EpsonSureLabOutputProfileChannel.CreateFixedChannel(
            s, 102, 152);
            });

            GenerateChannel("10x20", delegate(Session s)
            {
	            return EpsonSureLabOutputProfileChannel.CreateFixedChannel(
            s, 102, 203);
            });

            GenerateChannel("11x15", delegate(Session s)
            {
	            return EpsonSureLabOutputProfileChannel.CreateFixedChannel(
            s, 152, 110);
            });

            GenerateChannel("13x17", delegate(Session s)
            {
	            return EpsonSureLabOutputProfileChannel.CreateFixedChannel(
            s, 127, 170);
            });

            GenerateChannel("13x18", delegate(Session s)
            {
	            return EpsonSureLabOutputProfileChannel.CreateFixedChannel(
            s, 127, 180);
            });

            GenerateChannel("13x19", delegate(Session s)
            {
	            return EpsonSureLabOutputProfileChannel.CreateFixedChannel(
            s, 127, 190);
            });

            GenerateChannel("15x20", delegate(Session s)
            {
	            return EpsonSureLabOutputProfileChannel.CreateFixedChannel(
            s, 152, 203);
            });

            GenerateChannel("15x23", delegate(Session s)
            {
	            return EpsonSureLabOutputProfileChannel.CreateFixedChannel(
            s, 152, 230);
            });

            GenerateChannel("20x20", delegate(Session s)
            {
	            return EpsonSureLabOutputProfileChannel.CreateFixedChannel(
            s, 203, 203);
            });

            GenerateChannel("20x25", delegate(Session s)
            {
	            return EpsonSureLabOutputProfileChannel.CreateFixedChannel(
            s, 203, 254);
            });

            GenerateChannel("20x27", delegate(Session s)
            {
	            return EpsonSureLabOutputProfileChannel.CreateFixedChannel(
            s, 203, 270);
            });

            GenerateChannel("20x30", delegate(Session s)
            {
	            return EpsonSureLabOutputProfileChannel.CreateFixedChannel(
            s, 203, 305);
            });

            GenerateChannel("30x30", delegate(Session s)
            {
	            return EpsonSureLabOutputProfileChannel.CreateFixedChannel(
            s, 305, 305);
            });

            GenerateChannel("30x40", delegate(Session s)
            {
	            return EpsonSureLabOutputProfileChannel.CreateFixedChannel(
            s, 305, 400);
            });

            GenerateChannel("30x45", delegate(Session s)
            {
	            return EpsonSureLabOutputProfileChannel.CreateFixedChannel(
            s, 305, 450);
            });
        }

        public override string GetColorProfile(OrderLine orderLine)
        {
            switch (orderLine.PaperType)
            {
                // Only these three paper types have a profile. Any other type returns null, and so
                // does a type whose profile property is unset.
                case PaperType.Glossy:
                    return GlossyPaperColorProfile;
                case PaperType.Matte:
                    return MattePaperColorProfile;
                case PaperType.Luster:
                    return LusterPaperColorProfile;
            }

            return null;
        }

        public override string GetDefaultImageCommandsFields()
        {
            // Commas separate groups and plus signs join the fields within a group; the string
            // names four groups.
            return "DefaultAutoColor+DefaultAutoContrast+DefaultAutoLevels,DefaultBrightness+DefaultContrast+DefaultSaturation,DefaultRed+DefaultGreen+DefaultBlue,DefaultGamma+DefaultSharpen";
        }

        public override string GetFields()
        {
            // Comma-separated names of the fields offered for this profile.
            return "FlexibleProductsMode,GlossyPaperColorProfile,MattePaperColorProfile,LusterPaperColorProfile,UseAdobeRGB1998,BackPrint1,BackPrint2";
        }

        public override System.Windows.FrameworkElement GetMonitorControl()
        {
            return new EpsonSureLabMonitorControl();
        }

        public override Type GetOutputProfileChannelType()
        {
            return typeof(EpsonSureLabOutputProfileChannel);
        }

        public override IEnumerable<OutputProfileType> GetOutputProfileTypes()
        {
            // Only the local-printer type is offered.
            yield return OutputProfileType.LocalPrinter;
        }

        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            // Each envelope gets its own job object, keyed by orderEnvelopeKey.
            return new EpsonSureLabProcessOrderEnvelopeJob(orderEnvelopeKey);
        }

        public override Uri GetSourceColorContextUri()
        {
            if (UseAdobeRGB1998)
            {                
                // A pack URI into this library's embedded resources, used instead of the base
                // result.
                return new Uri("pack://application:,,,/ValnoRa.DiLand.Library;component/Resources/ColorProfiles/AdobeRGB1998.icc", UriKind.Absolute);
            }
            return base.GetSourceColorContextUri();
        }

        public override void Refresh()
        {
            base.Refresh();

            // The base refresh runs first, then the refresh of the shared printer status
            // singleton.
            EpsonSureLabPrinterStatus.Instance.Refresh();
        }

        public override IEnumerable<PrinterQueuePrinter> RefreshPrinterQueuePrinterRegistry(PrinterQueuePrinterRegistry registry)
        {
            // This is an iterator method, so none of the body runs until the result is enumerated.
            // The queue entry is found or created under PrinterName.
            PrinterQueuePrinter printer = registry.GetOrCreatePrinterQueuePrinter(PrinterName, string.Empty);

            EpsonSureLabPrinterStatus status = EpsonSureLabPrinterStatus.Instance;
            // Refreshed on every enumeration so that the values copied below are current.
            status.Refresh();

            printer.RemainingPrints = -1;
            // Gives text such as "Front: 152 - Back: 203" from the two magazines' PaperWidth
            // values.
            printer.MediaSize = string.Format("Front: {0} - Back: {1}",
                status.FrontMagazine.PaperWidth,
                status.BackMagazine.PaperWidth);
            printer.OutputProfileKey = Oid;
            printer.OutputProfileChannelParameter = string.Empty;
            printer.DocumentPrinterTypeFullName = typeof(EpsonSureLabPrinterQueueDocumentPrinter).FullName;
            printer.DocumentPrinterParameter = PrinterName;
            // Set to the status name in every case, including Ready.
            printer.ErrorDescription = status.PrinterStatus.ToString();

            // Only Printing and Ready have their own queue states. Busy, OffLine, Maintaining,
            // EventOccurs and Unknown all become Error.
            if (status.PrinterStatus == EPSONSLD3000SDK.PrinterStatus.Printing)
            {
                printer.Status = PrinterQueuePrinterStatus.Printing;
            }
            else if (status.PrinterStatus == EPSONSLD3000SDK.PrinterStatus.Ready)
            {
                printer.Status = PrinterQueuePrinterStatus.Ready;
            }
            else
            {
                printer.Status = PrinterQueuePrinterStatus.Error;
            }

            // Cleared first so that repeated refreshes replace the six ink entries instead of
            // appending to them.
            printer.RemainingColors.Clear();
            printer.RemainingColors.Add(new PrinterQueuePrinterColor("Black", status.InkBlack, Brushes.Black));
            printer.RemainingColors.Add(new PrinterQueuePrinterColor("Cyan", status.InkCyan, Brushes.Cyan));
            printer.RemainingColors.Add(new PrinterQueuePrinterColor("Light Magenta", status.InkLMagenta, Brushes.Pink));
            printer.RemainingColors.Add(new PrinterQueuePrinterColor("Light Cyan", status.InkLCyan, Brushes.LightCyan));
            printer.RemainingColors.Add(new PrinterQueuePrinterColor("Magenta", status.InkMagenta, Brushes.Magenta));
            printer.RemainingColors.Add(new PrinterQueuePrinterColor("Yellow", status.InkYellow, Brushes.Yellow));            

            // Yields exactly one printer.
            yield return printer;
        }

        public override bool SuspendProcessingOrderLine(OrderLine orderLine)
        {
            // A pending line has not been sent to the printer, so changing its status to Paused is
            // enough.
            if (orderLine.Status == OrderLineStatus.Pending)
            {
                orderLine.Status = OrderLineStatus.Paused;

                return true;
            }

            // Loads every PrinterQueueDocument in the session and stops at the first whose
            // OrderLine is this line.
            foreach (PrinterQueueDocument doc in new XPCollection<PrinterQueueDocument>(orderLine.Session))
            {
                if (doc.OrderLine == orderLine)
                {
                    // Reload reads the document again from the database, so the printer and task
                    // IDs used for the cancel are the stored ones.
                    doc.Reload();

                    SLD3000Api api = EpsonSureLabPrinterStatus.Instance.GetApi();
                    // Cancels the task identified by the document's printer ID and task ID, using
                    // the API held by the status singleton.
                    api.PrintCancel(doc.EpsonSureLabPrinterID, doc.EpsonSureLabTaskID);

                    return true;
                }
            }

            // Reached when the line is not pending and has no queued document, so there is nothing
            // to suspend.
            return false;
        }

        private string GetTranslated(string italianValue, string defaultValue)
        {
            try
            {
                // Only the two-letter language code "it" is tested, so both "it-IT" and "it-CH"
                // select Italian.
                if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.Equals("it", StringComparison.OrdinalIgnoreCase))
                {
                    return italianValue;
                }
            }
            catch
            {
            }

            // Any exception while reading the culture is swallowed, and the English value is used.
            return defaultValue;
        }        
    }
}
