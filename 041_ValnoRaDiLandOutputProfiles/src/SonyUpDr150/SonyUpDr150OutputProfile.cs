/*
 * Drives a printer through a native control API: it reports status and remaining prints, decides
 * which paper products fit the loaded media, and prints an order's images. ExportOrder turns each
 * order line's image into a raw RGB file and enqueues its path once per copy. Meanwhile a
 * background thread, PrintImagesProc, takes one or two paths at a time and hands them to
 * PrintPendingImages, which loads the bytes into unmanaged memory and sends them to the printer.
 * The two threads share rawsToPrint and noOfImagesPerPage under syncObject and signal each other
 * through two manual-reset events. Several checks read the cached printerStatus, so a CheckStatus
 * call must have filled it first.
 */
using System;
using static ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150;
using System.Drawing;
using System.IO;
using System.Collections;
using ValnoRa.DiLand.Domain;
using DevExpress.Xpo;
using ValnoRa.Common;
using Atalasoft.Imaging;
using ValnoRa.DiLand;
using ValnoRa.Extensions.Atalasoft.DotImage;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections.Generic;

namespace ValnoRa.DiLand.OutputProfiles.SonyUpDr150
{
	/// <summary>
	/// Summary description for SonyUpDr150OutputProfile.
	/// </summary>
	[OutputProfile(typeof(SonyUpDr150OutputProfileDescriptor))]
	public sealed partial class SonyUpDr150OutputProfile:OutputProfile
	{
		/// <summary>
		/// Paper-size keys stored in each product's "PaperSize" custom property;
		/// GetImageSizeByPaperSize, IsHalfMode and IsProductAvailable compare against these exact
		/// strings.
		/// </summary>
		const string PAPERSIZE_3_5x5="3.5x5";
		const string PAPERSIZE_5x7="5x7";
		const string PAPERSIZE_4x6="4x6";
		const string PAPERSIZE_6x8="6x8";
		
		/// <summary>
		/// Subtracted from the printer's remaining ribbon count in GetRemainingPrints, e.g. 50
		/// reported gives 48.
		/// </summary>
		const int RIBBON_LIMIT = 2;

		/// <summary>
		/// Milliseconds CheckStatusAndSolveProblems sleeps between retries while the head status
		/// flag is set; CHECKSTATUS_PAUSE is the poll interval in WaitEndOfPrint.
		/// </summary>
		const int HEADSTATUS_PAUSE = 10000;
		const int CHECKSTATUS_PAUSE = 200;

		/// <summary>
		/// Set once either API connects in RefreshInternal; nothing in this class clears it.
		/// </summary>
		private bool connected=false;
		private ISonyUpDrApi printerApi=new SonyUpDr150Api();
		private IntPtr outputPoint=IntPtr.Zero;
		/// <summary>
		/// Filled by CheckStatus; GetStatusResult, IsHalfMode, IsProductAvailable and
		/// GetRemainingPrints read it without refreshing, so their answers are only as current as
		/// the last status call.
		/// </summary>
		private PRINTERSTATUS printerStatus;

		/// <summary>
		/// Guards rawsToPrint and noOfImagesPerPage, which ExportOrder and the print thread both
		/// touch.
		/// </summary>
		private object syncObject=new object();
		private Queue rawsToPrint=new Queue();
		/// <summary>
		/// eventTerminate is set by the print thread whenever it exits; eventRawsTerminated is set
		/// by ExportOrder once no more paths will be enqueued.
		/// </summary>
		private ManualResetEvent eventTerminate;
		private ManualResetEvent eventRawsTerminated;
		/// <summary>
		/// Images printed so far, added to by the print thread and stored on the order after
		/// ExportOrder has waited for that thread.
		/// </summary>
		private int donePrints;
	
		private int printerId=1;
		/// <summary>
		/// Only matters in half mode; see RequestEvenImages.
		/// </summary>
		private bool evenCopies=false;

