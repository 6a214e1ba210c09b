/*
 * Drives SL-D3000 printers through the SLD3000NativeMethods calls, and every public method except
 * Initialize holds syncObject. Within one instance, these library calls and edits to
 * OpenedPrinters therefore run one at a time. The constructor creates the two callback delegates
 * and initializes the library; printer-specific calls then go through OpenPrinter, which opens an
 * ID on first use with those callbacks and records it. Status reads pass through
 * GetPrinterInfoInternal, which sizes a buffer from the tag's preset type and count and unpacks
 * structures, and GetAll turns the full status into a PrinterInfo. Native callbacks surface as
 * PrintingProgress and PrinterStatusChanged, and Terminate closes recorded printers before
 * shutting the library down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{

    public class SLD3000Api
    {
        readonly Logger logger;
        /// <summary>
        /// Creates both callback delegates before Initialize, so they exist before any printer can
        /// be opened with them.
        /// </summary>
        public SLD3000Api()
        {
            this.logger = LogManager.GetLogger(this);
            this.logger.Info("Ctor");
            lock (this.syncObject)
            {
                this._ProgressCallback = new SLD3000NativeMethods.ProgressCallback(this.ProgressCallback);
                this._StateChangeCallback = new SLD3000NativeMethods.StateChangeCallback(this.StateChangeCallback);
                this.Initialize();
            }
        }
        /// <summary>
        /// Guards the library calls and OpenedPrinters. The private helpers take no lock and rely
        /// on the public caller already holding it.
        /// </summary>
        readonly object syncObject = new object();
        /// <summary>
        /// These delegates are kept in fields because OpenPrinter hands them to native code as
        /// function pointers. Without a managed reference, the garbage collector could reclaim them
        /// while the library still calls them.
        /// </summary>
        private SLD3000NativeMethods.ProgressCallback _ProgressCallback;
        private SLD3000NativeMethods.StateChangeCallback _StateChangeCallback;
        /// <summary>
        /// Holds the IDs whose EMLAPI_OpenPrinter call returned 0. An ID leaves the list only when
        /// its close succeeds or Terminate clears the list.
        /// </summary>
        private List<uint> OpenedPrinters = new List<uint>();
        public event EventHandler<PrinterStatusChangedEventArgs> PrinterStatusChanged;

        public event EventHandler<PrintingProgressEventArgs> PrintingProgress;
        /// <summary>
        /// Opens the printer if needed, then asks the library for a new task ID, which is returned
        /// through out_taskID and logged with the native result.
        /// </summary>
        public int BeginTask(uint in_printerID, out uint out_taskID)
        {
            int returnValue;
            lock (this.syncObject)
            {
                this.OpenPrinter(in_printerID);
                uint taskID = 0;
                int result = SLD3000NativeMethods.EMLAPI_BeginTask(in_printerID, ref taskID);
                this.logger.Info("EMLAPI_BeginTask", LogParams.Add("Result", result).And("taskID", taskID));
                out_taskID = taskID;
                returnValue = 0;


            }
            return returnValue;
        }

        public int EndTask(uint in_printerID, uint in_taskID, bool in_isSorterUp)
        {
            int returnValue;
            lock (this.syncObject)
            {
                this.OpenPrinter(in_printerID);
                // Convert.ToByte maps true to 1 and false to 0, the byte form this call takes for
                // the sorter flag.
                int result = SLD3000NativeMethods.EMLAPI_EndTask(in_printerID, Convert.ToByte(in_isSorterUp), in_taskID);
                logger.Info("EMLAPI_EndTask", LogParams.Add("Result", result).And("in_taskID", in_taskID));
                returnValue = result;
            }
            return returnValue;
        }

        /// <summary>
        /// Asks the library how many printers are attached, reads that many printer records into
        /// one byte buffer, and converts each to a DeviceInfo at the fixed 360 resolution. A
        /// failing count or list call, or a count of zero or less, gives an empty array rather than
        /// null.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed. Suppression is OK here," +
            " while usage of direct LastWinError is restricted to this module (as an interface of unmanaged code by design).")]
        public DeviceInfo[] GetConnectedPrinters()
        {
            DeviceInfo[] infoArray;
            lock (this.syncObject)
            {
                int printerNum = 0;
                int result = SLD3000NativeMethods.EMLAPI_GetPrinterNum(ref printerNum);
                this.logger.Info("EMLAPI_GetPrinterNum", LogParams.Add("Result", result));
                if ((result != 0) || (printerNum <= 0))
                {
                    return new DeviceInfo[0];
                }
                // Allocates one record-sized slot per printer; with 3 printers, the buffer is
                // three times the record size.
                byte[] buffer = new byte[Marshal.SizeOf(typeof(Header.Struct.SEMLPrinterInfo)) * printerNum];
                result = SLD3000NativeMethods.EMLAPI_GetPrinterList(printerNum, buffer);
                this.logger.Info("EMLAPI_GetPrinterList", LogParams.Add("Result", result));
                if (result != 0)
                {
                    return new DeviceInfo[0];
                }
                Header.Struct.SEMLPrinterInfo[] sinfoArray = new Header.Struct.SEMLPrinterInfo[printerNum];
                for (int i = 0; i < printerNum; i++)
                {
                    // The index picks the i-th record-sized slice of the buffer.
                    sinfoArray[i] = (Header.Struct.SEMLPrinterInfo)Converters.Data.ByteToStructure(buffer, typeof(Header.Struct.SEMLPrinterInfo), i);
                }
                infoArray = Array.ConvertAll(sinfoArray, (Header.Struct.SEMLPrinterInfo i) => KayakConverters.SysPrinterInfoToAppPrinterInfo(i, SL_D3000Def.Resolution));
            }
            return infoArray;
        }

        /// <summary>
        /// Reads only the printer-state tag and maps its first value. A nonzero result or an empty
        /// value array gives PrinterStatus.Unknown.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Reviewed. Suppression is OK here.")]
        public PrinterStatus GetPrinterStatus(uint in_printerID)
        {
            PrinterStatus unknown;
            lock (this.syncObject)
            {
                this.OpenPrinter(in_printerID);
                object[] objArray;
                int printerInfoInternal = this.GetPrinterInfoInternal(in_printerID, Header.Enum.EMLDataAccessTag.EMLTag_PrinterStatus_PrinterState, out objArray);
                if ((printerInfoInternal == 0) && (0 < objArray.Length))
                {
                    return KayakConverters.SysStatusToAppStatus((uint)objArray[0]);
                }
                unknown = PrinterStatus.Unknown;
            }
            return unknown;
        }

        /// <summary>
        /// Returns the full snapshot from GetAll, or null when the status query fails.
        /// </summary>
        public PrinterInfo GetPrinterSystemInfo(uint in_printerID)
        {
            PrinterInfo info;
            lock (this.syncObject)
            {
                info = this.GetAll(in_printerID);
            }
            return info;
        }


        /// <summary>
        /// Takes no lock itself; the constructor calls it while holding syncObject.
        /// </summary>
        public void Initialize()
        {
            int result = SLD3000NativeMethods.EMLAPI_Initialize();
            this.logger.Info("EMLAPI_Initialize", LogParams.Add("Result", result));
        }


        public bool IsBusy(uint in_printerID)
        {
            bool busy;
            lock (this.syncObject)
            {
                // GetAll returns null on failure; the printer then counts as busy.
                PrinterInfo all = this.GetAll(in_printerID);
                if (all == null)
                {
                    return true;
                }
                // Offline, busy and maintaining states count as busy outright, and Ready counts as
                // idle; any other state is judged by the received-page count.
                if (((all.Status == PrinterStatus.OffLine) || (all.Status == PrinterStatus.Busy)) || (all.Status == PrinterStatus.Maintaining))
                {
                    return true;
                }
                if (all.Status == PrinterStatus.Ready)
                {
                    return false;
                }
                // The printer is busy when more pages have been received than the limit. For
                // example, with the limit of 30, a ReceivedCount of 31 is busy and 30 is not.
                busy = SL_D3000Def.ReceivedCountLimit < all.Printing.ReceivedCount;
            }
            return busy;
        }

        /// <summary>
        /// Maps a PageJob onto PrintInternal's native parameters, with highQuality choosing image
        /// quality 2 over 1. The page ID the library assigns is stored back on the job. A job
        /// without Paper sends surface -1 and magazine 0. The returned int is the native result, or
        /// -100 when the call throws, and log receives the parameter dump.
        /// </summary>
        public int Print(uint in_unPrinterId, PageJob job, bool highQuality, out string log)
        {
            uint pageID;
            int result;
            lock (this.syncObject)
            {
                result = this.PrintInternal(in_unPrinterId,
                    job.TaskID,
                    job.FullPath, //in_strFilePathOrMapObjName,
                    job.CopiesToPrint, // in_unPrintNum,
                    job.Paper == null ? -1 : job.Paper.Surface.SysSurface, //in_ePaperSurface, 
                    job.AppResolution,  //in_unInputResolution,
                    highQuality ? 2 : 1, //in_eImageQuality,
                    new Size(job.PxOutPrintWidth, job.PxOutPrintLength), //in_stPixInputImage, 
                    new Size(job.MmOutPrintWidth, job.MmOutPrintLength), //in_stMmOutputPaper, 
                    new Size(job.PxOutPrintWidth, job.PxOutPrintLength), //in_stPixOutputPaper, 
                    new Rect(1, 0, job.PxOutPrintWidth, job.PxOutPrintLength), //in_stPixOutputPaperRect, 
                    true, //in_bIsBorderless, 
                    2, //in_eFitting, 
                    job.BackPrint1 ?? String.Empty, //in_strBackPrint1, 
                    job.BackPrint2 ?? String.Empty, //in_strBackPrint2, 
                    job.Paper == null ? 0 : job.Paper.MagazineID, //in_eMagazineId,
                    out pageID,
                    out log);
                // Takes whatever page ID the call produced; PrintInternal presets it to 0, so a
                // call that throws leaves 0 here.
                job.PageID = pageID;
            }
            return result;
        }

        /// <summary>
        /// Opens the printer if needed, then cancels the given task and returns the native result.
        /// </summary>
        public int PrintCancel(uint in_printerID, uint in_taskID)
        {
            int returnValue;
            lock (this.syncObject)
            {
                this.OpenPrinter(in_printerID);
                int result = SLD3000NativeMethods.EMLAPI_CancelPrint(in_printerID, in_taskID);
                this.logger.Info("EMLAPI_CancelPrint", LogParams.Add("Result", result).And("in_printerID", in_printerID).And("in_taskID", in_taskID));
                returnValue = result;
            }
            return returnValue;
        }

        public int Terminate()
        {
            int returnValue;
            lock (this.syncObject)
            {
                // Iterates over a copy because ClosePrinter removes IDs from OpenedPrinters, and
                // changing a List<T> during foreach throws InvalidOperationException.
                foreach (uint printerID in new List<uint>(this.OpenedPrinters))
                {
                    this.ClosePrinter(printerID);
                }
                int result = SLD3000NativeMethods.EMLAPI_Terminate();
                this.logger.Info("EMLAPI_Terminate", LogParams.Add("Result", result));
                // Also drops IDs whose close failed, so a later call opens those printers afresh.
                this.OpenedPrinters.Clear();
                returnValue = result;
            }
            return returnValue;
        }

        /// <summary>
        /// Removes the ID from OpenedPrinters only when EMLAPI_ClosePrinter returns 0, so a failed
        /// close leaves it recorded.
        /// </summary>
        private void ClosePrinter(uint in_printerID)
        {
            this.OpenPrinter(in_printerID);
            if (SLD3000NativeMethods.EMLAPI_ClosePrinter(in_printerID) == 0)
            {
                this.OpenedPrinters.Remove(in_printerID);
            }
        }

        /// <summary>
        /// Queries the all-status tag and builds a PrinterInfo from the first structure. Counters
        /// come from the operation block, and the statuses, device and print progress go through
        /// their converters. Papers are split by source, and ink records are copied field by field.
        /// Returns null when the query fails or yields no values.
        /// </summary>
        private PrinterInfo GetAll(uint in_printerID)
        {
            this.OpenPrinter(in_printerID);
            object[] infoObj = null;
            int printerInfoInternal = this.GetPrinterInfoInternal(in_printerID, Header.Enum.EMLDataAccessTag.EMLTag_PrinterStatus_ALL, out infoObj);
            if ((printerInfoInternal == 0) && (0 < infoObj.Length))
            {
                Header.Struct.SEMLStatusInfo info = (Header.Struct.SEMLStatusInfo)infoObj[0];
                PrinterInfo printerInfo = new PrinterInfo
                {
                    LowerRollUsedPaperLength = info.stPrinterOperation.nLowerRollUsedPaperLength,
                    UpperRollUsedPaperLength = info.stPrinterOperation.nUpperRollUsedPaperLength,
                    WasteInkTank = info.stPrinterOperation.nWasteInkTank,
                    PrintAccumCount = info.stPrinterOperation.nPrintAccumCount,
                    CleaningAccumCount = info.stPrinterOperation.nCleaningAccumCount,
                    MaintenanceTankStatus = info.stPrinterOperation.eMaintenanceTankStatus,
                    HeaterStatus = info.stPrinterOperation.eHeaterStatus,
                    Status = KayakConverters.SysStatusToAppStatus(info.ePrinterStatus),
                    InnerStatus = KayakConverters.SysStatusToAppStatus(info.ePrinterInnerStatus),
                    Printer = KayakConverters.SysPrinterInfoToAppPrinterInfo(info.stPrinter, SL_D3000Def.Resolution), //change resolution to 360dpi
                    Printing = KayakConverters.SysPrintInfoToAppPrintInfo(info.stPrintProgress)
                };
                // Papers are resolved against the SL_D3000Def surface table. If several papers
                // share a source the first one wins, and a source with none stays null.
                PaperInfo[] papers = KayakConverters.SysPaperInfoToAppPaperInfo(info.stPaperSource, SL_D3000Def.Papers);
                if (papers != null && papers.Length > 0)
                {
                    printerInfo.PaperFront = papers.FirstOrDefault(p => p.Source == PaperSource.Front);
                    printerInfo.PaperRear = papers.FirstOrDefault(p => p.Source == PaperSource.Rear);
                }
                // Each native ink record becomes an InkStatus with the same colour, cartridge
                // type, status, ID and remaining amount, in native order.
                printerInfo.Inks = Array.ConvertAll(info.stPrinterOperation.stInk, new Converter<Header.Struct.SEMLInkInfo, InkStatus>(
                    (sEMLInkInfo) => new InkStatus
                    {
                        eColor = sEMLInkInfo.eColor,
                        eInkCartridgeType = sEMLInkInfo.eInkCartridgeType,
                        eInkStatus = sEMLInkInfo.eInkStatus,
                        nID = sEMLInkInfo.nID,
                        nRemain = sEMLInkInfo.nRemain
                    }));
                return printerInfo;
            }
            return null;
        }

        /// <summary>
        /// Looks up the structure type and count preset for the tag, asks the library to fill a
        /// buffer of that size, and unpacks count structures from it. On a nonzero native result it
        /// returns that result with an empty array, so callers must check both the result and the
        /// array length.
        /// </summary>
        private int GetPrinterInfoInternal(uint in_unPrinterId, Header.Enum.EMLDataAccessTag in_eInfoAccessId, out Object[] out_infoObj)
        {
            out_infoObj = new Object[0];
            Type type = PresetAttribute.GetType(in_eInfoAccessId);
            int count = (int)PresetAttribute.GetNum(in_eInfoAccessId);
            // The buffer size is the structure size times the count; a 40-byte structure with
            // count 2 needs 80 bytes. A tag with no preset type gets a zero-length buffer.
            int cbBufSize = (type != null) ? (Marshal.SizeOf(type) * count) : 0;
            byte[] outData = new byte[cbBufSize];
            int result = SLD3000NativeMethods.EMLAPI_GetPrinterInfo(in_unPrinterId, (int)in_eInfoAccessId, (uint)cbBufSize, outData);
            if (result != 0)
            {
                return result;
            }
            out_infoObj = new Object[count];
            for (int i = 0; i < count; i++)
            {
                out_infoObj[i] = Converters.Data.ByteToStructure(outData, type, i);
            }
            return 0; //NORMAL END
        }

        /// <summary>
        /// Opens an ID only when it is not yet recorded, registering both callbacks with a zero
        /// user parameter. A failed open is not recorded, so the next call on that printer tries
        /// again.
        /// </summary>
        private void OpenPrinter(uint in_printerID)
        {
            if (!this.OpenedPrinters.Contains(in_printerID))
            {
                int result = SLD3000NativeMethods.EMLAPI_OpenPrinter(in_printerID, this._ProgressCallback, this._StateChangeCallback, IntPtr.Zero);
                if (result == 0)
                {
                    this.OpenedPrinters.Add(in_printerID);
                }
            }
        }

        /// <summary>
        /// Fills in the fixed native parameters, scales the millimetre paper size, and writes every
        /// value into the log text. It then calls EMLAPI_Print with the four size and rectangle
        /// values marshalled. Any exception becomes -100, and the log ends with the page ID and
        /// result either way.
        /// </summary>
        private int PrintInternal(uint in_unPrinterId, uint in_unTaskId, string in_strFilePathOrMapObjName,
            int in_unPrintNum, int in_ePaperSurface, int in_unInputResolution, int in_eImageQuality, Size in_stPixInputImage,
            Size in_stMmOutputPaper, Size in_stPixOutputPaper, Rect in_stPixOutputPaperRect, bool in_bIsBorderless, int in_eFitting,
            string in_strBackPrint1, string in_strBackPrint2, int in_eMagazineId, out uint out_unPageId, out string log)
        {
            uint in_unDataOffset = 0;
            int in_eImageType = 0;
            int in_ePaperType = 0;
            int in_eRotate = -1;
            int in_eMagazineSelect = 0x7f; //force auto selection

            in_eMagazineId = 0;

            // Size is a value type, so scaling by RATIO changes only this call's copy, not the
            // caller's job sizes.
            in_stMmOutputPaper.Width *= (double)KayakConverters.RATIO;
            in_stMmOutputPaper.Height *= (double)KayakConverters.RATIO;

            StringBuilder builder = new StringBuilder("Print Log: \n");
            builder.AppendFormat("in_printerID[{0}] \n", in_unPrinterId);
            builder.AppendFormat("in_taskID[{0}] \n", in_unTaskId);
            builder.AppendFormat("in_eImageType[{0}]  \n", in_eImageType);
            builder.AppendFormat("in_strFilePathOrMapObjName[{0}] \n", in_strFilePathOrMapObjName);
            builder.AppendFormat("in_unDataOffset[{0}] \n", in_unDataOffset);
            builder.AppendFormat("in_unPrintNum[{0}] \n", (uint)in_unPrintNum);
            builder.AppendFormat("in_ePaperType[{0}] \n", in_ePaperType);
            builder.AppendFormat("in_ePaperSurface[{0}] \n", in_ePaperSurface);
            builder.AppendFormat("in_eImageQuality[{0}] \n", in_eImageQuality);
            builder.AppendFormat("in_unInputResolution[{0}] \n", in_unInputResolution);
            builder.AppendFormat("in_stPixInputImage[{0}] \n", in_stPixInputImage);
            builder.AppendFormat("in_stMmOutputPaper[{0}] \n", in_stMmOutputPaper);
            builder.AppendFormat("in_stPixOutputPaper[{0}] \n", in_stPixOutputPaper);
            builder.AppendFormat("in_stPixOutputPaperRect[{0}] \n", in_stPixOutputPaperRect);
            builder.AppendFormat("in_bIsBorderless[{0}] \n", in_bIsBorderless);
            builder.AppendFormat("in_eFitting[{0}] \n", in_eFitting);
            builder.AppendFormat("in_eRotate[{0}] \n", in_eRotate);
            builder.AppendFormat("in_strBackPrint1[{0}] \n", in_strBackPrint1 ?? String.Empty);
            builder.AppendFormat("in_strBackPrint2[{0}] \n", in_strBackPrint2 ?? String.Empty);
            builder.AppendFormat("in_eMagazineId[{0}] \n", in_eMagazineId);
            builder.AppendFormat("in_eMagazineSelect[{0}] \n", in_eMagazineSelect);

            out_unPageId = 0;
            int result;
            try
            {
                // The nested using blocks dispose the four marshallers in reverse order once
                // EMLAPI_Print returns, so their pointers are used only during that call.
                using (DataMarshaller marshaller = new DataMarshaller(in_stPixInputImage))
                {
                    using (DataMarshaller marshaller2 = new DataMarshaller(in_stMmOutputPaper))
                    {
                        using (DataMarshaller marshaller3 = new DataMarshaller(in_stPixOutputPaper))
                        {
                            using (DataMarshaller marshaller4 = new DataMarshaller(in_stPixOutputPaperRect))
                            {
                                result = SLD3000NativeMethods.EMLAPI_Print(
                                    in_unPrinterId,
                                    in_unTaskId,
                                    in_eImageType,
                                    in_strFilePathOrMapObjName,
                                    in_unDataOffset,
                                    (uint)in_unPrintNum,
                                    in_ePaperType,
                                    in_ePaperSurface, // paper surface (Glossy, Matte, Luster etc...)
                                    in_eImageQuality,
                                    (uint)in_unInputResolution,
                                    marshaller.MarshallingPtr,
                                    marshaller2.MarshallingPtr,
                                    marshaller3.MarshallingPtr,
                                    marshaller4.MarshallingPtr,
                                    Convert.ToByte(in_bIsBorderless),
                                    in_eFitting,
                                    in_eRotate,
                                    in_strBackPrint1,
                                    in_strBackPrint2,
                                    in_eMagazineId,
                                    in_eMagazineSelect,
                                    ref out_unPageId);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Errors thrown while marshalling or calling the library are reported as -100
                // instead of propagating to the caller.
                result = -100;
            }
            builder.AppendFormat("out_unPageId[{0}] \n", out_unPageId);
            builder.AppendFormat("return[{0}] \n", result);
            log = builder.ToString();
            return result;
        }
        /// <summary>
        /// Native progress callback registered by OpenPrinter. With subscribers present, it raises
        /// PrintingProgress using the serial as printer ID and the converted progress kind.
        /// </summary>
        private void ProgressCallback(uint in_unSerial, uint in_unTaskId, uint in_unPageId, int in_eProgressKind, IntPtr in_pCallbackParam)
        {
            if (this.PrintingProgress != null)
            {
                DelegateUtils.Invoke(this.PrintingProgress, this, new PrintingProgressEventArgs { PrinterID = in_unSerial, PageID = in_unPageId, TaskID = in_unTaskId, EventType = KayakConverters.SysProgressToAppProgress(in_eProgressKind) });
            }
        }

        /// <summary>
        /// Native state-change callback. It converts the old and new printer states and raises
        /// PrinterStatusChanged only when the converted values differ, so changes in other status
        /// fields raise nothing.
        /// </summary>
        private void StateChangeCallback(uint in_unSerial, Header.Struct.SEMLStatusInfo in_stNewStatus, Header.Struct.SEMLStatusInfo in_stOldStatus, IntPtr in_pCallbackParam)
        {
            if (this.PrinterStatusChanged != null)
            {
                PrinterStatus status = KayakConverters.SysStatusToAppStatus(in_stNewStatus.ePrinterStatus);
                PrinterStatus status2 = KayakConverters.SysStatusToAppStatus(in_stOldStatus.ePrinterStatus);
                if (status != status2)
                {
                    DelegateUtils.Invoke(this.PrinterStatusChanged, this, new PrinterStatusChangedEventArgs { PrinterID = in_unSerial, NewStatus = status, OldStatus = status2 });
                }
            }
        }
    }


}
