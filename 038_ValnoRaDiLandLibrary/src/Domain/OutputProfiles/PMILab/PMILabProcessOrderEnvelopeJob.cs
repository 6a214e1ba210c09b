/*
 * Turns one order envelope into a transfer folder for the lab. CreateOrderDirectory names the
 * folder and has GenerateXMLFile write a cXML OrderRequest into a temporary copy of it, then
 * renames the folder. GenerateXMLFile walks the envelope's sorted order lines and calls
 * RenderFiles for each. RenderFiles takes page groups from GetGroupOfPages and either copies each
 * composed page as a JPEG or merges a group into one PDF through ConvertToPdf; each resulting file
 * becomes a URL element of that line's ItemOut. GetAddress and GetCredential build the repeated
 * address and credential blocks, and all output goes into the one directory passed down from
 * CreateOrderDirectory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Jobs;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PMILab
{
    /// <summary>
    /// Overrides only the directory creation step of its base job; the constructor passes the
    /// envelope key straight to the base.
    /// </summary>
    class PMILabProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
    {
        public PMILabProcessOrderEnvelopeJob(object orderEnvelopeKey)
            : base(orderEnvelopeKey)
        {
        }

        #region Methods

        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
        {
            var outputProfile = (PMILabOutputProfile)orderEnvelope.OutputProfile;
            // The folder name joins, with hyphens, a local timestamp in the format
            // yyyyMMdd-HHmm-ssf (the last digit is tenths of a second), the envelope number and
            // the purged end-user name. The same name is written into every file URL of the XML,
            // so it must match the folder after the rename.
            var transferOrderDirectoryName = string.Join("-", new[]
            {
                DateTime.Now.ToString("yyyyMMdd-HHmm-ssf"),
                orderEnvelope.Number,
                orderEnvelope.Order.PurgedEndUserName
            });

            // Path.ChangeExtension replaces whatever follows the last dot. A name with no dot just
            // gains .TMP, but an end-user name such as A.B turns ...-A.B into ...-A.TMP; the later
            // rename still uses the full name.
            var tempDirectory = directory.GetChildDirectory(Path.ChangeExtension(transferOrderDirectoryName, ".TMP"));

            // Creazione file XML
            GenerateXMLFile(tempDirectory, orderEnvelope, transferOrderDirectoryName);

            // Rinominazione directory
            tempDirectory.Rename(transferOrderDirectoryName);
        }
        
        /// <summary>
        /// Writes all pages of one group into a single PDF, with every page sized from the first
        /// page's composed image. Later pages are scaled into the same box whatever their own pixel
        /// size. Both margin arguments are in millimetres; when both are zero, the page is exactly
        /// the image and no marks are drawn.
        /// </summary>
        private void ConvertToPdf(string pdfDestination, ICollection<OrderPage> pages, OrderLine orderLine, OutputProfileChannel channel, int bleed_mm, int trimExternalMargin_mm)
        {
            var product = orderLine.Product;

            var compose = pages.First().Compose();
            var size = ImagingUtils.GetImageSizeInPixel(compose.FullName);
            var pixelX = (int) size.Width;
            var pixelY = (int) size.Height;


            // The channel limits are given in inches, and the adjusted width divides the pixel
            // width, so dpiX comes out as pixels per inch: for example, 3000 px over 10 in gives
            // 300.
            var adjustedSize = SizeUtils.GetAdjustedSize(new Size(channel.MaxWidthInInches, channel.MaxHeightInInches),
                                                        new Size(pixelX, pixelY));
            var dpiX = pixelX/adjustedSize.Width;


            // For QuickBook products, the channel's own horizontal DPI replaces the computed
            // value.
            if (orderLine.Product is QuickBookProduct)
            {
                dpiX = channel.GetDpiX();
            }

            // Pixels become PDF points (72 per inch) using dpiX on both axes: 3000 x 2000 px at
            // 300 dpi gives 720 x 480 points.
            var width = pixelX * 72 / (float) dpiX;
            var height = pixelY * 72 / (float) dpiX;
            // Both millimetre arguments are scaled by the same factor into the units of width and
            // height.
            var bleed = bleed_mm * 2.8464568f;
            var tem = trimExternalMargin_mm * 2.8464568f;

            // The page is the trimmed image plus the external margin on every side.
            var pageSize = new Rectangle(width + (tem * 2), height + (tem * 2));

            using (var stream = new FileStream(pdfDestination, FileMode.Create))
            {
                using (var document = new Document(pageSize))
                {
                    using (var writer = PdfWriter.GetInstance(document, stream))
                    {
                        document.Open();
                        var cb = writer.DirectContent;
                        foreach (var orderPage in pages)
                        {
                            document.NewPage();
                            var file = orderPage.Compose();
                            var image = iTextSharp.text.Image.GetInstance(file.FullName);
                            // iTextSharp measures from the bottom-left corner. The image starts
                            // one bleed before the trim line at tem and is stretched by one bleed
                            // on each side, so it overruns the trim by exactly the bleed.
                            image.SetAbsolutePosition(tem - bleed, tem - bleed);
                            // The DPI is recorded in the image truncated to an integer, the same
                            // value on both axes.
                            image.SetDpi((int) dpiX, (int) dpiX);
                            image.ScaleAbsoluteWidth(width + bleed * 2);
                            image.ScaleAbsoluteHeight(height + bleed * 2);
                            document.Add(image);

                            // Crop marks are two short strokes per corner. Each lies in the
                            // margin, from the page edge to tem minus bleed, and is aligned with a
                            // trim edge at distance tem, so the marks stop where the bleeding
                            // image begins.
                            if (trimExternalMargin_mm > 0)
                            {
                                var line1 = tem - bleed;
                                var line2 = tem;
                                //orizzontali
                                cb.MoveTo(0, line2);
                                cb.LineTo(line1, line2);
                                cb.Stroke();

                                cb.MoveTo(line2, 0);
                                cb.LineTo(line2, line1);
                                cb.Stroke();

                                cb.MoveTo(0, pageSize.Height - line2);
                                cb.LineTo(line1, pageSize.Height - line2);
                                cb.Stroke();

                                cb.MoveTo(line2, pageSize.Height);
                                cb.LineTo(line2, pageSize.Height - line1);
                                cb.Stroke();

                                cb.MoveTo(pageSize.Width, line2);
                                cb.LineTo(pageSize.Width - line1, line2);
                                cb.Stroke();


                                cb.MoveTo(pageSize.Width - line2, 0);
                                cb.LineTo(pageSize.Width - line2, line1);
                                cb.Stroke();


                                cb.MoveTo(pageSize.Width, pageSize.Height - line2);
                                cb.LineTo(pageSize.Width - line1, pageSize.Height - line2);
                                cb.Stroke();


                                cb.MoveTo(pageSize.Width - line2, pageSize.Height);
                                cb.LineTo(pageSize.Width - line2, pageSize.Height - line1);
                                cb.Stroke();
                            }
                        }
                        // Close finishes the PDF while the stream is still open; the using blocks
                        // then dispose the writer, the document and the stream in reverse order.
                        document.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the cXML OrderRequest and saves it as cXML.xml in directory. serverDirName is the
        /// final folder name used in the file URLs, because directory still carries the .TMP name
        /// at this point.
        /// </summary>
        private void GenerateXMLFile(DirectoryInfoEx directory, OrderEnvelope orderEnvelope, string serverDirName)
        {
            var xmlFile = directory.GetChildFile("cXML.xml");
            var outputProfile = (PMILabOutputProfile)orderEnvelope.OutputProfile;
            var outputProfileName = "DrariNo";
            var supplierName = "Colorcentric";
            // A new payload ID is requested on every call, so regenerating an envelope gives a
            // different payloadID; the upload job reads it back from this root attribute.
            var payloadId = outputProfile.GenerateNewPayloadID();
            var orderIDVal = orderEnvelope.Number;

            // Both the order date and the timestamp use the sortable s format of local time, with
            // no time zone offset.
            var orderDate = DateTime.Now.ToString("s");
            var timeStamp = DateTime.Now.ToString("s");
            var currency = outputProfile.Currency;

            var defaultPostalAddressName = StringUtils.OrDefault(outputProfile.AddressDeliverTo, "");

            var xcml = new XElement("cXML",
                        new XAttribute("version", "1.2.005"),
                        new XAttribute(XNamespace.Xml + "lang", "en-US"),
                        new XAttribute("payloadID", payloadId),
                        new XAttribute("timestamp", timeStamp));

            // From and Sender identify the sender by one fixed identity under both DUNS and
            // CompanyName credentials. Only Sender carries the shared secret, and To names a fixed
            // supplier.
            var xheader = new XElement("Header");
            xheader.Add(new XElement("From",
                            GetCredential("DUNS", outputProfileName),
                            GetCredential("CompanyName", outputProfileName)));
            xheader.Add(new XElement("To",
                            GetCredential("CompanyName", supplierName)));

            xheader.Add(new XElement("Sender",
                                     GetCredential("DUNS", outputProfileName, "SHARED_SECRET_PLACEHOLDER")
                                     ));
            xcml.Add(xheader);

            // OrderRequest sits inside a Request marked as production; its header goes in first,
            // and the ItemOut elements are appended after it in the loop below.
            var xrequestheader = new XElement("Request",
                                    new XAttribute("deploymentMode", "production"));
            xcml.Add(xrequestheader);

            var xrequest = new XElement("OrderRequest");
            xrequestheader.Add(xrequest);

            var xorderrequestheader = new XElement("OrderRequestHeader",
                                            new XAttribute("orderID", orderIDVal),
                                            new XAttribute("orderDate", orderDate),
                                            new XAttribute("type", "new"));
            xrequest.Add(xorderrequestheader);

            // BillTo uses the literal postal name InternalID, while its address fields come from
            // the output profile.
            xorderrequestheader.Add(new XElement("BillTo",
                                     GetAddress("InternalID", outputProfile)));

            // Shipping and Tax carry only a currency, with no amount and an empty description.
            xorderrequestheader.Add(new XElement("Shipping",
                                    new XElement("Money",
                                                 new XAttribute("currency", currency)),
                                    new XElement("Description",
                                                 new XAttribute(XNamespace.Xml + "lang", "en-US"))));
            xorderrequestheader.Add(new XElement("Tax", 
                                    new XElement("Money",
                                                 new XAttribute("currency", currency)),
                                    new XElement("Description",
                                                 new XAttribute(XNamespace.Xml + "lang", "en-US"))));
            xorderrequestheader.Add(new XElement("Comments",
                                                 new XAttribute(XNamespace.Xml + "lang", "en-US")));

            // i numbers the lines from 1 in sorted order. It feeds both lineNumber and the item1,
            // item2, ... lineItemID extrinsic.
            var i = 0;

            foreach (var orderLine in orderEnvelope.GetSortedOrderLines())
            {
                i++;
                var orderLineChannel = (PMILabOutputProfileChannel)orderLine.OutputProfileChannel;
                var pages = orderLine.GetSortedPages();
                // Rendering happens here, one line at a time, into the same directory as the XML,
                // so the files exist before the folder is renamed.
                var files = RenderFiles(orderLine, directory);

                // The channel's Pcode fills both the supplier part ID and its auxiliary ID; the
                // upload job later reads SupplierPartID back as the line code.
                var partId = orderLineChannel.Pcode;
                var partAuxiliaryId = orderLineChannel.Pcode;

                var lineNumber = i;
                var quantity = orderLine.Quantity;
                // The unit price is the line total divided by quantity, e.g. price 12 over
                // quantity 4 gives 3. XmlConvert below writes it in invariant format, so a
                // comma-decimal culture does not change the XML.
                var uniqueitprice = orderLine.Price / orderLine.Quantity;
                var description = orderLine.Product.Name;

                if (orderLine.Product is QuickBookProduct)
                {
                    // QuickBook descriptions add the page count, giving a text such as "name - 24
                    // pages".
                    description = string.Format("{0} - {1} pages", orderLine.Product.Name, pages.Count);
                }

                // The purged end-user name is sent as endCustomerOrderID below.
                var orderHeader = orderEnvelope.Order.PurgedEndUserName;

                var xitem = new XElement("ItemOut",
                                new XAttribute("lineNumber", i),
                                new XAttribute("quantity", quantity),
                                new XAttribute("requestedDeliveryDate", string.Empty),
                                new XElement("ItemID",
                                    new XElement("SupplierPartID", partId),
                               new XElement("SupplierPartAuxiliaryID", partAuxiliaryId)));


                var xitemdetail = new XElement("ItemDetail");
                xitemdetail.Add(new XElement("UnitPrice", 
                                        new XElement("Money", 
                                            new XAttribute("currency", currency), XmlConvert.ToString(uniqueitprice))));
                xitemdetail.Add(new XElement("Description", 
                                        new XAttribute(XNamespace.Xml + "lang", "en-US"), description));
                xitemdetail.Add(new XElement("UnitOfMeasure", "EA"));
                xitemdetail.Add(new XElement("Classification", 
                                        new XAttribute("domain", "")));
                // Each rendered file gets one URL: a fixed base address, then the final folder
                // name, then the file's name.
                foreach (var finaleFile in files)
                {
                    var serverUrl = ("http://files.example/PMILab/Orders/" + serverDirName + "/" + finaleFile.Name);
                    xitemdetail.Add(new XElement("URL", serverUrl));
                }

                // The extrinsics carry: the line's item id; a fixed quantity multiplier of 1; the
                // page count; the end-user name; the profile's shipper, or STS when it is unset;
                // an empty cost center; a White end leaf for QuickBook only; and the shop code as
                // StoreID.
                xitemdetail.Add(new XElement("Extrinsic", @"item" + i, new XAttribute("name", "lineItemID")));
                xitemdetail.Add(new XElement("Extrinsic", 1, new XAttribute("name", "quantityMultiplier")));
                xitemdetail.Add(new XElement("Extrinsic", pages.Count, new XAttribute("name", "Pages")));
                xitemdetail.Add(new XElement("Extrinsic", orderHeader, new XAttribute("name", "endCustomerOrderID")));
                xitemdetail.Add(new XElement("Extrinsic", StringUtils.OrDefault(outputProfile.RequestedShipper, "STS"), new XAttribute("name", "requestedShipper")));
                xitemdetail.Add(new XElement("Extrinsic", string.Empty, new XAttribute("name", "costCenter")));

                if(orderLine.Product is QuickBookProduct)
                {
                    xitemdetail.Add(new XElement("Extrinsic", "White", new XAttribute("name", "EndLeaf")));
                }
                xitemdetail.Add(new XElement("Extrinsic", StringUtils.OrDefault(outputProfile.ShopCode, ""), new XAttribute("name", "StoreID")));

                xitem.Add(xitemdetail);
                xrequest.Add(xitem);

                // ShipTo takes the end-user name as its postal name, or the profile's DeliverTo
                // value when that name is missing; the address fields themselves come from the
                // output profile in both cases.
                var xshipto = new XElement("ShipTo", GetAddress(StringUtils.OrDefault(orderEnvelope.Order.PurgedEndUserName,defaultPostalAddressName ), outputProfile));
                xitem.Add(xshipto);
            }

            var xdoc = new XDocument(xcml);
            xdoc.Save(xmlFile.FullName);
        }

        /// <summary>
        /// Builds a cXML Address from the output profile, where only the postal name varies between
        /// calls. Unset profile fields are written as empty strings, and the address ID falls back
        /// to 0001. The country value fills both the isoCountryCode attribute and the element text,
        /// and the phone number parts stay empty.
        /// </summary>
        private XElement GetAddress(string postalAddressName, PMILabOutputProfile outputProfile)
        {
            var addressCountry = StringUtils.OrDefault(outputProfile.AddressCountry, "");
                return new XElement("Address",
                            new XAttribute("addressID", StringUtils.OrDefault(outputProfile.ShopCode, "0001")),
                            new XElement("PostalAddress",
                                         new XAttribute("name", postalAddressName), //endUser
                                         new XElement("DeliverTo", StringUtils.OrDefault(outputProfile.AddressDeliverTo,"")),
                                         new XElement("Street", StringUtils.OrDefault(outputProfile.AddressStreetLine1,"")),
                                         new XElement("Street", StringUtils.OrDefault(outputProfile.AddressStreetLine2,"")),
                                         new XElement("City", StringUtils.OrDefault(outputProfile.AddressCity,"")),
                                         new XElement("State", StringUtils.OrDefault(outputProfile.AddressState,"")),
                                         new XElement("PostalCode", StringUtils.OrDefault(outputProfile.AddressPostalCode,"")),
                                         new XElement("Country",
                                                    new XAttribute("isoCountryCode", addressCountry),
                                                    addressCountry
                                         )
                            ),
                            new XElement("Phone",
                                         new XElement("TelephoneNumber",
                                                      new XElement("CountryCode",
                                                                   new XAttribute("isoCountryCode", addressCountry)),
                                                      new XElement("AreaOrCityCode", ""),
                                                      new XElement("Number", "")
                                         )
                            ),
                            new XElement("Email", StringUtils.OrDefault(outputProfile.AddressEmail,""))
                      );
        }

        /// <summary>
        /// A null shared secret leaves out the SharedSecret element entirely, while an empty string
        /// still emits it.
        /// </summary>
        private XElement GetCredential(string domain, string identity, string sharedSecret = null)
        {
            var xcredential = new XElement("Credential",
                                new XAttribute("domain", domain),
                                new XElement("Identity", identity));

            if (sharedSecret != null)
                xcredential.Add(new XElement("SharedSecret", sharedSecret));

            return xcredential;
        }

        /// <summary>
        /// Splits a line's sorted pages into the groups that become output files. With PDF output
        /// and a QuickBook whose cover page is double, the first page forms its own group and the
        /// rest form another, so 24 pages give groups of 1 and 23. Every other case gives one group
        /// holding all pages.
        /// </summary>
        private List<List<OrderPage>> GetGroupOfPages(OrderLine orderLine)
        {
            var groups= new List<List<OrderPage>>();
            var channel = (PMILabOutputProfileChannel) orderLine.OutputProfileChannel;
            var pages = orderLine.GetSortedPages().ToList();

            // Every page is composed up front, with CheckStatus(true) called before each one,
            // before any grouping.
            foreach (var page in pages)
            {
                CheckStatus(true);
                var file = page.Compose();
            }

            if (channel.AsPdf && orderLine.Product is QuickBookProduct)
            {
                var quick = (QuickBookProduct)orderLine.Product;
                if (quick.IsCoverPageDouble)
                {
                    //copertina doppia
                    groups.Add(pages.Take(1).ToList());
                    // RemoveAt changes pages, which becomes the second group; the first group is a
                    // separate list made by ToList. With no pages, this call throws.
                    pages.RemoveAt(0);
                    groups.Add(pages);
                }
                else
                    groups.Add(pages);
            }
            else
            {
                groups.Add(pages);
            }

            return groups;
        }

        /// <summary>
        /// Produces the output files for one order line: one PDF per page group when the channel is
        /// AsPdf, otherwise one JPEG copy of every composed page.
        /// </summary>
        private List<FileInfoEx> RenderFiles(OrderLine orderLine, DirectoryInfoEx directory)
        {

            // Names are the line Oid, an underscore and the two-digit position: Oid 57 at position
            // 3 gives 57_03.jpg, or 57_03.pdf for a PDF, which is named after its group's first
            // page.
            Func<OrderPage, string> anz = page => string.Concat(new object[]
            {
                page.OrderLine.Oid,
                "_",
                page.Position.ToString("00"),
                ".jpg"
            });


            var result = new List<FileInfoEx>();

            var channel = (PMILabOutputProfileChannel) orderLine.OutputProfileChannel;
            var asp = channel.AsPdf;

            foreach (var pages in GetGroupOfPages(orderLine))
            {

                if (asp)
                {
                    // First throws on an empty group. Bleed and external margin are both passed as
                    // 0, so each PDF page matches the image size.
                    var page = pages.First();
                    var resultFileName = Path.ChangeExtension(anz(page), ".pdf");
                    var resultFile = directory.GetUniqueChildFile(resultFileName);
                    ConvertToPdf(resultFile.FullName, pages, orderLine, channel, 0, 0);
                    result.Add(resultFile);
                }
                else
                {
                    foreach (var page in pages)
                    {
                        var resultFileName = Path.ChangeExtension(anz(page), ".jpg");
                        var resultFile = directory.GetUniqueChildFile(resultFileName);
                        var finalFile = page.Compose();
                        // CopyTo overwrites any existing file of that name.
                        finalFile.CopyTo(resultFile.FullName, true);
                        result.Add(resultFile);

                    }
                }
            }
            return result;
        }
        #endregion
    }
}