		/// <summary>
		/// Per-order settings chosen in ExportOrder from the first order line's product properties.
		/// </summary>
		private string paperSize;
		private bool halfMode;
		/// <summary>
		/// 2 in half mode, 1 otherwise; the print thread lowers it to 1 for a lone last image.
		/// </summary>
		private int noOfImagesPerPage;

		/// <summary>
		/// Reads PrinterId (default 1) and EvenCopies (default false) from the profile's custom
		/// properties.
		/// </summary>
		public SonyUpDr150OutputProfile(string name,Hashtable customProperties):base(name,customProperties)
		{
			// Lettura proprietà custom
			printerId=DictionaryHelper.GetInteger(customProperties,"PrinterId",1);
			evenCopies=DictionaryHelper.GetBoolean(customProperties,"EvenCopies",false);
		}

		protected override int GetFamilyErrorCode(long errorCode)
		{
			// Any positive native code maps to family 1300; zero and negative codes map to 0.
			return errorCode>0x0?1300:0x0;
		}

		protected override string GetErrorDescription(Int64 errorCode)
		{
			// Maps native result codes to text; codes not listed, such as 0, return null.
			switch(errorCode)
			{
				case 0x64: return "Failed to open port";
				case 0x65: return "Failed to write data to printer";
				case 0x66: return "Failed to load data from printer";
				case 0x67: return "Failed to create event";
				case 0x68: return "Event is in signal state and does not finish";
				case 0x69: return "It is not the OS environment which can be performed";
				case 0xC8: return "Thre is no specified printer.";
				case 0xCA: return "Failed to get status";
				case 0xCB: return "Failed to initialize printer";
				case 0xCC: return "Failed to set mode";
				case 0xCD: return "Failed to create thread";
				case 0xCE: return "Failed to start printing";
				case 0xCF: return "Failed to create/open the file";
				case 0xD0: return "Invalid function for this printer is called";
				case 0xD1: return "Printing is aborted by user";
				case 0xD3: return "No image data";
				case 0xD4: return "The function available only while printing is used";
				case 0xD5: return "Data transfer is aborted by user";
				case 0x1F4: return "Image data is transferred successfully";
				case 0x1F5: return "Printing yellow data is completed";
				case 0x1F6: return "Printing magenta data is completed";
				case 0x1F7: return "Printing cyan data is completed";
				case 0x1F8: return "Printing lamination data is completed";
				case 0x1FA: return "This printer does not support this function";
				case 0x1FB: return "Head is in good condition for printing";
				case 0x258: return "Motor trouble occurred";
				case 0x259: return "Paper tray out";
				case 0x25A: return "Door open";
				case 0x25B: return "Paper cover out";
				case 0x25C: return "Ribbon cassette out";
				case 0x25D: return "Paper end";
				case 0x25F: return "Ribbon end";
				case 0x260: return "Paper jamming";
				case 0x261: return "Media mismatch";
				case 0x262: return "Stopped by key";
				case 0x263: return "Head over heat";
				case 0x264: return "Wrong ribbon";
				case 0x265: return "Feeding";
				case 0x266: return "Platen cover open";
				case 0x267: return "Paper load error";
				case 0x268: return "Paper eject error";
				case 0x2BC: return "Operation is aborted because it is printing";
				case 0x2BE: return "Printer is off line";
				case 0x2BF: return "Printer is not powered on";
				case 0x2C0: return "Printer is not connected";
				case 0x2C1: return "Paper/ribbon end or printer is not powered on";
				case 0x2C2: return "Can not transfer data";
				case 0x2C3: return "Invalid command";
				case 0x2C4: return "Invalid printing size is set";
				case 0x2C5: return "Unavailable command for the current printer status";
				case 0xffff: return "Unknown error";
				
			}
			return null;
		}

