/*
 * Finds the bounding rectangle of faces in an image file. It loads the file, copies its pixels as
 * tightly packed 24-bit rows into a managed array, and passes that array to a native
 * face-detection library. The native init call runs before each detection. The returned
 * rectangle's width and height fields are read as right and bottom edges and converted to a size.
 * Any exception is logged and, like a result with no faces, yields Rectangle.Empty.
 */
using ValnoRa.Base.Logging;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.OrderCreation.Helpers
{
    internal static class FaceMaticHelper
    {
        [DllImport("LanrenexMatic.dll", EntryPoint = "OM_FACE_Init", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern void InitFaceLib(ref IntPtr lRetValue);

        [DllImport("LanrenexMatic.dll", EntryPoint = "OM_FACE_GetMainRect", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern void FaceDetectRaw(int width, int height, byte[] image, ref Rectangle returnRect, ref int facesNumber, ref int showBorders, ref IntPtr lRetValue);


        public static System.Drawing.Rectangle GetRectangleOfAllFaces(string imagePath)
        {
            try
            {
                using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(imagePath))
                {
                    var rect = new Rectangle(0, 0, image.Width, image.Height);

                    // Locking as Format24bppRgb makes GDI+ hand over 3 bytes per pixel, whatever
                    // the file's own pixel format.
                    BitmapData bmpData = image.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                    // get the address of the first line
                    IntPtr pointer = bmpData.Scan0;

                    // Declare an array to hold the bytes of the bitmap.
                    int bytes = image.Width * image.Height * 3;
                    byte[] pixels = new byte[bytes];
                    // Copy the RGB values into the array.
                    int rowBytes = image.Width * 3;
                    // Locked rows are padded out to Stride, so each row is copied on its own to
                    // drop the padding; for example, width 101 gives 303 data bytes per row but a
                    // stride of 304.
                    for (int y = 0; y < image.Height; y++)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(IntPtr.Add(pointer, y * bmpData.Stride), pixels, y * rowBytes, rowBytes);
                    }

                    // This value is overwritten by the native call; its Width and Height fields
                    // are then read as edges, not as sizes.
                    rect = new Rectangle(image.Width, image.Height, 0, 0);

#pragma warning disable 168
                    IntPtr lRetValue;
#pragma warning restore 168
                    lRetValue = new IntPtr();
                    int everything = 0;
                    // The library is initialised on every call, just before detection.
                    InitFaceLib(ref lRetValue);
                    int showBorders = 0;

                    FaceDetectRaw(image.Width, image.Height, pixels, ref rect, ref everything, ref showBorders, ref lRetValue);

                    image.UnlockBits(bmpData);
                    bmpData = null;

                    // The face count arrives in everything; zero means no face was found, and the
                    // method falls through to Rectangle.Empty.
                    if (everything > 0)
                    {
                        // Converts edges to a size: a native result of (40, 30, 140, 110) becomes
                        // x 40, y 30, width 100 and height 80.
                        var fixedRect = new Rectangle(rect.Left, rect.Top, rect.Width - rect.Left, rect.Height - rect.Top);
                        return fixedRect;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GenericLogger.Error(ex);
            }
            return Rectangle.Empty;
        }
    }
}
