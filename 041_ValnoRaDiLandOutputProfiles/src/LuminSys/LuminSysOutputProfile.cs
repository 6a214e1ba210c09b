/*
 * Exports an order as a folder of images plus an INI-style ".job" file for LuminSys, and reads a
 * LuminSys profile file into selectable products. ExportOrder decides through GetLuminSysOrderType
 * whether the order is a plain print, a single-image composition or a book, then copies images and
 * writes per-image sections. Afterwards it adds "General" keys taken from GeneralDigit.ini through
 * GetArticleValue, plus price lines. Once the job is complete it encrypts the image folder and
 * registers the folder in the orders file.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ValnoRa.Common;
using ValnoRa.DiLand.Domain;
using ValnoRa.Extensions.Atalasoft.DotImage;
using DevExpress.Xpo;
using Org.Mentalis.Files;

namespace ValnoRa.DiLand.OutputProfiles.LuminSys
{
    [OutputProfile(typeof(LuminSysOutputProfileDescriptor))]
    public class LuminSysOutputProfile : OutputProfile
    {
        /// <summary>
        /// Lab code, web portal and default folder suffix are read once from the profile's custom
        /// properties, defaulting to empty, empty and "COR".
        /// </summary>
        private string labCode;
        private string webPortal;
        private string folderExt;

        /// <summary>
        /// Captured at construction, so a later change to Settings.Current.OrdersRemoteFolder does
        /// not affect an existing instance.
        /// </summary>
        private readonly string baseOrderFolder = Settings.Current.OrdersRemoteFolder;

        public LuminSysOutputProfile(string name, Hashtable customProperties)
            : base(name, customProperties)
        {
            labCode = DictionaryHelper.GetString(customProperties, "LabCode", "");
            webPortal = DictionaryHelper.GetString(customProperties, "WebPortal", "");
            folderExt = DictionaryHelper.GetString(customProperties, "FolderExt", "COR");
        }

        /// <summary>
        /// Builds "&lt;date&gt;_&lt;article&gt;_&lt;shop&gt;_&lt;order number&gt;_00", with the
        /// date as yyyy_MM_dd_HH_mmss; for example article "A", shop "S" and order 42 give
        /// "&lt;date&gt;_A_S_42_00".
        /// </summary>
        private string GetOrderFolderName(Order order,string firstArticle)
        {
            string dateFormat = "yyyy_MM_dd_HH_mmss";
            string mask = "{0}_{1}_{2}_{3}_00";
            return string.Format(mask, order.OrderDate.ToString(dateFormat),firstArticle,Settings.Current.ShopCode,order.OrderNumber);
        }
        /// <summary>
        /// Overload that keeps any trailing semicolon on the value read.
        /// </summary>
        private string GetArticleValue(string article,string key,string defaultValue)
        {
            return GetArticleValue(article, key, defaultValue, false);
        }

        private string GetGeneralDigitPath()
        {
            return CommonHelper.CombinePaths(Application.StartupPath, "Data", "GeneralDigit.ini");
        }

        /// <summary>
        /// Looks up key in the section named after the article code in Data\GeneralDigit.ini under
        /// the startup folder, and returns defaultValue when the file is absent or the key is
        /// missing.
        /// </summary>
        private string GetArticleValue(string article, string key, string defaultValue,bool forceRemoveSemicolon)
        {
            string articleDigitPath = GetGeneralDigitPath();
            if (File.Exists(articleDigitPath))
            {
                IniReader ini = new IniReader(articleDigitPath);
                string outputValue = ini.ReadString(article, key, defaultValue);
                // Only one trailing ';' is removed, so "L01;" becomes "L01" but "L01;;" becomes
                // "L01;".
                if (forceRemoveSemicolon && outputValue.EndsWith(";"))
                {
                    //Rimuove il punto e virgola finale
                    outputValue = outputValue.Substring(0, outputValue.Length - 1);
                }

                return outputValue;
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// An order counts as Composition or Book only if its product is a composition whose
        /// template names an output profile that matches the first order line's profile descriptor;
        /// in every other case it is Print.
        /// </summary>
        private LuminSysOrderType GetLuminSysOrderType(Order o)
        {
            Product product = o.Product;

            if (product != null && product.PrintType == PrintType.Composition)
            {
                TemplateManager templateManager = product.GetTemplateManager();
                if (templateManager != null && CommonHelper.IsValidString(templateManager.Template.OutputProfile))
                {
                    //Verifica che il codice profilo del template coincida con quello della prima riga d'ordine

                    OrderLine orderLine = (OrderLine)o.OrderLines[0];
                    // Reads OrderLines[0] without a count check; ExportOrder only calls this after
                    // confirming the order has at least one line.
                    string profileGuid = orderLine.ProductOutputProfile.OutputProfile.OutputProfileType.OutputProfileDescriptor.UniqueId;

                    // The match ignores case, but the "book" group test below is case-sensitive.
                    if (String.Compare(templateManager.Template.OutputProfile, profileGuid, true) == 0)
                    {

                        if (templateManager.Template.Group == "book")
                        {
                            return LuminSysOrderType.Book;
                        }
                        else
                        {
                            return LuminSysOrderType.Composition;
                        }
                    }
                }
            }
            return LuminSysOrderType.Print;
        }
        /// <summary>
        /// Looks up the order by the Guid parsed from orderId and returns silently if no order is
        /// found or it has no lines; a string that is not a Guid makes the Guid constructor throw.
        /// </summary>
        public override void ExportOrder(Session session, string orderId)
        {
            Order order = session.GetObjectByKey(typeof(Order), new Guid(orderId)) as Order;

            if (order != null)
            {
                if (order.OrderLines == null || order.OrderLines.Count == 0) return;

                OrderLine firstOrderLine = (OrderLine)order.OrderLines[0];

                //BOOK
                LuminSysOrderType orderType = GetLuminSysOrderType(order);
                bool orderTypeIsBook = (orderType == LuminSysOrderType.Book);
                bool orderTypeIsComposition = (orderType == LuminSysOrderType.Composition);

                // The article codes and the folder suffix all come from the first line's product
                // output profile, so every line is written with the first line's article.
                string article = DictionaryHelper.GetString(firstOrderLine.ProductOutputProfile.CustomProperties, "Article", string.Empty);
                string coverArticle = DictionaryHelper.GetString(firstOrderLine.ProductOutputProfile.CustomProperties, "CoverArticle", string.Empty);
                string addablePageArticle = DictionaryHelper.GetString(firstOrderLine.ProductOutputProfile.CustomProperties, "AddablePageArticle", string.Empty);

                string descArticle = GetArticleValue(article, "DescArticle", string.Empty);

                // A product-level FolderExt overrides the profile-level one; with the default this
                // gives a ".COR" suffix.
                string folderExtCfgVal = DictionaryHelper.GetString(firstOrderLine.ProductOutputProfile.CustomProperties, "FolderExt", folderExt);
                string suffixArticleFolderName = "." + folderExtCfgVal;

                string orderFolderName = GetOrderFolderName(order, article);

                string remoteOrderFolderName = orderFolderName + suffixArticleFolderName;
                string remoteOrderFolder = Path.Combine(baseOrderFolder, remoteOrderFolderName);

                // Any earlier export of the same order folder is deleted first, so a re-export
                // replaces it completely.
                CommonHelper.ForceDeleteDirectory(remoteOrderFolder);
                CommonHelper.CreateDirectoryIfNeed(remoteOrderFolder);

                string jobFileName = Path.Combine(remoteOrderFolder,orderFolderName + ".job");

                // The job file is removed before IniReader opens it, so the job is written from
                // scratch rather than merged with old keys.
                CommonHelper.ForceDeleteFile(jobFileName);
                IniReader job = new IniReader(jobFileName);
                // A fresh DateTimeFormatInfo keeps the timestamp independent of the machine
                // culture.
                job.Write("General", "Start", DateTime.Now.ToString("dd/MM/yyyy HH.mm.ss", new System.Globalization.DateTimeFormatInfo()));
                job.Write("General", "Ver", "2.0");
                job.Write("General", "EstDir", string.Empty);
                job.Write("General", "CognomeReg", order.OrderName);
                job.Write("General", "TelReg", order.PhoneNumber);
                if (CommonHelper.IsValidString(order.Email))
                {
                    job.Write("General", "EmailReg", order.Email);
                }

                if (order.Product != null && order.Product.IsSnapfish)
                {
                    job.Write("General", "Snapfish", 1);
                }

                job.Write("General", "OnLineReg", 0);
                job.Write("General", "NAME", order.OrderName);
                job.Write("General", "WEBPORTAL", webPortal);
                job.Write("General", "UserNameUtente", string.Empty);
                job.Write("General", "Customer", Settings.Current.ShopCode);
                job.Write("General", "WEBENVELOPE", order.OrderNumber);
                job.Write("General", "Envelope", order.OrderNumber);
                job.Write("General", "LabReg", labCode);
                job.Write("General", "PagamReg", "FIDO");

                // A book is declared as two sub-orders, cover and pages, each with the full order
                // quantity; the image sections then refer to them through OrdineMultiploReg 1 and
                // 2.
                if (orderTypeIsBook)
                {
                    job.Write("General", "NOrdiniMultipliREG", "2");
                    job.Write("General", "QtaOrd_01_REG", order.Quantity.ToString());
                    job.Write("General", "QtaOrd_02_REG", order.Quantity.ToString());
                }

                Product product = null;
                int quantity = 0;
                // Feeds ComposeOrigFileName; in the composition branch it stays 1, and in the
                // print/book branch it rises by one per line.
                int jobLineNumber = 1;

                // A composition produces a single flattened image from the first line only; other
                // lines are not exported.
                if (orderTypeIsComposition)
                {
                    order.PrepareAllImagesFromCommandFiles(null);

                    #region Creazione Lay-Out
                    string outputFileName = firstOrderLine.ComposeOrigFileName(remoteOrderFolder, jobLineNumber);
                    string tempOutputFileName = Path.GetTempFileName();
                    try
                    {
                        ArrayList images = firstOrderLine.GetPageImages();

                        // solo se viene trovata 1 sola immagine si prosegue
                        if (images.Count == 1)
                        {
                            OrderPageImage pageImage = (OrderPageImage)images[0];
                            Rectangle rect = pageImage.GetPageImage().GetRect(false);

                            using (Atalasoft.Imaging.AtalaImage image =
                                       DotImageHelper.PreparePageImage(pageImage.FilePath, rect.Width, rect.Height, true,
                                                                       false, pageImage.Angle)
                                )
                            {
                                // The image is rendered to a temp file at the page rectangle's
                                // size and angle and saved as JPEG at the configured quality, then
                                // copied over any existing target; the finally block removes the
                                // temp file whether or not this succeeds.
                                image.Save(tempOutputFileName, new Atalasoft.Imaging.Codec.JpegEncoder(Settings.Current.JpegQuality), null);
                            }

                            File.Copy(tempOutputFileName, outputFileName, true);
                        }
                    }
                    finally
                    {
                        CommonHelper.ForceDeleteFile(tempOutputFileName);
                    }

                    product = firstOrderLine.Product;

                    // Each image has its own job section named after the image file name, and the
                    // "num" key repeats that name.
                    string lineSection = Path.GetFileName(outputFileName);
                    job.Write(lineSection, "num", lineSection);

                    job.Write(lineSection, "Articolo", article + ";");

                    job.Write(lineSection, "Qt", firstOrderLine.Quantity.ToString() + ";");

                    quantity += firstOrderLine.Quantity;
                    #endregion

                    #region Inserimento Texti e Riga Pubblicitaria
                    int numRow = 0;
                    int numRowBis = 0;
                    // Text items t1/t2 fill Row1/Row2 and t3/t4 fill RowBis1/RowBis2; any other
                    // item id is ignored.
                    foreach (OrderPageText orderPageText in firstOrderLine.GetPageTexts())
                    {
                        PageText pageText = orderPageText.GetPageText();
                        string txtValue = string.Empty;
                        if (pageText.ItemId == "t1")
                        {
                            txtValue = "Row1";
                            // The row count only grows, so seeing t2 and then t1 still leaves
                            // NumRow at 2, while t1 alone gives 1.
                            numRow = numRow < 1 ? 1 : numRow;
                        }
                        else if (pageText.ItemId == "t2")
                        {
                            txtValue = "Row2";
                            numRow = 2;
                        }
                        else if (pageText.ItemId == "t3")
                        {
                            txtValue = "RowBis1";
                            numRowBis = numRowBis < 1 ? 1 : numRowBis;
                        }
                        else if (pageText.ItemId == "t4")
                        {
                            txtValue = "RowBis2";
                            numRowBis = 2;
                        }

                        if (txtValue.Length > 0)
                        {
                            // For example, content "Hi" is written as "CHi"; including the quotes
                            // and the semicolon.
                            job.Write(lineSection, txtValue, String.Format("\"C{0}\";", orderPageText.Content));
                        }                       
                    }

                    // NumRow and NumRowBis are written only when at least one matching text was
                    // found.
                    if (numRow > 0)
                    {
                        job.Write(lineSection, "NumRow", Convert.ToString(numRow));
                    }

                    if (numRowBis > 0)
                    {
                        job.Write(lineSection, "NumRowBis", Convert.ToString(numRowBis));
                    }
                    #endregion

                    #region Aggiornamento Job - Configurazione da GeneralDigit_Layout
                    //Recupero anche le "texi" dalla configurazione del modello memorizzato in GeneralDigit_Layout
                    UpdateJobFileForTexts(article, lineSection, job);
                    //Fine Recupero
                    #endregion

                }
                else
                {
                    //Itera come da versione originale le righe e le salva nelle sezioni del file Job
                    foreach (OrderLine o in order.GetOrderLines(new OrderLinePositionComparer()))
                    {
                        string inputFileName = o.Prepare();
                        string outputFileName = o.ComposeOrigFileName(remoteOrderFolder, jobLineNumber);
                        int quantityMultipleOrder = 0;
                        //BOOK
                        if (orderTypeIsBook)
                        {
                            // In a book, position 0 becomes cop001.jpg, which is the cover and
                            // part of sub-order 1, and every other position becomes bkp plus five
                            // digits, for example position 7 gives bkp00007.jpg, part of sub-order
                            // 2.
                            if (o.Position == 0)
                            {
                                outputFileName = Path.Combine(remoteOrderFolder, string.Format("cop{0:000}.jpg", 1));
                                quantityMultipleOrder = 1;
                            }
                            else
                            {
                                outputFileName = Path.Combine(remoteOrderFolder, string.Format("bkp{0:00000}.jpg", o.Position));
                                quantityMultipleOrder = 2;
                            }
                        }

                        File.Copy(inputFileName, outputFileName, true);

                        // After the loop, product holds the last line's product, and it prices the
                        // whole summed quantity.
                        product = o.Product;

                        string lineSection = Path.GetFileName(outputFileName);
                        job.Write(lineSection, "num", lineSection);
                        //BOOK
                        if (orderTypeIsBook && o.Position == 0)
                        {
                            job.Write(lineSection, "Articolo", coverArticle + ";");
                        }
                        else
                        {
                            job.Write(lineSection, "Articolo", article + ";");
                        }
                        if (quantityMultipleOrder > 0)
                        {
                            job.Write(lineSection, "OrdineMultiploReg", quantityMultipleOrder.ToString() + ";");
                        }
                        job.Write(lineSection, "Qt", o.Quantity.ToString() + ";");

                        quantity += o.Quantity;
                        jobLineNumber++;
                    }
                }

                int globalQuantity = quantity;
                // For prints and compositions the unit price comes from the product's quantity
                // price for the summed line quantities.
                decimal price = product.GetPriceByQuantity(quantity);
                //BOOK
                if (orderTypeIsBook)
                {
                    // For books the product price is overridden: unit price is the order total
                    // divided by the number of books, for example 30.00 over 3 gives 10.00 each.
                    globalQuantity = order.Quantity; //quantità x tutti i libri
                    price = order.TotalPrice / order.Quantity;
                }

                decimal totalPrice = price * globalQuantity;

                job.Write("General", "Article", article);
                job.Write("General", "DescArticle", descArticle);
                job.Write("General", "DirPrint", GetArticleValue(article, "DirPrint", ""));
                job.Write("General", "Printer", GetArticleValue(article, "Printer", ""));
                job.Write("General", "DimH", GetArticleValue(article, "DimH", ""));
                job.Write("General", "DimW", GetArticleValue(article, "DimW", ""));
                job.Write("General", "Punch", GetArticleValue(article, "Punch", ""));
                // These three values have a trailing ';' removed before being written, unlike the
                // other GeneralDigit.ini values.
                job.Write("General", "layOut", GetArticleValue(article, "layOut", "", true));
                job.Write("General", "JpgLum", GetArticleValue(article, "JpgLum", "", true));
                job.Write("General", "JpgCr", GetArticleValue(article, "JpgCr", "", true));
                job.Write("General", "ExtOut", GetArticleValue(article, "ExtOut", "PRN"));
                job.Write("General", "TimeMax", GetArticleValue(article, "TimeMax", "120"));
                // The job key "Input" is taken from the GeneralDigit.ini key "Input1".
                job.Write("General", "Input", GetArticleValue(article, "Input1", "External"));
                job.Write("General", "Qt", order.Quantity.ToString());

                // A fresh NumberFormatInfo with "." as decimal separator and two decimals makes
                // {3:N} render 1234.5 as "1,234.50" on any machine culture.
                System.Globalization.NumberFormatInfo info = new System.Globalization.NumberFormatInfo();
                info.NumberDecimalDigits = 2;
                info.NumberDecimalSeparator = ".";
                string format = "{0}\t\t\t{1}\t\t{2}\t{3:N}\t{4:N}\t{5}";
                // When GeneralDigit.ini has no DescArticle for the article, the first line's
                // product description is passed through StringHelper.StringLeft with 20.
                string descArticleValue = CommonHelper.IsValidString(descArticle) ? descArticle : StringHelper.StringLeft(firstOrderLine.Product.Description, 20);
                string value = string.Format(info, format, article, descArticleValue, globalQuantity, price, totalPrice, 20);
                job.Write("General", "prezzo001reg", value);

                //BOOK
                if (orderTypeIsBook)
                {
                    // Equals (lines - 1) × books, which treats one line as the cover; for example
                    // 11 lines and 2 books give 20 extra pages, written with zero price and total.
                    int nAddPages = order.OrderLines.Count * order.Quantity - order.Quantity;
                    if (nAddPages > 0)
                    {
                        string stringAddPages = string.Format(info, format, addablePageArticle, "Pagina aggiuntiva", nAddPages, 0, 0, 20);
                        job.Write("General", "PagineAggiuntiveReg", stringAddPages);
                    }
                }

                job.Write("General", "totaleOrdineReg", order.TotalPrice.ToString("N", info));

                // Encryption runs only after all images and the job file are in the folder.
                CommonHelper.EncryptImagesDirectory(remoteOrderFolder);

                // Registers the new folder in the orders file under baseOrderFolder; for books
                // that folder's entry also gets Compressed=1.
                IniReader file = order.UpdateOrdersFile(baseOrderFolder, remoteOrderFolderName, false);

                if (orderTypeIsBook)
                {
                    file.Write(remoteOrderFolderName, "Compressed", 1);
                }
            }
        }

        /// <summary>
        /// Copies font and text-area settings into the job section for the article's layout: the
        /// layout name comes from GeneralDigit_Layout.ini, and the values come from the section of
        /// that name in Layout.ini.
        /// </summary>
        private void UpdateJobFileForTexts(string article, string section, IniReader ini)
        {
            string generalDigitLayoutPath = CommonHelper.CombinePaths(Application.StartupPath, "Data", "GeneralDigit_Layout.ini");
            //Queste non sono in une configurazione codice layout ma nel file principale Layout.ini
            string layoutPath = CommonHelper.CombinePaths(Application.StartupPath, "Data", "Layout.ini");

            IniReader gdl = new IniReader(generalDigitLayoutPath);
            IniReader l = new IniReader(layoutPath);

            // Unlike GetArticleValue, every ';' is removed here, not just a trailing one.
            string layout = gdl.ReadString(article, "layOut", String.Empty).Replace(";", String.Empty);
            if (CommonHelper.IsValidString(layout))
            {
                string[] keysToRead = {
                        "PerFont","PerFontH", "PerFontTextColor", "PerFontBackColor", "PerFontB", "PerFontI", "PerFontU",
                        "AreaPerTextTop","AreaPerTextLeft","AreaPerTextHeight","AreaPerTextWidth",
                        "PerFontBis","PerFontBisH", "PerFontBisTextColor", "PerFontBisBackColor", "PerFontBisB", "PerFontBisI", "PerFontBisU",
                        "AreaPerTextBisTop","AreaPerTextBisLeft","AreaPerTextBisHeight","AreaPerTextBisWidth"
                    };

                foreach (string key in keysToRead)
                {
                    string keyValue = l.ReadString(layout, key);
                    // Only non-empty values are copied, so keys missing from Layout.ini are left
                    // out of the job.
                    if (CommonHelper.IsValidString(keyValue))
                    {
                        ini.Write(section, key, keyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Turns each section of the given file into a product named by DescArticle, keeping the
        /// Article code as the product's "Article" custom property, which ExportOrder reads back
        /// from the line's profile; returns null when path is null or the file does not exist.
        /// </summary>
        public override ProfileProductInfo[] GetProfileProducts(string path)
        {
            if (path != null && File.Exists(path))
            {
                /* Formato profile.ini di Luminsys:
                 
                    [E001]
                    Article=102700
                    DescArticle=EXTRALUCIDO
                    DimH=89
                    DimW=127

                    [E002]
                    Article=104000
                    DescArticle=LUCIDO PROF
                    DimH=102
                    DimW=178

                    Le misure sono in cm e vanno convertite in mm
                */

                ArrayList profileProducts = new ArrayList();
                
                IniReader indigo = new IniReader(path);

                string[] sections = indigo.GetSectionNames();
                foreach (string section in sections)
                {
                    try
                    {
                        string luminsysArticle = indigo.ReadString(section, "Article");
                        string description = indigo.ReadString(section, "DescArticle");
                        string height = indigo.ReadString(section,"DimH","0");
                        string width = indigo.ReadString(section, "DimW","0");

                        //Conversione cm -> mm
                        int hRes = 254;
                        int wRes = 254;
                        // A trailing ';' is stripped and the number multiplied by 10, so DimH=89
                        // becomes 890.
                        int h = Convert.ToInt32(height.Replace(";","")) * 10;
                        int w = Convert.ToInt32(width.Replace(";", ""))*10;

                        ProfileProductInfo product = new ProfileProductInfo(description, hRes, wRes, h, w);
                        product.CustomProps.Add("Article", luminsysArticle);
                        profileProducts.Add(product);
                    }
                    catch
                    {
                    }
                }

                return (ProfileProductInfo[])profileProducts.ToArray(typeof(ProfileProductInfo));
            }
            else
            {
                return null;
            }
        }

        public override bool PrintNow()
        {
            return false;
        }

        /// <summary>
        /// Same file name that GetArticleValue reads from the Data folder.
        /// </summary>
        public override string GetProductsFileName()
        {
            return "GeneralDigit.ini";
        }

        public override bool DefaultDisplayFill()
        {
            return true;
        }
        
        public override int ConvertDefaultPrintTypeTo()
        {
            return 2;
        }

        /// <summary>
        /// The numeric values are only used for comparisons inside this class.
        /// </summary>
        private enum LuminSysOrderType
        {
            Print = 0,
            Composition = 1,
            Book = 2
        }
    }
}
