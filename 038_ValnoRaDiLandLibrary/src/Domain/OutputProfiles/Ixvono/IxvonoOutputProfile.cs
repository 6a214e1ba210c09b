using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono
{
    /// <summary>
    /// Profilo di stampa per le stampanti IXVONO (stampanti fotografiche e di tessere).
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class IxvonoOutputProfile : OutputProfile
    {
        private static readonly Dictionary<string, string> printersErrors = new Dictionary<string, string>();

        public IxvonoOutputProfile(Session session) : base(session) { }

        /// <summary>
        /// Serve per creare un oggetto da utilizzare soltanto per recuperare le informazioni di tipo generico.
        /// </summary>
        public IxvonoOutputProfile(Session session, string name)
            : base(session)
        {
            Name = name;
            GenerateChannels(null);
        }

        [Exportable]
        [DomainField("S_Config_OutputProfileChannels_CanChangePrinterManually", DomainFieldType.Boolean)]
        public bool CanChangePrinterManually
        {
            get { return GetPropertyValue<bool>("CanChangePrinterManually"); }
            set { SetPropertyValue<bool>("CanChangePrinterManually", value); }
        }

        [Exportable]
        [DomainField("S_Config_OutputProfileChannels_CanSplitBetweenPrinters", DomainFieldType.Boolean)]
        public bool CanSplitBetweenPrinters
        {
            get { return GetPropertyValue<bool>("CanSplitBetweenPrinters"); }
            set { SetPropertyValue<bool>("CanSplitBetweenPrinters", value); }
        }

        [Exportable]
        [DomainField("S_Config_OutputProfileChannels_Ixvono_HighDensitySpeed", DomainFieldType.Boolean)]
        public bool HighDensitySpeed
        {
            get { return GetPropertyValue<bool>("HighDensitySpeed"); }
            set { SetPropertyValue<bool>("HighDensitySpeed", value); }
        }

        [Exportable]
        [NonPersistent]
        [DomainField("S_Config_Products_PassportPhotos_PrintCutHelpers", DomainFieldType.Boolean)]
        public bool PrintCutHelpers
        {
            get { return GetCustomPropertyValue<bool>("PrintCutHelpers", false); }
            set { SetCustomPropertyValue<bool>("PrintCutHelpers", value); }
        }

        /// <summary>
        /// Il modello di stampante da usare; DILAND (il default) lascia usare tutti i modelli.
        /// </summary>
        [Exportable]
        public IxvonoDeviceIDs Printer
        {
            get { return GetPropertyValue<IxvonoDeviceIDs>("Printer"); }
            set { SetPropertyValue<IxvonoDeviceIDs>("Printer", value); }
        }

        /// <summary>
        /// I modelli (ReadableDeviceName) che stampano i separatori d'ordine, separati da punto e virgola.
        /// </summary>
        [Exportable]
        [NonPersistent]
        [DomainField("S_Config_OutputProfiles_PrinterModelsForOrderSeparator", DomainFieldType.IxvonoPrinterModelsForOrderSeparator)]
        public string PrinterModelsForOrderSeparator
        {
            get { return GetCustomPropertyValue<string>("PrinterModelsForOrderSeparator", null); }
            set { SetCustomPropertyValue<string>("PrinterModelsForOrderSeparator", value); }
        }

        /// <summary>
        /// I numeri di serie delle stampanti da utilizzare per i panorama, separati da punto e virgola.
        /// </summary>
        [NonPersistent]
        [DomainField("S_Config_OutputProfileChannels_Ixvono_PrintersForPanorama", DomainFieldType.IxvonoPanoramaPrinters)]
        public string PrintersForPanorama
        {
            get { return GetCustomPropertyValue<string>("PrintersForPanorama", null); }
            set { SetCustomPropertyValue<string>("PrintersForPanorama", value); }
        }

        public override bool SupportsPrintingProgress
        {
            get { return true; }
        }

        /// <summary>
        /// Restituisce l'errore registrato per la stampante specificata, oppure null.
        /// </summary>
        public static string GetPrinterError(string serialNumber)
        {
            lock (printersErrors)
            {
                string error;
                return printersErrors.TryGetValue(serialNumber, out error) ? error : null;
            }
        }

        public static void RegisterPrinterError(string serialNumber, string error)
        {
            lock (printersErrors)
            {
                printersErrors[serialNumber] = error;
            }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            DpiX = 300;
            DpiY = 300;
            CanSplitBetweenPrinters = true;
            CanChangePrinterManually = false;
            VerifyRemainingPrints = true;
        }

        public override bool ApplyWhiteBorders() { return true; }

        public override bool CanEnlarge() { return true; }

        public override bool CanReduce() { return true; }

        public override void CreateCacheOfPrinters()
        {
            IxvonoHelper.CreateCacheOfPrinters();
        }

        public override void DeleteCacheOfPrinters()
        {
            IxvonoHelper.DeleteCacheOfPrinters();
        }

        /// <summary>
        /// Genera i canali per il profilo: misure in mm come dalle stampanti.
        /// </summary>
        public override void GenerateChannels(FileInfoEx file)
        {
            GenerateChannel("5x15", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.VALNORA_CSP_2x6, 52.5, 156.1));
            GenerateChannel("9x13", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_5x3, 92.1, 131.1));
            GenerateChannel("10x10", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_4x4, 105, 105));
            GenerateChannel("10x15", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_6x4, 105, 156.1));
            GenerateChannel("10x20", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_8x4, 104.6, 207.3));
            GenerateChannel("11x15", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_6x4P5, 156.1, 117.3));
            GenerateChannel("13x13", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_5x5, 130.4, 131.1));
            GenerateChannel("13x18", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_5x7, 181, 131.1));
            GenerateChannel("13x20", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_8x5, 130, 207.3));
            GenerateChannel("15x15", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_6x6, 155.4, 156.1));
            GenerateChannel("15x20", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_6x8, 206.5, 156.3));
            GenerateChannel("15x23", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_6x9, 232, 156.1));
            GenerateChannel("20x20", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_8x8, 206.2, 207.3));
            GenerateChannel("20x25", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_8x10, 257, 207.3));
            GenerateChannel("20x30", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_8x12, 307.8, 207.3));
            GenerateChannel("A4", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_A4, 300, 214));
            GenerateChannel("15x36 Panorama", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_6x8, 156.1, 358.6, 2));
            GenerateChannel("20x46 Panorama", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_8x10, 207.3, 460.2, 2));
            GenerateChannel("20x56 Panorama", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_8x12, 207.3, 561.8, 2));
            GenerateChannel("10x20 Duplex", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_8x4, 104.6, 207.3));
            GenerateChannel("15x20 Duplex", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_8x6, 155.4, 207.3));
            GenerateChannel("20x20 Duplex", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_8x8, 206.2, 207.3));
            GenerateChannel("20x30 Duplex", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.CSP_8x12, 307.8, 207.3));
            GenerateChannel("CR80", s => new IxvonoOutputProfileChannel(s, IxvonoMediaSize.VALNORA_PCCR80, 54, 85.6));
        }

        public override string GetCustomFields()
        {
            return ",PrintOrderSeparatorPages+PrintOrderSeparatorPagesMinQuantity,PrinterModelsForOrderSeparator,VerifyRemainingPrints+CanSplitBetweenPrinters+SafetyStock,CanChangePrinterManually,HighDensitySpeed,PrintCutHelpers,PrintersForPanorama";
        }

        public override Type GetOutputProfileChannelType()
        {
            return typeof(IxvonoOutputProfileChannel);
        }

        public override IEnumerable<OutputProfileType> GetOutputProfileTypes()
        {
            yield return OutputProfileType.LocalPrinter;
        }

        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            return new IxvonoProcessOrderEnvelopeJob(orderEnvelopeKey);
        }

        /// <summary>
        /// Le stampanti collegate che hanno un numero di serie (le sole supportate, di default).
        /// </summary>
        public List<IxvonoPrinter> GetRegisteredPrinters(bool onlySupported = true)
        {
            return IxvonoHelper.GetPrinters(IxvonoPrinterType.All)
                .Where(x => x.SerialNumber.HasContent() && (x.IsSupported || !onlySupported)).ToList();
        }

        /// <summary>
        /// Deletes the stored colour corrections of this profile type, so the next generation
        /// starts from none.
        /// </summary>
        public void ResetColorCorrections()
        {
            Session.Delete(new XPCollection<PrinterColorCorrection>(Session, new DevExpress.Data.Filtering.BinaryOperator("OutputProfileType", GetType().Name)));
        }
    }
}
