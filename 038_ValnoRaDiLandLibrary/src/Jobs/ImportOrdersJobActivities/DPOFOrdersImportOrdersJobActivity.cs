/*
 * Imports print orders stored as DPOF folders, meaning a directory named with a leading "o" and at
 * least 8 characters that holds an IMAGE folder and a MISC\AUTPRINT.MRK file. AcceptOrderDirectory
 * checks this layout and parses the file to confirm that each job's image is present.
 * ImportOrderDirectory parses the same file again and builds an Order with a single OrderLine,
 * which gets one image entry per DPOF job. The product is found from the DPOF channel after a
 * trailing paper-type letter is removed. The two methods share no state; each one reads the file
 * on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.DiLand.Library.Jobs;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.IO;
using ValnoRa.Base.Libraries;
using ValnoRa.Base.Collections;
using System.Windows;

namespace ValnoRa.DiLand.Library.Jobs.ImportOrdersJobActivities
{
    internal class DPOFOrdersImportOrdersJobActivity : OrderDirectoryImportOrdersJobActivity
    {
        #region ImportOrdersJobActivity implementation

        protected override bool AcceptOrderDirectory(Base.IO.DirectoryInfoEx directory)
        {
            // The name test is case-insensitive, so "O1234567" and "o1234567" both qualify.
            if (directory.Name.Length >= 8 && directory.Name.StartsWith("o", StringComparison.OrdinalIgnoreCase))
            {
                DirectoryInfoEx imageDirectory = directory.GetChildDirectory("IMAGE", false);
                DirectoryInfoEx miscDirectory = directory.GetChildDirectory("MISC", false);
                FileInfoEx autoprintFile = miscDirectory.GetChildFile("AUTPRINT.MRK");

                if (!imageDirectory.Exists || !miscDirectory.Exists || !autoprintFile.Exists)
                    return false;

                DPOFOrderReader reader = new DPOFOrderReader();
                DPOFOrder dpofOrder = reader.Parse(autoprintFile.FullName);

                // A single missing image file rejects the whole directory, so it is never passed
                // on for import.
                foreach (DPOFJob job in dpofOrder.Jobs)
                {
                    FileInfoEx imageFile = imageDirectory.GetChildFile(job.ImageSource);
                    if (!imageFile.Exists)
                        return false;
                }

                return true;
            }

            return false;
        }

        protected override Order ImportOrderDirectory(Session session, Base.IO.DirectoryInfoEx directory)
        {
            DirectoryInfoEx imageDirectory = directory.GetChildDirectory("IMAGE");
            DirectoryInfoEx miscDirectory = directory.GetChildDirectory("MISC");
            FileInfoEx autoprintFile = miscDirectory.GetChildFile("AUTPRINT.MRK");

            DPOFOrderReader reader = new DPOFOrderReader();
            DPOFOrder dpofOrder = reader.Parse(autoprintFile.FullName);

            int ordineNumber;
            // The number is taken from the name after the leading letter: "o1234567" gives
            // 1234567. "oABC1234" does not parse, so a newly generated number is used.
            if (!int.TryParse(directory.Name.Substring(1, directory.Name.Length - 1), out ordineNumber))
                ordineNumber = DomainHelper.GenerateNewOrderNumber();

            string alias = dpofOrder.Channel;
            PaperType paperType = PaperType.Undefined;

            // Example: a channel of "10x15g" becomes alias "10x15" with PaperType.Glossy. A
            // channel with no known suffix keeps its alias, and the paper type stays Undefined.
            ExtractAliasAndPaperType(ref alias, ref paperType);

            Product product = DomainHelper.FindProductByAlias(session, alias);
            // A missing product throws, and no order is returned for this directory.
            if (product == null)
                throw new ApplicationException("Il prodotto con codice " + alias + " non è stato trovato!");

            Order order = new Order(session)
            {
                EndUserName = dpofOrder.Name,
                Date = dpofOrder.Date,
                PriceList = Settings.GetSettings(session).DefaultPriceList,
                Status = OrderStatus.Completed,
                Number = ordineNumber,
                MediaInput = "DPOF"
            };

            // Every file in IMAGE is copied, including files that no DPOF job refers to.
            foreach (FileInfoEx file in imageDirectory.GetFiles("*"))
                file.CopyThroughtTo(order.FullImagesDirectory.GetChildFile(file.Name).FullName);
            
            OutputProfileChannel channel = product.DefaultOutputProfileChannel;

            // With no paper letter in the channel, the product's first paper type is used.
            if (paperType == PaperType.Undefined)
                paperType = product.GetPaperTypes().First();

            OrderLine orderLine = new OrderLine(session)
            {
                Product = product,
                OriginalOrderNumber = order.Number,
                PaperType = paperType,
                OutputProfileChannel = channel,
                Position = DomainHelper.GetNewOrderLinePriority()
            };

            // Each job adds its own entry, so an image listed in two jobs appears twice with
            // separate quantities.
            foreach (DPOFJob job in dpofOrder.Jobs)
            {
                FileInfoEx imageFile = imageDirectory.GetChildFile(job.ImageSource);
                // The pixel size is read from the file in the IMAGE folder, not from the copy made
                // for the order.
                Size imageSize = Base.Imaging.ImagingUtils.GetImageSizeInPixel(imageFile.FullName);

                OrderImageOrderLineImage orderLineImage = new OrderImageOrderLineImage(session)
                {
                    FileName = job.ImageSource,
                    Quantity = job.Quantity,
                    OriginalFileName = job.ImageSource,
                    Width = (int)imageSize.Width,
                    Height = (int)imageSize.Height,
                    ApplyCrop = true,
                    CropX = 0,
                    CropY = 0,
                    CropWidth = 0,
                    CropHeight = 0,
                    IsDefaultCropChanged = true
                };

                orderLine.Images.Add(orderLineImage);
            }

            order.Lines.Add(orderLine);
            return order;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Each key is a single letter, so at most one of them can match the end of the alias. The
        /// order in which the map is walked therefore does not change the result.
        /// </summary>
        private void ExtractAliasAndPaperType(ref string alias, ref PaperType paperType)
        {
            Dictionary<string, PaperType> paperTypesMap = new Dictionary<string, PaperType>();
            paperTypesMap.Add("G", PaperType.Glossy);
            paperTypesMap.Add("M", PaperType.Matte);
            paperTypesMap.Add("L", PaperType.Luster);
           
            foreach (string key in paperTypesMap.Keys)
                if (alias.EndsWith(key, StringComparison.OrdinalIgnoreCase))
                {
                    paperType = paperTypesMap[key];
                    alias = alias.Substring(0, alias.Length - key.Length);
                    break;
                }
        }

        #endregion
    }
}
