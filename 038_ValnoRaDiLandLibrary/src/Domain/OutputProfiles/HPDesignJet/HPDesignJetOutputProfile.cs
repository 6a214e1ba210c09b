/*
 * Configures an HP DesignJet output profile. Five string settings, held in custom properties, name
 * the HP printer, the Windows printer, the media source and the print modes for glossy and matte
 * paper. Changing the HP printer outside loading clears the source and both modes, because the
 * print job looks those values up as ids on the chosen printer. Validation needs all five to be
 * non-empty. The profile offers only the local printer type, uses HPDesignJetOutputProfileChannel
 * for its channels and hands each order envelope to HPDesignJetProcessOrderEnvelopeJob.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using System.Windows;
using ValnoRa.Base.Utils;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using SDK_HP;
using System.Drawing.Printing;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.HPDesignJet
{
    /// <summary>
    /// XPO ParentTable mapping stores this subclass in its base class's table. The five settings
    /// below add no columns, because they are NonPersistent and go through the custom property
    /// accessors.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("HP DesignJet")]
    public class HPDesignJetOutputProfile : OutputProfile
    {
        #region Public Properties

        [NonPersistent]
        [Exportable(Overwrite = false)]
        [DomainField("Printer", DomainFieldType.HPDesignJetPrinterName)]
        public string PrinterName
        {
            get { return GetCustomPropertyValue<string>("PrinterName"); }
            set
            {
                // The comparison runs before the new value is stored, so PrinterName still returns
                // the old name here. Skipping while IsLoading stops saved modes and source from
                // being wiped when the object is read back. Assigning the same name also leaves
                // them alone.
                if (!IsLoading && value != PrinterName)
                {
                    // The source and mode values are ids that are matched against the selected HP
                    // printer's own lists at print time. Values chosen for a different printer
                    // would not be found there.
                    GlossyPrintMode = string.Empty;
                    MattePrintMode = string.Empty;
                    MediaSource = string.Empty;

                    OnPropertyChanged("GlossyPrintMode");
                    OnPropertyChanged("MattePrintMode");
                    OnPropertyChanged("MediaSource");
                }
                SetCustomPropertyValue("PrinterName", value);
            }
        }

        [NonPersistent]
        [Exportable(Overwrite = false)]
        [DomainField("Windows Printer", DomainFieldType.PrinterName)]
        public string WindowsPrinter
        {
            get { return GetCustomPropertyValue<string>("WindowsPrinter"); }
            set { SetCustomPropertyValue("WindowsPrinter", value); }
        }

        [NonPersistent]
        [Exportable(Overwrite = false)]
        [DomainField("Glossy Print Mode", DomainFieldType.HPDesignJetPrintMode)]
        public string GlossyPrintMode
        {
            get { return GetCustomPropertyValue<string>("GlossyPrintMode"); }
            set { SetCustomPropertyValue("GlossyPrintMode", value); }
        }

        [NonPersistent]
        [Exportable(Overwrite = false)]
        [DomainField("Matte Print Mode", DomainFieldType.HPDesignJetPrintMode)]
        public string MattePrintMode
        {
            get { return GetCustomPropertyValue<string>("MattePrintMode"); }
            set { SetCustomPropertyValue("MattePrintMode", value); }
        }

        [NonPersistent]
        [Exportable(Overwrite = false)]
        [DomainField("Media Source", DomainFieldType.HPDesignJetMediaSource)]
        public string MediaSource
        {
            get { return GetCustomPropertyValue<string>("MediaSource"); }
            set { SetCustomPropertyValue("MediaSource", value); }
        }

        #endregion

        #region Overridden Properties

        public override bool ComposeAllPagesBeforeProcess
        {
            // The process job composes and converts each page itself, one page at a time.
            get { return false; }
        }

        #endregion

        #region Overridden Methods

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Gives a new profile the same label as its CreableType attribute.
            Name = "HP DesignJet";
        }

        public override bool ApplyWhiteBorders()
        {
            return true;
        }

        public override bool CanEnlarge()
        {
            return false;
        }

        /// <summary>
        /// Returns false for every pair of order lines, whatever they contain.
        /// </summary>
        public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
        {
            return false;
        }

        public override bool CanReduce()
        {
            return true;
        }

        public override void GenerateChannels(FileInfoEx file)
        { }

        public override string GetCustomFields()
        {
            // These comma-separated names must match the keys used by the property accessors
            // above.
            return "PrinterName,GlossyPrintMode,MattePrintMode,MediaSource,WindowsPrinter";
        }

        public override Type GetOutputProfileChannelType()
        {
            return typeof(HPDesignJetOutputProfileChannel);
        }

        /// <summary>
        /// Offers only the local printer type.
        /// </summary>
        public override IEnumerable<OutputProfileType> GetOutputProfileTypes()
        {
            yield return OutputProfileType.LocalPrinter;
        }

        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            return new HPDesignJetProcessOrderEnvelopeJob(orderEnvelopeKey);
        }
        #endregion

        #region Protected Methods


        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);
            // All five settings are checked together. One message is added however many of them
            // are null or empty.
            string[] properties = new string[] { PrinterName, WindowsPrinter, MediaSource, GlossyPrintMode, MattePrintMode };
            if (properties.Any(x => string.IsNullOrEmpty(x)))
                add("Please setup all the parameters!");
        }
        #endregion

        #region Ctor

        public HPDesignJetOutputProfile(Session session)
            : base(session)
        { }

        #endregion
    }
}
