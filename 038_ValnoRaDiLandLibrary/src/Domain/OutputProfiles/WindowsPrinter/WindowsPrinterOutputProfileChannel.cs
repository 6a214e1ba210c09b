/*
 * Describes one fixed paper format of a Windows printer profile. Minimum and maximum sizes are
 * equal, so the channel is not variable. Glossy and matte print tickets are stored as
 * unlimited-length strings, and which of them are set decides the paper types the channel offers.
 * Availability and ready-to-print lookups go through the owning WindowsPrinterOutputProfile and
 * its printer name.
 */
using DevExpress.Xpo;
using ValnoRa.Base.Utils;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Printing;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.WindowsPrinter
{
    [MapInheritance(MapInheritanceType.OwnTable)]
    public class WindowsPrinterOutputProfileChannel : OutputProfileChannel
    {
        #region Constructors

        /// <summary>
        /// Used for generated channels: setting both minimum and maximum to the same width and
        /// height pins the channel to exactly one size.
        /// </summary>
        public WindowsPrinterOutputProfileChannel(Session session, string format, double widthInMm, double heightInMm)
            : base(session)
        {
            Format = format;

            IsVariable = false;
            MinWidthInMm = widthInMm;
            MaxWidthInMm = widthInMm;
            MinHeightInMm = heightInMm;
            MaxHeightInMm = heightInMm;
        }

        /// <summary>
        /// Session-only constructor that XPO uses when it loads existing channels from the
        /// database.
        /// </summary>
        public WindowsPrinterOutputProfileChannel(Session session)
            : base(session)
        {
        }

        #endregion Constructors

        #region Properties

        [Size(SizeAttribute.Unlimited)]
        [Exportable]
        [DomainField("S_Config_OutputProfileChannels_WindowsPrinter_Format", DomainFieldType.String)]
        public string Format
        {
            get { return GetPropertyValue<string>("Format"); }
            set { SetPropertyValue<string>("Format", value); }
        }

        [Size(SizeAttribute.Unlimited)]
        [DomainField("S_Config_OutputProfileChannels_WindowsPrinter_GlossyPrintTicket", DomainFieldType.PrintTicket)]
        [Exportable]
        public string GlossyPrintTicket
        {
            get { return GetPropertyValue<string>("GlossyPrintTicket"); }
            set { SetPropertyValue<string>("GlossyPrintTicket", value); }
        }

        [Exportable]
        [NonPersistent]
        [DomainField("S_Config_OutputProfileChannels_WindowsPrinter_ImagesPerDocument", DomainFieldType.Integer)]
        public int ImagesPerDocument
        {
            // The getter falls back to 0 when no value is stored, but AfterConstruction sets 2 on
            // newly created channels.
            get { return GetCustomPropertyValue<int>("ImagesPerDocument", 0); }
            set { SetCustomPropertyValue<int>("ImagesPerDocument", value); }
        }

        [Size(SizeAttribute.Unlimited)]
        [DomainField("S_Config_OutputProfileChannels_WindowsPrinter_MattePrintTicket", DomainFieldType.PrintTicket)]
        [Exportable]
        public string MattePrintTicket
        {
            get { return GetPropertyValue<string>("MattePrintTicket"); }
            set { SetPropertyValue<string>("MattePrintTicket", value); }
        }

        #endregion Properties

        #region Methods

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            ImagesPerDocument = 2;
        }

        public override string GetCustomFields()
        {
            // Plus-separated names of the custom properties, matching the keys used by the
            // property accessors above.
            return "GlossyPrintTicket+MattePrintTicket+ImagesPerDocument";
        }

        public override ICollection<PaperType> GetPaperTypes()
        {
            List<PaperType> types = new List<PaperType>();
            if (!string.IsNullOrEmpty(GlossyPrintTicket)) types.Add(PaperType.Glossy);
            // Matte is offered only when its ticket differs case-insensitively from the glossy
            // ticket. Identical tickets therefore yield only Glossy, a lone matte ticket yields
            // only Matte, and no tickets yield Undefined.
            if (!string.IsNullOrEmpty(MattePrintTicket) && !MattePrintTicket.Equals(GlossyPrintTicket, StringComparison.OrdinalIgnoreCase)) types.Add(PaperType.Matte);
            if (types.Count == 0) types.Add(PaperType.Undefined);

            return types;
        }

        public override IEnumerable<ReadyToPrintOutputProfileChannel> GetReadyToPrintOutputProfileChannels(int noOfRequiredPrints, PaperType paperType)
        {
            // At most one entry, and none when the channel has no owning profile;
            // noOfRequiredPrints and paperType do not affect the result.
            WindowsPrinterOutputProfile outputProfile = (WindowsPrinterOutputProfile)OutputProfile;

            if (outputProfile != null)
            {
                yield return new ReadyToPrintOutputProfileChannel(
                    outputProfile.PrinterName,
                    this,
                    outputProfile.PrinterName,
                    string.Empty,
                    true);
            }
        }

        public override bool IsAvailable()
        {
            try
            {
                WindowsPrinterOutputProfile outputProfile = OutputProfile as WindowsPrinterOutputProfile;
                // True only when the owner is a WindowsPrinterOutputProfile and a print queue
                // exists for its printer name; any exception is logged and reported as
                // unavailable.
                return outputProfile != null && PrintingUtils.GetPrintQueueByFullName(outputProfile.PrinterName) != null;
            }
            catch (Exception ex)
            {
                ValnoRa.Base.Logging.LogManager.GenericLogger.Error(ex);
                return false;
            }
        }

        #endregion Methods
    }
}
