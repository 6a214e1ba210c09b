/*
 * Reads an image, passes it with a blank same-size bitmap and an .ini settings file to
 * MakeupEngine's ImageProcess, then saves the filled result as BMP. Arguments are input path,
 * output path and .ini base name, and failures are printed to the console rather than thrown.
 */
using IXVONO.Imaging.ImageProcess;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ValnoRa.Base.MakeupEngineTools
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // Fewer than three arguments throw IndexOutOfRangeException, which the catch below
                // prints.
                var inputImage = args[0];
                var resultImage = args[1];
                var iniName = args[2];
                var ixvono = new MakeupEngine();
                var ixvonoRet = ixvono.Initialize(@"license.lic");
                // A nonzero code stops the run before any image is opened.
                if (ixvonoRet != 0)
                {
                    Console.WriteLine("Initialize Error: " + ixvonoRet);
                    return;
                }
                using (var image = new Bitmap(inputImage))
                {
                    // ImageProcess writes into this buffer, which copies the input's size and
                    // pixel format.
                    using (var result = new Bitmap(image.Width, image.Height, image.PixelFormat))
                    {
                        // For example, "soft" becomes soft.ini in the executable's folder, not the
                        // working directory.
                        string fname = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, iniName + ".ini");
                        Console.WriteLine(fname);
                        var resultCode = ixvono.IMEngine.ImageProcess(image, result, fname);
                        if (resultCode != 0)
                        {
                            Console.WriteLine("ImageProcess Error: " + resultCode);
                            return;
                        }
                        // Always BMP, whatever extension the output path has.
                        result.Save(resultImage, ImageFormat.Bmp);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e);
            }
        }
    }
}
