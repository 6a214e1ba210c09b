/*
 * Extension methods that read WIA device and item properties by their property names. Most of them
 * go through GetPropValueStr, which turns a null value into an empty string. The numeric getters
 * parse that text, the thumbnail getter rebuilds a WPF bitmap from raw bytes, and Save transfers
 * an item and writes it to disk.
 */
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WIA;

namespace ValnoRa.DiLand.OrderCreation.Libraries {
    internal static partial class WiaExtensions {

        /// <summary>
        /// Reads the same property as GetFilenameExtension, so the two return identical results.
        /// </summary>
        public static string GetExtension(this WIA.Item item) {
            return GetPropValueStr(item.Properties, "Filename extension");
        }

        public static string GetFilenameExtension(this WIA.Item item) {
            return GetPropValueStr(item.Properties, "Filename extension");
        }

        /// <summary>
        /// True only when every requested bit is set. Requested 0x3 against item flags 0x7 gives
        /// true, against 0x1 gives false, and a request of 0 is always true.
        /// </summary>
        public static bool HaveFlags(this WIA.Item item, int flags) {
            int f = GetFlags(item.Properties);
            return (f & flags) == flags;
        }

        /// <summary>
        /// Missing or non-numeric values leave TryParse's result at 0, so such items report no
        /// flags.
        /// </summary>
        private static int GetFlags(this WIA.Properties props) {
            int retVal = 0;
            var val = GetPropValueStr(props, "Item Flags");
            int.TryParse(val, out retVal);
            return retVal;
        }

        public static string GetID(this WIA.Device dvc) {
            return GetPropValueStr(dvc.Properties, "Unique Device ID");
        }

        public static string GetID(this WIA.Item item) {
            return GetPropValueStr(item.Properties, "Item ID");
        }

        /// <summary>
        /// An empty string from a missing property makes long.Parse throw FormatException. The same
        /// holds for the pixel height and width getters.
        /// </summary>
        public static long GetItemSize(this WIA.Item item) {
            return long.Parse(GetPropValueStr(item.Properties, "Item Size"));
        }

        public static string GetName(this WIA.Device dvc) {
            return GetPropValueStr(dvc.Properties, "Name");
        }

        public static string GetName(this WIA.Item item) {
            return GetPropValueStr(item.Properties, "Item Name");
        }

        public static long GetPixelHeight(this WIA.Item item) {
            return long.Parse(GetPropValueStr(item.Properties, "Number of Lines"));
        }

        public static long GetPixelWidth(this WIA.Item item) {
            return long.Parse(GetPropValueStr(item.Properties, "Pixels Per Line"));
        }

        public static string GetPropValueStr(this WIA.Properties props, string key) {
            var val = GetPropValue(props, key);

            if (val == null) {
                return string.Empty;
            } else {
                return val.ToString();
            }
        }

        /// <summary>
        /// The thumbnail bytes are treated as 24-bit BGR at 96 dpi, with a row stride of width × 3.
        /// A width of 160, for example, gives 480 bytes per row. The direct casts throw if the
        /// properties hold other types.
        /// </summary>
        public static BitmapSource GetThumbnail(this WIA.Item item) {

            var data = (Vector)GetPropValue(item.Properties, "Thumbnail Data");
            var w = (long)GetPropValue(item.Properties, "Thumbnail Width");
            var h = (long)GetPropValue(item.Properties, "Thumbnail Height");
            var c = (int)w * 3;
            var arr = (byte[])data.BinaryData;
            return System.Windows.Media.Imaging.BitmapSource.Create((int)w, (int)h, 96, 96, PixelFormats.Bgr24, null, arr, c);

        }

        /// <summary>
        /// The item's "Format" property value is passed to Transfer as the format. If Transfer
        /// returns null, nothing is written; otherwise the COM image object is released after
        /// saving.
        /// </summary>
        public static void Save(this WIA.Item item, string fullPath) {

            var FileExtension = GetPropValueStr(item.Properties, "Format");
            var img = (ImageFile)item.Transfer(FileExtension);

            if (img != null) {
                img.SaveFile(fullPath);
                Marshal.FinalReleaseComObject(img);
            }

        }
    }
}
