/*
 * Builds a fresh list of image file extensions, each with a leading dot, on every call, so callers
 * may change the returned list freely.
 */
using System.Collections.Generic;

namespace ValnoRa.Base.Imaging
{
    public static class ImageExtensionHelper
    {
        public static List<string> GetExtensions(bool includeRaw, bool includePdf)
        {
            List<string> extensions = new List<string>() { ".jpg", ".jpeg", ".jpe", ".jfif", ".webp", ".jp2", ".png", ".bmp", ".tif", ".tiff", ".psd", ".tga", ".gif",".heic", ".avif" };

            List<string> rawExtensions = new List<string> { ".nef", ".cr2", ".crw", ".raf", ".mrw", ".orf", ".3fr", ".ari", ".arw", ".srf", ".sr2", ".bay", ".crw", ".cr2", ".cap", ".iiq", ".eip", ".dcs", ".dcr", ".drf", ".k25", ".kdc", ".dng", ".erf", ".fff", ".mef", ".mos", ".mrw", ".nef", ".nrw", ".orf", ".pef", ".ptx", ".pxn", ".R3D", ".raf", ".raw", ".rw2", ".raw", ".rwl", ".dng", ".rwz", ".srw", ".x3f" };

            // Order is kept: common formats come first, then the raw camera formats, then .pdf
            // last, and each optional group is added only when its flag is set.
            if (includeRaw)
                extensions.AddRange(rawExtensions);

            if (includePdf)
                extensions.Add(".pdf");

            return extensions;
        }
    }
}
