/*
 * Describes an output profile for a wireless print server reached over HTTP and a network share at
 * a configurable host. New profiles get default name, host, 300 dpi and a fixed set of channels,
 * one per print size. Reachability is tested with a short TCP probe on port 80. Refresh stores the
 * result in a static map shared by all instances and keyed by host, which channels read cheaply
 * through CachedCanConnectToTheHost. Printer statistics come from a JSON status file downloaded
 * from the host. The printer queue sees the host as a single printer that is ready or in error.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using Newtonsoft.Json;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.WPS {
    [CreableType("IXVONO Wireless Print Server")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class WPSOutputProfile : OutputProfile {
        /// <summary>
        /// Shared across all profile instances; two profiles with the same Host share one entry,
        /// and every access takes a lock on the dictionary because refreshes and availability
        /// checks may run concurrently.
        /// </summary>
        private static Dictionary<string, bool> hosts = new Dictionary<string, bool>();

        public WPSOutputProfile(Session session)
            : base(session) {
        }

        public override bool CanBePublished {
            get { return true; }
        }

		public override bool ComposeAllPagesBeforeProcess {
			get {
				return false;
			}
		}

        [NonPersistent]
        [DomainField("Host", DomainFieldType.String)]
        [Exportable]
        public String Host {
            // Host is kept as a custom property rather than its own column; it reads null until it
            // is set, and GetCustomFields exposes it.
            get { return GetCustomPropertyValue<String>("Host", null); }
            set { SetCustomPropertyValue<String>("Host", value); }
        }

        public override bool SupportsPrintingProgress {
            get { return false; }
        }

        /// <summary>
        /// Adds nothing when the host fails the connection probe; otherwise it adds one Printer
        /// element per printer in the status file, using the serial number as UniqueId and always
        /// reporting IsInError as false.
        /// </summary>
        public override void AddAdditionalPrintersToStats(XElement element) {
            WPSPrintersStatusResult result = GetWPSPrintersStatusResult();
            if (result == null)
                return;

            foreach (var printer in result.Printers) {
                XElement printerElement = new XElement("Printer");
                printerElement.SetAttributeValue("StatusDescription", printer.StatusString.ToUpper());
                printerElement.SetAttributeValue("LifeCount", printer.LifeCounter);
                printerElement.SetAttributeValue("Manufacturer", "IXVONO");
                printerElement.SetAttributeValue("MatteCount", printer.CounterM);
                printerElement.SetAttributeValue("MediaCount", printer.RemainingMedia);
                printerElement.SetAttributeValue("MediaSize", printer.ReadablePaperType);
                printerElement.SetAttributeValue("Model", printer.Name + " (WPS)");
                printerElement.SetAttributeValue("ReadableFirmwareVersion", printer.FirmwareVer);
                printerElement.SetAttributeValue("SerialNumber", printer.SerialNumber);
                printerElement.SetAttributeValue("UniqueId", printer.SerialNumber);
                printerElement.SetAttributeValue("RemainingPaper", string.Empty);
                printerElement.SetAttributeValue("IsInError", false);

                element.Add(printerElement);
            }
        }

		/// <summary>
		/// GenerateChannels is called last so the channels are created on a profile whose name and
		/// resolution are already set.
		/// </summary>
		public override void AfterConstruction() {
			base.AfterConstruction();

			this.Name = "WPS";
            this.Host = "192.168.43.1";
			this.DpiX = 300;
            this.DpiY = 300;

			GenerateChannels(null);
		}
		public override bool ApplyWhiteBorders() {
			return false;
		}
        /// <summary>
        /// Returns false until a Refresh has stored a result for the current Host, so a new or
        /// renamed host counts as unreachable until the next refresh.
        /// </summary>
        public bool CachedCanConnectToTheHost() {
            lock (hosts) {
                if (hosts.ContainsKey(Host))
                    return hosts[Host];
            }

            return false;
        }
        /// <summary>
        /// A live probe that may block for up to 300 ms per call; cached callers avoid paying it on
        /// every check.
        /// </summary>
        public bool CanConnectToTheHost() {
            return NetUtils.IsConnectionAvailable(Host, 80, TimeSpan.FromMilliseconds(300));
        }
		public override bool CanEnlarge() {
			return false;
		}
		public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2) {
			return true;
		}
		public override bool CanReduce() {
			return false;
		}

		/// <summary>
		/// Each channel name maps to a fixed print format and a single width and height in
		/// millimetres; the file argument is not used.
		/// </summary>
		public override void GenerateChannels(FileInfoEx file) {
			GenerateChannel("9x13", s => new WPSOutputProfileChannel(s, "3.5x5", 131.1, 92.1));
			GenerateChannel("5x15", s => new WPSOutputProfileChannel(s, "2x6", 156.1, 51.55));
			GenerateChannel("10x15", s => new WPSOutputProfileChannel(s, "4x6", 156.1, 105.0));
            GenerateChannel("4.5x6", s => new WPSOutputProfileChannel(s, "4.5x6", 116.0, 156.1));
			GenerateChannel("13x13", s => new WPSOutputProfileChannel(s, "5x5sq", 131.1, 130.4));
			GenerateChannel("15x15", s => new WPSOutputProfileChannel(s, "6x6sq", 156.1, 155.4));
			GenerateChannel("13x18", s => new WPSOutputProfileChannel(s, "5x7", 131.1, 181.0));
			GenerateChannel("15x20", s => new WPSOutputProfileChannel(s, "6x8", 156.1, 206.2));
			GenerateChannel("15x23", s => new WPSOutputProfileChannel(s, "6x9", 156.1, 232.0));
			GenerateChannel("10x20", s => new WPSOutputProfileChannel(s, "4x8", 207.3, 104.6));
			GenerateChannel("13x20", s => new WPSOutputProfileChannel(s, "5x8", 207.3, 130.0));
			GenerateChannel("20x20", s => new WPSOutputProfileChannel(s, "8x8sq", 207.3, 206.2));
			GenerateChannel("20x25", s => new WPSOutputProfileChannel(s, "8x10", 207.3, 257.0));
			GenerateChannel("20x30", s => new WPSOutputProfileChannel(s, "8x12", 207.3, 307.8));

		}

        public override string GetCustomFields() {
            return "Host";
        }

        /// <summary>
        /// Builds a UNC path to the host's hot folder share, which channel availability and page
        /// combines are looked up in.
        /// </summary>
        public string GetHotFolderPrintersDirectory() {
            return @"\\" + this.Host + @"\Hot Folder Printers";
        }

		public override Type GetOutputProfileChannelType() {
			return typeof(WPSOutputProfileChannel);
		}

		public override int GetOutputProfileTypePriority() {
			return 0;
		}

		public override IEnumerable<OutputProfileType> GetOutputProfileTypes() {
			yield return OutputProfileType.LocalPrinter;
		}

		public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey) {
			return new WPSProcessOrderEnvelopeJob(orderEnvelopeKey);
		}

        public String GetUrl(string page) {
            return "http://" + this.Host + "/" + page;
        }

        /// <summary>
        /// Returns null when the host is unreachable, which AddAdditionalPrintersToStats treats as
        /// having no printers; the status text is parsed as JSON into the result type.
        /// </summary>
        public WPSPrintersStatusResult GetWPSPrintersStatusResult() {
            if (!CanConnectToTheHost())
                return null;

            using (WebClient webClient = new WebClient()) {
                var result = webClient.DownloadString(GetUrl("html/printer_status.txt"));

                return JsonConvert.DeserializeObject<WPSPrintersStatusResult>(result);
            }
        }

        /// <summary>
        /// Runs the live probe and stores its result for this host, which is the only place the
        /// shared cache is written.
        /// </summary>
        public override void Refresh() {
            base.Refresh();

            lock (hosts) {
                hosts[Host] = CanConnectToTheHost();
            }
        }

        /// <summary>
        /// Reports the host as one queue printer with unknown remaining prints (-1); status is set
        /// to Ready, then switched to Error when the live probe fails.
        /// </summary>
        public override IEnumerable<PrinterQueuePrinter> RefreshPrinterQueuePrinterRegistry(PrinterQueuePrinterRegistry registry) {
            var printer = registry.GetOrCreatePrinterQueuePrinter(Host, string.Empty);
            printer.RemainingPrints = -1;
            printer.PaperRemaining = string.Empty;
            printer.MediaSize = string.Empty;
            printer.OutputProfileKey = this.Oid;
            printer.OutputProfileChannelParameter = string.Empty;
            printer.ErrorDescription = string.Empty;
            printer.Status = PrinterQueuePrinterStatus.Ready;

            if (!CanConnectToTheHost())
                printer.Status = PrinterQueuePrinterStatus.Error;

            yield return printer;
        }
	}
}
