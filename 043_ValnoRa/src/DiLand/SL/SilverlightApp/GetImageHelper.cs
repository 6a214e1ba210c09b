/*
 * Loads images from the Images folder of the app assembly by key and can keep them in a static
 * dictionary shared by all callers. A single lock guards every lookup and insert. The category
 * overload only builds a path and delegates.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    #region GetImageHelper class

    public static class GetImageHelper
    {
        private static Dictionary<string, BitmapSource> cache = new Dictionary<string, BitmapSource>();
        private static object cacheSyncObject = new object();

        public static BitmapSource GetImage(string imageKey, bool useCache = false)
        {
            lock (cacheSyncObject)
            {
                // The key is lowercased before both lookup and URI building, so "Logo.PNG" and
                // "logo.png" share one entry and load the same resource path; a null key throws
                // here.
                imageKey = imageKey.ToLower();

                if (!cache.ContainsKey(imageKey))
                {
                    var uri = new Uri(string.Format("/ValnoRa.DiLand.SL.SilverlightApp;component/Images/{0}", imageKey), UriKind.RelativeOrAbsolute);
                    var image = new BitmapImage(uri);

                    // Without useCache a new BitmapImage is returned on each call and nothing is
                    // stored, but a key cached by an earlier call is still served from the cache.
                    if (useCache)
                    {
                        cache.Add(imageKey, image);
                    }

                    return image;
                }
                return cache[imageKey];
            }
        }

        public static BitmapSource GetImage(string category, string name, bool useCache = false)
        {
            var f = name;
            // A null or empty category leaves the name alone; ("icons", "a.png") becomes
            // "icons/a.png".
            if (!string.IsNullOrEmpty(category))
            {
                f = category + "/" + name;
            }
            return GetImage(f, useCache);
        }
    }

    #endregion
}
