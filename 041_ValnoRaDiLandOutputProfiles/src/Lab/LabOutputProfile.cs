/*
 * Exports an order to a new folder under the remote orders folder and adds a text summary next to
 * the images. ExportOrder builds the folder name from the shop code, the current minute, the order
 * number, the first line's product code and the purged order name. It then copies each line's
 * prepared file into that folder with a quantity prefix, adding a letter suffix from
 * ConvertNumberToSpecialString when the name is taken. After the copies it writes Ordine.txt and
 * calls UpdateOrdersFile. The product list is a fixed table, and DefaultDisplayFill is read once
 * in the constructor.
 */
using System;
using System.Collections;
using System.IO;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using ValnoRa.Common;
using ValnoRa.DiLand;
using ValnoRa.DiLand.Domain;

namespace ValnoRa.DiLand.OutputProfiles.Lab
{
    /// <summary>
    /// Gestisce l'elaborazione del lavoro.
    /// </summary>
    [OutputProfile(typeof(LabOutputProfileDescriptor))]
    public class LabOutputProfile : OutputProfile
    {
        /// <summary>
        /// Read from the "DefaultDisplayFill" custom property in the constructor, with
        /// DefaultValues.DefaultDisplayFill as the fallback.
        /// </summary>
        private bool defaultDisplayFill;

        /// <summary>
        /// Captured once when the instance is created, so a later change to
        /// Settings.Current.OrdersRemoteFolder does not reach this profile; every export folder and
        /// the UpdateOrdersFile call are rooted here.
        /// </summary>
        private readonly string baseOrderFolder = Settings.Current.OrdersRemoteFolder;

        /// <summary>
        /// Inizializza una nuova istanza della classe
        /// <see cref="LabOutputProfile"/>.
        /// </summary>
        /// <param name="name">Denominazione.</param>
        /// <param name="customProperties">Proprietà personalizzate.</param>
        public LabOutputProfile(string name, Hashtable customProperties) : base(name, customProperties)
        {
            this.defaultDisplayFill = DictionaryHelper.GetBoolean(customProperties, "DefaultDisplayFill", DefaultValues.DefaultDisplayFill);
        }

        /// <summary>
        /// The timestamp comes from DateTime.Now at minute precision, so two exports of the same
        /// order and product within one minute produce the same folder name.
        /// </summary>
        private string GetOrderFolderName(Order order, string productCode)
        {
			string format = @"{0}_{1:yyyyMMdd_HHmm}_{2}_{3}_{4}.COM";

			return String.Format(format, Settings.Current.ShopCode,
				DateTime.Now, order.DisplayedNumber, productCode, order.GetPurgedOrderNameForFolder());
        }

        /// <summary>
        /// Turns each decimal digit of val into the character whose code is 97 plus the digit, so
        /// digits 0 to 9 become 'a' to 'j'; for example 12 gives "bc" and 10 gives "ba". Zero
        /// returns an empty string, which lets the first name tried carry no suffix.
        /// </summary>
        private string ConvertNumberToSpecialString(int val)
        {
            string result = String.Empty;

            if (val != 0)
            {
                int CHAR_90 = 97;
                char tmpch;
                int tmpval;
                int singlecharvalue;
                string strval = val.ToString();
                for (int i = 0; i < strval.Length; i++)
                {
                    tmpch = strval[i];
                    tmpval = int.Parse(tmpch.ToString());
                    singlecharvalue = CHAR_90 + tmpval;
                    result += (char)singlecharvalue;
                }
            }

            return result;
        }

