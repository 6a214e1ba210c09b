/*
 * Loads named images from the application's resource files and keeps them in a process-wide
 * dictionary with lower-cased keys, guarded by a single lock. GetImage(category, name) builds a
 * key and calls GetImage(key). PreloadResourceImages walks the assembly's resource names and loads
 * each matching image, which fills the cache ahead of use.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Domain
{
        public static class PresentationHelper
    {
        /// <summary>
        /// Entries are never removed, so a cached bitmap stays for the life of the process.
        /// </summary>
        static Dictionary<string, BitmapSource> cache = new Dictionary<string, BitmapSource>();
        static readonly object cacheSyncObject = new object();
        
        public static BitmapSource GetImage(string imageKey)
        {
            // Lookup, file load and insert all run under the lock, so two threads asking for the
            // same key cannot both add it, which would make Dictionary.Add throw.
            lock (cacheSyncObject)
            {
                // A null imageKey throws here. Lower-casing with the invariant culture makes
                // "Logo.PNG" and "logo.png" share one entry.
                imageKey = imageKey.ToLower(CultureInfo.InvariantCulture);
                if (cache.ContainsKey(imageKey))
                {
                    return cache[imageKey];
                }

                // The key is looked up under the Images/ folder, and a missing or empty file name
                // leads to a null result.
                var fileName = ResourceProviderUtils.GetFile("Images/" + imageKey);
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    var bitmap = ImagingUtils.GetBitmapImage(fileName, true);

                    // PRD-20774, inserito controllo perchè su impianti problematici
                    // per la memoria solo disponibili 2 GB, il carrello si blocca
                    // ulteriormente
                    // 03/01/2019
                    if (Win32Utils.GetTotalMemoryInGigaBytes() > 2.5)
                    {
                        // On machines at or below the memory threshold the bitmap is returned but
                        // not cached, so each call loads it from disk again.
                        cache.Add(imageKey, bitmap);
                    }

                    return bitmap;
                }

                return null;
            }
        }

        public static BitmapSource GetImage(string category, string name)
        {
            var key = name;

            // With category "Buttons" and name "ok.png" the key becomes "Buttons/ok.png", while a
            // null or empty category uses the name alone.
            if (!string.IsNullOrEmpty(category))
            {
                key = category + "/" + name;
            }

            return GetImage(key);
        }

        public static void PreloadResourceImages()
        {
            var resourceNames  = ResourceUtils.GetResourceNames(Assembly.GetExecutingAssembly());
            foreach (var resourceName in resourceNames)
            {
                // StartsWith is case-sensitive here, so only names beginning with lower-case
                // "images" are considered. A name "images/x/y.png" splits into three parts and
                // loads key "x/y.png", and names with more or fewer segments are skipped.
                if (resourceName.StartsWith("images"))
                {
                    var parts = resourceName.Split('/');
                    if (parts.Length == 3)
                    {
                        GetImage(parts[1], parts[2]);
                    }
                }
            }
        }
    }
}
