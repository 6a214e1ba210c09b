/*
 * Writes each page of an order envelope as a JPEG file into a folder tree named from templates in
 * the profile. CreateOrderDirectory walks every page of every order line and resolves the optional
 * directory template and the file name template through ResolveTemplate. It then composes the page
 * image and copies it, either once or once per unit of quantity depending on DuplicateForQuantity.
 * ResolveTemplate fills placeholders with order, product, channel, finish, crop and quantity
 * values, and uses GetFinish and GetTranslated to name the finish in Italian or English according
 * to the current culture.
 */
using System;
using System.IO;
using System.Threading;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DalvoVik
{
    class DalvoVikProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
    {
        public DalvoVikProcessOrderEnvelopeJob(object orderEnvelopeKey, string destinationDirectory)
            : base(orderEnvelopeKey, destinationDirectory)
        {
        }

        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
        {
            // The cast assumes the envelope's profile belongs to this family, and any other
            // profile type throws InvalidCastException.
            DalvoVikOutputProfile outputProfile = (DalvoVikOutputProfile)orderEnvelope.OutputProfile;

            foreach (OrderLine orderLine in orderEnvelope.OrderLinesInThisEnvelope)
            {
                foreach (OrderPage orderPage in orderLine.Pages)
                {
                    DirectoryInfoEx currentDirectory = directory;

                    // Without a directory template, pages go straight into the envelope directory
                    // and no notes file is written.
                    if (!String.IsNullOrEmpty(outputProfile.DirectoryTemplate))
                    {
                        string directoryName = this.ResolveTemplate(outputProfile.DirectoryTemplate, orderPage, outputProfile.DuplicateForQuantity);
                        
                        currentDirectory = directory.GetChildDirectory(directoryName);

                        if (outputProfile.SupportsNotes
                            && (!string.IsNullOrEmpty(orderEnvelope.Order.Notes)))
                        {
                            FileInfoEx notesFileInfoEx = currentDirectory.GetChildFile(orderEnvelope.Number + ".txt");
                            // The notes file is named after the envelope number, so it is written
                            // once per directory and later pages in the same folder leave it
                            // untouched.
                            if (!notesFileInfoEx.Exists)
                            {
                                File.WriteAllText(notesFileInfoEx.FullName, orderEnvelope.Order.Notes);
                            }
                        }
                    }

                    // Any extension produced by the template is replaced, so every output file
                    // ends in .jpg.
                    string fileName = Path.ChangeExtension(this.ResolveTemplate(outputProfile.FileNameTemplate, orderPage, outputProfile.DuplicateForQuantity), ".jpg");

                    FileInfoEx pageFileInfoEx = orderPage.Compose();

                    // With duplication on and a quantity of 3, the page is copied three times and
                    // each name carries qty 1. With it off, one copy is made and its name carries
                    // 3. A quantity of 0 copies nothing, and a composed file that does not exist
                    // is skipped silently.
                    for (int i = 0; i < orderPage.Quantity; i++)
                    {
                        FileInfoEx fileInfoEx = currentDirectory.GetUniqueChildFile(fileName);

                        if (pageFileInfoEx.Exists) pageFileInfoEx.CopyTo(fileInfoEx.FullName, true);

                        // se si chiede che a quantità 3 venga duplicato 3 volte proprio lo stesso file....
                        if (!outputProfile.DuplicateForQuantity) break;
                    }
                }
            }
        }

        #region Template resolver private methods
        private string GetFinish(PaperType paperType)
        {
            switch (paperType)
            {
                case PaperType.Glossy:
                    return this.GetTranslated("Lucida", "Glossy");
                case PaperType.Matte:
                    return this.GetTranslated("Opaca", "Matte");
                default:
                    return string.Empty;
            }
        }

        private string GetTranslated(string italianValue, string defaultValue)
        {
            // Any failure while reading the culture falls through to the default English value.
            try
            {
                if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.Equals("it", System.StringComparison.OrdinalIgnoreCase))
                    return italianValue;               
            }
            catch
            {
            }

            return defaultValue;
        }

        private string ResolveTemplate(string template, OrderPage page, bool duplicateForQuantity)
        {
            // Keeps names consistent with CreateOrderDirectory, where each duplicated copy stands
            // for one unit.
            int quantity = duplicateForQuantity ? 1 : page.Quantity;

            template = template.Replace("%date%", page.OrderLine.Order.Date.ToString("yyyy-MM-dd"));
            template = template.Replace("%order%", page.OrderLine.OrderEnvelope.Number);
            template = template.Replace("%enduser%", page.OrderLine.Order.PurgedEndUserName);
            template = template.Replace("%product%", PathUtils.GetPurgedFileName(page.OrderLine.Product.Name + page.OrderLine.GetProductOptionsSuffix(null)));
            template = template.Replace("%channel%", PathUtils.GetPurgedFileName(page.OrderLine.OutputProfileChannel.Name));
            template = template.Replace("%finish%", this.GetFinish(page.OrderLine.PaperType));
            template = template.Replace("%crop%", page.UniformToFill ? "FILL" : "FIT");
            template = template.Replace("%filename%", Path.GetFileNameWithoutExtension(page.FileName));
            template = template.Replace("%qty%", quantity.ToString());
            // %qty2% and %qty3% are zero-padded, so a quantity of 4 gives 04 and 004.
            template = template.Replace("%qty2%", quantity.ToString("00"));
            template = template.Replace("%qty3%", quantity.ToString("000"));
            template = template.Replace("%order_qty%", System.Convert.ToString(page.OrderLine.Quantity));

            return template.Trim();
        }
        #endregion

    }
}
