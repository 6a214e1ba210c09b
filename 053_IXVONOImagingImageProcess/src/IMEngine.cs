/*
 * Runs an effect from a native library on a bitmap, configured by an INI file path, and draws the
 * effected pixels into a result bitmap supplied by the caller. ImageProcess refuses to work until
 * the engine is activated, checks the two bitmaps against each other, and passes the work to
 * ImageProcessMain. ImageProcessMain turns the source into a GDI bitmap handle, runs the native
 * effect on that handle, and maps the native return code onto E_ImageProcess.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace IXVONO.Imaging.ImageProcess
{
    public sealed class IMEngine : Engine
    {
        /** 
        * @brief Imageエフェクト結果
        */
        public enum E_ImageProcess : uint
        {
            E_OK = 0,
            E_LICENSE_INVALID,
            E_BITMAP_SIZE_DIFFERENT,
            E_BITMAPFORMAT_DIFFERENT,
            E_BITMAPFORMAT_INVALID,
            E_INIFILE_INVALID,
            /// <summary>
            /// Also returned when processing throws an exception, and when the native call returns
            /// a code other than 1 or -1.
            /// </summary>
            E_ERROR
        };

        /// <summary>
        /// Frees the GDI handle that GetHbitmap creates; that handle is not reclaimed by the
        /// garbage collector.
        /// </summary>
        [DllImport("gdi32.dll")] public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("ImageMakeup.dll", CharSet = CharSet.Unicode, EntryPoint = "LiveViewReadW", ExactSpelling = false)]
        public static extern int LiveViewReadW(string sIniFilePath);

        [DllImport("ImageMakeup.dll", CharSet = CharSet.Ansi, EntryPoint = "LiveViewReadA", ExactSpelling = false)]
        public static extern int LiveViewReadA(string sIniFilePath);

        [DllImport("ImageMakeup.dll", CharSet = CharSet.Unicode, EntryPoint = "LiveView", ExactSpelling = false)]
        public static extern int LiveView(IntPtr hbmp);

        [DllImport("ImageMakeup.dll", CharSet = CharSet.Ansi, EntryPoint = "ImageEffectA", ExactSpelling = false)]
        public static extern int ImageEffectA(IntPtr hbmp, string sIniFilePath);

        /// <summary>
        /// This is the variant ImageProcessMain calls: a return of 1 counts as success, -1 as an
        /// invalid INI file, and any other value as an error.
        /// </summary>
        [DllImport("ImageMakeup.dll", CharSet = CharSet.Unicode, EntryPoint = "ImageEffectW", ExactSpelling = false)]
        public static extern int ImageEffectW(IntPtr hbmp, string sIniFilePath);
        /// <summary>
        /// The checks run in a fixed order and the first one that fails sets the result:
        /// activation, then size, then matching format, then bit depth. Example: a 640x480 24bpp
        /// source with a 640x480 32bpp result returns E_BITMAPFORMAT_DIFFERENT, even though each
        /// depth is allowed on its own. Any exception during processing becomes E_ERROR instead of
        /// reaching the caller.
        /// </summary>
        public IMEngine.E_ImageProcess ImageProcess(Bitmap bitmapOriginal, Bitmap bitmapResult, string iniFilePath)
        { 

            if (!IsActivate())
            {
                return IMEngine.E_ImageProcess.E_LICENSE_INVALID;
            }

            if (bitmapOriginal.Width != bitmapResult.Width ||
                bitmapOriginal.Height != bitmapResult.Height)
            {
                return IMEngine.E_ImageProcess.E_BITMAP_SIZE_DIFFERENT;
            }
            if (bitmapOriginal.PixelFormat != bitmapResult.PixelFormat)
            {
                return IMEngine.E_ImageProcess.E_BITMAPFORMAT_DIFFERENT;
            }

            // Checking only the source format is enough because the previous check made both
            // formats equal; formats such as 8-bit indexed are rejected here.
            if(32 != Image.GetPixelFormatSize(bitmapOriginal.PixelFormat) && 24 !=  Image.GetPixelFormatSize(bitmapOriginal.PixelFormat))
            {
                return IMEngine.E_ImageProcess.E_BITMAPFORMAT_INVALID;
            }

            IMEngine.E_ImageProcess ret = IMEngine.E_ImageProcess.E_ERROR;
            try
            {
                ret = ImageProcessMain(bitmapOriginal, bitmapResult, iniFilePath);
            }
            catch
            {
                return IMEngine.E_ImageProcess.E_ERROR;
            }

            return ret;
        }

        /// <summary>
        /// Works on a GDI copy of the source rather than on the source Bitmap, and writes the
        /// result bitmap only when the native call returns 1.
        /// </summary>
        private IMEngine.E_ImageProcess ImageProcessMain(Bitmap bitmapOriginal, Bitmap bitmapResult, string iniFilePath)
        {
            
            // The native effect is given this handle, and FromHbitmap below reads the processed
            // pixels back from the same handle.
            IntPtr bitmapHandle = bitmapOriginal.GetHbitmap();

            if(1 == IMEngine.ImageEffectW(bitmapHandle, iniFilePath))
            {
                using (Bitmap bitmap = Image.FromHbitmap(bitmapHandle))
                {
                    // For 32-bit formats with alpha, the pixels are wrapped again with the
                    // source's pixel format, so their fourth byte is drawn as alpha, as it was in
                    // the source.
                    if (bitmapOriginal.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb ||
                        bitmapOriginal.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb)
                    {
                        var bits = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);

                        // This Bitmap uses the locked buffer directly instead of copying it, so it
                        // is drawn while bitmap stays locked.
                        using (Bitmap bmp = new Bitmap(bits.Width, bits.Height, bits.Stride, bitmapOriginal.PixelFormat, bits.Scan0))
                        {
                            Graphics g = Graphics.FromImage(bitmapResult);
                            // Draws at the origin at native pixel size; the size check guarantees
                            // the whole result is covered.
                            g.DrawImage(bmp, 0, 0, new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                            g.Dispose();
                        }
                    }
                    else
                    {
                        Graphics g = Graphics.FromImage(bitmapResult);
                        g.DrawImage(bitmap, 0, 0, new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
                        g.Dispose();
                    }

                }
                IMEngine.DeleteObject(bitmapHandle);
                return IMEngine.E_ImageProcess.E_OK;
            }
            else if (-1 == IMEngine.ImageEffectW(bitmapHandle, iniFilePath))
            {
                IMEngine.DeleteObject(bitmapHandle);
                return IMEngine.E_ImageProcess.E_INIFILE_INVALID;
            }
            else if (-2 == IMEngine.ImageEffectW(bitmapHandle, iniFilePath))
            {
                IMEngine.DeleteObject(bitmapHandle);
                return IMEngine.E_ImageProcess.E_ERROR;
            }            
            else
            {
                IMEngine.DeleteObject(bitmapHandle);
                return IMEngine.E_ImageProcess.E_ERROR;
            }
        }


    }
}
