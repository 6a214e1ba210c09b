/*
 * Wraps a native raster print library: it lists the supported printers, parses each printer's XML
 * description into print modes, media sources and capabilities, and sends image files as raster
 * jobs. Print builds a JobInfo XML document and drives the native job, page and raster calls in
 * strict nesting order, converting image sizes between pixels, tenths of a millimetre and device
 * units. The native library hands back print-ready bytes through the static
 * PrinterDataProcCallback, which spools them RAW to the Windows printer named by the job. That
 * callback and Print share static state (printer name, spool handle, byte count), so concurrent
 * Print calls would share one spool handle and printer name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Xml.Linq;

namespace SDK_HP
{
    public class HpApi
    {
        /// <summary>
        /// One print request. Print reads every property except Handler, which it sets to the
        /// native job handle once the job has started.
        /// </summary>
        public class Job
        {
            public Job()
            {
                Images = new List<string>();
                // These defaults turn pixels into physical size: a 2400-pixel-wide image at 300
                // dpi prints 8 inches wide, so they must match the images' real resolution.
                DpiX = 300;
                DpiY = 300;
            }

            public int DpiX { get; set; }
            public int DpiY { get; set; }
            public int Handler { get; set; }
            public string Id { get; set; }
            /// <summary>
            /// File paths, each loaded with Image.FromFile and printed as one page, in list order.
            /// </summary>
            public List<string> Images { get; private set; }
            public MediaSource MediaSource { get; set; }
            public PrinterInfo PrinterInfo { get; set; }
            public PrintMode PrintMode { get; set; }

            /// <summary>
            /// Windows printer queue that the callback opens for RAW spooling; separate from
            /// PrinterInfo.Name, which Print sends to the native library as the printer model.
            /// </summary>
            public string PrinterName { get; set; }
        }

        /// <summary>
        /// One paper source read from the printer XML. Missing attributes leave sizes and margins
        /// at zero; Print sends only Id and uses NormalMargin to enlarge each page.
        /// </summary>
        public class MediaSource
        {
            public Thickness ExtendedMargin { get; set; }
            public string Id { get; set; }
            public int MaxLength { get; set; }
            public int MaxWidth { get; set; }
            public int MinLength { get; set; }
            public int MinWidth { get; set; }
            public Thickness NormalMargin { get; set; }
            public Thickness SmallMargin { get; set; }
            public string Type { get; set; }

            public override string ToString()
            {
                // The id is shown only when it differs from the type: Type "Tray", Id "Tray2",
                // 100x150 to 3300x4800 gives "Tray (Tray2) MIN=100x150 MAX=3300x4800".
                return string.Format("{0} MIN={1}x{2} MAX={3}x{4}", Type + (Id == Type ? string.Empty : " (" + Id + ")"), MinWidth, MinLength, MaxWidth, MaxLength);
            }
        }

        /// <summary>
        /// Everything GetPrinterInfos parsed for one supported printer; RawInfo keeps the whole XML
        /// for any fields that were not copied into the collections.
        /// </summary>
        public class PrinterInfo
        {
            public PrinterInfo(string name)
            {
                Name = name;
                Sources = new List<MediaSource>();
                Modes = new List<PrintMode>();
                // A HashSet, so a capability listed twice is stored once, and HasCaps is a hash
                // lookup.
                Capabilities = new HashSet<Caps>();
            }

            public ICollection<Caps> Capabilities { get; private set; }
            public ICollection<PrintMode> Modes { get; private set; }
            public string Name { get; private set; }
            public XElement RawInfo { get; set; }
            public ICollection<MediaSource> Sources { get; private set; }

            public bool HasCaps(Caps capability)
            {
                return Capabilities.Contains(capability);
            }
        }

        public class PrintMode
        {
            public PrintMode()
            {
                ValidRasterFormatIds = new List<int>();
            }

            public string ExtraPasses { get; set; }
            public string GlossEnhancer { get; set; }

            public string Id
            {
                // Joins all nine fields with single spaces; null strings become empty, so a mode
                // without Quality yields two adjacent spaces and every field keeps its position.
                get { return string.Join(" ", Type, MediaTypeId, MediaTypeUniqueId, Quality, ExtraPasses, GlossEnhancer, MinRasterResolution, MaxRasterResolution, PrinterResolution); }
            }

            public int MaxRasterResolution { get; set; }
            public string MediaTypeId { get; set; }
            public string MediaTypeUniqueId { get; set; }
            public int MinRasterResolution { get; set; }
            public int PrinterResolution { get; set; }
            public string Quality { get; set; }
            public string Type { get; set; }
            public ICollection<int> ValidRasterFormatIds { get; private set; }

            public override string ToString()
            {
                // A null unique id drops the parenthesis: Type "Normal", MediaTypeId "Plain",
                // Quality "Best", resolutions 300, 600, 1200 gives "Normal | Plain | Best
                // [300,600,1200]".
                return string.Format("{0} | {1} | {2} [{3},{4},{5}]",
                    Type,
                    MediaTypeId + (MediaTypeUniqueId == null ? null : " (" + MediaTypeUniqueId + ")"),
                    Quality,
                    MinRasterResolution,
                    MaxRasterResolution,
                    PrinterResolution);
            }
        }

        /// <summary>
        /// 254 tenths of a millimetre make one inch; all three conversion helpers divide or
        /// multiply by it.
        /// </summary>
        private const int TENTHSMM_PER_INCH = 254;
        /// <summary>
        /// Scale used by TENTHSMM_TO_UNITS for the page width and height passed to
        /// HPDRLGL_PageStart.
        /// </summary>
        private const int UNITS_PER_INCH = 9600;

        /// <summary>
        /// Spool handle shared by every callback call of a job. Zero means no document is open; the
        /// first data call opens one, and the end-of-data call closes it and resets this to zero.
        /// </summary>
        private static IntPtr HH = IntPtr.Zero;
        /// <summary>
        /// Assigned by Print before any native job call and read by the callback when it opens the
        /// spool.
        /// </summary>
        private static string printerName;
        /// <summary>
        /// Running total of bytes written to the spool; it is only logged and is reset whenever the
        /// spool opens or closes.
        /// </summary>
        private static int numBytesSum = 0;

        public static string GetReturnCodeString(int returnCode)
        {
            return HpNativeMethods.GetReturnCodeString(returnCode);
        }

        /// <summary>
        /// Receives print-ready bytes from the native library. It opens the printer lazily on the
        /// first call, writes each non-empty chunk, and treats a null pointer with zero length as
        /// end of data. It returns 1 after handling a call and 0 when a spooler step fails.
        /// </summary>
        public static int PrinterDataProcCallback(IntPtr pPrinterReadyData, int numBytes, IntPtr pUserData)
        {
            HpNativeMethods.Log($"PrinterDataProcCallback(pPrinterReadyData={pPrinterReadyData}, pUserData={pUserData}, numBytes={numBytes}, numBytesSum={numBytesSum}");

            if (HH == IntPtr.Zero)
            {
                var pn = printerName;
                IntPtr dd;
                // Normalize converts the name to Unicode form C before the spooler looks it up.
                if (!RawPrinterHelper.OpenPrinter(pn.Normalize(), out dd, IntPtr.Zero) || dd == IntPtr.Zero)
                {
                    HpNativeMethods.Log($"PrinterDataProcCallback OpenPrinter FAIL! [PrinterName={pn}] {Marshal.GetLastWin32Error()}");
                    return 0;
                }

                // The RAW data type makes the spooler pass the bytes to the printer unchanged
                // instead of rendering them through the driver.
                var DI = new RawPrinterHelper.DOCINFOA { pDocName = "DiLand", pDataType = "RAW" };
                if (!RawPrinterHelper.StartDocPrinter(dd, 1, DI))
                {
                    HpNativeMethods.Log($"PrinterDataProcCallback StartDocPrinter FAIL! [PrinterName={pn}] {Marshal.GetLastWin32Error()}");
                    return 0;
                }

                if (!RawPrinterHelper.StartPagePrinter(dd))
                {
                    HpNativeMethods.Log($"PrinterDataProcCallback StartPagePrinter FAIL! [PrinterName={pn}] {Marshal.GetLastWin32Error()}");
                    return 0;
                }
                // HH is stored only after open, document and page have all succeeded, so any
                // failure above leaves it zero and the next call tries the whole open again.
                HH = dd;
                numBytesSum = 0;
            }

            // End of data: page, document and printer are closed in that order, each failure is
            // only logged, and HH is reset so the next job opens afresh. If this is the very first
            // call, an empty document is opened and closed straight away.
            if (pPrinterReadyData == IntPtr.Zero && numBytes == 0)
            {
                if (!RawPrinterHelper.EndPagePrinter(HH)) HpNativeMethods.Log($"PrinterDataProcCallback EndPagePrinter FAIL!{Marshal.GetLastWin32Error()}");
                if (!RawPrinterHelper.EndDocPrinter(HH)) HpNativeMethods.Log($"PrinterDataProcCallback EndDocPrinter FAIL!{Marshal.GetLastWin32Error()}");
                if (!RawPrinterHelper.ClosePrinter(HH)) HpNativeMethods.Log($"PrinterDataProcCallback ClosePrinter FAIL!{Marshal.GetLastWin32Error()}");
                HH = IntPtr.Zero;
                numBytesSum = 0;
            }
            else
            {
                if (HH == IntPtr.Zero)
                {
                    HpNativeMethods.Log($"PrinterDataProcCallback HH inaspettatamente NULLO!");
                    return 0;
                }
                // A non-null pointer with zero bytes is accepted and ignored, and the call still
                // returns 1.
                if (numBytes > 0)
                {
                    var GG = RawPrinterHelper.WritePrinter(HH, pPrinterReadyData, numBytes, out int BWW);
                    if (!GG)
                    {
                        HpNativeMethods.Log($"PrinterDataProcCallback WritePrinter FAIL!{Marshal.GetLastWin32Error()}");
                        return 0;
                    }
                    // A short write is only logged; the total still grows by the full numBytes and
                    // the call still returns 1.
                    if (numBytes != BWW) HpNativeMethods.Log("PrinterDataProcCallback WritePrinter numBytes != dwWritten");
                    numBytesSum += numBytes;
                }
            }
            return 1;
        }

        /// <summary>
        /// Returns either the library description or, when the query fails, the error text. Both
        /// are plain strings, so a caller can tell them apart only by their content.
        /// </summary>
        public string GetLibraryInfo()
        {
            var header = new Header.HPDRLGL_LibraryInfo();
            // The native side receives the marshaled size, which counts the two inline
            // 201-character buffers, not a managed reference size.
            header.size = (uint)Marshal.SizeOf(header);
            var result = HpNativeMethods.HPDRLGL_QueryLibraryInfo(ref header);
            if (result != 0)
            {
                return GetReturnCodeString(result);
            }
            return string.Format("V={0} SIZE={1} LIB={2} PROVIDER={3}", header.version, header.size, header.libName, header.provider);
        }

        /// <summary>
        /// Builds one PrinterInfo per supported printer name. Any parse or conversion exception
        /// aborts the whole list.
        /// </summary>
        public ICollection<PrinterInfo> GetPrinterInfos()
        {
            var infos = new List<PrinterInfo>();
            foreach (string name in GetSupportedPrinters())
            {

                var info = new PrinterInfo(name);
                // Two-call pattern: the first call with a null buffer stores the needed length in
                // size, and the second fills a StringBuilder of that capacity.
                int size = 0;
                HpNativeMethods.HPDRLGL_QueryPrinterInfoXML(name, null, ref size, null);
                var builder = new StringBuilder(size);
                HpNativeMethods.HPDRLGL_QueryPrinterInfoXML(name, builder, ref size, null);
                var element = XElement.Parse(builder.ToString());
                info.RawInfo = element;
                // Descendants matches PrintMode elements at any depth, so nested groups are
                // flattened into one Modes list.
                foreach (var modeElement in element.Descendants("PrintMode"))
                {
                    var mode = new PrintMode()
                    {
                        Type = modeElement.GetAttribute("type", string.Empty),
                        MediaTypeId = modeElement.GetChildValue("MediaTypeId", (string)null),
                        Quality = modeElement.GetChildValue("Quality", (string)null),
                        ExtraPasses = modeElement.GetChildValue("ExtraPasses", (string)null),
                        GlossEnhancer = modeElement.GetChildValue("GlossEnhancer", (string)null),
                        MinRasterResolution = modeElement.GetChildValue("MinRasterResolution", 0),
                        MaxRasterResolution = modeElement.GetChildValue("MaxRasterResolution", 0),
                        PrinterResolution = modeElement.GetChildValue("PrinterResolution", 0),
                    };
                    // The unique id is an attribute of the MediaTypeId child, so it is read
                    // separately and stays null when either the child or the attribute is absent;
                    // Print later sends it back as builtinUniqueId.
                    var mediaTypeIdElement = modeElement.Element("MediaTypeId");
                    if (mediaTypeIdElement != null)
                    {
                        mode.MediaTypeUniqueId = mediaTypeIdElement.GetAttribute("uniqueId", (string)null);
                    }
                    // "1,2,,5" yields 1, 2 and 5 because empty entries are dropped; a missing
                    // child yields no ids, and a non-numeric entry makes int.Parse throw.
                    var validRasterFormatIds = modeElement.GetChildValue("ValidRasterFormatIds", string.Empty);
                    foreach (var idString in validRasterFormatIds.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                    {
                        mode.ValidRasterFormatIds.Add(int.Parse(idString));
                    }
                    info.Modes.Add(mode);
                }
                foreach (var sourceElement in element.Descendants("MediaSource"))
                {
                    // Every missing attribute defaults to zero or an empty string; Thickness takes
                    // its values in left, top, right, bottom order.
                    var source = new MediaSource()
                    {
                        Type = sourceElement.GetAttribute("type", string.Empty),
                        Id = sourceElement.GetAttribute("id", string.Empty),
                        MinWidth = sourceElement.GetAttribute("minWidth", 0),
                        MinLength = sourceElement.GetAttribute("minLength", 0),
                        MaxWidth = sourceElement.GetAttribute("maxWidth", 0),
                        MaxLength = sourceElement.GetAttribute("maxLength", 0),
                        SmallMargin = new Thickness(
                            sourceElement.GetAttribute("margin_small_left", 0),
                            sourceElement.GetAttribute("margin_small_top", 0),
                            sourceElement.GetAttribute("margin_small_right", 0),
                            sourceElement.GetAttribute("margin_small_bottom", 0)),

                        NormalMargin = new Thickness(
                            sourceElement.GetAttribute("margin_normal_left", 0),
                            sourceElement.GetAttribute("margin_normal_top", 0),
                            sourceElement.GetAttribute("margin_normal_right", 0),
                            sourceElement.GetAttribute("margin_normal_bottom", 0)),

                        ExtendedMargin = new Thickness(
                            sourceElement.GetAttribute("margin_extended_left", 0),
                            sourceElement.GetAttribute("margin_extended_top", 0),
                            sourceElement.GetAttribute("margin_extended_right", 0),
                            sourceElement.GetAttribute("margin_extended_bottom", 0))
                    };
                    info.Sources.Add(source);
                }
                // Each child of any BasicCaps element is a flag. It is added only if its value
                // attribute converts to true and its element name exactly matches a Caps member;
                // other names are skipped, and value text that Boolean conversion cannot read
                // throws.
                foreach (var caps in element.Descendants("BasicCaps").Elements())
                {
                    if (caps.GetAttribute("value", false))
                    {
                        var caps_Local = caps.Name.LocalName;
                        Caps capsValue;
                        if (Enum.TryParse(caps_Local, out capsValue))
                        {
                            info.Capabilities.Add(capsValue);
                        }
                    }
                }
                infos.Add(info);
            }
            return infos;
        }

        public ICollection<string> GetSupportedPrinters()
        {
            var index = 0;
            // The first call with a null buffer only reports the printer count, in index.
            HpNativeMethods.HPDRLGL_QuerySupportedPrinters(IntPtr.Zero, ref index, null);
            // Each name takes a fixed 65-byte slot: three printers need 195 bytes, with names read
            // from offsets 0, 65 and 130, each up to its first zero byte.
            var len = Marshal.SizeOf(typeof(sbyte)) * index * (0x40 + 1);
            var buffer = Marshal.AllocHGlobal(len);
            HpNativeMethods.HPDRLGL_QuerySupportedPrinters(buffer, ref index, null);
            var printers = new List<string>();
            for (var v = 0; v < index; v++)
            {
                printers.Add(Marshal.PtrToStringAnsi(buffer + v * (0x40 + 1)));
            }
            Marshal.FreeHGlobal(buffer);
            return printers;
        }

        /// <summary>
        /// The instance field keeps the delegate reachable while this object lives. A function
        /// pointer from GetFunctionPointerForDelegate stops being valid once its delegate is
        /// collected, so this HpApi must outlive the job.
        /// </summary>
        public HpNativeMethods.PrinterDataProc callback = PrinterDataProcCallback;
        /// <summary>
        /// Its address goes to the native library as the callback's userData; the callback only
        /// logs that value.
        /// </summary>
        JobData data = new JobData();

        private struct JobData
        {
            public IntPtr PrinterHandler { get; set; }
        }

        /// <summary>
        /// Sends every image as one page. The call order is JobStart, then per image PageStart, per
        /// row block RasterStart, RasterRow for each row, RasterEnd and JobFlush, then PageEnd, and
        /// finally JobFlush and JobEnd. The first failing call shows a message box and returns
        /// false; failures after JobStart also abort the job.
        /// </summary>
        public bool Print(Job job)
        {
            // The callback opens the printer with this name, so it is assigned before any native
            // job call.
            printerName = job.PrinterName;
            var acc = new XElement("Accounting", new object[]
            {
                new XElement("JobUUID", job.Id),
                new XElement("AccountableUserName", "DiLand"),
                new XElement("UserDefined", "Job ID="+job.Id),
            });
            var IptrData = IntPtr.Zero;
            unsafe
            {
                fixed (JobData* addr = &data)
                {
                    IptrData = new IntPtr(addr);
                }
            }
            // XElement drops null content, so an absent Quality, a missing Cutter capability or
            // missing accounting support simply leaves those elements out.
            var api = new XElement("JobInfo", new object[]
            {
                new XElement("PrinterModel", job.PrinterInfo.Name),
                new XElement("JobTitle", "DiLand Job " + job.Id),
                new XElement("PrinterDataProcCallback", new object[]{ 
                        new XAttribute("address", Marshal.GetFunctionPointerForDelegate(callback).ToInt32().ToString("X8")),
                        new XAttribute("userData", IptrData.ToInt32().ToString("X8")),
                    }),
                new XElement("MediaSource", job.MediaSource.Id),
                new XElement("MarginType", new object[]{ 
                        new XAttribute("method", "Excluded"), 
                        "Normal",
                    }),
                new XElement("PrintMode", new object[]
                    {
                        new XAttribute("type", job.PrintMode.Type),
                        job.PrintMode.MediaTypeId == null ? null : new XElement("MediaTypeId", new object[]{job.PrintMode.MediaTypeId, job.PrintMode.MediaTypeUniqueId ==null?null: new XAttribute("builtinUniqueId", job.PrintMode.MediaTypeUniqueId)}),
                        job.PrintMode.Quality == null ? null : new XElement("Quality", job.PrintMode.Quality),
                        job.PrintMode.GlossEnhancer == null ? null : new XElement("GlossEnhancer", job.PrintMode.GlossEnhancer),
                        job.PrintMode.ExtraPasses == null ? null : new XElement("ExtraPasses", job.PrintMode.ExtraPasses),
                    }
                ),
                job.PrinterInfo.HasCaps(Caps.Cutter) ? new XElement("Cutter", "On") : null,
                new XElement("RGBColorMode","Color"),
                new XElement("RGBColorManagement","sRGB"),
                new XElement("PrintAreaMode","FullArea"),
                new XElement("CompressionControl","0"),
                job.PrinterInfo.HasCaps(Caps.AccountingInfo) ? acc : null
            });

            // Serialized without indentation; X then prepends the XML declaration.
            var xml = api.ToString(SaveOptions.DisableFormatting);
            var xmlStr = X(xml);
            int jobH = 0;
            int rc = HpNativeMethods.HPDRLGL_JobStart(ref jobH, xmlStr);
            if (rc != 0)
            {
                // JobStart produced no handle, so there is nothing to abort here.
                OnError(rc, "HPDRLGL_JobStart");
                return false;
            }
            job.Handler = jobH;

            foreach (var file in job.Images)
            {
                // A full collection, a wait for finalizers and a second collection reclaim objects
                // released by those finalizers before the next bitmap is loaded.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();

                var imgOriginal = (Bitmap)Image.FromFile(file);
                int imageWidthPixel = imgOriginal.Width;
                int imageHeightPixel = imgOriginal.Height;
                // 2400 pixels at 300 dpi give 2400 * 254 / 300 = 2032 tenths of a millimetre.
                var imageWidthTenthsMm = PIXELS_TO_TENTHSMM(imageWidthPixel, job.DpiX);
                var imageHeightTenthsMm = PIXELS_TO_TENTHSMM(imageHeightPixel, job.DpiY);

                // TENTHSMM_TO_UNITS(2032) is 76800.5; the normal left and right margins are added,
                // and the int cast then truncates the sum.
                int rasterWidthPixel = (int)(TENTHSMM_TO_UNITS(imageWidthTenthsMm) + job.MediaSource.NormalMargin.Left + job.MediaSource.NormalMargin.Right);
                int rasterHeightPixel = (int)(TENTHSMM_TO_UNITS(imageHeightTenthsMm) + job.MediaSource.NormalMargin.Top + job.MediaSource.NormalMargin.Bottom);

                string strPageInfo = X($"<PageInfo><Width>{rasterWidthPixel}</Width><Height>{rasterHeightPixel}</Height></PageInfo>"); // Calculated value
                rc = HpNativeMethods.HPDRLGL_PageStart(jobH, strPageInfo);
                if (rc != 0)
                {
                    OnError(rc, "HPDRLGL_PageStart");
                    Abort(jobH);
                    return false;
                }

                // Every raster block spans the full image width, so rows are never split
                // horizontally.
                int blockWidth = imageWidthPixel;
                int blockHeight = imageHeightPixel;
                // Blocks cover 70 tenths of a millimetre: at 300 dpi, (70 * 300 + 127) / 254 =
                // 83.18, truncated to 83 rows.
                int numRowsInBlock = (int)TENTHSMM_TO_PIXELS(70, job.DpiY);

                BitmapData data = imgOriginal.LockBits(
                    new Rectangle(0, 0, imageWidthPixel, imageHeightPixel),
                    ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                IntPtr ptr = data.Scan0;
                int numBytesPerPixel = data.Stride / data.Width;
                int bytes = data.Stride * data.Height;
                // The pixels are copied into a managed array and the bitmap is disposed at once,
                // which also releases the file that Image.FromFile keeps open.
                byte[] rgbValues = new byte[bytes];
                System.Runtime.InteropServices.Marshal.Copy(ptr, rgbValues, 0, bytes);
                imgOriginal.UnlockBits(data);
                imgOriginal.Dispose();

                HpNativeMethods.Log("numBytesPerPixel=" + numBytesPerPixel);
                HpNativeMethods.Log("bytes=" + bytes);
                HpNativeMethods.Log("numRowsInBlock=" + numRowsInBlock);
                HpNativeMethods.Log("numRows=" + blockHeight);
                HpNativeMethods.Log("numPixelsInRow=" + blockWidth);
                HpNativeMethods.Log("imageWidthTenthsMm=" + imageWidthTenthsMm);
                HpNativeMethods.Log("imageHeightTenthsMm=" + imageHeightTenthsMm);
                HpNativeMethods.Log("rasterWidthPixel=" + imageWidthPixel);
                HpNativeMethods.Log("rasterHeightPixel=" + imageHeightPixel);


                // The layout declares 8-bit B, G and R, the byte order of 24bpp GDI+ bitmaps.
                // The bitmap is always locked as 24bpp, so other formats are converted to this layout.
                string rasterFormatStr = X($"<RasterFormat alignment=\"1\"><Plane order=\"0\" hres=\"{job.DpiX}\" vres=\"{job.DpiY}\" layout=\"BBBBBBBBGGGGGGGGRRRRRRRR\"/></RasterFormat>"); // XSD의 RasterFormat type으로 표현
                                                                                                                                                                                   // Print raster data
                for (int rasterY = 0; rasterY < blockHeight; rasterY += numRowsInBlock)
                {
                    // A 1000-row image in 83-row blocks gives twelve full blocks and a last block
                    // of 4 rows starting at row 996.
                    int currentNumRows = Math.Min(numRowsInBlock, blockHeight - rasterY);
                    // Each block opens its own raster with that block's row count, so only the
                    // last block can be shorter.
                    rc = HpNativeMethods.HPDRLGL_RasterStart(jobH, rasterFormatStr, null,
                        0, 0, blockWidth, currentNumRows, blockWidth, currentNumRows);
                    if (rc != 0)
                    {
                        OnError(rc, "HPDRLGL_RasterStart");
                        Abort(jobH);
                        return false;
                    }

                    // One RasterRow call per image row, each passing a pointer into the pinned
                    // array at that row's start.
                    for (int bmpY = 0; bmpY < currentNumRows; bmpY++)
                    {
                        unsafe
                        {
                            fixed (byte* p = rgbValues)
                            {
                                // The row offset uses data.Stride, so it matches the copied
                                // buffer even when rows carry padding.
                                var index = (rasterY + bmpY) * data.Stride;
                                HpNativeMethods.Log("index=" + index);

                                rc = HpNativeMethods.HPDRLGL_RasterRow(jobH, new IntPtr(p + index));
                                if (rc != 0)
                                {
                                    OnError(rc, "HPDRLGL_RasterRow");
                                    Abort(jobH);
                                    return false;
                                }
                            }
                        }
                    }
                    // Each block's raster is closed and the job flushed before the next
                    // RasterStart.
                    rc = HpNativeMethods.HPDRLGL_RasterEnd(jobH);
                    if (rc != 0)
                    {
                        OnError(rc, "HPDRLGL_RasterEnd");
                        Abort(jobH);
                        return false;
                    }
                    rc = HpNativeMethods.HPDRLGL_JobFlush(jobH);
                    if (rc != 0)
                    {
                        OnError(rc, "HPDRLGL_JobFlush");
                        Abort(jobH);
                        return false;
                    }

                }// End for y
                rc = HpNativeMethods.HPDRLGL_PageEnd(jobH);
                if (rc != 0)
                {
                    OnError(rc, "HPDRLGL_PageEnd");
                    Abort(jobH);
                    return false;
                }

            }
            // After the last page the job is flushed and ended; an empty Images list starts and
            // ends a job with no pages.
            rc = HpNativeMethods.HPDRLGL_JobFlush(jobH);
            if (rc != 0)
            {
                OnError(rc, "HPDRLGL_JobFlush");
                Abort(jobH);
                return false;
            }
            rc = HpNativeMethods.HPDRLGL_JobEnd(jobH);
            if (rc != 0)
            {
                OnError(rc, "HPDRLGL_JobEnd");
                Abort(jobH);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks the native library to cancel the job; Print ignores the result, and a failure only
        /// adds a second message box.
        /// </summary>
        private bool Abort(int jobHandler)
        {
            int rc = HpNativeMethods.HPDRLGL_JobAbort(jobHandler);
            if (rc != 0)
            {
                OnError(rc, "HPDRLGL_JobAbort");
                return false;
            }
            return true;
        }

        private void OnError(int retCode, string methodName)
        {
            // A modal message box blocks the calling thread until it is dismissed, showing the
            // call name, the code's text and the number.
            MessageBox.Show($"{methodName} RET={HpNativeMethods.GetReturnCodeString(retCode)}({retCode})");
        }

        /// <summary>
        /// Not rounded: 100 pixels at 300 dpi give 84.67 tenths of a millimetre.
        /// </summary>
        private double PIXELS_TO_TENTHSMM(int value, int res)
        {
            return value * (double)TENTHSMM_PER_INCH / res;
        }

        private double TENTHSMM_TO_PIXELS(double value, int res)
        {
            // Adding 127 (half of 254, by integer division) before dividing lets a later int cast
            // round to the nearest value. The sign is applied afterwards so negative inputs round
            // the same way.
            return ((Math.Abs(value) * res + TENTHSMM_PER_INCH / 2) / TENTHSMM_PER_INCH) * (value > 0 ? 1 : -1);
        }

        private double TENTHSMM_TO_UNITS(double value)
        {
            // Same rounding as TENTHSMM_TO_PIXELS at 9600 per inch: 2032 becomes (2032 * 9600 +
            // 127) / 254 = 76800.5.
            return ((Math.Abs(value) * UNITS_PER_INCH + TENTHSMM_PER_INCH / 2) / TENTHSMM_PER_INCH) * (value > 0 ? 1 : -1);
        }

        private string X(string x)
        {
            // Every line break is removed, including any inside text values, so the native library
            // receives a single-line document.
            return ("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + x).Replace(Environment.NewLine, "").Replace("\n", "").Replace("\r", "");
        }
    }
}
