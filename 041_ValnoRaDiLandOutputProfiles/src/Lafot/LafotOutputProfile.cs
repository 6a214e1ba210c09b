/*
 * Exports an order into a subfolder of the hot folder named by the order number, with one file per
 * order line and a filminfo.xml that lists them. For each line, UpdateImage either hands back the
 * prepared file or loads the prepared image, turns it 90 degrees when the RotationType rule asks
 * for it, and saves it as JPEG. Each copy is named from the original file name and a running
 * sequence number. The XML is built in a temporary file and copied over filminfo.xml once it is
 * complete. GetProfileProducts turns each WxH tag inside a products file's MAP section into a
 * product.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging.ImageProcessing.Transforms;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using ValnoRa.Common;
using ValnoRa.DiLand;
using ValnoRa.DiLand.Domain;

namespace ValnoRa.DiLand.OutputProfiles.Lafot
{
    /// <summary>
    /// Gestisce l'elaborazione del lavoro.
    /// </summary>
    [OutputProfile(typeof(LafotOutputProfileDescriptor))]
    public class LafotOutputProfile : OutputProfile
    {
        /// <summary>
        /// Root of every export; each order goes into a subfolder named by its order number.
        /// </summary>
        private string hotFolder;
        /// <summary>
        /// Holds one of the Rotation codes; a value outside them is not None, so the image is still
        /// re-saved as JPEG but never turned.
        /// </summary>
        private int rotationType;
        private bool defaultDisplayFill;

        /// <summary>
        /// Inizializza una nuova istanza della classe
        /// <see cref="LafotOutputProfile"/>.
        /// </summary>
        /// <param name="name">Denominazione.</param>
        /// <param name="customProperties">Proprietà personalizzate.</param>
        public LafotOutputProfile(string name, Hashtable customProperties) : base(name, customProperties)
        {
            // Each setting falls back to its DefaultValues constant when the custom properties do
            // not provide it.
            this.hotFolder = DictionaryHelper.GetString(customProperties, "HotFolder", DefaultValues.HotFolder);
            this.rotationType = DictionaryHelper.GetInteger(customProperties, "RotationType", DefaultValues.RotationType);
            this.defaultDisplayFill = DictionaryHelper.GetBoolean(customProperties, "DefaultDisplayFill", DefaultValues.DefaultDisplayFill);
        }

        /// <summary>
        /// Returns the path of the file to copy for the line; height and width are the product's
        /// size and only matter for ByProduct.
        /// </summary>
        private string UpdateImage(OrderLine line, int height, int width)
        {
            // With rotation off, the prepared file is used as is and no print file is written.
            if (this.rotationType == ValnoRa.DiLand.OutputProfiles.Lafot.Rotation.None)
            {
                return line.Prepare();
            }

            string destination = line.GetPrintFileName();
            try
            {
                AtalaImage image = line.GetPreparedImage(false);
                try
                {
                    bool rotate = false;
                    switch (this.rotationType)
                    {
                        case ValnoRa.DiLand.OutputProfiles.Lafot.Rotation.ByProduct:
                            // Turns the image when its orientation differs from the product's: an
                            // image 1800 wide and 1200 high for a product 100 wide and 150 high is
                            // landscape against portrait and is rotated. A square image or a
                            // square product fails both tests and is left as is.
                            if (((image.Height > image.Width) && (height < width)) || ((image.Height < image.Width) && (height > width)))
                            {
                                rotate = true;
                            }
                            break;
                        // Horizontal turns portrait images to landscape and Vertical does the
                        // reverse; square images are never turned.
                        case ValnoRa.DiLand.OutputProfiles.Lafot.Rotation.Horizontal:
                            if (image.Height > image.Width)
                            {
                                rotate = true;
                            }
                            break;
                        case ValnoRa.DiLand.OutputProfiles.Lafot.Rotation.Vertical:
                            if (image.Width > image.Height)
                            {
                                rotate = true;
                            }
                            break;
                    }
                    if (rotate)
                    {
                        RotateCommand rotateCommand = new RotateCommand(90);
                        // ApplyToImage returns a new image, so the original is disposed here and
                        // the result below.
                        AtalaImage rotated = rotateCommand.ApplyToImage(image);
                        // Disposes the source only when a different object came back, so the image
                        // that is then saved is never disposed early; the finally block later
                        // disposes whichever image remains.
                        if (!object.ReferenceEquals(rotated, image))
                        {
                            image.Dispose();
                        }
                        image = rotated;
                    }
                    // Saved at the configured JPEG quality to the line's print file, whether or
                    // not it was turned.
                    image.Save(destination, new JpegEncoder(Settings.Current.JpegQuality), null);
                }
                finally
                {
                    image.Dispose();
                    image = null;
                }
            }
            catch { }

            // Also reached when loading, rotating or saving failed, because the empty catch
            // swallows every exception; the caller then copies whatever file is at this path.
            return destination;
        }

        /// <summary>
        /// Gives "number-name" when the order has a name and only the number when the name is null
        /// or empty, for example 1234 and X give "1234-X".
        /// </summary>
        private string GetFilmName(Order o)
        {
            if (o.OrderName != null && o.OrderName.Length > 0)
            {
                return string.Format("{0}-{1}", o.OrderNumber, o.OrderName);
            }
            else
            {
                return Convert.ToString(o.OrderNumber);
            }
        }

        /// <summary>
        /// Esportazione dell'ordine.
        /// </summary>
        /// <param name="session">Sessione di lavoro.</param>
        /// <param name="orderId">Identificativo.</param>
        public override void ExportOrder(Session session, string orderId)
        {
            // A malformed id throws in the Guid constructor; a missing order exports nothing and
            // creates no folder.
            Order order = session.GetObjectByKey(typeof(Order), new Guid(orderId)) as Order;
            if (order != null)
            {
                // Exporting the same order number again writes into the same folder, and the
                // copies overwrite files with the same names.
                string basePathDest = Path.Combine(this.hotFolder, order.OrderNumber.ToString());
                if (!Directory.Exists(basePathDest))
                {
                    Directory.CreateDirectory(basePathDest);
                }

                string filmName = GetFilmName(order);
                string xmlFilmInfo = Path.Combine(basePathDest, "filminfo.xml");

                // The XML goes to a temporary file first, so filminfo.xml in the hot folder is
                // written only once the document is complete; the finally block deletes the
                // temporary file whether or not the export succeeds.
                string tempFileName = Path.GetTempFileName();
                try
                {
                    // Encoding.Unicode makes the file UTF-16 little-endian.
                    using (XmlTextWriter textWriter = new XmlTextWriter(tempFileName, Encoding.Unicode))
                    {
                        textWriter.Formatting = Formatting.Indented;
                        textWriter.Indentation = 2;

                        // The document has a FILM root holding the film NAME followed by one PHOTO
                        // element per order line; the root is closed after the loop.
                        textWriter.WriteStartElement("FILM");
                        textWriter.WriteElementString("NAME", filmName);

                        int sequence = 0;
                        // Every line is exported whatever its quantity; the sequence starts at 1
                        // and follows the order of GetOrderLines().
                        foreach (OrderLine line in order.GetOrderLines())
                        {
                            // Lets the Windows Forms message loop run between lines, since the
                            // image work runs on the calling thread.
                            Application.DoEvents();
                            sequence++;
                            Product product = line.Product;

                            string ext = ".jpg";
                            // The name is the original file name without its extension, a
                            // three-digit sequence and a fixed .jpg, so the second line from
                            // IMG_01.tif becomes IMG_01-002.jpg; the sequence keeps lines with the
                            // same original name apart.
                            string fileName = string.Format("{0}-{1}{2}", Path.GetFileNameWithoutExtension(line.OrigFileName),
                                sequence.ToString("000"), ext);
                            string destination
                                = Path.Combine(basePathDest, fileName);

                            string source = this.UpdateImage(line, product.Height, product.Width);
                            File.Copy(source, destination, true);

                            // BACKPRINT, FILE_NAME and NAME all carry the copied file name, FORMAT
                            // holds the product's width and height, and DATE is today's date as
                            // day.month.year.
                            textWriter.WriteStartElement("PHOTO");
                            textWriter.WriteElementString("BACKPRINT", fileName);
                            textWriter.WriteElementString("FILE_NAME", fileName);
                            textWriter.WriteElementString("NAME", fileName);
                            textWriter.WriteElementString("COPIES", line.Quantity.ToString());
                            textWriter.WriteStartElement("FORMAT");
                            textWriter.WriteElementString("WIDTH", product.Width.ToString());
                            textWriter.WriteElementString("HEIGHT", product.Height.ToString());
                            textWriter.WriteEndElement();
                            textWriter.WriteElementString("DATE", DateTime.Now.ToString("dd.MM.yyyy"));

                            textWriter.WriteEndElement();
                        }
                        textWriter.WriteEndElement();
                    }
                    // Replaces any filminfo.xml left by an earlier export of the same order.
                    File.Copy(tempFileName, xmlFilmInfo, true);
                }
                finally
                {
                    CommonHelper.ForceDeleteFile(tempFileName);
                }
            }
        }

        /// <summary>
        /// Restituisce i definitori standard dei prodotti.
        /// </summary>
        /// <param name="path">Percorso del file di definizione dei prodotti del profilo.</param>
        /// <returns>Elenco dei prodotti riconosciuti dal profilo.</returns>
        public override ProfileProductInfo[] GetProfileProducts(string path)
        {
            // Returns null when no path is given or the file does not exist; a file without a MAP
            // section yields an empty array.
            if (path != null && File.Exists(path))
            {
                ArrayList products = new ArrayList();
                IList formats = new ArrayList();

                using (StreamReader sr = new StreamReader(path, Encoding.Unicode))
                {
                    // read is true right after <MAP> and after each closing size tag, and the next
                    // non-blank line is then taken as a size tag. For a MAP holding <10x15>, its
                    // content, </10x15> and <13x18>, the formats are 10x15 and 13x18. Lines inside
                    // a size element are skipped until its exact closing tag.
                    bool read = false;
                    string line;
                    string tag = string.Empty;
                    while (true)
                    {
                        line = sr.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        line = line.Trim();
                        if (line.Length > 0)
                        {
                            if (line.Equals("<MAP>"))
                            {
                                read = true;
                                continue;
                            }
                            else if (line.EndsWith("</MAP>"))
                            {
                                // Any trimmed line ending in </MAP> stops the scan, even inside a
                                // size element.
                                break;
                            }

                            if (read)
                            {
                                // Strips every angle bracket, so <10x15> becomes 10x15, which the
                                // closing-tag test then matches against.
                                tag = line.Replace("<", string.Empty);
                                tag = tag.Replace(">", string.Empty);
                                formats.Add(tag);
                                read = false;
                            }
                            else if (line.Equals("</" + tag + ">"))
                            {
                                read = true;
                            }
                        }
                    }
                }

                string[] values;
                int width, height;
                foreach (string format in formats)
                {
                    // Only names that split into exactly two parts on 'x' or 'X' become products;
                    // a part that is not an integer, as in 10x15cm, makes Convert.ToInt32 throw.
                    values = format.Split(new char[] { 'x', 'X' });
                    if (values.Length == 2)
                    {
                        width = Convert.ToInt32(values[0]);
                        height = Convert.ToInt32(values[1]);
                        // Passes the second number before the first, so 10x15 gives 150 and then
                        // 100, after 300 twice, with the name lowercased.
                        products.Add(new ProfileProductInfo(format.ToLower(), 300, 300, height, width));
                    }
                }

                return (ProfileProductInfo[])products.ToArray(typeof(ProfileProductInfo));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Restituisce il nome standard del file che descrive i prodotti del profilo.
        /// </summary>
        /// <returns>Nome standard dle file che descrive i prodotti del profilo.</returns>
        public override string GetProductsFileName()
        {
            return "digi.xml";
        }

        /// <summary>
        /// Restituisce il valore di default della proprietà "DefaultDisplayFill".
        /// </summary>
        /// <returns>Valore di default della proprietà "DefaultDisplayFill"</returns>
        public override bool DefaultDisplayFill()
        {
            // Returns the value read in the constructor.
            return this.defaultDisplayFill;
        }
    }
}