		/// <summary>
		/// Pixel size of the raw image for each paper key, width by height, e.g. "4x6" gives 2048
		/// by 1382; an unknown or empty key gives Size.Empty.
		/// </summary>
		private Size GetImageSizeByPaperSize(string paperSize)
		{
			switch(paperSize)
			{
				case PAPERSIZE_3_5x5: return new Size(1728,1210);
				case PAPERSIZE_4x6: return new Size(2048,1382);
				case PAPERSIZE_5x7: return new Size(1728,2380);
				case PAPERSIZE_6x8: return new Size(2048,2724);
			}
			return Size.Empty;
		}

		/// <summary>
		/// Builds the control block for InitializePrinter. Only width, height and cut mode vary: in
		/// half mode a single image gets cut mode 1 and two images get cut mode 2, otherwise cut
		/// mode is 0.
		/// </summary>
		private PRNCTRLINFO GetPrinterInfo(string paperSize, int count)
		{
			PRNCTRLINFO prnCtrlInfo=new PRNCTRLINFO();

			prnCtrlInfo.wDataType		=	2;
			prnCtrlInfo.wLaminate		=	0x0001;
			prnCtrlInfo.wPrintSpeed		=	0;
			prnCtrlInfo.wRoll			=	0;

			prnCtrlInfo.wXStart			=	0x0000;
			prnCtrlInfo.wYStart			=	0x0000;
			prnCtrlInfo.wLaminateType	=	0; 
			prnCtrlInfo.bSplit			=	0x00;
			Size printSize=GetImageSizeByPaperSize(paperSize);
			
			// Convert.ToUInt16 throws OverflowException outside 0 to 65535; the sizes from
			// GetImageSizeByPaperSize are in range, and Size.Empty gives 0 by 0.
			prnCtrlInfo.wWidth			=	Convert.ToUInt16(printSize.Width);
			prnCtrlInfo.wHeight			=	Convert.ToUInt16(printSize.Height);
			
			if(halfMode)
			{
				if(count==1)
					prnCtrlInfo.wCutMode=1;
				else
					prnCtrlInfo.wCutMode=2;
			}
			else
				prnCtrlInfo.wCutMode=0;

			return prnCtrlInfo;
		}

		/// <summary>
		/// Reads the whole file into a byte array and copies it into newly allocated unmanaged
		/// memory, returning the pointer and its length. The caller owns that memory and must
		/// release it with Marshal.FreeHGlobal, as PrintPendingImages does in a finally block.
		/// </summary>
		private IntPtr GetImageData(string path,out int length)
		{
			long totalLen=new FileInfo(path).Length;
			byte[] allbytes=new byte[totalLen];

			using(FileStream fs=File.OpenRead(path))
			{
				// Reads one byte at a time until ReadByte returns -1 at end of stream.
				int value=fs.ReadByte();
				int i=0;
				while(value!=-1)
				{
					allbytes[i]=Convert.ToByte(value);
					i++;
					value=fs.ReadByte();
				}
			}

			length=allbytes.Length;

			IntPtr ptrImageData=Marshal.AllocHGlobal(length);
			Marshal.Copy(allbytes,0,ptrImageData,length);
			return ptrImageData;
		}

		
		/// <summary>
		/// Writes pixels row by row, left to right, as three bytes R, G, B with no header or
		/// padding, so a 1728 by 1210 image gives 1728 × 1210 × 3 = 6,272,640 bytes.
		/// </summary>
		private void ConvertImageToRaw(AtalaImage img,string rawPath)
		{
			// File.OpenWrite does not truncate an existing file; GetRawFilePath deletes the temp
			// file before calling this, so the bytes go into a fresh file.
			using(FileStream fs=File.OpenWrite(rawPath))
				for(int y=0;y<img.Height;y++)
					for(int x=0;x<img.Width;x++)
					{
						Color color=img.GetPixelColor(x,y);
						fs.WriteByte(color.R);
						fs.WriteByte(color.G);
						fs.WriteByte(color.B);
					}
		}

