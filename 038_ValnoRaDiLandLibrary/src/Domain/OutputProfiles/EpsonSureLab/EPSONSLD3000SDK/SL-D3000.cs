/*
 * Defines the application-side data shapes: ink status, print progress, supported media, device
 * details and a page job. InkStatus, PrintingInfo and DeviceInfo carry fields named like those of
 * Header's SEMLInkInfo, SEMLPrintProgressInfo and SEMLPrinterInfo. All types except PageJob
 * override ToString to write their fields one per line. PageJob alone derives values: its
 * millimetre length comes from its pixel length at AppResolution, while its millimetre width comes
 * from the attached PaperInfo.
 */
using System;
using System.Printing;
using System.Windows;
using Math = System.Math;
using HEADER = ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK.Header;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
    public struct InkStatus
    {
        public sbyte eColor;
        public sbyte eInkCartridgeType;
        public UInt32 eInkStatus;
        public Int32 nID;
        public sbyte nRemain;

        /// <summary>
        /// Each field goes through AppendFormat and then AppendLine, so the text ends with a line
        /// break; the sbyte fields print as signed numbers, for example -1 rather than 255.
        /// </summary>
        public override string ToString()
        {
            var strBuild = new System.Text.StringBuilder();
            strBuild.AppendFormat("nID: {0}", nID);
            strBuild.AppendLine();
            strBuild.AppendFormat("eInkStatus: {0}", eInkStatus);
            strBuild.AppendLine();
            strBuild.AppendFormat("eColor: {0}", eColor);
            strBuild.AppendLine();
            strBuild.AppendFormat("nRemain: {0}", nRemain);
            strBuild.AppendLine();
            strBuild.AppendFormat("eInkCartridgeType: {0}", eInkCartridgeType);
            strBuild.AppendLine();
            return strBuild.ToString();
        }
    }

    public struct PrintingInfo
    {
        public string PrintedImageName;
        public int PrintedPage;
        public string ProductID;

        public int ReceivedCount;
        public int ReceivedImageCount;
        public int SentImageCount;

        public override string ToString()
        {
            var strBuild = new System.Text.StringBuilder();
            // Environment.NewLine is argument 0 and the value is argument 1, so "{1}{0}" writes
            // the value first and then a line break, for example "PrintedPage: 3" followed by a
            // newline.
            strBuild.AppendFormat("ReceivedCount: {1}{0}", Environment.NewLine, ReceivedCount);
            strBuild.AppendFormat("PrintedPage: {1}{0}", Environment.NewLine, PrintedPage);
            strBuild.AppendFormat("ReceivedImageCount: {1}{0}", Environment.NewLine, ReceivedImageCount);
            strBuild.AppendFormat("SentImageCount: {1}{0}", Environment.NewLine, SentImageCount);
            strBuild.AppendFormat("PrintedImageName: {1}{0}", Environment.NewLine, PrintedImageName);
            strBuild.AppendFormat("ProductID: {1}{0}", Environment.NewLine, ProductID);
            return strBuild.ToString();
        }
    }

    public struct SupportedInfo
    {
        public Int64 AppSurface;
        public Boolean BackPrint;
        public PrintQuality Quality;
        public Int64 SysSurface;

        public override string ToString()
        {
            // The same pattern applies: {0} is the newline, so the four fields print one per line
            // with a trailing break, and Quality prints as its PrintQuality name.
            return string.Format("Quality: {1}{0}AppSurface: {2}{0}SysSurface: {3}{0}BackPrint: {4}{0}",
                                 Environment.NewLine, Quality, AppSurface, SysSurface, BackPrint);
        }
    }

    public class DeviceInfo
    {
        public string DriverName;
        public UInt32 ID;
        public DateTime InstalledDate;
        public UInt32 IP;
        /// <summary>
        /// This is a WPF Thickness holding separate left, top, right and bottom values.
        /// </summary>
        public Thickness mmSpillover;
        public string ModelName;
        public string Name;
        public Int32 PaperMaxLength;
        public Int32 PaperMaxWidth;
        public Int32 PaperMinLength;
        public Int32 PaperMinWidth;
        public string PrinterSerial;
        public string UsbPortName;

        public override string ToString()
        {
            var strBuild = new System.Text.StringBuilder();
            strBuild.AppendFormat("PrinterID: {0}", ID);
            strBuild.AppendLine();
            strBuild.AppendFormat("Name: {0}", Name);
            strBuild.AppendLine();
            strBuild.AppendFormat("ModelName: {0}", ModelName);
            strBuild.AppendLine();
            strBuild.AppendFormat("DriverName: {0}", DriverName);
            strBuild.AppendLine();
            strBuild.AppendFormat("PrinterSerial: {0}", PrinterSerial);
            strBuild.AppendLine();
            strBuild.AppendFormat("UsbPortName: {0}", UsbPortName);
            strBuild.AppendLine();
            strBuild.AppendFormat("InstalledDate: {0}", InstalledDate);
            strBuild.AppendLine();
            // IP prints as its raw UInt32 number, not in dotted form.
            strBuild.AppendFormat("IP: {0}", IP);
            strBuild.AppendLine();
            strBuild.AppendFormat("PaperMaxLength: {0}", PaperMaxLength);
            strBuild.AppendLine();
            strBuild.AppendFormat("PaperMinLength: {0}", PaperMinLength);
            strBuild.AppendLine();
            strBuild.AppendFormat("PaperMaxWidth: {0}", PaperMaxWidth);
            strBuild.AppendLine();
            strBuild.AppendFormat("PaperMinWidth: {0}", PaperMinWidth);
            strBuild.AppendLine();
            strBuild.AppendFormat("mmSpillover: {0}", mmSpillover);
            strBuild.AppendLine();
            return strBuild.ToString();
        }
    }

    public class PageJob
    {
        /// <summary>
        /// This field is readonly and set only by its initializer, so every PageJob reports one
        /// copy.
        /// </summary>
        public readonly int CopiesToPrint = 1;

        public PageJob()
        {
            // The default resolution is copied once at construction; if AppResolution is
            // reassigned later, MmOutPrintLength uses the value current at each read.
            AppResolution = SL_D3000Def.Resolution;
        }

        public int AppResolution { get; set; }
        public string BackPrint1 { get; set; }
        public string BackPrint2 { get; set; }
        public string FullPath { get; set; }

        public int MmOutPrintLength
        {
            // The length is recomputed on every read. Math.Round rounds halves to even by default,
            // so 12.5 becomes 12 and 13.5 becomes 14, and the int cast is applied after rounding.
            get { return (int)Math.Round(Converters.Units.PixToMM(PxOutPrintLength, AppResolution)); }
        }

        public int MmOutPrintWidth
        {
            // The width comes from the assigned PaperInfo, not from PxOutPrintWidth, so the two
            // millimetre sizes can rest on different sources; when Paper is null the width is 0.
            get { return Paper != null ? Paper.MmWidth : 0; }
        }

        public uint PageID { get; set; }
        public PaperInfo Paper { get; set; }
        public double PxOutPrintLength { get; set; }
        public double PxOutPrintWidth { get; set; }
        public uint TaskID { get; set; }
    }
}
