/*
 * Drives a printer through ShinkoPrintLibrary as an output profile. RefreshInternal opens the
 * driver when needed, selects the configured printer and records its error code. ExportOrder
 * prints an order line by line: each image is resized to the printer's print size, saved as a
 * temporary JPEG, converted to a raw data file and sent with the line quantity. Fixed sleeps and
 * refreshes between prints catch errors. Products are matched to the printer by comparing their
 * PaperSize code with the installed paper name.
 */
using System;
using System.Collections;
using System.Text;	
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using ValnoRa.Common;

using DevExpress.Xpo;
using ValnoRa.DiLand.Domain;
using ValnoRa.Extensions.Atalasoft.DotImage;
using ValnoRa.DiLand;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace ValnoRa.DiLand.OutputProfiles.Shinko {
	[OutputProfile(typeof(ShinkoOutputProfileDescriptor))]
	public class ShinkoOutputProfile : OutputProfile {
		private ShinkoPrintLibrary printer = null;
		private int printerId = 0;
		/// <summary>
		/// Shared between refreshes; when false, the next RefreshInternal calls
		/// ShinkoPrintLibrary.Open before selecting the printer.
		/// </summary>
		private bool opened = false;

		public ShinkoOutputProfile(string name, Hashtable customProperties) : base(name, customProperties) {
			printer = new ShinkoPrintLibrary();
			// A missing PrinterId yields 0, which RefreshInternal treats the same as 1.
			printerId = DictionaryHelper.GetInteger(customProperties, "PrinterId", 0);
		}

		/// <summary>
		/// Collapses the driver's busy, mode and connection codes into the single family code 1300.
		/// Any other code, including unlisted ones, maps to 0.
		/// </summary>
		protected override int GetFamilyErrorCode(long errorCode) {
			switch(errorCode) {
				case 1000: // WM_PRNLIB_DLLBUSY
				case 1002: // WM_PRNLIB_NOTARGETFLASH
				case 1003: // WM_PRNLIB_NOTARGETIMAGE
				case 1004: // WM_PRNLIB_FLASHREADMODE
				case 1005: // WM_PRNLIB_FLASHWRITEMODE
				case 1006: // WM_PRNLIB_IMAGEREADMODE
				case 1008: // WM_PRNLIB_IMAGEWRITEMODE
				case 1010: // WM_PRNLIB_NOTTRANSTEND
				case 1011: // WM_PRNLIB_NOIMAGEADRESS
				case 1501://WM_PRNLIB_MF_NOCREATE_SP
				case 2000://WM_PRNLIB_DP_CONNECTING
				case 2301://WM_PRNLIB_DP_BUSY_COMMAND
				case 2305:
				case 2306:
				case 2307:
				case 2309:
				case 2401://WM_PRNLIB_DP_ERR_COMMAND_SCSTATUS
				case 2402://WM_PRNLIB_DP_ERR_COMMAND_WRITEBUFFER
				case 2403://WM_PRNLIB_DP_ERR_COMMAND_READBUFFER
				case 2500://WM_PRNLIB_DP_ERR_UNMATCH_DATA
				case 2504:
				case 2600:
					return 1300;//Stampante non disponibile
			}
			return 0;//Assenza di errori
		}

		protected override string GetErrorDescription(long errorCode) {
			return ShinkoPrintLibrary.GetStatusMeaning(Convert.ToUInt16(errorCode));
		}

		protected override void RefreshInternal() {

			if(!opened) {
				ushort drvStatus = 0;
				if(!ShinkoPrintLibrary.Open(ref drvStatus) && drvStatus != 0) {
					this.RegisterError(drvStatus);
					return;
				}
				opened = true;
			}

			byte[] printerNos = ShinkoPrintLibrary.ListupPrinters();
			// PrinterId is 1-based, so 3 selects printerNos[2], while 0 (the default when unset)
			// also selects the first entry.
			int index = printerId == 0 ? 0 : printerId - 1;
			ushort status = 0;
			ShinkoPrintLibrary.SelectPrinter((byte)printerNos.GetValue(index), ref status);

			printer.Refresh();

			this.RegisterError(printer.ErrorCode);
			// Closing after a connecting error clears opened, so the next refresh calls Open
			// again.
			if(opened && printer.ErrorCode == 2000/*WM_PRNLIB_DP_CONNECTING*/) {
				ShinkoPrintLibrary.Close();
				opened = false;
			}
		}

		/// <summary>
		/// A product is available only when the base check passes and its PaperSize equals the
		/// paper the printer reports as installed. An empty PaperSize makes it unavailable.
		/// </summary>
		public override bool IsProductAvailable(Hashtable customProperties) {
			bool result = base.IsProductAvailable(customProperties);
			
			if(result) { 
				string size = DictionaryHelper.GetString(customProperties, "PaperSize", "");
				if(size != "") {
					return size == printer.InstalledPaperName;
				}
			}
			return false;
		}
		
		public override int GetRemainingPrints() {
			return printer.RemainingPrints;
		}

		/// <summary>
		/// Ignores the product and returns the same count as GetRemainingPrints.
		/// </summary>
		public override int GetProductRemainingPrints(Hashtable customProperties) {
			return printer.RemainingPrints;
		}


		private void Log(string s) {
		}



		public override void ExportOrder(Session session, string orderId) {
			Log("inizio");
			Order order = session.GetObjectByKey(typeof(Order), new Guid(orderId)) as Order;
			if(order != null) {
				int printCounter = 0;
				try { 
					// Opens the driver if needed and selects the printer before the first line is
					// processed.
					Refresh();

					int orderlineCount = 0;

					foreach(OrderLine line in order.GetOrderLines()) {
						if(Stopped) {
							IsExportOrderHalted = true;
							break;
						}
						orderlineCount++;
						Application.DoEvents();
						AtalaImage image = null;
						try {
							string imagePath = line.Prepare();
							image = DotImageHelper.PrepareImage(imagePath, printer.ImagePrintSize.Width, printer.ImagePrintSize.Height, false, true, true);
						} catch {
							// A line whose image cannot be prepared is skipped and adds nothing to
							// printCounter.
							continue;
						}	
						Log("immagine creata");
						try {
							string jpgPath = System.IO.Path.GetTempFileName();
							try { 
								image.Save(jpgPath, new JpegEncoder(Settings.Current.JpegQuality), null );
								string dataPath = System.IO.Path.GetTempFileName();
								try {
									ShinkoPrintLibrary.ConvertJpegToRaw(jpgPath, dataPath);
									Log("immagine convertita");
									Log("waitUntilPrinter n. " + orderlineCount);
									printer.WaitUntilPrinterReady();

									printer.Print(dataPath, (ushort)line.Quantity);
									int printError = printer.ErrorCode;
									Log("mandata in stampa");
									// Waits 15 seconds per copy before refreshing the status; for
									// example, a quantity of 3 waits 45 seconds.
									Thread.Sleep(15000 * line.Quantity);
									Refresh();
									// An error found by the refresh takes precedence. The code
									// returned by Print is registered only when the refresh
									// reported none.
									if(!HasErrors && printError != ShinkoPrintLibrary.kRESULT_NOERROR)
										this.RegisterError(printError);
									if(HasErrors) {
										Log("errore durante la stampa");
										break;
									}
									// Counted only after the line finished without errors, so the
									// line that stops the loop is not included.
									printCounter += line.Quantity;
									Log("printCounter aggiornato a " + printCounter);
								} finally {
									CommonHelper.ForceDeleteFile(dataPath);
								}
							} finally {
								CommonHelper.ForceDeleteFile(jpgPath);
							}
						} finally {
							image.Dispose();
							image = null;
						}
					}
					Log("inizio attesa ultima stampa");
					Thread.Sleep(15000);
					printer.WaitUntilPrinterReady();
					Log("fine stampa");
				} finally {
					// Runs even when printing throws or stops early, so the order stores the
					// copies counted up to that point.
					order.DonePrints = printCounter;
					order.Save();
				}
			}
		}

		private ProfileProductInfo GetProduct(string description, int height, int width, int pixelHeight, int pixelWidth, string format) {
			// Every product passes the same two 300 values. The PaperSize code is what
			// IsProductAvailable compares with printer.InstalledPaperName, and it matches one of
			// the descriptor's PaperSize options.
			ProfileProductInfo prod = new ProfileProductInfo(description, 300, 300, height, width, pixelHeight, pixelWidth);
			prod.CustomProps.Add("PaperSize", format);
			return prod;
		}

		public override ProfileProductInfo[] GetProfileProducts(string path) {
			ProfileProductInfo[] products = new ProfileProductInfo[3];
			//10x15
			products[0] = GetProduct("10x15", 105, 156, 1240, 1844, "4x6");
			//13x18
			products[1] = GetProduct("13x18", 131, 181, 1548, 2140, "2L");
			//15x23
			products[2] = GetProduct("15x23", 156, 232, 1844, 2740, "6x9");
			return products;
		}
		
		public override int DefaultPrintType() {
			return 2;
		}
	}
}
