/*
 * Corrects one image file by handing its pixels to a native library and saving the result.
 * FaceCorrector holds the settings, and its constructor sets their defaults. DoCorrection copies
 * the settings into a CORRECTION_PARAM and locks the bitmap as 24-bit pixels. It packs the rows
 * into an unmanaged buffer, calls the native function, unpacks the rows back into the bitmap, and
 * saves the image only when the status is NoError.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ValnoRa.ZenmeNix.AnyCPUTools
{
    /// <summary>
    /// Sent to the native side as its int value through process_mode.
    /// </summary>
    internal enum FaceCorrectorProcessMode
    {
        IDMode = 0,
        StandardMode
    }

    /// <summary>
    /// Wraps the native int status; a code not listed here still casts and prints as its number.
    /// </summary>
    internal enum FaceCorrectorResult
    {
        NoError = 0,
        FaceDetectError = -1,
        MemoryAllocationError = -2,
        OutOfCorrectionRangeError = -3,
        ParameterError = -4,
        ImageFormatError = -5,
        ImageDataError = -6,
        ExceptionOccurred = -14,
        ErrorUnexpected = -15,
    }

    /// <summary>
    /// Passed by value to the native function, so the order and int type of these fields are what
    /// the library reads.
    /// </summary>
    struct CORRECTION_PARAM
    {
        public int process_mode;
        public int luminance_process;
        public int luminance_strength;
        public int luminance_upper_limit;
        public int skin_color_process;
        public int smoothing_process;
        public int smoothing_strength;
        public int smoothing_filter;
        public int smoothing_color_gamut;
    }

    internal class FaceCorrector
    {
        /// <summary>
        /// These defaults apply to callers that set nothing; Run replaces all of them from its XML.
        /// </summary>
        public FaceCorrector()
        {
            this.ProcessMode = FaceCorrectorProcessMode.IDMode;
            this.LuminanceProcess = true;
            this.LumimanceProcessStrength = 100;
            this.LumimanceProcessUpperLimit = 180;
            this.SkinColorProcess = true;
            this.SmoothingProcess = true;
            this.SmoothingProcessStrength = 1;
            this.SmoothingProcessFilter = 150;
            this.SmoothingProcessColorGamut = 1;
        }

        public int LumimanceProcessStrength { get; set; }

        public int LumimanceProcessUpperLimit { get; set; }

        public bool LuminanceProcess { get; set; }

        public FaceCorrectorProcessMode ProcessMode { get; set; }

        public bool SkinColorProcess { get; set; }

        public bool SmoothingProcess { get; set; }

        public int SmoothingProcessColorGamut { get; set; }

        public int SmoothingProcessFilter { get; set; }

        public int SmoothingProcessStrength { get; set; }

        /// <summary>
        /// Returns the native status, writes the output file only on NoError, and rereads the input
        /// from disk on every call.
        /// </summary>
        public FaceCorrectorResult DoCorrection(string inputImagePath, string outputImagePath)
        {
            using (var bmp = new Bitmap(inputImagePath))
            {
                // Booleans become 1 or 0 for the native int fields.
                var cp = new CORRECTION_PARAM
                {
                    process_mode = (int)this.ProcessMode,
                    luminance_process = Convert.ToInt32(this.LuminanceProcess),
                    luminance_strength = this.LumimanceProcessStrength,
                    luminance_upper_limit = this.LumimanceProcessUpperLimit,
                    skin_color_process = Convert.ToInt32(this.SkinColorProcess),
                    smoothing_process = Convert.ToInt32(this.SmoothingProcess),
                    smoothing_strength = this.SmoothingProcessStrength,
                    smoothing_filter = this.SmoothingProcessFilter,
                    smoothing_color_gamut = this.SmoothingProcessColorGamut
                };

                //画像のWidthとHeightを取得する
                int width = bmp.Width;
                int height = bmp.Height;

                //BitmapDataオブジェクトを作成する
                BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

                // The size assumes three bytes per pixel with no row padding, e.g. 100x50 gives
                // 15000; locked 24bpp rows are padded to four bytes, so the rows are copied into a
                // contiguous buffer for the native call and copied back afterwards.
                int rowBytes = width * 3;
                byte[] row = new byte[rowBytes];
                FaceCorrectorResult result;
                IntPtr buffer = Marshal.AllocHGlobal(rowBytes * height);
                try
                {
                    // Each row is read at its Stride offset and written packed, so a 101-pixel row
                    // has 303 bytes but a stride of 304.
                    for (int y = 0; y < height; y++)
                    {
                        Marshal.Copy(IntPtr.Add(bmpData.Scan0, y * bmpData.Stride), row, 0, rowBytes);
                        Marshal.Copy(row, 0, IntPtr.Add(buffer, y * rowBytes), rowBytes);
                    }
                    // The size argument equals the packed buffer's length.
                    result = (FaceCorrectorResult)FaceCorrectionNativeMethods.FaceCorrection(bmp.Width, bmp.Height, width * height * 3, buffer, cp);
                    // Rows are copied back whatever the status, but only a successful result is
                    // saved below.
                    for (int y = 0; y < height; y++)
                    {
                        Marshal.Copy(IntPtr.Add(buffer, y * rowBytes), row, 0, rowBytes);
                        Marshal.Copy(row, 0, IntPtr.Add(bmpData.Scan0, y * bmpData.Stride), rowBytes);
                    }
                }
                finally
                {
                    // The buffer is freed even if a copy or the native call throws.
                    Marshal.FreeHGlobal(buffer);
                }
                bmp.UnlockBits(bmpData);
                if (result == FaceCorrectorResult.NoError)
                    bmp.Save(outputImagePath);
                return result;
            }
        }
    }
}
