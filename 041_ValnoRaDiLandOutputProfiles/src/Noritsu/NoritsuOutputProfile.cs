/*
 * Exports an order as a numbered folder of images with a MISC\AUTPRINT.MRK job description for
 * Noritsu equipment, and parses a tab-separated channel data file into products. ExportOrder
 * copies each prepared line image into IMAGE and writes a header block plus one [JOB] block per
 * line to a temp file. It then copies that file into MISC and renames the whole folder with an "o"
 * prefix. GetProfileProducts stores each product's hardware group as "Channel", and
 * GetOrderChannel reads that key back from the first order line when exporting.
 */
using System;
using System.Collections;
using System.IO;
using DevExpress.Xpo;
using ValnoRa.Common;
using ValnoRa.DiLand.Domain;

namespace ValnoRa.DiLand.OutputProfiles.Noritsu
{
    [OutputProfile(typeof(NoritsuOutputProfileDescriptor))]
    public class NoritsuOutputProfile : OutputProfile
    {
        /// <summary>
        /// Filled from custom properties in the constructor, falling back to DefaultValues.
        /// </summary>
        private readonly string folder = string.Empty;
        private readonly bool quantityOnFileName = false;
        private readonly bool defaultDisplayFill = false;

        public NoritsuOutputProfile(string name, Hashtable customProperties) : base(name, customProperties)
        {
            folder = DictionaryHelper.GetString(customProperties, "Folder", DefaultValues.Folder);
            quantityOnFileName = DictionaryHelper.GetBoolean(customProperties, "QuantityOnFileName", DefaultValues.QuantityOnFileName);
            defaultDisplayFill = DictionaryHelper.GetBoolean(customProperties, "DefaultDisplayFill", DefaultValues.DefaultDisplayFill);
        }

        /// <summary>
        /// Produces "YYYY:MM:DD:hh:mm:ss" with zero padding, the form used for the GEN DTM header
        /// line.
        /// </summary>
        private string FormatOrderDate(DateTime dt)
        {
            return dt.Year.ToString("0000") + ":" +
                   dt.Month.ToString("00") + ":" +
                   dt.Day.ToString("00") + ":" +
                   dt.Hour.ToString("00") + ":" +
                   dt.Minute.ToString("00") + ":" +
                   dt.Second.ToString("00");
        }

        private string GetOrderChannel(Order o)
        {
            // Uses only the first line's channel for the whole order.
            OrderLine orderLine = o.OrderLines[0] as OrderLine;
            if (orderLine != null)
            {
                return DictionaryHelper.GetString(orderLine.ProductOutputProfile.CustomProperties, "Channel", string.Empty);
            }
            else
            {
                return string.Empty;
            }
        }

        public override void ExportOrder(Session session, string orderId)
        {
            Order order = session.GetObjectByKey(typeof(Order), new Guid(orderId)) as Order;

            if (order != null)
            {
                // The order number is padded to seven digits, for example 42 gives "0000042", and
                // the same string names the folder and appears in each job's CVP1 text.
                string orderDir = order.OrderNumber.ToString("0000000");
                string orderFolder = Path.Combine(folder, orderDir);
                string orderTempFolder = Path.Combine(folder, "o" + orderDir);
                string imageDir = Path.Combine(orderFolder, "IMAGE");
                string miscDir = Path.Combine(orderFolder, "MISC");
                string autoprintFilename = Path.Combine(miscDir, "AUTPRINT.MRK");

                CommonHelper.CreateDirectoryIfNeed(orderFolder);
                CommonHelper.CreateDirectoryIfNeed(imageDir);
                CommonHelper.CreateDirectoryIfNeed(miscDir);

                string channel = GetOrderChannel(order);

                // The job description is written to a temp file and copied into MISC only after
                // all images have been copied, so AUTPRINT.MRK appears last; the finally block
                // removes the temp file.
                string tempFilename = System.IO.Path.GetTempFileName();
                try
                {
                    using (StreamWriter file = new StreamWriter(tempFilename))
                    {
                        file.WriteLine("[HDR]");
                        file.WriteLine("GEN REV = 01.00");
                        file.WriteLine("GEN CRT = \"NORITSU KOKI\" -01.00");
                        file.WriteLine("GEN DTM = " + FormatOrderDate(order.OrderDate));
                        file.WriteLine("USR NAM = \"" + order.OrderName + "\"");
                        file.WriteLine("VUQ RGN = BGN");
                        file.WriteLine("VUQ VNM = \"NORITSU KOKI\" -ATR \"QSSPrint\"");
                        file.WriteLine("VUQ VER = 01.00");
                        file.WriteLine("PRT PSL = NML -PSIZE \"Standard\"");
                        file.WriteLine("PRT PCH = " + channel);
                        file.WriteLine("GEN INP = \"KIOSK\"");
                        file.WriteLine("VUQ RGN = END");

                        int count = 0;
                        foreach (OrderLine orderLine in order.GetOrderLines())
                        {
                            // Counting starts at 1, so the first line gets PRT PID = 001 and the
                            // same number goes to ComposeOrigFileName.
                            count++;
                            string inputFilename = orderLine.Prepare();
                            string outputFilename = orderLine.ComposeOrigFileName(imageDir, count);

                            if (quantityOnFileName)
                            {
                                // For example a quantity of 3 prefixes the image name with "003-".
                                outputFilename = CommonHelper.AddPrefixToFileName(outputFilename, orderLine.Quantity.ToString("000") + "-");
                            }

                            File.Copy(inputFilename, outputFilename, true);

                            file.WriteLine("");
                            file.WriteLine("[JOB]");
                            file.WriteLine("PRT PID = " + count.ToString("000"));
                            file.WriteLine("PRT TYP = STD");
                            file.WriteLine("PRT QTY = " + orderLine.Quantity.ToString("000"));
                            file.WriteLine("IMG FMT = EXIF2 -J");
                            // The path is relative to MISC, where the job file ends up, and points
                            // into the sibling IMAGE folder.
                            file.WriteLine("<IMG SRC = \"../IMAGE/" + Path.GetFileName(outputFilename) + "\">");
                            file.WriteLine("VUQ RGN = BGN");
                            file.WriteLine("VUQ VNM = \"NORITSU KOKI\" -ATR \"QSSPrint\"");
                            file.WriteLine("VUQ VER = 01.00");
                            file.WriteLine("PRT CVP1 = 1 -STR \"" + orderDir + " <" + orderLine.OrigFileName + ">\"");
                            file.WriteLine("PRT CVP2 = 0");
                            file.WriteLine("VUQ RGN = END");
                        }

                        file.Flush();
                        file.Close();
                    }

                    File.Copy(tempFilename, autoprintFilename, true);
                    // The finished folder is renamed to the "o" name as the last step;
                    // Directory.Move throws IOException if a folder with that name already exists.
                    Directory.Move(orderFolder, orderTempFolder);
                }
                finally
                {
                    CommonHelper.ForceDeleteFile(tempFilename);
                }
            }
        }