        /// <summary>
        /// Esportazione dell'ordine.
        /// </summary>
        /// <param name="session">Sessione di lavoro.</param>
        /// <param name="orderId">Identificativo.</param>
        public override void ExportOrder(Session session, string orderId)
        {
            // The id must parse as a Guid or the constructor throws; an order that is missing or
            // has no lines exports nothing and creates no folder.
            Order order = session.GetObjectByKey(typeof(Order), new Guid(orderId)) as Order;
            if ((order != null) && (order.OrderLines != null) && (order.OrderLines.Count > 0))
            {
                // The first entry of OrderLines supplies the product code for the folder name and
                // the product written to Ordine.txt, while the copy loop walks GetOrderLines().
                OrderLine line = order.OrderLines[0] as OrderLine;
                string orderFolderName = GetOrderFolderName(order, line.Product.Code);
                string tobePrintedFolder = Path.Combine(this.baseOrderFolder, orderFolderName);
                CommonHelper.CreateDirectoryIfNeed(tobePrintedFolder);
                string fileName;
                string tmpFileName;
                int index;
                string destination = null;
                foreach (OrderLine l in order.GetOrderLines())
                {
                    // Lines with zero or negative quantity are neither prepared nor copied.
                    if (l.Quantity > 0)
                    {
                        // Prepare() gives the source path to copy, while the target name is built
                        // from the line's original file name.
                        fileName = l.Prepare();
                        tmpFileName = l.OrigFileName;
                        index = 0;
                        destination = null;

                        // Tries names until one is free: with quantity 3 and original IMG_01.jpg
                        // the first try is 003-IMG_01.jpg, then 003-IMG_01b.jpg, then
                        // 003-IMG_01c.jpg, because index 0 adds nothing and index 1 adds 'b'.
                        // Lines that share an original file name therefore land in separate files.
                        do
                        {
                            destination = Path.Combine(tobePrintedFolder, String.Format("{0:000}-{1}{2}{3}",
                                l.Quantity, Path.GetFileNameWithoutExtension(tmpFileName), ConvertNumberToSpecialString(index), Path.GetExtension(tmpFileName)));
                            index++;
                        }
                        while (File.Exists(destination));

                        File.Copy(fileName, destination, true);
                    }
                }
                {
                    // Written only after the copy loop finishes, so an exception while copying
                    // leaves the folder without a summary.
                    string orderDataFile = Path.Combine(tobePrintedFolder, "Ordine.txt");
                    {
                        using (StreamWriter sw = new StreamWriter(orderDataFile, false))
                        {
                            sw.WriteLine("Numero: {0}", order.DisplayedNumber);
                            sw.WriteLine("Data: {0:g}", order.OrderDate);
                            sw.WriteLine("Lavorazione: {0} - {1}", line.Product.Code, line.Product.Description);
                            sw.WriteLine("Card del cliente: {0}", order.Card);
                            sw.WriteLine("Nome del cliente: {0}", order.OrderName);
                            sw.WriteLine("Telefono del cliente: {0}", order.PhoneNumber);
                            sw.WriteLine("Negozio: {0}", Settings.Current.ShopCode);
                            // The price gets at least one integer digit and exactly two decimals
                            // in the current culture, so 12.5 is written as 12.50 or 12,50.
                            sw.WriteLine("Prezzo: {0:#0.00}", order.OrigPrice);
                            sw.WriteLine("Note: {0}", order.Notes);
                        }

                        // Runs after the writer has been disposed, so Ordine.txt is already
                        // closed; it receives the base folder and the name of the folder just
                        // filled.
                        order.UpdateOrdersFile(this.baseOrderFolder, orderFolderName, false);
                    }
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
            // A fixed list that ignores path; each entry passes the name, 254 twice, then the
            // first and second numbers of the name times ten, so "7x10" gives 70 and 100.
            return new ProfileProductInfo[] 
            {
                new ProfileProductInfo("7x10", 254, 254, 70, 100),
                new ProfileProductInfo("8x10", 254, 254, 80, 100),
                new ProfileProductInfo("9x13", 254, 254, 90, 130),
                new ProfileProductInfo("10x13", 254, 254, 100, 130),
                new ProfileProductInfo("10x15", 254, 254, 100, 150),
                new ProfileProductInfo("11x15", 254, 254, 110, 150),
                new ProfileProductInfo("11x16", 254, 254, 110, 160),
                new ProfileProductInfo("12x16", 254, 254, 120, 160),
                new ProfileProductInfo("12x18", 254, 254, 120, 180),
                new ProfileProductInfo("13x17", 254, 254, 130, 170),
                new ProfileProductInfo("13x18", 254, 254, 130, 180),
                new ProfileProductInfo("13x19", 254, 254, 130, 190),
                new ProfileProductInfo("14x19", 254, 254, 140, 190),
                new ProfileProductInfo("15x20", 254, 254, 150, 200),
                new ProfileProductInfo("15x22", 254, 254, 150, 220),
                new ProfileProductInfo("15x23", 254, 254, 150, 230),
                new ProfileProductInfo("19x25", 254, 254, 190, 250),
                new ProfileProductInfo("20x20", 254, 254, 200, 200),
                new ProfileProductInfo("20x25", 254, 254, 200, 250),
                new ProfileProductInfo("20x27", 254, 254, 200, 270),
                new ProfileProductInfo("20x30", 254, 254, 200, 300),
                new ProfileProductInfo("23x30", 254, 254, 230, 300),
                new ProfileProductInfo("24x24", 254, 254, 240, 240),
                new ProfileProductInfo("24x30", 254, 254, 240, 300),
                new ProfileProductInfo("24x32", 254, 254, 240, 320),
                new ProfileProductInfo("24x36", 254, 254, 240, 360),
                new ProfileProductInfo("25x20", 254, 254, 250, 200),
                new ProfileProductInfo("25x34", 254, 254, 250, 340),
                new ProfileProductInfo("25x38", 254, 254, 250, 380),
                new ProfileProductInfo("30x20", 254, 254, 300, 200),
                new ProfileProductInfo("30x30", 254, 254, 300, 300),
                new ProfileProductInfo("30x40", 254, 254, 300, 400),
                new ProfileProductInfo("30x45", 254, 254, 300, 450),
                new ProfileProductInfo("35x35", 254, 254, 350, 350),
                new ProfileProductInfo("40x40", 254, 254, 400, 400),
                new ProfileProductInfo("40x50", 254, 254, 400, 500),
                new ProfileProductInfo("40x60", 254, 254, 400, 600),
                new ProfileProductInfo("50x50", 254, 254, 500, 500),
                new ProfileProductInfo("50x60", 254, 254, 500, 600),
                new ProfileProductInfo("50x70", 254, 254, 500, 700),
                new ProfileProductInfo("50x75", 254, 254, 500, 750)
            };
        }

        /// <summary>
        /// Indica se eseguire o meno la stampa quando la riga ordine viene prodotta.
        /// </summary>
        /// <returns>true se si è in modalità di stampa on-line.</returns>
        public override bool PrintNow()
        {
            // Always false, so this profile never prints at the moment an order line is produced.
            return false;
        }

        /// <summary>
        /// Restituisce il valore di default della proprietà "DefaultDisplayFill".
        /// </summary>
        /// <returns>Valore di default della proprietà "DefaultDisplayFill"</returns>
        public override bool DefaultDisplayFill()
        {
            // Returns the value read in the constructor, which may differ from the DefaultValues
            // constant.
            return this.defaultDisplayFill;
        }
    }
}