		/// <summary>
		/// Fits the prepared image to imageSize and stores it as a raw RGB file at a new temp path.
		/// FitImage frames the image, any other print type fills the area, and best fit is on in
		/// both cases. Any exception yields null, and ExportOrder then skips that order line.
		/// </summary>
		private string GetRawFilePath(string imageToPrint,Size imageSize, PrintType printType)
		{
			try
			{
				// GetTempFileName creates an empty file to reserve a unique name; it is deleted so
				// ConvertImageToRaw creates the file anew.
				string rawPath=Path.GetTempFileName();
				CommonHelper.ForceDeleteFile(rawPath);

				bool framed=(printType==PrintType.FitImage);
				bool filled=!framed;
				bool bestFit=true;
				
				using(AtalaImage tmp=DotImageHelper.PrepareImage(imageToPrint,imageSize.Width,imageSize.Height,framed,bestFit,filled))
				{
					// 32-bit CMYK images are converted to 24-bit BGR before the bytes are written;
					// other formats are read as they are.
					if(tmp.PixelFormat==Atalasoft.Imaging.PixelFormat.Pixel32bppCmyk)
						using(Atalasoft.Imaging.AtalaImage colorImage=tmp.GetChangedPixelFormat(Atalasoft.Imaging.PixelFormat.Pixel24bppBgr))
							ConvertImageToRaw(colorImage,rawPath);
					else
						ConvertImageToRaw(tmp,rawPath);
				}

				return rawPath;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Polls status until the result is something other than ERROR_HEADSTATUS, sleeping 10
		/// seconds between polls, and returns that result, which may be success or another error;
		/// there is no retry limit.
		/// </summary>
		private uint CheckStatusAndSolveProblems()
		{
			uint dwPrintResult=0xffff;

			do
			{
				dwPrintResult=CheckStatusAndGetResult();
				if(dwPrintResult==ERROR_HEADSTATUS)
					Thread.Sleep(HEADSTATUS_PAUSE);
			}while(dwPrintResult==ERROR_HEADSTATUS);
			return dwPrintResult;
		}

		/// <summary>
		/// Polls every 200 ms until CheckStatus fails or reports the printer is no longer printing,
		/// returning 0 in the latter case or the failing code. PrintPendingImages calls it after
		/// sending data and before Print, so a previous job finishes first.
		/// </summary>
		private uint WaitEndOfPrint()
		{
			uint exitCode=0x0;
			while(exitCode==0x0)
			{
				Thread.Sleep(CHECKSTATUS_PAUSE);
				exitCode=printerApi.CheckStatus(outputPoint,ref printerStatus);
				if(exitCode==0x0 && !printerStatus.fPrinting)
					break;
			}
			return exitCode;
		}

		/// <summary>
		/// Turns the cached status flags into one code, checking in a fixed order and returning the
		/// first flag set, e.g. door open and paper end together give ERROR_DOOROPEN; with no flag
		/// set it returns ERROR_SUCCESS.
		/// </summary>
		private uint GetStatusResult()
		{
			if(printerStatus.Status1.fMotorTrouble)
				return ERROR_MOTORTROUBLE;
			
			if(printerStatus.Status1.fDoorOpen)
				return ERROR_DOOROPEN;
			
			if(printerStatus.Status1.fRibbonCasetteOut)
				return ERROR_CASETTEOUT;

			if(printerStatus.Status1.fPaperEnd)
				return ERROR_PAPEREND;

			if(printerStatus.Status1.fRibbonEnd)
				return ERROR_RIBBONEND;

			if(printerStatus.Status1.fJamming)
				return ERROR_JAMMING;

			if(printerStatus.Status1.fMediaMismatch)
				return ERROR_MEDIAMISMATCH;
			
			if(printerStatus.Status2.fStopByKey)
				return ERROR_STOPBYKEY;

			if(printerStatus.Status2.fHeadStatus)
				return ERROR_HEADSTATUS;

			if(printerStatus.Status2.fRibbonError)
				return ERROR_RIBBONERROR;

			if(printerStatus.Status2.fPaperloadError)
				return ERROR_PAPERLOAD;

			return ERROR_SUCCESS;
		}

		/// <summary>
		/// Refreshes printerStatus; a failing call returns its own code, otherwise GetStatusResult
		/// interprets the flags.
		/// </summary>
		private uint CheckStatusAndGetResult()
		{
			uint exitCode=printerApi.CheckStatus(outputPoint,ref printerStatus);
			if(exitCode==0x0)
				exitCode=GetStatusResult();
			return exitCode;
		}

		/// <summary>
		/// Half mode holds only for a 3.5x5 product on hardware paper code 7 or a 4x6 product on
		/// code 8, read from the cached status; a missing PaperSize gives the empty string and
		/// false.
		/// </summary>
		private bool IsHalfMode(Hashtable customProperties)
		{
			string paper=DictionaryHelper.GetString(customProperties,"PaperSize",string.Empty);
			int hwPaper=printerStatus.PaperType.bPaperSize;

			if(paper==PAPERSIZE_3_5x5 && hwPaper==7)
				return true;

			if(paper==PAPERSIZE_4x6 && hwPaper==8)
				return true;
				
			return false;
		}

		#region IOutputProfile Membri di
		/// <summary>
		/// Connects on first use by trying the UP-DR150 API and then the UP-DR200 API, registering
		/// 0x2C0 (printer is not connected) if both fail; once connected it registers the current
		/// status result.
		/// </summary>
		protected override void RefreshInternal()
		{
			uint errorCode=0x0;

			if(!connected)
			{
				if(ConnectToPrinter(new SonyUpDr150Api()))
					connected=true;
				else if(ConnectToPrinter(new SonyUpDr200Api()))
					connected=true;
				else
					errorCode=0x2C0;
			}

			if(connected)
				errorCode=CheckStatusAndGetResult();

			RegisterError(errorCode);
		}

		public override int GetRemainingPrints()
		{			
			// Can be negative when fewer than two ribbons remain, e.g. 1 gives -1.
			return (int)printerStatus.wRemainingRibbon-RIBBON_LIMIT;
		}

		public override int GetProductRemainingPrints(Hashtable customProperties)
		{
			int remainingPrints=GetRemainingPrints();
			//In half mode, 1 ribbon is used for 2 images
			bool halfMode=IsHalfMode(customProperties);
			
			// e.g. 48 remaining becomes 96 printable images.
			if(halfMode)
				return remainingPrints*2;
			
			return remainingPrints;
		}

		/// <summary>
		/// Available only if the base check passes, a paper size is named and it fits the loaded
		/// media: code 5 takes 3.5x5, 6 takes 4x6, 7 takes 3.5x5 or 5x7, 8 takes 4x6 or 6x8. Any
		/// other code, or an empty PaperSize, gives false.
		/// </summary>
		public override bool IsProductAvailable(Hashtable customProperties)
		{
			bool available=base.IsProductAvailable(customProperties);

			if(available)
			{
				string paper=DictionaryHelper.GetString(customProperties,"PaperSize",string.Empty);
				
				if(paper!=string.Empty)
				{
					int hwPaper=printerStatus.PaperType.bPaperSize;
					switch(hwPaper)
					{
						case 5: return paper==PAPERSIZE_3_5x5;
						case 6: return paper==PAPERSIZE_4x6;
						case 7: return paper==PAPERSIZE_3_5x5 || paper==PAPERSIZE_5x7;
						case 8: return paper==PAPERSIZE_4x6 || paper==PAPERSIZE_6x8;
					}	
				}
			}

			return false;
		}

		public override int DefaultPrintType()
		{
			return (int)PrintType.FitImage;
		}

		/// <summary>
		/// Tags the product with its paper key so later calls read "PaperSize" back from its custom
		/// properties.
		/// </summary>
		private ProfileProductInfo GetProduct(string description,int height,int width,int pixelHeight,int pixelWidth,string format)
		{
			ProfileProductInfo product=new ProfileProductInfo(description,334,334,height,width,pixelHeight,pixelWidth);
			product.CustomProps.Add("PaperSize",format);
			return product;

		}

		public override ProfileProductInfo[] GetProfileProducts(string path)
		{
			ProfileProductInfo[] products=new ProfileProductInfo[4];

			products[0]=GetProduct("9x13",92,130,1210,1709,PAPERSIZE_3_5x5);
			products[1]=GetProduct("10x15",105,156,1381,2051,PAPERSIZE_4x6);
			products[2]=GetProduct("13x18",130,181,1709,2380,PAPERSIZE_5x7);
			products[3]=GetProduct("15x20",156,207,2051,2722,PAPERSIZE_6x8);

			return products;
		}

		public override bool SupportsFitAndFill()
		{
			return true;
		}

		/// <summary>
		/// Even image counts are requested only when EvenCopies is on and the product runs in half
		/// mode, where images are printed in pairs.
		/// </summary>
		public override bool RequestEvenImages(Hashtable customProperties)
		{
			return this.evenCopies && IsHalfMode(customProperties);
		}

		#endregion IOutputProfile Membri di

		#region OutputProfile overrided methods

		/// <summary>
		/// Print-thread body. It reserves the printer, then repeatedly takes noOfImagesPerPage
		/// paths from the queue and prints them until ExportOrder has signalled the end and the
		/// queue can no longer fill a page. The end flag is read before draining, so one more pass
		/// runs after it is set and picks up images queued before the signal. It returns early when
		/// the profile is stopped or a session fails, releases the printer if reserved, and sets
		/// eventTerminate in every case.
		/// </summary>
		private void PrintImagesProc()
		{
			try
			{
				uint errorCode=printerApi.ReservePrinter(outputPoint);
				
				if(errorCode==0x0)
				{
					try
					{
						bool finished;
						do
						{
							finished=eventRawsTerminated.WaitOne(0,false);
							
							while(true)
							{
								if(base.Stopped)
								{
									base.IsExportOrderHalted=true;
									return;
								}

								IList rawsToPrintInSession=new ArrayList();
								bool ioblocks=false;

								lock(syncObject)
								{
									// With two per page, a single image left after the end signal
									// would never fill a page, so it prints alone, e.g. 5 copies
									// in half mode print as 2, 2 and 1.
									if(finished && rawsToPrint.Count==1)
										noOfImagesPerPage=1;

									if(rawsToPrint.Count>=noOfImagesPerPage)
									{
										for(int i=0;i<noOfImagesPerPage;i++)
											rawsToPrintInSession.Add(rawsToPrint.Dequeue());
										ioblocks=true;
									}
								}

								//Exit waititng IO blocks
								if(!ioblocks)
									break;

								// A result of 0 means the session failed and was stopped, so the
								// thread exits and the remaining paths stay queued until
								// ExportOrder clears them.
								int localPrints=PrintPendingImages(rawsToPrintInSession);

								if(localPrints==0)
									return;
								else
									donePrints+=localPrints;
							}
						}while(!finished);
					}
					finally
					{
						errorCode=printerApi.ReleasePrinter(outputPoint);
					}
				}
			}
			finally
			{
				eventTerminate.Set();
			}
		}

		/// <summary>
		/// Prints one session of one or two raw files: waits out head-status errors, sends the
		/// control block, copies each file to the printer and, once the printer is idle, starts
		/// printing. Returns the image count on success; on any error code or exception it calls
		/// StopPrint and returns 0.
		/// </summary>
		private int PrintPendingImages(IList rawsToPrintInSession)
		{
			uint errorCode=CheckStatusAndSolveProblems();
			if(errorCode==0x0)
			{
				try
				{
					if(rawsToPrintInSession.Count>0)
					{
						PRNCTRLINFO printerInfo=GetPrinterInfo(paperSize,rawsToPrintInSession.Count);

						errorCode=printerApi.InitializePrinter(outputPoint,ref printerInfo);
						if(errorCode==0x0)
						{
							// Each file's unmanaged buffer is freed right after SetPrintData, and
							// the first failing transfer ends the loop.
							foreach(string rawPath in rawsToPrintInSession)
							{
								int imageLength;
								IntPtr imageData=GetImageData(rawPath,out imageLength);

								try
								{
									errorCode=printerApi.SetPrintData(outputPoint,imageData,(uint)imageLength);
									if(errorCode!=0x0)
										break;
								}					
								finally
								{
									Marshal.FreeHGlobal(imageData);
								}
							}

							if(errorCode==0x0)
							{
								errorCode=WaitEndOfPrint();
								if(errorCode==0x0)
									errorCode=printerApi.Print(outputPoint);
							}
						}
					}
				}
				catch
				{
					errorCode=ERROR_UNKNOWN;
				}
			}

			if(errorCode==0x0)
				return rawsToPrintInSession.Count;
			else
			{
				printerApi.StopPrint(outputPoint);
				return 0;
			}
		}

		/// <summary>
		/// Loads the order by id and, if the status is clean, starts the print thread, then
		/// prepares each order line, converts it to a raw file and enqueues it once per copy. The
		/// finally block signals end of input, waits for the print thread, deletes the raw files,
		/// clears the queue and saves the printed count; a missing order returns before any of
		/// this.
		/// </summary>
		public override void ExportOrder(Session session, string orderId)
		{
			Order order=session.GetObjectByKey(typeof(Order),new Guid(orderId)) as Order;
			if(order==null)
				return;

			eventTerminate=new ManualResetEvent(false);
			eventRawsTerminated=new ManualResetEvent(false);
			donePrints=0;
			ArrayList rawFiles=new ArrayList();
			bool printThreadStarted=false;

			try
			{
				this.Refresh();
				// Interprets the cached status flags; any error skips printing, and the finally
				// block then saves 0 printed images.
				uint errorCode=GetStatusResult();
				
				if(errorCode==0x0)
				{
					Product product=order.Product;
					// Paper size and half mode come from the first order line's product and apply
					// to every line of the order.
					OrderLine orderLine=order.OrderLines[0] as OrderLine;
					Hashtable productProps=orderLine.ProductOutputProfile.CustomProperties;
					paperSize=DictionaryHelper.GetString(productProps,"PaperSize",string.Empty);
					halfMode=IsHalfMode(productProps);
					noOfImagesPerPage=(halfMode)?2:1;
					Size printSize=GetImageSizeByPaperSize(paperSize);

					//thread di stampa
					Thread printThread=new Thread(new ThreadStart(this.PrintImagesProc));
					// A background thread does not keep the process alive; it runs below normal
					// priority.
					printThread.Priority=ThreadPriority.BelowNormal;
					printThread.IsBackground=true;
					printThread.Start();
					printThreadStarted=true;
			
					foreach(OrderLine line in order.GetOrderLines())
					{
						string imageToPrint=line.Prepare();
						string rawPath=GetRawFilePath(imageToPrint,printSize,line.GetPrintType());
						if(rawPath!=null)
						{
							rawFiles.Add(rawPath);
							// The same raw path is enqueued once per copy, so Quantity 3 prints
							// that file three times.
							for(int i=0;i<line.Quantity;i++)
							{
								// If the print thread has already exited, nothing more would be
								// printed, so enqueuing stops; the finally block still runs.
								if(eventTerminate.WaitOne(0,false))
									return;
								
								lock(syncObject)
								{
									rawsToPrint.Enqueue(rawPath);
								}
							}
						}
					}
				}
			}
			finally
			{
				// Signals end of input, then blocks until the print thread sets eventTerminate, so
				// the raw files are not deleted while it still reads them.
				if(printThreadStarted)
				{
					eventRawsTerminated.Set();
					eventTerminate.WaitOne();
				}
				eventTerminate.Close();
				eventRawsTerminated.Close();

				// Deletes every raw file created for this order, printed or still queued.
				foreach(string s in rawFiles)
					CommonHelper.ForceDeleteFile(s);
				rawsToPrint.Clear();

				order.DonePrints=donePrints;
				order.Save();
			}
		}
		#endregion OutputProfile Membri di
	}
}
