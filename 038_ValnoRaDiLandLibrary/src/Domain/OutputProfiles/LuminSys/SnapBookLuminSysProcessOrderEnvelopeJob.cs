/*
 * Exports a photobook envelope to a LuminSys order folder, using only the envelope's first order
 * line. After checking the shop code, it clears a folder named from the order date, channel code,
 * shop code and envelope number, writes an INI-style ".job" file in it, and copies each composed
 * page into the folder. The General section holds customer, shop, lab and price data, and every
 * page file gets its own section keyed by its file name. The first and last page images also get
 * the envelope number drawn onto them.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Jobs;
using Org.Mentalis.Files;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.LuminSys
{
    class SnapBookLuminSysProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
    {
        public SnapBookLuminSysProcessOrderEnvelopeJob(Object orderEnvelopeKey)
            : base(orderEnvelopeKey, null)
        {
        }

        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope,
            DirectoryInfoEx directory)
        {
            LuminSysOutputProfile outputProfile = (LuminSysOutputProfile)orderEnvelope.OutputProfile;
            // Rejects shop codes made only of zeros and spaces: "0000" leaves "" and throws, while
            // "0102" leaves "12" and passes.
            if (StringUtils.OrDefault(outputProfile.ShopCode, "").Replace("0", "").Trim().Length == 0)
                throw new InvalidOperationException("Shop Code is not valid!");

            // Only the first line is exported; Enumerable.First throws if the envelope has no
            // lines.
            OrderLine orderLine = orderEnvelope.OrderLinesInThisEnvelope.First();
            SnapBookProduct product = (SnapBookProduct)orderLine.Product;

            string orderDirectoryName = GetOrderFolderName(orderEnvelope, outputProfile, product.ChannelCode);
            DirectoryInfoEx tempDirectory = directory.GetChildDirectory(orderDirectoryName);
            tempDirectory.SafeDeleteContent();

            // The job file sits inside the folder and takes the folder's name with a "job"
            // extension, e.g. "..._00.COM" becomes "..._00.job".
            string jobFileName = System.IO.Path.ChangeExtension(orderDirectoryName, "job");
            string jobFilePath = tempDirectory.GetChildFile(jobFileName).FullName;
            IniReader iniReader = new IniReader(jobFilePath);

            // A new DateTimeFormatInfo is not tied to the current culture, so "/" is written as a
            // slash on every machine.
            iniReader.Write("General", "Start", DateTime.Now.ToString("dd/MM/yyyy HH.mm.ss", new System.Globalization.DateTimeFormatInfo()));
            
            iniReader.Write("General", "Ver", new AssemblyInformation(Assembly.GetEntryAssembly()).InformationalVersion);
            iniReader.Write("General", "Input", "DiLandKiosk"); // Custom
            iniReader.Write("General", "CognomeReg", GetStringOrEmpty(orderEnvelope.Order.EndUserName));
            // Phone and email keys are written only when a value is present, so they are absent
            // rather than empty.
            if (!string.IsNullOrEmpty(orderEnvelope.Order.EndUserPhone))
                iniReader.Write("General", "TelReg", orderEnvelope.Order.EndUserPhone);
            if (!string.IsNullOrEmpty(orderEnvelope.Order.EndUserEmail))
                iniReader.Write("General", "EmailReg", orderEnvelope.Order.EndUserEmail);

            iniReader.Write("General", "OnLineReg", 0);
            
            iniReader.Write("General", "NAME", GetStringOrEmpty(orderEnvelope.Order.EndUserName)); // Custom
            iniReader.Write("General", "WEBPORTAL", outputProfile.WebPortal);// Custom
            iniReader.Write("General", "UserNameUtente", string.Empty); // Custom
            iniReader.Write("General", "Customer", outputProfile.ShopCode);// Custom
            iniReader.Write("General", "WEBENVELOPE", orderEnvelope.Number);// Custom
            iniReader.Write("General", "Envelope", orderEnvelope.Number);// Custom
            iniReader.Write("General", "LabReg", outputProfile.LabCode);// Custom
            iniReader.Write("General", "PagamReg", "FIDO");// Custom

            LuminSysHelper.AddMultiOrderFields(orderLine, iniReader, "General");
            
            // Declares two parts: 1 is the cover and 2 the inner pages, and both use the line's
            // quantity.
            iniReader.Write("General", "NOrdiniMultipliREG", 2);
            
            iniReader.Write("General", "QtaOrd_01_REG", orderLine.Quantity);
            iniReader.Write("General", "QtaOrd_02_REG", orderLine.Quantity);
            // Gives "N" output two decimals with "." as the decimal separator: 1234.5 becomes
            // "1,234.50" through the default group separator.
            NumberFormatInfo numberFormat = new NumberFormatInfo { NumberDecimalDigits = 2, NumberDecimalSeparator = "." };
            
            int qt = orderLine.Quantity;

            iniReader.Write("General", "Article", product.ChannelCode);
            iniReader.Write("General", "DescArticle", string.Empty);
            iniReader.Write("General", "Qt", qt);

            int orderLinePageCount = 0;

            var pages = orderLine.GetSortedPages();

            foreach (OrderPage page in pages)
            {
                CheckStatus(true);
                orderLinePageCount++;
                // The destination name is fixed before composing, and the INI section below uses
                // it even if no file is copied.
                FileInfoEx destinationFile = tempDirectory.GetUniqueChildFile(page.FileName);

                FileInfoEx sourceFile = page.Compose();

                // When the composed file is missing, nothing is copied or stamped, but the page's
                // INI section is still written.
                if (sourceFile.Exists)
                {
                    sourceFile.CopyTo(destinationFile.FullName, true);

                    // The first page gets the number on the left and the last page on the right; a
                    // single-page book only hits the first case, so it is stamped once.
                    if (orderLinePageCount == 1)
                    {
                        AddOrderNumberToFile(destinationFile, orderEnvelope.Number, true, orderLine.DefaultBackground.GetTextGdiBrush());
                    }
                    else if (orderLinePageCount == pages.Count())
                    {
                        AddOrderNumberToFile(destinationFile, orderEnvelope.Number, false, orderLine.DefaultBackground.GetTextGdiBrush()); 
                    }
                }

                string fileName = destinationFile.Name;
                iniReader.Write(fileName, "num", fileName);

                // The first page is treated as the cover, with the cover channel code and part
                // "1;"; every later page uses the page channel code and part "2;".
                if (orderLinePageCount == 1)
                {
                    iniReader.Write(fileName, "Articolo", product.CoverChannelCode + ";");
                    iniReader.Write(fileName, "OrdineMultiploReg", "1;");
                }
                else
                {
                    iniReader.Write(fileName, "Articolo", product.ChannelCode + ";");
                    iniReader.Write(fileName, "OrdineMultiploReg", "2;");
                }

                iniReader.Write(fileName, "Qt", qt+";");
            }

            var orderLineSummary = orderLine.GetSingleOrderLineSummary("en");
            var unitPrice = orderLineSummary.UnitPrice;
            var price = orderLineSummary.Price;
            // Every page after the cover counts as additional: 21 pages give 20, and with qt 2 the
            // additional-page line shows 40.
            var additionalPages = orderLine.GetSortedPages().Count - 1;

            // Tab-separated columns hold the code, the name, the quantity, the unit price and the
            // price, each followed by a tab; the name is cut to 20 characters below.
            string format = "{0}\t\t\t{1}\t\t{2}\t{3:N}\t{4:N}\t";

            var mainOrderLine = string.Format(numberFormat, format, product.ChannelCode, StringUtils.Left(orderLine.Product.Name, 20), qt, unitPrice, price);
            // The additional-page line carries zero prices, so "N" writes them as "0.00".
            var additionalPage = string.Format(numberFormat, format, product.PageChannelCode, "Pagina aggiuntiva", qt * additionalPages, 0, 0);

            iniReader.Write("General", "prezzo001reg", mainOrderLine);
            iniReader.Write("General", "PagineAggiuntiveReg", additionalPage);

            iniReader.Write("General", "TransfReg", orderEnvelope.FixFee.ToString("N",numberFormat));
            iniReader.Write("General", "totaleOrdineReg", orderEnvelope.Price.ToString("N", numberFormat));

        }

        /// <summary>
        /// Copies the image onto a 24-bit RGB bitmap the same size, draws the number 2000 pixels
        /// from the top, saves it to a temporary file and then moves it over the original. The
        /// temporary file is needed because Image.FromFile keeps the original open until disposal,
        /// and the move runs only after every using block has closed.
        /// </summary>
        private void AddOrderNumberToFile(FileInfoEx file, string orderNumber, bool leftAlign, System.Drawing.Brush brush)
        {
            FileInfoEx tempFile = file.GetTemporary(true);
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(file.FullName))
            {
                using(System.Drawing.Bitmap bmpOutput = new System.Drawing.Bitmap(image.Width,image.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                {
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmpOutput))
                    {
                        g.PageUnit = System.Drawing.GraphicsUnit.Pixel;
                        g.DrawImage(image, new System.Drawing.Rectangle(0, 0, image.Width, image.Height));
                        
                        using (System.Drawing.Font cr = new System.Drawing.Font(
                            "Swis721 Lt BT",
                            60,
                            System.Drawing.GraphicsUnit.Pixel))
                        {
                            System.Drawing.SizeF sf = g.MeasureString(orderNumber, cr);
                            float x = 125;

                            if (!leftAlign)
                            {
                                // Right alignment leaves 250 pixels after the text: on a
                                // 3000-pixel-wide page, text 200 pixels wide starts at x = 2550.
                                x = bmpOutput.Width - sf.Width - 250;
                            }

                            g.DrawString(orderNumber,
                                    cr,
                                    brush,
                                    x, 2000);
                            bmpOutput.Save(tempFile.FullName, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                    }
                }
            }
            tempFile.MoveTo(file.FullName, true);
        }

        private string GetOrderFolderName(OrderEnvelope envelope, LuminSysOutputProfile outputProfile, string channelCode)
        {
            OrderLine orderLine = envelope.OrderLinesInThisEnvelope.First();
            LuminSysOutputProfileChannel channel = (LuminSysOutputProfileChannel )orderLine.OutputProfileChannel;
            // Uses the channel's extension first, then the profile's, and "COM" otherwise.
            string extension = StringUtils.FirstValidOrDefault(channel.OrderDirectoryExtension, outputProfile.OrderDirectoryExtension, "COM");
            string xend = "yyyy_MM_dd_HH_mmss";
            // Gives names like "<order date>_<channel>_<shop>_<envelope>_00.COM", with the date
            // formatted as yyyy_MM_dd_HH_mmss.
            return string.Format("{0}_{1}_{2}_{3}_00.{4}", new object[]
            {
                envelope.Order.Date.ToString(xend),
                channelCode,
                outputProfile.ShopCode,
                envelope.Number,
                extension
            });
        }

        private string GetStringOrEmpty(string str)
        {
            // Maps null to an empty string so the INI value is written as empty.
            if (!string.IsNullOrEmpty(str))
                return str;

            return string.Empty;
        }
    }
}