        /// <summary>
        /// Returns the leading run of digits after trimming, so " 127mm" gives 127; a value with no
        /// leading digit leaves an empty string, which Convert.ToInt32 rejects with a
        /// FormatException.
        /// </summary>
        private int GetMeasure(string measure)
        {
            int length = 0;
            measure = measure.Trim(); // se contiene qualche spazio bianco sparisce
            foreach (char c in measure)
            {
                if (!char.IsDigit(c))
                {
                    break;
                }

                length++;
            }

            return Convert.ToInt32(measure.Substring(0, length));
        }

        public override ProfileProductInfo[] GetProfileProducts(string path)
        {
            if (path != null && System.IO.File.Exists(path))
            {
                System.Collections.ArrayList profileProducts = new System.Collections.ArrayList();

                // specifiche di formato minilab campi dello stored in sequenza
                //HW-Group, Media Name32, Media Name8, Developer Process, Printmedia-keys, Quick Print Height, Quick Print Width, Standard Print Height, Standard Print Width, Standard Print Type, Priority, Cutter Priority, Cutter Mode, Kind

                using (StreamReader sr = new StreamReader(path))
                {
                    string line = null;

                    int i = 0;
                    // Column of the print-size field; the file type check below moves it to column
                    // 8.
                    int qualityIndex = 6; // indice relativo al campo qualità di stampa
                    do
                    {
                        line = sr.ReadLine();
                        // controllo se è il corresponding-stored di una char che ha un campo aggiuntivo (risoluzione stampante)
                        if (i == 0 && line != null && line.StartsWith("QSS-32_33"))
                        {
                            qualityIndex = 8;
                        }

                        i++;

                        // Rows 1 and 2 are headers; data starts on row 3, and the null check
                        // covers the last loop pass after the end of the file.
                        if (line != null && i > 2) // salto prime due righe
                        {
                            string[] words = line.Split('\t');
                            string hwgroup = words[0];
                            string productCode = words[1].Trim();

                            // Rows with a blank product code are skipped; a row with fewer columns
                            // than qualityIndex + 1 throws out of the method.
                            if (productCode != string.Empty)
                            {
                                // campi qualità di stampa
                                string quality = words[qualityIndex];

                                string[] formats = quality.Split('/');
                                // Only a size field with exactly three '/'-separated parts is
                                // used; its first part such as "89 x 127" is split on 'x' into
                                // height and width.
                                if (formats.Length == 3)
                                {
                                    string formatMeasure = formats[0];
                                    string[] measures = formatMeasure.Split('x');
                                    // converto in mm
                                    int height = GetMeasure(measures[0]);
                                    int width = GetMeasure(measures[1]);

                                    ProfileProductInfo product = new ProfileProductInfo(productCode, 300, 300, height, width);
                                    // The hardware group column becomes the product's "Channel",
                                    // which ExportOrder later writes as PRT PCH.
                                    product.CustomProps.Add("Channel", hwgroup);
                                    profileProducts.Add(product);
                                }
                            }
                        }
                    }
                    while (line != null);
                }

                return (ProfileProductInfo[])profileProducts.ToArray(typeof(ProfileProductInfo));
            }
            else
            {
                return null;
            }
        }

        public override string GetProductsFileName()
        {
            return "ch_data.csv";
        }

        /// <summary>
        /// Unlike LuminSys, which always returns true, this returns the configured value.
        /// </summary>
        public override bool DefaultDisplayFill()
        {
            return defaultDisplayFill;
        }
    }
}
