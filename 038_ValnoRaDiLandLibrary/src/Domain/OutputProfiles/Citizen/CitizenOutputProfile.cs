using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen
{
    /// <summary>
    /// Profilo di stampa per la gestione delle stampanti Citizen
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class CitizenOutputProfile : OutputProfile
    {
        /// <summary>
        /// Questo è il codice da utilizzare per i canali A5, in modo tale di tenerlo in una posizione centrale.
        /// Siccome ce ne possono essere 2 uguali (A5 e A51), non si può usare un meccanismo troppo aggressivo di GetChannelByName_ForceNoSuffixes.
        /// </summary>
        public const string Channels_A5 = "A5 (14.8x21.0)";

        /// <summary>
        /// Il costruttore.
        /// </summary>
        /// <param name="session">La sessione con la quale lavorare.</param>
        public CitizenOutputProfile(Session session) : base(session) { }

        /// <summary>
        /// Serve per creare un oggetto da utilizzare soltanto per recuperare le informazioni di tipo generico.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="name"></param>
        public CitizenOutputProfile(Session session, string name)
            : base(session)
        {
            Name = name;
            // Passing a null file still builds the full channel list, including metallic copies,
            // which this generic instance needs for lookups.
            GenerateChannels(null);
        }

        /// <summary>
        /// Indica se il profilo può essere pubblicato.
        /// </summary>
        public override bool CanBePublished
        {
            get { return true; }
        }

        /// <summary>
        /// Indica se la stampante può essere cambiata manualmente.
        /// </summary>
        [Exportable]
        [DomainField("S_Config_OutputProfileChannels_CanChangePrinterManually", DomainFieldType.Boolean)]
        public bool CanChangePrinterManually
        {
            get { return GetPropertyValue<bool>("CanChangePrinterManually"); }
            set { SetPropertyValue<bool>("CanChangePrinterManually", value); }
        }

        /// <summary>
        /// Indica se i canali possono essere modificati.
        /// </summary>
        public override bool CanModifyChannels
        {
            get { return false; }
        }

        /// <summary>
        /// Indica se le stampe possono essere suddivise tra più stampanti.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_CanSplitBetweenPrinters", DomainFieldType.Boolean)]
        [Exportable]
        public bool CanSplitBetweenPrinters
        {
            get { return GetPropertyValue<bool>("CanSplitBetweenPrinters"); }
            set { SetPropertyValue<bool>("CanSplitBetweenPrinters", value); }
        }

        /// <summary>
        /// La risoluzione di stampa; imposta anche i DPI del profilo.
        /// </summary>
        [Exportable]
        [DomainField("S_Config_IxvonoOutputProfile_IxvonoResolution", DomainFieldType.IxvonoResolution)]
        public int CitizenResolution
        {
            get { return GetPropertyValue<int>("CitizenResolution"); }
            set
            {
                SetPropertyValue<int>("CitizenResolution", value);
                // A resolution of 0 falls back to 300 DPI. Any other value is used as both DpiX
                // and DpiY, so 600 gives 600x600.
                int dpi = value == 0 ? 300 : value;
                DpiX = dpi;
                DpiY = dpi;
            }
        }

        /// <summary>
        /// Indica se comporre tutte le pagine prima di processarle.
        /// </summary>
        public override bool ComposeAllPagesBeforeProcess
        {
            get { return false; }
        }

        /// <summary>
        /// Profilo colore per la CY.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_Ixvono_CYColorProfile", DomainFieldType.ColorProfile, DisplayDefaultValue = "CY-02.icc")]
        [Exportable(FileInFolder = "ColorProfiles")]
        public string CYColorProfile
        {
            get { return GetPropertyValue<string>("CYColorProfile"); }
            set { SetPropertyValue<string>("CYColorProfile", value); }
        }

        /// <summary>
        /// Profilo colore per la DP-QW410.
        /// </summary>
        [Exportable(FileInFolder = "ColorProfiles")]
        [DomainField("S_Config_OutputProfileChannels_Ixvono_DPQW410ColorProfile", DomainFieldType.ColorProfile, DisplayDefaultValue = "SD_CZ-01_0030.icc")]
        public string DPQW410ColorProfile
        {
            get { return GetPropertyValue<string>("DPQW410ColorProfile"); }
            set { SetPropertyValue<string>("DPQW410ColorProfile", value); }
        }

        /// <summary>
        /// Profilo colore per la DP-QW410 con carta PD.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_Ixvono_DPQW410PPColorProfile", DomainFieldType.ColorProfile, DisplayDefaultValue = "PD_CZ-01_0030.icc")]
        [Exportable(FileInFolder = "ColorProfiles")]
        public string DPQW410PPColorProfile
        {
            get { return GetPropertyValue<string>("DPQW410PPColorProfile"); }
            set { SetPropertyValue<string>("DPQW410PPColorProfile", value); }
        }

        /// <summary>
        /// Profilo colore per la DS620.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_Ixvono_DS620ColorProfile", DomainFieldType.ColorProfile, DisplayDefaultValue = "CX-02-R0.icc")]
        [Exportable(FileInFolder = "ColorProfiles")]
        public string DS620ColorProfile
        {
            get { return GetPropertyValue<string>("DS620ColorProfile"); }
            set { SetPropertyValue<string>("DS620ColorProfile", value); }
        }

        /// <summary>
        /// Profilo colore per la DS620 con carta metallica.
        /// </summary>
        [DomainField("", DomainFieldType.ColorProfile, DisplayDefaultValue = "CX-02_Metallic_Ultra.icm")]
        [Exportable(FileInFolder = "ColorProfiles")]
        public string DS620MMColorProfile
        {
            get { return GetPropertyValue<string>("DS620MMColorProfile"); }
            set { SetPropertyValue<string>("DS620MMColorProfile", value); }
        }

        /// <summary>
        /// Profilo colore per la DS820.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_Ixvono_DS820ColorProfile", DomainFieldType.ColorProfile, DisplayDefaultValue = "SD_CX-02W_0010.icc")]
        [Exportable(FileInFolder = "ColorProfiles")]
        public string DS820ColorProfile
        {
            get { return GetPropertyValue<string>("DS820ColorProfile"); }
            set { SetPropertyValue<string>("DS820ColorProfile", value); }
        }

        /// <summary>
        /// Profilo colore per la DS820 con carta metallica.
        /// </summary>
        [DomainField("", DomainFieldType.ColorProfile, DisplayDefaultValue = "CX-02W_Metallic_Ultra.icm")]
        [Exportable(FileInFolder = "ColorProfiles")]
        public string DS820MMColorProfile
        {
            get { return GetPropertyValue<string>("DS820MMColorProfile"); }
            set { SetPropertyValue<string>("DS820MMColorProfile", value); }
        }

        /// <summary>
        /// Profilo colore per la DS820 con carta PP.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_Ixvono_DS820PPColorProfile", DomainFieldType.ColorProfile, DisplayDefaultValue = "PP_CX-02W_0010.icc")]
        [Exportable(FileInFolder = "ColorProfiles")]
        public string DS820PPColorProfile
        {
            get { return GetPropertyValue<string>("DS820PPColorProfile"); }
            set { SetPropertyValue<string>("DS820PPColorProfile", value); }
        }

        /// <summary>
        /// I numeri di serie delle stampanti da utilizzare, separati da punto e virgola.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_Ixvono_FixedPrinters", DomainFieldType.CitizenPrinters, QualanexOnly = true)]
        [NonPersistent]
        public string FixedPrinters
        {
            get { return this.GetCustomPropertyValue<string>("FixedPrinters", null); }
            set { this.SetCustomPropertyValue<string>("FixedPrinters", value); }
        }

        /// <summary>
        /// Indica se applicare i comandi immagine di default sulla pagina.
        /// </summary>
        public override bool HasToApplyDefaultImageCommandsOnPage
        {
            get { return false; }
        }

        /// <summary>
        /// Indica se utilizzare la velocità ad alta densità.
        /// </summary>
        [DomainField("S_Config_OutputProfileChannels_Ixvono_HighDensitySpeed", DomainFieldType.Boolean)]
        public bool HighDensitySpeed
        {
            get { return GetPropertyValue<bool>("HighDensitySpeed"); }
            set { SetPropertyValue<bool>("HighDensitySpeed", value); }
        }

        /// <summary>
        /// Indica se stampare gli aiuti per il taglio.
        /// </summary>
        [Exportable]
        [NonPersistent]
        [DomainField("S_Config_Products_PassportPhotos_PrintCutHelpers", DomainFieldType.Boolean)]
        public bool PrintCutHelpers
        {
            get { return this.GetCustomPropertyValue<bool>("PrintCutHelpers", false); }
            set { this.SetCustomPropertyValue<bool>("PrintCutHelpers", value); }
        }

        /// <summary>
        /// Le stampanti da utilizzare per i panorama.
        /// </summary>
        [NonPersistent]
        [DomainField("S_Config_OutputProfileChannels_Ixvono_PrintersForPanorama", DomainFieldType.CitizenPanoramaPrinters)]
        public string PrintersForPanorama
        {
            get { return this.GetCustomPropertyValue<string>("PrintersForPanorama", null); }
            set { this.SetCustomPropertyValue<string>("PrintersForPanorama", value); }
        }

        /// <summary>
        /// Il numero di serie della stampante.
        /// </summary>
        [NonPersistent]
        [DomainField("S_Config_IxvonoOutputProfile_SerialNumber", DomainFieldType.CitizenPrinter)]
        public string SerialNumber
        {
            get { return this.GetCustomPropertyValue<string>("SerialNumber", null); }
            set { this.SetCustomPropertyValue<string>("SerialNumber", value); }
        }

        /// <summary>
        /// Indica se il profilo supporta le correzioni colore delle stampanti.
        /// </summary>
        public override bool SupportsPrinterColorCorrections
        {
            get { return true; }
        }

        /// <summary>
        /// Indica se il profilo supporta l'avanzamento della stampa.
        /// </summary>
        public override bool SupportsPrintingProgress
        {
            get { return true; }
        }

        /// <summary>
        /// Serve per tenere traccia dell'errore delle stampanti.
        /// </summary>
        private static Dictionary<string, string> printersErrors = new Dictionary<string, string>();

        /// <summary>
        /// Pulisce gli eventuali errori delle stampanti.
        /// </summary>
        public static void ClearPrinterErrors()
        {
            Monitor.Enter(printersErrors);
            try
            {
                printersErrors.Clear();
            }
            finally
            {
                Monitor.Exit(printersErrors);
            }
        }

        /// <summary>
        /// Restituisce l'errore della stampante specificata, oppure null se non ci sono errori.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public static string GetPrinterError(string serialNumber)
        {
            Monitor.Enter(printersErrors);
            try
            {
                // An unknown serial gives null rather than throwing.
                return printersErrors.ContainsKey(serialNumber) ? printersErrors[serialNumber] : null;
            }
            finally
            {
                Monitor.Exit(printersErrors);
            }
        }

        /// <summary>
        /// Registra l'errore della stampante specificata.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="error"></param>
        public static void RegisterPrinterError(string serialNumber, string error)
        {
            Monitor.Enter(printersErrors);
            try
            {
                // A new error for the same serial replaces the previous one.
                printersErrors[serialNumber] = error;
            }
            finally
            {
                Monitor.Exit(printersErrors);
            }
        }

        /// <summary>
        /// Eseguito quando viene istanziato il profilo di stampa.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // New profiles start at 300 DPI with splitting across printers enabled and manual
            // printer changes disabled.
            DpiX = 300;
            DpiY = 300;
            CanSplitBetweenPrinters = true;
            CanChangePrinterManually = false;
        }

        /// <summary>
        /// Indica se tipi fotografici con bordo bianco possono essere gestiti dalla stampante.
        /// </summary>
        /// <returns></returns>
        public override bool ApplyWhiteBorders()
        {
            return true;
        }

        /// <summary>
        /// Indica se il tipo fotografico può essere stampato su canali, o eventualmente clonati, che permettono l'ingradimento.
        /// </summary>
        /// <returns></returns>
        public override bool CanEnlarge() { return true; }

        /// <summary>
        /// Indica se le 2 linee specificate possono esistere all'interno della stessa busta.
        /// Serve per dire a priori se le 2 linee possono stare nella stessa stampante, quindi la bibita di buiste alle quali appartengono non è rilevante.
        /// </summary>
        /// <param name="orderLine1">La linea 1.</param>
        /// <param name="orderLine2">La linea 2.</param>
        /// <returns>Vero se le linee possono stare nella stessa busta, falso altrimenti.</returns>
        public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
        {
            // Always false, so two lines are never allowed in the same envelope on this profile.
            return false;
        }

        /// <summary>
        /// Indica se il tipo fotografico può essere stampato su canali, o eventualmente clonati, che permettono la riduzione.
        /// </summary>
        /// <returns></returns>
        public override bool CanReduce() { return true; }

        /// <summary>
        /// Serve per poter creare la cache delle stampanti per velocizzare i tempi per il SendBitmap.
        /// </summary>
        public override void CreateCacheOfPrinters()
        {
            CitizenHelper.CreateCacheOfPrinters();
        }

        /// <summary>
        /// Elimina la cache delle stampati.
        /// </summary>
        public override void DeleteCacheOfPrinters()
        {
            CitizenHelper.DeleteCacheOfPrinters();
        }

        /// <summary>
        /// Serve per forzare l'ordinamento dei canali in maniera corretta.
        /// </summary>
        /// <param name="lines">Le linee in questione.</param>
        public override void FixOrderLinesPriorities(ICollection<OrderLine> lines)
        {
            // Reorders the lines into three groups, keeping their relative order within each
            // group. First come panoramas whose single target printer still has enough paper, then
            // all other lines, and last come panoramas that would overrun that printer's remaining
            // prints. New positions start at the lowest existing Position, so they reuse the same
            // range. An empty collection makes lines.Min throw.
            Logger log = LogManager.GetLogger("FixOrderLinesPriorities");

            Dictionary<string, int> prints = new Dictionary<string, int>();
            // Numbering restarts from the smallest current position. For example, positions 7, 9
            // and 12 become 7, 8 and 9 in the new group order.
            int plus = lines.Min(x => x.Position);
            List<OrderLine> sa = new List<OrderLine>();
            List<OrderLine> s = new List<OrderLine>();
            List<OrderLine> pz = new List<OrderLine>();

            log.Info("=");
            foreach (var line in lines.OrderBy(x => x.Position))
            {
                var trg = s;
                var channel = line.OutputProfileChannel as CitizenOutputProfileChannel;
                if (channel != null && channel.IsPanorama)
                {
                    // Only a panorama whose OutputProfileChannelParameter names exactly one serial
                    // number is checked against that printer's paper. Zero or several serials, or
                    // an unknown printer, leave the line in the middle group.
                    var ss = line.OutputProfileChannelParameter.Split(',').Where(x => x.HasContent()).ToList();
                    if (ss.Count == 1)
                    {
                        var printer = CitizenHelper.GetPrinterBySerialNumber(ss.First());
                        if (printer != null)
                        {
                            // Paper use is prints times panorama divisions. For example, 3 prints
                            // on a 2-division channel use 6 sheets.
                            int pp = line.CountTotalPrints() * channel.NumberOfPanoramaDiv;
                            if (!prints.ContainsKey(printer.SerialNumber)) { prints[printer.SerialNumber] = 0; }
                            // The prints dictionary holds what earlier lines in this pass have
                            // already claimed on the same printer. Example: with 10 remaining, a
                            // first line needing 6 fits (10 - 0 >= 6). A second line needing 6
                            // does not (10 - 6 = 4), so it goes last.
                            if (printer.RemainingPrints - prints[printer.SerialNumber] >= pp)
                            {
                                trg = sa;
                            }
                            else
                            {
                                trg = pz;
                            }
                            // The claim is added even when the line did not fit, so later lines
                            // for that printer also see the shortfall.
                            prints[printer.SerialNumber] += pp;
                        }
                    }
                }
                trg.Add(line);
            }

            foreach (var item in sa)
            {
                item.Position = plus++;
            }
            foreach (var item in s)
            {
                item.Position = plus++;
            }
            foreach (var item in pz)
            {
                item.Position = plus++;
            }

            // This second pass only logs the product names in their new order.
            foreach (var line in lines.OrderBy(x => x.Position))
            {
                if (line.Product != null)
                {
                    log.Info(line.Product.Name);
                }
            }
        }

        /// <summary>
        /// Imposta/tende a fissare alcuni parametri.
        /// </summary>
        public override void FixSomeParameters()
        {
            // Reapplies the fixed measures so that 15x20 keeps them even after channels have been
            // edited.
            FixChannels();
        }

        /// <summary>
        /// Genera i canali per il profilo.
        /// </summary>
        /// <param name="file"></param>
        public override void GenerateChannels(FileInfoEx file)
        {
            GenerateChannel("5x10", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.VALNORA_CSP_2x4, 52.03333333333333, 105, 0));
            GenerateChannel("5x11", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.VALNORA_CSP_2x4P5, 51.825, 117.3, 0));
            GenerateChannel("5x15", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.VALNORA_CSP_2x6, 52.5, 156.1, 0));
            GenerateChannel("9x13", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_5x3, 92.1, 131.1, 0));
            GenerateChannel("10x10", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_6x4, 105, 105, 0));
            GenerateChannel("10x13", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_6x4, 105, 130, 0) { UseExactMeasures = true });
            GenerateChannel("10x15", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_6x4, 105, 156.1, 0));
            GenerateChannel("10x15_2IN", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_6x4, 105, 156.1, 0));
            GenerateChannel("10x18", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_8x4, 104.6, 180, 0) { UseExactMeasures = true });
            GenerateChannel("10x20", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_8x4, 104.6, 207.3, 0));
            GenerateChannel("10x30", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_8x12, 307.8, 103.65, 0) { Rows = 2, Columns = 1 });
            GenerateChannel("11x15", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_6x4P5, 156.1, 117.3, 0));
            GenerateChannel("11x11", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_4P5x4P5, 117.3, 117.3, 0));
            GenerateChannel("11x18", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_4P5x8, 180, 117.3, 0) { UseExactMeasures = true });
            GenerateChannel("11x20", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_4P5x8, 207.3, 117.3, 0));
            GenerateChannel("13x13", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_5x5, 130.4, 131.1, 0));
            GenerateChannel("13x18", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_5x7, 181, 131.1, 0));
            GenerateChannel("13x20", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_8x5, 130, 207.3, 0));
            GenerateChannel("17x20", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_8x7, 180.8, 207.3, 0));
            GenerateChannel("15x15", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_6x6, 155.4, 156.1, 0));
            GenerateChannel("15x20", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_6x8, 206.5, 156.3, 0));
            GenerateChannel("15x20_2IN", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_6x8, 206.2, 156.1, 0));
            GenerateChannel("15x23", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_6x9, 232, 156.1, 0));
            GenerateChannel("20x20", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_8x8, 206.2, 207.3, 0));
            GenerateChannel("20x23", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_8x9, 231.6, 207.3, 0));
            GenerateChannel("20x25", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_8x10, 257, 207.3, 0));
            GenerateChannel("20x30", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_8x12, 307.8, 207.3, 0));
            GenerateChannel("A4", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_A4, 300, 214, 0));
            // The shared constant is used so that lookups for A5 find this exact name.
            GenerateChannel(Channels_A5, s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_A5, 151, 214, 0));
            GenerateChannel("13x21", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_A4x5, 130, 214, 0));
            GenerateChannel("15x21", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_A4x6, 155.4, 214, 0));
            GenerateChannel("20x21", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_A4x8, 206.2, 214, 0));
            GenerateChannel("21x25", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_A4x10, 257, 214, 0));
            GenerateChannel("15x36 Panorama", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_6x8, 156.1, 358.6, 2));
            GenerateChannel("15x52 Panorama", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_6x8, 156.1, 511, 3));
            GenerateChannel("20x46 Panorama", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_8x10, 207.3, 460.2, 2));
            GenerateChannel("20x67 Panorama", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_8x10, 207.3, 663.5, 3));
            GenerateChannel("20x56 Panorama", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_8x12, 207.3, 561.8, 2));
            GenerateChannel("20x82 Panorama", s => new CitizenOutputProfileChannel(Session, CitizenMediaSize.CSP_8x12, 207.3, 815.8, 3));

            // FixChannels runs before the metallic clones are made, so the clones inherit the
            // corrected 15x20 measures.
            FixChannels();
            GenerateOtherPaperMediaTypeChannels();
        }

        /// <summary>
        /// Genera le correzioni colore della stampante.
        /// </summary>
        public override void GeneratePrinterColorCorrections()
        {
            var softwareModel = GetType().Name;
            var deviceModelList = new XPCollection<PrinterColorCorrection>(Session);

            var corrections = new List<PrinterColorCorrection>();

            foreach (var printer in CitizenHelper.GetPrinters(CitizenPrinterType.All))
            {
                // Glossy and Matte are always generated. Fine Matte, Luster and the fast speed are
                // added only when the printer supports them. For example, a printer with Luster
                // and print speed gets 3 papers times 2 speeds, which is 6 corrections.
                var paperTypes = new List<PaperType>() { PaperType.Glossy, PaperType.Matte };
                if (printer.SupportsFineMatte) { paperTypes.Add(PaperType.FineMatte); }
                if (printer.SupportsLuster) { paperTypes.Add(PaperType.Luster); }
                var speeds = new List<bool>() { false };
                if (printer.SupportsPrintSpeed) { speeds.Add(true); }
                foreach (var paperType in paperTypes)
                {
                    foreach (var speed in speeds)
                    {
                        // GetOrCreateBy reuses an existing correction for the same model, serial,
                        // paper and speed, so running this again does not duplicate entries. Only
                        // the readable model name is refreshed.
                        var correction = PrinterColorCorrection.GetOrCreateBy(Session, softwareModel, printer.SerialNumber, paperType, speed);
                        correction.Model = printer.ReadableDeviceName;
                        corrections.Add(correction);
                    }
                }
            }
        }

        /// <summary>
        /// Questa funzione verrà chiamata per ottenere il nome del file relativo al colore da utilizzare sulla linea specificata.
        /// </summary>
        /// <param name="orderLine">La linea in questione.</param>
        /// <returns>Il nome del file se il profilo relativo deve essere cambiato (cambio carta), oppure null</returns>
        public override string GetColorProfile(OrderLine orderLine)
        {
            // Null means the line never needs a colour profile change through this hook.
            return null;
        }

        /// <summary>
        /// Restituisce dei campi personalizzati.
        /// </summary>
        /// <returns></returns>
        public override string GetCustomFields()
        {
            return ",PrintOrderSeparatorPages+PrintOrderSeparatorPagesMinQuantity,VerifyRemainingPrints*+CanSplitBetweenPrinters+SafetyStock,CYColorProfile,DS620ColorProfile,DS620MMColorProfile,DS820ColorProfile,DS820PPColorProfile,DS820MMColorProfile,DPQW410ColorProfile,DPQW410PPColorProfile,HighDensitySpeed,FixedPrinters,PrintersForPanorama";
        }

        /// <summary>
        /// Ottiene tutti i campi da visualizzare nelle proprietà di questo profilo di stampa.
        /// </summary>
        /// <returns></returns>
        public override string GetFields()
        {
            return "Name+InitialEnvelopeNumber,CitizenResolution+JpegQuality,Ean,MessageOnScreenForOrderProcessed,MessageOnReceipt," + GetCustomFields() + GetStudioFields();
        }

        /// <summary>
        /// Restituisce il tipo dei canali da utilizzare.
        /// </summary>
        /// <returns></returns>
        public override Type GetOutputProfileChannelType()
        {
            return typeof(CitizenOutputProfileChannel);
        }

        /// <summary>
        /// Restiuisce la priorità di visualizzazione di questa tipologia di profilo.
        /// </summary>
        /// <returns></returns>
        public override int GetOutputProfileTypePriority()
        {
            return 0;
        }

        /// <summary>
        /// Restituisce quali tipologie di profilo possono utilizzare questo profilo.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<OutputProfileType> GetOutputProfileTypes()
        {
            yield return OutputProfileType.LocalPrinter;
        }

        /// <summary>
        /// Serve per ottenere il job relativo a questo tipo di stampante.
        /// </summary>
        /// <param name="orderEnvelopeKey"></param>
        /// <returns></returns>
        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            return new CitizenProcessOrderEnvelopeJob(orderEnvelopeKey);
        }

        /// <summary>
        /// Serve per ottenere la lista delle stampanti.
        /// </summary>
        /// <returns></returns>
        public List<CitizenPrinter> GetRegisteredPrinters(bool onlySupported = true)
        {
            // Printers without a serial number are always dropped, because queue entries and the
            // filters are keyed by serial.
            var printers = CitizenHelper.GetPrinters(CitizenPrinterType.All).ToList();
            printers = printers.Where(x => x.SerialNumber.HasContent()).ToList();

            if (FixedPrinters.HasContent())
            {
                // FixedPrinters is split on ';' and compared exactly, so the entries must match
                // the serial numbers without extra spaces. Empty or null means no filtering.
                var serialNumbers = FixedPrinters.Split(';');
                printers = printers.Where(x => serialNumbers.Contains(x.SerialNumber)).ToList();
            }

            if (onlySupported)
            {
                // With onlySupported false, unsupported printers are still returned, but the
                // FixedPrinters filter still applies.
                printers = printers.Where(x => x.IsSupported).ToList();
            }
            return printers.ToList();
        }

        /// <summary>
        /// Restituisce l'intestazione tradotta per il campo specificato.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public override string GetTranslatedFieldHeader(string fieldName)
        {
            var field = LocManager.GetString("S_Texts_CustomColorProfile");
            var result = string.Empty;
            if (fieldName == "CYColorProfile")
            {
                result = "CY-02";
            }
            else if (fieldName == "DPQW410ColorProfile")
            {
                result = "CZ-01, SD";
            }
            else if (fieldName == "DPQW410PPColorProfile")
            {
                result = "CZ-01, PD";
            }
            else if (fieldName == "DS620ColorProfile")
            {
                result = "CX-02";
            }
            else if (fieldName == "DS620MMColorProfile")
            {
                result = "CX-02, Metallic";
            }
            else if (fieldName == "DS820ColorProfile")
            {
                result = "CX-02W, SD";
            }
            else if (fieldName == "DS820PPColorProfile")
            {
                result = "CX-02W, PP";
            }
            else if (fieldName == "DS820MMColorProfile")
            {
                result = "CX-02W, Metallic";
            }
            else
            {
                return null;
            }
            // Unknown fields return null so the default header is used. Known ones become the
            // localized label followed by the model text in parentheses.
            return result.HasContent() ? field + " (" + result + ")" : null;
        }

        /// <summary>
        /// Aggiorna il registro delle stampanti in coda con lo stato delle stampanti registrate.
        /// </summary>
        /// <param name="registry">Il registro da aggiornare.</param>
        /// <returns>Le stampanti in coda aggiornate.</returns>
        public override IEnumerable<PrinterQueuePrinter> RefreshPrinterQueuePrinterRegistry(PrinterQueuePrinterRegistry registry)
        {
            // Unsupported printers are included here on purpose, so the queue can show them as
            // unsupported.
            foreach (var printer in GetRegisteredPrinters(false))
            {
                var printerQueue = registry.GetOrCreatePrinterQueuePrinter(printer.ReadableDeviceName, printer.SerialNumber);
                printerQueue.Manufacturer = "Citizen";
                printerQueue.LifeCount = printer.LifeCount;
                printerQueue.MatteCount = printer.MatteCount;
                printerQueue.RemainingPrints = printer.RemainingPrints;
                // The numeric count is the default text, and it is replaced by RemainingMedia when
                // the printer reports one.
                printerQueue.PaperRemaining = printer.RemainingPrints.ToString();
                if (printer.RemainingMedia.HasContent())
                {
                    printerQueue.PaperRemaining = printer.RemainingMedia;
                }
                printerQueue.MediaSize = printer.ReadableInstalledMediaSize; // Forma breve del nome della Media.
                printerQueue.OutputProfileKey = this.Oid;
                printerQueue.OutputProfileChannelParameter = printerQueue.SerialNumber;
                printerQueue.ErrorDescription = printer.Status;
                // Invariant culture with N2 always gives a dot and two decimals. For example, 1.5
                // becomes "1.50".
                printerQueue.ReadableFirmwareVersion = printer.FirmwareVersion.ToString("N2", CultureInfo.InvariantCulture);
                // Status precedence goes printing, then unknown media (error), then offline, then
                // available (ready, or error or warning when out of prints), and otherwise error.
                if (printer.IsPrinting())
                {
                    printerQueue.Status = PrinterQueuePrinterStatus.Printing;
                }
                else if (printer.InstalledMediaSize == CitizenMediaSize.VALNORA_UNKNOWN)
                {
                    printerQueue.Status = PrinterQueuePrinterStatus.Error;
                }
                else if (!printer.IsOnline)
                {
                    printerQueue.Status = PrinterQueuePrinterStatus.Offline;
                }
                else if (printer.IsAvailable())
                {
                    printerQueue.Status = PrinterQueuePrinterStatus.Ready;
                    if (!printer.HasRemainingPrints)
                    {
                        // Senza stampe rimanenti lo stato dipende dalla verifica delle stampe rimanenti impostata sul profilo.
                        if (VerifyRemainingPrints)
                        {
                            printerQueue.Status = PrinterQueuePrinterStatus.Error;
                        }
                        else
                        {
                            printerQueue.Status = PrinterQueuePrinterStatus.Warning;
                        }
                    }
                }
                else
                {
                    printerQueue.Status = PrinterQueuePrinterStatus.Error;
                }
                // An unsupported printer is always reported as an error with its own text,
                // overriding the status and printer message set above.
                if (!printer.IsSupported)
                {
                    printerQueue.ErrorDescription = LocManager.GetString("S_Texts_Unsupported");
                    printerQueue.Status = PrinterQueuePrinterStatus.Error;
                }

                // The profile field is chosen from the printer's current model and media, and that
                // same field name is what gets written back when the queue sets a new ICC file.
                var cpFieldName = GetColorProfileFieldNameByPrinter(printer);
                if (cpFieldName.HasContent())
                {
                    var cpProp = GetType().GetProperty(cpFieldName);
                    if (cpProp != null)
                    {
                        var ccfg = cpProp.GetValue(this, null) as string;
                        // Only a null value falls back to the DomainField DisplayDefaultValue. An
                        // empty string that was stored stays as it is and is reported as empty.
                        if (ccfg == null)
                        {
                            var attr = cpProp.GetCustomAttributes(typeof(DomainFieldAttribute), true).FirstOrDefault() as DomainFieldAttribute;
                            if (attr != null)
                            {
                                ccfg = attr.DisplayDefaultValue.OrDefault("");
                            }
                        }
                        printerQueue.ColorProfileFileName = ccfg.OrDefault("");

                        // The callback writes the file name into the same property on every
                        // Citizen profile in the database, not just this instance.
                        printerQueue.SetColorProfile = iccFileName => SetColorProfile(iccFileName, cpFieldName);
                    }
                }

                yield return printerQueue;
            }
        }

        /// <summary>
        /// Gestisce la sospensione della stampa della linea in manuera specifica.
        /// </summary>
        /// <param name="orderLine"></param>
        /// <returns></returns>
        public override bool SuspendProcessingOrderLine(OrderLine orderLine)
        {
            var log = LogManager.GetLogger("CitizenOutputProfile_SuspendProcessingOrderLine");

            lock (OrderLine.OrderLinesToSuspend)
            {
                if (!OrderLine.OrderLinesToSuspend.Contains(orderLine.Oid))
                {
                    OrderLine.OrderLinesToSuspend.Add(orderLine.Oid);
                }
            }

            // A line that is already paused returns true right away, and
            // HasToResetSetMiniLabSerialNo is then left untouched.
            if (orderLine.IsPaused)
            {
                return true;
            }

            var allocs = orderLine.PrinterQueueDocuments.Where(x => x.GetPagesToPrint().Count > 0).ToList();
            var s = allocs.SelectMany(x => x.MultiSerialNumbers.OrDefault("").Split(',')).Where(x => x.HasContent()).ToList();
            if (s.Count > 0)
            {
                var ss = new List<CitizenPrinter>();
                if (ss.Count > 0)
                {
                    for (int i = 0; i < 45; i++)
                    {
                        log.Info("IsPrinting " + i);
                        if (ss.All(x => !x.IsPrinting()))
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                }
            }

            // This flag is set on every path that gets past the paused check, and the method
            // always returns true.
            orderLine.HasToResetSetMiniLabSerialNo = true;

            // The line is recorded in OrderLine.OrderLinesToSuspend before anything else, so it is
            // queued for suspension even when it is already paused. The Contains check keeps each
            // Oid in the list only once.
            return true;
        }

        /// <summary>
        /// Serve the bloccare/avvertire che il processing degli ordini su questo profilo di stampa non è corretto.
        /// </summary>
        /// <returns></returns>
        public override bool ThereAreIssuesOnPritingPrinters()
        {
            // Only printers currently in printing are checked. A serial that CitizenHelper no
            // longer knows is ignored rather than counted as an issue.
            var setMiniLabSerialNos = PrinterQueueDocument.GetInPrintingSerialNumbers(int.MaxValue);
            foreach (var serialNo in setMiniLabSerialNos)
            {
                var printer = CitizenHelper.GetPrinterBySerialNumber(serialNo);
                if (printer != null)
                {
                    // An unavailable printer or any recorded error is enough to report issues.
                    if (!printer.IsAvailable() || GetPrinterError(printer.SerialNumber).HasContent())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fa il wake up delle stampanti.
        /// </summary>
        public override void WakeUpPrinters()
        {
            // Listing the printers is the call that wakes them, so the result is deliberately
            // discarded.
            CitizenHelper.GetPrinters(CitizenPrinterType.All);
        }

        private static void SetColorProfile(string iccFileName, string fieldName)
        {
            // Every CitizenOutputProfile gets the new value in one unit of work, so they all share
            // one colour profile per field. fieldName must be a property of the profile type,
            // because the result of GetProperty is used without a check.
            using (var uow = new UnitOfWork())
            {
                foreach (var outputProfile in DomainHelper.GetOutputProfiles(uow).OfType<CitizenOutputProfile>())
                {
                    var outputProfileType = outputProfile.GetType();
                    var prop = outputProfileType.GetProperty(fieldName);
                    prop.SetValue(outputProfile, iccFileName, null);
                }
                uow.CommitChanges();
            }
        }

        private void FixChannels()
        {
            var ss = new List<Tuple<string, double, double>>();

            // Misure fissate per il canale 15x20.
            ss.Add(new Tuple<string, double, double>("15x20", 206.5, 156.3));

            foreach (var s in ss)
            {
                var channel = GetChannelByName(s.Item1);
                if (channel != null)
                {
                    // This overwrites whatever measures the channel has, and a missing channel is
                    // skipped.
                    channel.WidthInMm = s.Item2;
                    channel.HeightInMm = s.Item3;
                }
            }
        }

        private void GenerateOtherPaperMediaTypeChannels()
        {
            var mediaTypes = new PaperMediaType[] { PaperMediaType.Metallic };

            // The query is copied with ToList because GenerateChannel adds to Channels while the
            // loop runs. Only Normal channels are cloned, so the metallic copies are never cloned
            // again.
            foreach (var channel in Channels.Where(x => x.PaperMediaType == PaperMediaType.Normal).ToList())
            {
                if (!channel.IsDuplex && !channel.IsIDPhotoCard)
                {
                    foreach (var mediaType in mediaTypes)
                    {
                        // The name is the base name plus the media type, for example "10x15
                        // Metallic".
                        var name = channel.Name + " " + mediaType;
                        // These are copied into locals so the lambda keeps the current channel and
                        // media type. In C# 4 a foreach variable is shared across iterations.
                        var currentChannel = channel;
                        var currentMediaType = mediaType;
                        GenerateChannel(
                            name,
                            session =>
                            {
                                var result = currentChannel.Clone(false) as CitizenOutputProfileChannel;
                                // The clone does not keep the original's fixed printer, so
                                // metallic jobs are not tied to the printer of the normal channel.
                                result.FixedPrinter = null;
                                result.PaperMediaType = currentMediaType;
                                return result;
                            });
                    }
                }
            }
        }

        /// <summary>
        /// Restituisce il nome della colonna del profilo colore.
        /// </summary>
        /// <param name="printer"></param>
        /// <returns></returns>
        private string GetColorProfileFieldNameByPrinter(CitizenPrinter printer)
        {
            // The checks run in priority order. Metallic media picks the metallic profile for
            // DS620 and DS820. HDM media picks the PP profile for DS820, and HQL media picks the
            // PP profile for DP-QW410. Anything else falls through to the model's standard
            // profile. A model not listed returns null, and then no colour profile is reported.
            var printerPaperMediaType = printer.GetSupportedPaperMediaType();
            var mediaClass = printer.MediaClass;
            if (printerPaperMediaType == PaperMediaType.Metallic)
            {
                switch (printer.DeviceID)
                {
                    case CitizenDeviceIDs.DS620_DEF: return "DS620MMColorProfile";
                    case CitizenDeviceIDs.DS820: return "DS820MMColorProfile";
                    default: break;
                }
            }
            if (mediaClass == CitizenMediaClass.HDM)
            {
                switch (printer.DeviceID)
                {
                    case CitizenDeviceIDs.DS820: return "DS820PPColorProfile";
                    default: break;
                }
            }
            if (mediaClass == CitizenMediaClass.HQL)
            {
                switch (printer.DeviceID)
                {
                    case CitizenDeviceIDs.DP_QW410: return "DPQW410PPColorProfile";
                    default: break;
                }
            }

            switch (printer.DeviceID)
            {
                case CitizenDeviceIDs.DP_QW410: return "DPQW410ColorProfile";
                case CitizenDeviceIDs.CY: return "CYColorProfile";
                case CitizenDeviceIDs.DS620_DEF: return "DS620ColorProfile";
                case CitizenDeviceIDs.DS820: return "DS820ColorProfile";
                default: return null;
            }
        }
    }
}
