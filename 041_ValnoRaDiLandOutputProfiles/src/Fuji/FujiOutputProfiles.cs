/*
 * Exports an order for a Fuji device as a folder of files named after the order's displayed
 * number. Each line's prepared image is copied in first; then condition.txt describes the device
 * and every image, and end.txt is written last. The loop fills two builders in step, the image
 * list and the per-image sections. The same counter numbers the images and gives ImageCnt.
 * Settings come from the custom properties at construction, with DefaultValues fallbacks.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using DevExpress.Xpo;
using ValnoRa.Common;
using ValnoRa.DiLand.Domain;

namespace ValnoRa.DiLand.OutputProfiles.Fuji
{
    /// <summary>
    /// Summary description for FujiOutputProfile.
    /// </summary>
    public sealed class DefaultValues
    {
        public const string DeviceName = "sRGBFMPC";
        public const string Folder = @"C:\Fuji";
        public const bool UseFujiAutoCorrection = true;

        private DefaultValues()
        {
        }
    }

    [OutputProfile(typeof(FujiOutputProfileDescriptor))]
    public class FujiOutputProfile : OutputProfile
    {
        private bool useFujiAutoCorrection;
        private string deviceName = string.Empty;
        private string folder = string.Empty;

        public FujiOutputProfile(string name, Hashtable customProperties)
            : base(name, customProperties)
        {
            deviceName = DictionaryHelper.GetString(customProperties, "DeviceName", DefaultValues.DeviceName);
            folder = DictionaryHelper.GetString(customProperties, "Folder", DefaultValues.Folder);
            useFujiAutoCorrection = DictionaryHelper.GetBoolean(customProperties, "UseFujiAutoCorrection", DefaultValues.UseFujiAutoCorrection);
        }


        #region Methods


        private string GetSizeName(OrderLine line)
        {
            return DictionaryHelper.GetString(line.ProductOutputProfile.CustomProperties, "SizeName", line.Product.Code);
        }


        /// <summary>
        /// When the profile-wide UseFujiAutoCorrection is off, the answer is always FALSE.
        /// Otherwise it is TRUE if the acquisition order asks for auto correction; failing that,
        /// the product's Correct property decides, defaulting to false.
        /// </summary>
        private string GetDSC_Cnk(OrderLine line)
        {
            string trueStr = "TRUE";
            string falseStr = "FALSE";

            if (!SupportsAutoColor())
            {
                return falseStr;
            }
            if (line.AcquisitionOrder.ApplyAutoCorrection)
            {
                return trueStr;
            }
            if (DictionaryHelper.GetBoolean(line.ProductOutputProfile.CustomProperties, "Correct", false))
            {
                return trueStr;
            }
            return falseStr;
        }


        /// <summary>
        /// Only PrintType.FillImage maps to FILLIN; every other print type is sent as FITIN.
        /// </summary>
        private string GetResize(OrderLine line)
        {
            PrintType printType = line.GetPrintType();
            if (printType == PrintType.FillImage)
            {
                return "FILLIN";
            }
            return "FITIN";
        }


        public override void ExportOrder(DevExpress.Xpo.Session session, string orderId)
        {
            Order order = session.GetObjectByKey(typeof (Order), new Guid(orderId)) as Order;
            if (order != null)
            {
                string orderFolder = Path.Combine(folder, System.Convert.ToString(order.DisplayedNumber));
                CommonHelper.CreateDirectoryIfNeed(orderFolder);
                string conditionFile = Path.Combine(orderFolder, "condition.txt");
                string endFile = Path.Combine(orderFolder, "end.txt");
                StringBuilder imageParameters = new StringBuilder();
                StringBuilder imageList = new StringBuilder();
                int imageNumber = 0;
                foreach (OrderLine line in order.GetOrderLines())
                {
                    // Counts from 1, so the first line is image 1 in both its file name and the
                    // image list. Each line gives one image, with its quantity carried by PrintCnt
                    // rather than by extra copies.
                    imageNumber++;
                    string src = line.Prepare();
                    string destination = line.ComposeOrigFileName(orderFolder, imageNumber);
                    string barCodeImage = Path.GetFileName(destination);
                    System.IO.File.Copy(src, destination, true);
                    imageParameters.AppendFormat("[{0}]\n", barCodeImage);
                    imageParameters.AppendFormat("SizeName={0}\n", GetSizeName(line));
                    imageParameters.AppendFormat("PrintCnt={0}\n", line.Quantity);
                    imageParameters.AppendFormat("BackPrint={0}\n", "FREE");
                    imageParameters.AppendFormat("BackPrintLine1={0}\n", barCodeImage);
                    imageParameters.AppendFormat("BackPrintLine2={0}\n", order.DisplayedNumber);
                    imageParameters.AppendFormat("Resize={0}\n", GetResize(line));
                    imageParameters.AppendFormat("DSC_Cnk={0}\n", GetDSC_Cnk(line));
                    // Two newlines close each section, leaving a blank line between sections.
                    imageParameters.Append("\n");
                    imageParameters.Append("\n");
                    imageList.AppendFormat("{0}={1}\n", imageNumber, barCodeImage);
                }
                using (StreamWriter sw = new StreamWriter(conditionFile, false))
                {
                    // Lines end with a bare LF, so the final WriteLine of a carriage return emits
                    // CR then LF. The image list already ends with LF, so the WriteLine after it
                    // adds a blank line.
                    sw.NewLine = "\n";
                    sw.WriteLine("[OutDevice]");
                    sw.WriteLine("DeviceName={0}", deviceName);
                    sw.WriteLine(string.Empty);
                    sw.WriteLine("[ImageList]");
                    sw.WriteLine("ImageCnt={0}", System.Convert.ToString(imageNumber));
                    sw.WriteLine(string.Empty);
                    sw.WriteLine(imageList.ToString());
                    sw.WriteLine(string.Empty);
                    sw.Write(imageParameters.ToString());
                    sw.WriteLine("\r");
                }
                // Fuji vuole la stringa "\n" prima di "\r" con salto a nuova riga
                string tempFile = Path.GetTempFileName();
                try
                {
                    using (StreamWriter sw = new StreamWriter(tempFile, false))
                    {
                        sw.Write("\n\r\n");
                        sw.Flush();
                    }
                    File.Copy(tempFile, endFile, true);
                }
                finally
                {
                    CommonHelper.ForceDeleteFile(tempFile);
                }
            }
        }

        public override bool SupportsFitAndFill()
        {
            return true;
        }


        /// <summary>
        /// Follows the UseFujiAutoCorrection setting and gates GetDSC_Cnk.
        /// </summary>
        public override bool SupportsAutoColor()
        {
            return useFujiAutoCorrection;
        }
        #endregion
    }
}
