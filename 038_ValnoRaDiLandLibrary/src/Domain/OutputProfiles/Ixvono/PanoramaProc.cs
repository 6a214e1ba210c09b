/*
 * Splits one wide bitmap into two or three equal-sized output bitmaps and runs a native processing
 * step on each through calls into PanoramaProc.dll. Do copies the source pixels into a pinned
 * buffer and pins one buffer per output. It then calls PP_Reset, optionally PP_SetCorrectionParam,
 * then PP_Divide, then one processing call per output. Each call works in place on the pinned
 * memory. BitmapAccess owns each pinned buffer and copies results back into its bitmap before the
 * callback sees it. A nonzero return code from any native call except PP_SetCorrectionParam is
 * logged and ends Do with false.
 */
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Logging;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono {
    public class PanoramaProc {
        /// <summary>
        /// Holds one bitmap's pixels in a pinned managed array so native code can read or write
        /// them through an IntPtr. Dispose unpins the array, so it must come after StoreRawData and
        /// after native code is done with the pointer.
        /// </summary>
        private class BitmapAccess : DisposableObject {
            /// <summary>
            /// Read by Do after StoreRawData to hand the filled bitmap to the callback;
            /// LoadRawSourceData sets it back to null.
            /// </summary>
            public Bitmap targetBmp;

            /// <summary>
            /// The lock stays open between LoadRawData and StoreRawData, so Scan0 still points at
            /// the bitmap's pixels when results are copied back.
            /// </summary>
            BitmapData bitmapData;

            /// <summary>
            /// Pins whichever buffer was loaded; released in DisposeManagedResources.
            /// </summary>
            GCHandle handle;

            /// <summary>
            /// Set only by LoadRawData; this is the pinned array the native code writes into and
            /// StoreRawData copies back.
            /// </summary>
            byte[] rawData;

            /// <summary>
            /// Locks the whole bitmap read-write as 32bpp RGB, copies its pixels into a new array,
            /// pins that array and returns its address; the bitmap stays locked until StoreRawData.
            /// </summary>
            public IntPtr LoadRawData(Bitmap bmp) {
                CommonUtils.CollectGC();

                int width = bmp.Width;

                int height = bmp.Height;

                targetBmp = bmp;
                bitmapData = targetBmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);

                // Math.Abs keeps the size positive if the stride is negative; at 32bpp a row is
                // width × 4 bytes, so a 1000 × 500 bitmap gives 4000 × 500 = 2,000,000 bytes.
                int bytes = Math.Abs(bitmapData.Stride) * bitmapData.Height;
                rawData = new byte[bytes];
                Marshal.Copy(bitmapData.Scan0, rawData, 0, bytes);

                handle = GCHandle.Alloc(rawData, GCHandleType.Pinned);
                var handlePtr = handle.AddrOfPinnedObject();
                return handlePtr;
            }

            /// <summary>
            /// Like LoadRawData but read-only: the pixels are copied, and the bitmap is unlocked
            /// and disposed at once, so the caller's bitmap is unusable afterwards and only the
            /// pinned copy remains.
            /// </summary>
            public IntPtr LoadRawSourceData(Bitmap bmp) {
                CommonUtils.CollectGC();

                int width = bmp.Width;

                int height = bmp.Height;

                targetBmp = bmp;
                bitmapData = targetBmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);

                int bytes = Math.Abs(bitmapData.Stride) * bitmapData.Height;
                byte[] rawBuffer = new byte[bytes];
                Marshal.Copy(bitmapData.Scan0, rawBuffer, 0, bytes);

                targetBmp.UnlockBits(bitmapData);
                targetBmp.Dispose();
                targetBmp = null;

                CommonUtils.CollectGC();

                // rawBuffer is pinned but not kept in rawData, and the lock is already released,
                // so StoreRawData must not be called on this instance.
                handle = GCHandle.Alloc(rawBuffer, GCHandleType.Pinned);
                var handlePtr = handle.AddrOfPinnedObject();
                return handlePtr;
            }

            /// <summary>
            /// Copies the native results from the pinned array back into the locked bitmap and
            /// releases the lock; LoadRawData must have run on this instance first.
            /// </summary>
            public void StoreRawData() {
                Marshal.Copy(rawData, 0, bitmapData.Scan0, rawData.Length);
                targetBmp.UnlockBits(bitmapData);
            }

            /// <summary>
            /// Unpins the buffer; the bitmap itself is disposed separately by Do.
            /// </summary>
            protected override void DisposeManagedResources() {
                base.DisposeManagedResources();

                rawData = null;
                // Free throws on a handle that was never allocated, so Do disposes only instances
                // it has loaded.
                handle.Free();
            }
        }

        /// <summary>
        /// Passed by reference to PP_Divide; the six uint fields keep declaration order in memory,
        /// so reordering them changes what PP_Divide receives.
        /// </summary>
        public struct StructDivideParam {
            public uint numOfDiv;
            public uint overlapWidth;
            public uint srcWidth;
            public uint srcHeight;
            public uint dstWidth;
            public uint dstHeight;
        }

        /// <summary>
        /// File names are marshalled as UTF-16 wide strings, and Do treats a return value of 0 as
        /// success.
        /// </summary>
        private sealed class PanoramaProcNativeMethods {
            [DllImport("PanoramaProc.dll", EntryPoint = "PP_Divide")]
            public static extern int PP_Divide(IntPtr pImgDst0, IntPtr pImgDst1, IntPtr pImgDst2, IntPtr pImgSrc, ref PanoramaProc.StructDivideParam pParam);

            [DllImport("PanoramaProc.dll", EntryPoint = "PP_ProcessBoth")]
            public static extern int PP_ProcessBoth(
                IntPtr pImgData,
                [MarshalAs(UnmanagedType.LPWStr)]
                string iccTblFilename,
                [MarshalAs(UnmanagedType.LPWStr)]
                string lutFilename,
                uint overlapWidth,
                uint srcWidth,
                uint srcHeight);

            [DllImport("PanoramaProc.dll", EntryPoint = "PP_ProcessLhs", CharSet = CharSet.Auto)]
            public static extern int PP_ProcessLhs(
                IntPtr pImgData,
                [MarshalAs(UnmanagedType.LPWStr)]
                string iccTblFilename,
                [MarshalAs(UnmanagedType.LPWStr)]
                string lutFilename,
                uint overlapWidth,
                uint srcWidth,
                uint srcHeight);

            [DllImport("PanoramaProc.dll", EntryPoint = "PP_ProcessRhs")]
            public static extern int PP_ProcessRhs(
                IntPtr pImgData,
                [MarshalAs(UnmanagedType.LPWStr)]
                string iccTblFilename,
                [MarshalAs(UnmanagedType.LPWStr)]
                string lutFilename,
                uint overlapWidth,
                uint srcWidth,
                uint srcHeight);

            [DllImport("PanoramaProc.dll", EntryPoint = "PP_Reset")]
            public static extern int PP_Reset();

            [DllImport("PanoramaProc.dll", EntryPoint = "PP_SetCorrectionParam")]
            public static extern int PP_SetCorrectionParam(double temp, double humidity, [MarshalAs(UnmanagedType.LPWStr)] string envTblFilename);
        }

        /// <summary>
        /// Do multiplies this by 300, so the default of 2 gives an overlapWidth of 600.
        /// </summary>
        public readonly int OverlapWidthInch = 2;

        /// <summary>
        /// Used together with AmbientTemperature: correction is set only when both are nonzero.
        /// </summary>
        public double AmbientHumidity { get; set; }

        public double AmbientTemperature { get; set; }

        public int DstHeight { get; private set; }

        public int DstWidth { get; private set; }

        /// <summary>
        /// Passed to PP_SetCorrectionParam; IccTblFilename and LutFilename go to every processing
        /// call.
        /// </summary>
        public string EnvTblFilename { get; set; }

        public string IccTblFilename { get; set; }

        public string LutFilename { get; set; }

        /// <summary>
        /// Do handles 2 and 3; for any other value it divides but processes nothing and never calls
        /// the callback.
        /// </summary>
        public int NumOfDiv { get; private set; }

        /// <summary>
        /// The width and height size every output buffer, not the source.
        /// </summary>
        public PanoramaProc(int dstWidth, int dstHeight, int numOfDiv) {
            DstWidth = dstWidth;
            DstHeight = dstHeight;
            NumOfDiv = numOfDiv;
        }

        /// <summary>
        /// Runs the whole pipeline and returns true on success. Outputs go to
        /// processSingleBitmapAction one at a time. The bool is true only for the lhs bitmap, which
        /// always comes last. Each bitmap is disposed as soon as the callback returns, so the
        /// callback must finish with it or copy it.
        /// </summary>
        public bool Do(Bitmap panoBitmap, Action<Bitmap, bool> processSingleBitmapAction, Logger logger) {
            uint overlapWidth = (uint)(OverlapWidthInch * 300);

            PanoramaProc.StructDivideParam structDivideParam = new PanoramaProc.StructDivideParam() {
                numOfDiv = (uint)NumOfDiv,
                overlapWidth = overlapWidth,
                srcHeight = (uint)panoBitmap.Height,
                srcWidth = (uint)panoBitmap.Width,
                dstHeight = (uint)this.DstHeight,
                dstWidth = (uint)this.DstWidth
            };

            var srcBitmapAccess = new BitmapAccess();
            var lhsBitmapAccess = new BitmapAccess();
            var rhsBitmpAccess = new BitmapAccess();
            var bothBitmapAccess = new BitmapAccess();

            // panoBitmap is disposed inside this call; from here on only orgBitmapPtr refers to
            // the source pixels.
            IntPtr orgBitmapPtr = srcBitmapAccess.LoadRawSourceData(panoBitmap);

            Bitmap lhsBitmap = CreateBuffer();
            Bitmap rhsBitmap = CreateBuffer();

            Bitmap bothBitmap = null;

            IntPtr lhsBitmapPtr = lhsBitmapAccess.LoadRawData(lhsBitmap);
            IntPtr rhsBitmapPtr = rhsBitmpAccess.LoadRawData(rhsBitmap);
            IntPtr bothBitmapPtr = IntPtr.Zero;

            // The third buffer exists only for three-way division; otherwise PP_Divide receives
            // IntPtr.Zero in its place.
            if(NumOfDiv == 3) {
                bothBitmap = CreateBuffer();
                bothBitmapPtr = bothBitmapAccess.LoadRawData(bothBitmap);
            }

            // Runs before every other native step; a nonzero code stops Do here.
            int retCode = PanoramaProc.PanoramaProcNativeMethods.PP_Reset();

            if(retCode != 0) {
                logger.Error("Errore in PP_Reset", LogParams.Add("Value", retCode), null);
                return false;
            }

            // A reading of exactly 0 for either value skips correction; a failure here is only
            // logged, and processing continues.
            if(AmbientTemperature != 0 && AmbientHumidity != 0) {
                retCode = PanoramaProc.PanoramaProcNativeMethods.PP_SetCorrectionParam(AmbientTemperature, AmbientHumidity, EnvTblFilename);

                if(retCode != 0) {
                    logger.Error("Errore in PP_SetCorrectionParam", LogParams.Add("Value", retCode), null);
                }
            }

            // Fills the output buffers from the source through their pinned pointers.
            retCode = PanoramaProc.PanoramaProcNativeMethods.PP_Divide(lhsBitmapPtr, rhsBitmapPtr, bothBitmapPtr, orgBitmapPtr, ref structDivideParam);
            // The source buffer is unpinned right after division, whether or not it succeeded.
            srcBitmapAccess.Dispose();

            if(retCode != 0) {
                logger.Error("Errore in PP_Divide", LogParams.Add("Value", retCode), null);
                return false;
            }

            // Each processing call works in place on one buffer and receives DstWidth and
            // DstHeight as its source size.
            if(NumOfDiv == 2) {
                retCode = PanoramaProc.PanoramaProcNativeMethods.PP_ProcessLhs(rhsBitmapPtr, IccTblFilename, LutFilename, overlapWidth, (uint)DstWidth, (uint)DstHeight);

                if(retCode != 0) {
                    logger.Error("Errore in PP_ProcessLhs", LogParams.Add("Value", retCode), null);
                    return false;
                }

                retCode = PanoramaProc.PanoramaProcNativeMethods.PP_ProcessRhs(lhsBitmapPtr, IccTblFilename, LutFilename, overlapWidth, (uint)DstWidth, (uint)DstHeight);

                if(retCode != 0) {
                    logger.Error("Errore in PP_ProcessRhs", LogParams.Add("Value", retCode), null);
                    return false;
                }

                // StoreRawData must come before Dispose, because Dispose clears the array it
                // copies from.
                rhsBitmpAccess.StoreRawData();
                // false marks an output that is not the last; lhs follows with true.
                processSingleBitmapAction(rhsBitmpAccess.targetBmp, false);
                rhsBitmpAccess.Dispose();
                rhsBitmap.Dispose();

                lhsBitmapAccess.StoreRawData();
                processSingleBitmapAction(lhsBitmapAccess.targetBmp, true);
                lhsBitmapAccess.Dispose();
                lhsBitmap.Dispose();
            } else if(NumOfDiv == 3) {
                // Three-way mapping: the both buffer gets PP_ProcessLhs, rhs gets PP_ProcessBoth
                // and lhs gets PP_ProcessRhs; outputs are delivered in the order both, rhs, lhs.
                retCode = PanoramaProc.PanoramaProcNativeMethods.PP_ProcessLhs(bothBitmapPtr, IccTblFilename, LutFilename, overlapWidth, (uint)DstWidth, (uint)DstHeight);

                if(retCode != 0) {
                    logger.Error("Errore in PP_ProcessLhs", LogParams.Add("Value", retCode), null);
                    return false;
                }

                retCode = PanoramaProc.PanoramaProcNativeMethods.PP_ProcessBoth(rhsBitmapPtr, IccTblFilename, LutFilename, overlapWidth, (uint)DstWidth, (uint)DstHeight);

                if(retCode != 0) {
                    logger.Error("Errore in PP_ProcessBoth", LogParams.Add("Value", retCode), null);
                    return false;
                }

                retCode = PanoramaProc.PanoramaProcNativeMethods.PP_ProcessRhs(lhsBitmapPtr, IccTblFilename, LutFilename, overlapWidth, (uint)DstWidth, (uint)DstHeight);

                if(retCode != 0) {
                    logger.Error("Errore in PP_ProcessRhs", LogParams.Add("Value", retCode), null);
                    return false;
                }

                bothBitmapAccess.StoreRawData();
                processSingleBitmapAction(bothBitmapAccess.targetBmp, false);
                bothBitmapAccess.Dispose();
                bothBitmap.Dispose();

                rhsBitmpAccess.StoreRawData();
                processSingleBitmapAction(rhsBitmpAccess.targetBmp, false);
                rhsBitmpAccess.Dispose();
                rhsBitmap.Dispose();

                lhsBitmapAccess.StoreRawData();
                processSingleBitmapAction(lhsBitmapAccess.targetBmp, true);
                lhsBitmapAccess.Dispose();
                lhsBitmap.Dispose();
            }

            // Also reached when NumOfDiv is neither 2 nor 3.
            return true;
        }

        /// <summary>
        /// Every output buffer is DstWidth × DstHeight in 32bpp RGB, matching the format
        /// LoadRawData locks with.
        /// </summary>
        private Bitmap CreateBuffer() {
            return new Bitmap(DstWidth, DstHeight, PixelFormat.Format32bppRgb);
        }
    }
}
