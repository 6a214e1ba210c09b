/*
 * Reads WIA device and item properties by name as strings through GetPropValueStr. That method
 * turns a null property value into an empty string and any other value into its ToString text.
 */
namespace ValnoRa.DiLand.WindowsApp.Jobs
{
    using System;
    using CommonDialog = WIA.CommonDialog;
    using Device = WIA.Device;
    using ImageFile = WIA.ImageFile;
    using Item = WIA.Item;
    using Properties = WIA.Properties;
    using Property = WIA.Property;

    internal static partial class WiaExtensions
    {
        #region Methods

        public static String GetExtension(this Item item)
        {
            return item.Properties.GetPropValueStr("Filename extension");
        }
        public static String GetID(this Device dvc)
        {
            return dvc.Properties.GetPropValueStr("Unique Device ID");
        }
        public static String GetID(this Item item)
        {
            return item.Properties.GetPropValueStr("Item ID");
        }
        public static Int64 GetItemSize(this Item item)
        {
            // An empty or non-numeric size string makes Int64.Parse throw FormatException rather
            // than return zero.
            return Int64.Parse(item.Properties.GetPropValueStr("Item Size"));
        }
        public static String GetName(this Device dvc)
        {
            return dvc.Properties.GetPropValueStr("Name");
        }
        public static String GetName(this Item item)
        {
            return item.Properties.GetPropValueStr("Item Name");
        }
        public static String GetPropValueStr(this Properties props, String key)
        {
            // Because the value is dynamic, ToString binds to the runtime type of whatever
            // GetPropValue returns.
            dynamic propValue = props.GetPropValue(key);
            return propValue == null ? String.Empty : propValue.ToString();
        }

        #endregion Methods
    }
}
