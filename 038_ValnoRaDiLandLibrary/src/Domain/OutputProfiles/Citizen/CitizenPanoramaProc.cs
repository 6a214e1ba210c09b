/*
 * Splits one panorama bitmap into two or three page-sized bitmaps through a native library,
 * processes each piece with the ICC and LUT table files, and hands the pieces to a callback. Do
 * drives the native calls in a fixed order: reset, optional environmental correction, divide, then
 * per-piece processing. BitmapAccess connects GDI+ bitmaps to the native code. It copies pixels
 * into pinned managed arrays that the native functions read or write, then copies the results
 * back. The source bitmap is disposed during Do, and each output bitmap is disposed as soon as the
 * callback returns.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen {
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using ValnoRa.Base;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.Logging;
    using ValnoRa.Base.Utils;

    public class CitizenPanoramaProc {
        /// <summary>
        /// Do multiplies this by 300 to get the overlap width passed to the native code, so the
        /// default gives 2 × 300 = 600.
        /// </summary>
        public readonly int OverlapWidthInch = 2;

        /// <summary>
        /// Do handles NumOfDiv values of 2 and 3. Any other value still reaches PP_Divide, but then
        /// no piece is processed or passed to the callback, and Do returns true.
        /// </summary>
        public CitizenPanoramaProc(int dstWidth, int dstHeight, int numOfDiv) {
            this.DstWidth = dstWidth;
            this.DstHeight = dstHeight;
            this.NumOfDiv = numOfDiv;
        }

        /// <summary>
        /// Temperature and humidity are sent for correction only when both are non-zero. A zero in
        /// either one skips PP_SetCorrectionParam.
        /// </summary>
        public double AmbientHumidity {
            get;
            set;
        }

        public double AmbientTemperature {
            get;
            set;
        }

        public int DstHeight {
            get;
            private set;
        }

        public int DstWidth {
            get;
            private set;
        }

        /// <summary>
        /// This table file is passed to PP_SetCorrectionParam together with the temperature and
        /// humidity.
        /// </summary>
        public string EnvTblFilename {
            get;
            set;
        }

        /// <summary>
        /// The ICC and LUT file names go to every per-piece processing call as UTF-16 strings.
        /// </summary>
        public string IccTblFilename {
            get;
            set;
        }

        public string LutFilename {
            get;
            set;
        }

        public int NumOfDiv {
            get;
            private set;
        }

        /// <summary>
        /// Returns false on the first native error, except a correction failure, which is only
        /// logged. On success the callback gets each piece in turn with the flag false, and buffer
        /// 0 last with true. The callback must copy anything it needs, because the bitmap it
        /// receives is disposed right after it returns. panoBitmap is disposed here too, so the
        /// caller can't use it afterwards.
        /// </summary>
        public bool Do(Bitmap panoBitmap, Action<Bitmap, bool> processSingleBitmapAction, Logger logger) {
            uint overlapWidth = (uint)(this.OverlapWidthInch * 300);
            StructDivideParam param = new StructDivideParam {
                numOfDiv                 = (uint)this.NumOfDiv,
                overlapWidth             = overlapWidth,
                srcHeight                = (uint)panoBitmap.Height,
                srcWidth                 = (uint)panoBitmap.Width,
                dstHeight                = (uint)this.DstHeight,
                dstWidth                 = (uint)this.DstWidth
            };

            // The third accessor is created even for two pieces, so the finally block can dispose
            // all of them unconditionally.
            var srcAccess = new BitmapAccess();
            var dstAccess0 = new BitmapAccess();
            var dstAccess1 = new BitmapAccess();
            var dstAccess2 = new BitmapAccess();

            // Copies the source pixels into a pinned array and disposes panoBitmap. From here on,
            // only pSrcBuf holds the source.
            IntPtr pSrcBuf = srcAccess.LoadRawSourceData(panoBitmap);

            Bitmap dstBitmap0 = this.CreateBuffer();
            Bitmap dstBitmap1 = this.CreateBuffer();
            Bitmap dstBitmap2 = null;
            IntPtr pDstBuf0 = dstAccess0.LoadRawData(dstBitmap0);
            IntPtr pDstBuf1 = dstAccess1.LoadRawData(dstBitmap1);
            // With two pieces, the third destination is passed to PP_Divide as IntPtr.Zero.
            IntPtr pDstBuf2 = IntPtr.Zero;
            
            if (this.NumOfDiv == 3) {
                dstBitmap2 = this.CreateBuffer();
                pDstBuf2   = dstAccess2.LoadRawData(dstBitmap2);
            }

            try {
            // Every native call here is treated as successful only when it returns 0. Any other
            // value is logged with its code.
            int ret = PanoramaProcNativeMethods.PP_Reset();
            if (ret != 0) {
                logger.Error("Errore in PP_Reset", LogParams.Add("Value", ret));
                return false;
            }

            if (this.AmbientTemperature != 0 && this.AmbientHumidity != 0) {
                ret = PanoramaProcNativeMethods.PP_SetCorrectionParam(this.AmbientTemperature, this.AmbientHumidity, this.EnvTblFilename);
                if (ret != 0) {
                    logger.Error("Errore in PP_SetCorrectionParam", LogParams.Add("Value", ret));
                }
            }

            ret = PanoramaProcNativeMethods.PP_Divide(pDstBuf0, pDstBuf1, pDstBuf2, pSrcBuf, ref param);
            // Once the source is divided its copy is no longer needed, so its pin is released
            // before the pieces are processed.
            srcAccess.Dispose();
            if (ret != 0) {
                logger.Error("Errore in PP_Divide", LogParams.Add("Value", ret));
                return false;
            }

            // With two pieces, PP_ProcessLhs runs on buffer 1 and PP_ProcessRhs on buffer 0. With
            // three, PP_ProcessLhs takes buffer 2, PP_ProcessBoth buffer 1 and PP_ProcessRhs
            // buffer 0. Each call also receives the overlap width and the destination size.
            if (this.NumOfDiv == 2) {
                ret = PanoramaProcNativeMethods.PP_ProcessLhs(pDstBuf1, this.IccTblFilename, this.LutFilename, overlapWidth, (uint)this.DstWidth, (uint)this.DstHeight);
                if (ret != 0) {
                    logger.Error("Errore in PP_ProcessLhs", LogParams.Add("Value", ret));
                    return false;
                }

                ret = PanoramaProcNativeMethods.PP_ProcessRhs(pDstBuf0, this.IccTblFilename, this.LutFilename, overlapWidth, (uint)this.DstWidth, (uint)this.DstHeight);
                if (ret != 0) {
                    logger.Error("Errore in PP_ProcessRhs", LogParams.Add("Value", ret));
                    return false;
                }

                // StoreRawData copies the processed bytes back into the locked bitmap and unlocks
                // it. This must happen before the callback reads targetBmp.
                dstAccess1.StoreRawData();
                processSingleBitmapAction(dstAccess1.targetBmp, false);
                dstAccess1.Dispose();
                dstBitmap1.Dispose();

                dstAccess0.StoreRawData();
                // Only the final piece, buffer 0, is passed with true.
                processSingleBitmapAction(dstAccess0.targetBmp, true);
                dstAccess0.Dispose();
                dstBitmap0.Dispose();
            } else if (this.NumOfDiv == 3) {
                ret = PanoramaProcNativeMethods.PP_ProcessLhs(pDstBuf2, this.IccTblFilename, this.LutFilename, overlapWidth, (uint)this.DstWidth, (uint)this.DstHeight);
                if (ret != 0) {
                    logger.Error("Errore in PP_ProcessLhs", LogParams.Add("Value", ret));
                    return false;
                }

                ret = PanoramaProcNativeMethods.PP_ProcessBoth(pDstBuf1, this.IccTblFilename, this.LutFilename, overlapWidth, (uint)this.DstWidth, (uint)this.DstHeight);
                if (ret != 0) {
                    logger.Error("Errore in PP_ProcessBoth", LogParams.Add("Value", ret));
                    return false;
                }

                ret = PanoramaProcNativeMethods.PP_ProcessRhs(pDstBuf0, this.IccTblFilename, this.LutFilename, overlapWidth, (uint)this.DstWidth, (uint)this.DstHeight);
                if (ret != 0) {
                    logger.Error("Errore in PP_ProcessRhs", LogParams.Add("Value", ret));
                    return false;
                }

                dstAccess2.StoreRawData();
                processSingleBitmapAction(dstAccess2.targetBmp, false);
                dstAccess2.Dispose();
                dstBitmap2.Dispose();

                dstAccess1.StoreRawData();
                processSingleBitmapAction(dstAccess1.targetBmp, false);
                dstAccess1.Dispose();
                dstBitmap1.Dispose();

                dstAccess0.StoreRawData();
                processSingleBitmapAction(dstAccess0.targetBmp, true);
                dstAccess0.Dispose();
                dstBitmap0.Dispose();
            }

            return true;
            } finally {
                srcAccess.Dispose();
                dstAccess0.Dispose();
                dstAccess1.Dispose();
                dstAccess2.Dispose();
                dstBitmap0.Dispose();
                dstBitmap1.Dispose();
                if (dstBitmap2 != null) {
                    dstBitmap2.Dispose();
                }
            }
        }

        /// <summary>
        /// Each piece is a DstWidth × DstHeight 32-bit RGB bitmap, the same format BitmapAccess
        /// uses when locking.
        /// </summary>
        private Bitmap CreateBuffer() {
            return new Bitmap(this.DstWidth, this.DstHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
        }

        /// <summary>
        /// Entry points in CsjPanoramaProc.dll. String arguments are marshalled as UTF-16.
        /// </summary>
        private sealed class PanoramaProcNativeMethods {
            [DllImport("CsjPanoramaProc.dll", EntryPoint="PP_Divide")]
            public static extern int PP_Divide(IntPtr pImgDst0, IntPtr pImgDst1, IntPtr pImgDst2, IntPtr pImgSrc, ref CitizenPanoramaProc.StructDivideParam pParam);
            [DllImport("CsjPanoramaProc.dll", EntryPoint="PP_ProcessBoth")]
            public static extern int PP_ProcessBoth(IntPtr pImgData, [MarshalAs(UnmanagedType.LPWStr)] string iccTblFilename, [MarshalAs(UnmanagedType.LPWStr)] string lutFilename, uint overlapWidth, uint srcWidth, uint srcHeight);
            [DllImport("CsjPanoramaProc.dll", EntryPoint="PP_ProcessLhs", CharSet=CharSet.Auto)]
            public static extern int PP_ProcessLhs(IntPtr pImgData, [MarshalAs(UnmanagedType.LPWStr)] string iccTblFilename, [MarshalAs(UnmanagedType.LPWStr)] string lutFilename, uint overlapWidth, uint srcWidth, uint srcHeight);
            [DllImport("CsjPanoramaProc.dll", EntryPoint="PP_ProcessRhs")]
            public static extern int PP_ProcessRhs(IntPtr pImgData, [MarshalAs(UnmanagedType.LPWStr)] string iccTblFilename, [MarshalAs(UnmanagedType.LPWStr)] string lutFilename, uint overlapWidth, uint srcWidth, uint srcHeight);
            [DllImport("CsjPanoramaProc.dll", EntryPoint="PP_Reset")]
            public static extern int PP_Reset();
            [DllImport("CsjPanoramaProc.dll", EntryPoint="PP_SetCorrectionParam")]
            public static extern int PP_SetCorrectionParam(double temp, double humidity, [MarshalAs(UnmanagedType.LPWStr)] string envTblFilename);
        }

        /// <summary>
        /// Passed by ref to PP_Divide. C# structs lay out fields sequentially by default, so this
        /// field order is what the native side reads and must not change.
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
        /// Holds one pinned copy of a bitmap's pixels for the native code. A destination bitmap
        /// stays locked from LoadRawData until StoreRawData, while the source bitmap is unlocked
        /// and disposed at once.
        /// </summary>
        private class BitmapAccess : DisposableObject {
            public Bitmap targetBmp;

            private System.Drawing.Imaging.BitmapData bitmapData;

            private System.Runtime.InteropServices.GCHandle handle;

            private byte[] rawData;

            /// <summary>
            /// Locks the whole bitmap read-write, copies its pixels into rawData and returns the
            /// pinned address. The byte count is |Stride| × Height: a 1000-pixel 32-bit row has a
            /// stride of 4000, so 500 rows give 2,000,000 bytes. The lock is kept until
            /// StoreRawData or disposal.
            /// </summary>
            public IntPtr LoadRawData(Bitmap bmp) {
                CommonUtils.CollectGC();

                int width = bmp.Width;
                int height = bmp.Height;

                this.targetBmp = bmp;

                this.bitmapData = this.targetBmp.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                int length = System.Math.Abs(this.bitmapData.Stride) * this.bitmapData.Height;
                this.rawData = new byte[length];
                System.Runtime.InteropServices.Marshal.Copy(this.bitmapData.Scan0, this.rawData, 0, length);

                this.handle = System.Runtime.InteropServices.GCHandle.Alloc(this.rawData, System.Runtime.InteropServices.GCHandleType.Pinned);
                return this.handle.AddrOfPinnedObject();
            }

            /// <summary>
            /// Copies the source pixels, then unlocks and disposes the caller's bitmap, so only the
            /// pinned copy remains. That copy is referenced only through the GCHandle, which keeps
            /// it alive until Free is called.
            /// </summary>
            public IntPtr LoadRawSourceData(Bitmap bmp) {
                CommonUtils.CollectGC();

                int width = bmp.Width;
                int height = bmp.Height;
                
                this.targetBmp = bmp;
                
                this.bitmapData = this.targetBmp.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                int length = System.Math.Abs(this.bitmapData.Stride) * this.bitmapData.Height;
                byte[] srcData = new byte[length];
                System.Runtime.InteropServices.Marshal.Copy(this.bitmapData.Scan0, srcData, 0, length);
                this.targetBmp.UnlockBits(this.bitmapData);
                this.targetBmp.Dispose();
                this.targetBmp = null;
                
                CommonUtils.CollectGC();

                this.handle = System.Runtime.InteropServices.GCHandle.Alloc(srcData, System.Runtime.InteropServices.GCHandleType.Pinned);
            
                return this.handle.AddrOfPinnedObject();
            }

            /// <summary>
            /// Valid only after LoadRawData. Clearing bitmapData stops DisposeManagedResources from
            /// unlocking the bitmap a second time.
            /// </summary>
            public void StoreRawData() {
                System.Runtime.InteropServices.Marshal.Copy(this.rawData, 0, this.bitmapData.Scan0, this.rawData.Length);
                this.targetBmp.UnlockBits(this.bitmapData);
                this.bitmapData = null;
            }

            /// <summary>
            /// A bitmap is still locked here when Do returns early, before StoreRawData has run.
            /// </summary>
            protected override void DisposeManagedResources() {
                base.DisposeManagedResources();
                if (this.bitmapData != null && this.targetBmp != null) {
                    this.targetBmp.UnlockBits(this.bitmapData);
                    this.bitmapData = null;
                }
                this.rawData = null;
                // Frees the pin taken in LoadRawData or LoadRawSourceData, if one was taken.
                if (this.handle.IsAllocated) {
                    this.handle.Free();
                }
            }
        }
    }
}
