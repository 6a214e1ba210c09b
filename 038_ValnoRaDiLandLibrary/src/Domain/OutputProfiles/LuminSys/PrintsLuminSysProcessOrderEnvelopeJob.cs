/*
 * Turns one order envelope into a LuminSys order folder. It first rejects a missing or all-zero
 * shop code. It then builds the folder name with GetOrderFolderName, runs SafeDeleteContent on
 * that folder and writes a ".job" INI file named after it. The "General" section holds customer
 * and envelope header keys plus per-order-line article, quantity and price keys. Each page image
 * is copied into the folder and gets its own INI section named after the copied file.
 * GetChannelCode supplies the article code for both the folder name and the INI values.
 */
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Jobs;
using Org.Mentalis.Files;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.LuminSys
{
    using System;
    using ValnoRa.Base;

    internal class PrintsLuminSysProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
    {
        #region Constructors

        public PrintsLuminSysProcessOrderEnvelopeJob(object orderEnvelopeKey)
            : base(orderEnvelopeKey, null)
        {
        }

        #endregion Constructors

        #region Methods

        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
        {
            LuminSysOutputProfile outputProfile = (LuminSysOutputProfile)orderEnvelope.OutputProfile;
            
            // Zeros and surrounding spaces are stripped before the length test, so "000" or "0 0"
            // throws, while "012" passes as "12".
            if (StringUtils.OrDefault(outputProfile.ShopCode, "").Replace("0", "").Trim().Length == 0)
            {
                throw new InvalidOperationException("Shop Code is not valid!");
            }

            string orderFolderName = GetOrderFolderName(orderEnvelope, outputProfile);

            DirectoryInfoEx orderDirectory = directory.GetChildDirectory(orderFolderName);
            // SafeDeleteContent runs on the folder before any output is written; the same envelope
            // always maps to the same folder name.
            orderDirectory.SafeDeleteContent();

            // Only the extension after the last dot is replaced, so a folder name ending "_00.COR"
            // gives a job file with the same stem ending ".job".
            string orderJobFileName = Path.ChangeExtension(orderFolderName, ".job");

            string orderJobFileFullName = orderDirectory.GetChildFile(orderJobFileName).FullName;

            IniReader ini = new IniReader(orderJobFileFullName);

            // Only the first order line's product is inspected, and First() throws on an envelope
            // with no lines. The cast yields null when that product is not a GetPhotoProduct,
            // which turns off every subarticle branch below for all lines.
            GetPhotoProduct godigitProduct = orderEnvelope.OrderLinesInThisEnvelope.First().Product as GetPhotoProduct;


            // A freshly constructed DateTimeFormatInfo carries invariant values, so "/" and "."
            // appear literally whatever the machine culture.
            ini.Write("General", "Start", DateTime.Now.ToString("dd/MM/yyyy HH.mm.ss", new DateTimeFormatInfo()));
            ini.Write("General", "Ver", new AssemblyInformation(Assembly.GetEntryAssembly()).InformationalVersion);
            ini.Write("General", "Input", "DiLandKiosk");
            ini.Write("General", "CognomeReg", orderEnvelope.Order.EndUserName);
            // Phone and email keys are left out entirely when the value is null or empty, rather
            // than written blank.
            if (!string.IsNullOrEmpty(orderEnvelope.Order.EndUserPhone))
            {
                ini.Write("General", "TelReg", orderEnvelope.Order.EndUserPhone);
            }
            if (!string.IsNullOrEmpty(orderEnvelope.Order.EndUserEmail))
            {
                ini.Write("General", "EmailReg", orderEnvelope.Order.EndUserEmail);
            }
            ini.Write("General", "OnLineReg", 0);
            ini.Write("General", "NAME", orderEnvelope.Order.EndUserName);

            ini.Write("General", "WEBPORTAL", outputProfile.WebPortal);
            ini.Write("General", "UserNameUtente", string.Empty);
            ini.Write("General", "Customer", outputProfile.ShopCode);
            ini.Write("General", "WEBENVELOPE", orderEnvelope.Number);
            ini.Write("General", "Envelope", orderEnvelope.Number);

            ini.Write("General", "LabReg", outputProfile.LabCode);
            ini.Write("General", "PagamReg", "FIDO");

            if (godigitProduct != null && godigitProduct.Subarticles.HasContent())
            {
                ini.Write("General", "Group", godigitProduct.GeneralDigitProductId);
            }

            // Two decimals with "." as separator; with "N" formatting and the default group
            // separator, 1234.5 is written as "1,234.50".
            NumberFormatInfo numberFormatInfo = new NumberFormatInfo() { NumberDecimalDigits = 2, NumberDecimalSeparator = "." };

            int indice = 0;
            foreach (OrderLine orderLine in orderEnvelope.OrderLinesInThisEnvelope)
            {
                LuminSysHelper.AddMultiOrderFields(orderLine, ini, "General");

                indice++;
                // The counter starts at 1 and is zero-padded, so the first line writes the key
                // "prezzo001reg" and the tenth writes "prezzo010reg".
                string indexFormatted = indice.ToString("000");
                int pagesQuantity = 0;

                string channelCode = GetChannelCode(orderLine);
                // When the first line's product has subarticles, the Article key gets the first
                // subarticle instead of the line's channel code.
                if (godigitProduct != null && godigitProduct.Subarticles.HasContent())
                {
                    channelCode = godigitProduct.GetSubarticles()[0];
                }

                ini.Write("General", "Article", channelCode);
                ini.Write("General", "DescArticle", orderLine.Product.Description);
                ini.Write("General", "Qt", orderLine.Quantity); //the order quantity of that LineOrder item

                int indicePageInLine = 0;
                foreach (OrderPage orderPage in orderLine.GetSortedPages())
                {
                    CheckStatus(true);
                    indicePageInLine++;

                    if (godigitProduct != null && godigitProduct.Subarticles.HasContent())
                    {
                        // Page n uses subarticle n-1, so a line must not have more pages than the
                        // product has subarticles.
                        channelCode = godigitProduct.GetSubarticles()[indicePageInLine - 1];
                    }

                    FileInfoEx outFile = orderDirectory.GetUniqueChildFile(orderPage.FileName);

                    // Paths of 248 characters or more fall back to a unique name derived from
                    // "File.jpg".
                    if (outFile.FullName.Length >= 248)
                    {
                        outFile = orderDirectory.GetUniqueChildFile("File.jpg");
                    }

                    FileInfoEx fileInfo = orderPage.Compose();
                    // A page whose composed file does not exist is not copied, but its INI section
                    // and quantity are still written.
                    if (fileInfo.Exists)
                    {
                        fileInfo.CopyTo(outFile.FullName, true);
                    }

                    // The section name is the copied file's name, so every page gets its own
                    // section, keyed by the same value as its "num" entry.
                    string section = outFile.Name;

                    ini.Write(section, "num", section);
                    ini.Write(section, "Articolo", channelCode + ";");

                    // Products priced per order line repeat the line quantity on every page; with
                    // line quantity 3 and four pages, pagesQuantity ends at 12.
                    int qta = orderLine.Product.SupportsPricesPerOrderLine ? orderLine.Quantity : orderPage.Quantity;
                    ini.Write(section, "Qt", qta.ToString() + ";"); //the copies quantity of that page inside the LineOrder

                    pagesQuantity += qta;
                }

                OrderLineSummary orderLineSummary = orderLine.GetSingleOrderLineSummary("en");

                int totalNumberOfCopies = pagesQuantity;
                decimal unitPrice = orderLineSummary.UnitPrice; //costo singola pagina es. 0.39+IVA
                // For example, 9 copies at a unit price of 0.39 give 3.51.
                decimal fullPrice = unitPrice * totalNumberOfCopies; //costo totale pagine es. 9*0.39+IVA ovvero esce una sola riga con tutte le pagine
                
                // The {3:N} and {4:N} fields pick up the two-decimal "." format passed to
                // string.Format, so the example above renders as "…\t\t9\t0.39\t3.51\t".
                string prezzoFormattato =
                    "{0}" +       //codice catalino
                    "\t\t\t" +    //3 tabs
                    "{1}" +       //descrizione
                    "\t\t" +      //2 tabs
                    "{2}" +      //quantita
                    "\t" +       //1 tab
                    "{3:N}" +    //prezzo
                    "\t" +       //1 tab
                    "{4:N}" + //totolae riga
                    "\t";          //1 tab
                
                string descrizioneFormattata = ""; 
                descrizioneFormattata = StringUtils.Left(orderLine.Product.Name, 20);
                descrizioneFormattata += orderLine.GetProductOptionsSuffix();

                // The first field uses GetChannelCode directly, not the subarticle code that may
                // have replaced channelCode above.
                string str = string.Format(numberFormatInfo,
                    prezzoFormattato,
                    GetChannelCode(orderLine),
                    descrizioneFormattata,
                    totalNumberOfCopies,
                    unitPrice,
                    fullPrice
                    );
                ini.Write("General", "prezzo" + indexFormatted + "reg", str);                
                
                // This runs once per order line and writes the same envelope fee each time.
                ini.Write("General", "TransfReg", orderEnvelope.FixFee.ToString("N", numberFormatInfo));
            }

            ini.Write("General", "totaleOrdineReg", orderEnvelope.Price.ToString("N", numberFormatInfo)); //the number that must be written in this field has to be in the format %###.##
        }

        /// <summary>
        /// The channel must be a LuminSysOutputProfileChannel, or the cast throws. The paper-type
        /// code is looked up first, but a GetPhotoProduct's GeneralDigitProductId takes precedence
        /// over it.
        /// </summary>
        private string GetChannelCode(OrderLine orderLine)
        {
            var outputProfileChannel = (LuminSysOutputProfileChannel)orderLine.OutputProfileChannel;
            string channelCode = outputProfileChannel.GetCode(orderLine.PaperType);

            GetPhotoProduct photoProduct = orderLine.Product as GetPhotoProduct;
            if (photoProduct != null)
            {
                return photoProduct.GeneralDigitProductId;
            }

            return channelCode;
        }

        /// <summary>
        /// Returns the first line's product; like the other First() calls it throws on an envelope
        /// with no lines.
        /// </summary>
        private Product GetDefaultProduct(OrderEnvelope envelope)
        {
            return envelope.OrderLinesInThisEnvelope.First().Product;
        }

        /// <summary>
        /// The extension comes from the first line's channel, then the profile, then "COR". With
        /// channel code "ABC", shop code "12", envelope number 345 and no extensions configured,
        /// the result is "&lt;order date&gt;_ABC_12_345_00.COR". The date format has no separator
        /// between minutes and seconds.
        /// </summary>
        private string GetOrderFolderName(OrderEnvelope envelope, LuminSysOutputProfile outputProfile)
        {
            OrderLine orderLine = envelope.OrderLinesInThisEnvelope.First(); // we compose based on first order line.
            var outputProfileChannel = (LuminSysOutputProfileChannel)orderLine.OutputProfileChannel;

            string channelCode = StringUtils.FirstValidOrDefault(
                outputProfileChannel.OrderDirectoryExtension,
                outputProfile.OrderDirectoryExtension,
                "COR");

            string userName = envelope.Order.EndUserName;

            string dataFormat = "yyyy_MM_dd_HH_mmss";
            string folderName = "{0}_{1}_{2}_{3}_00.{4}";

            string result = string.Format(folderName,
                envelope.Order.Date.ToString(dataFormat),
                GetChannelCode(orderLine),
                outputProfile.ShopCode,
                envelope.Number,
                channelCode);
            return result;
        }

        #endregion Methods
    }
}
