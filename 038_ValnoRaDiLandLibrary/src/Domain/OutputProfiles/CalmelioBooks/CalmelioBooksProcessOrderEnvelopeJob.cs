/*
 * Turns an order envelope that holds exactly one book order line into an order folder containing
 * one PDF and two XML order descriptions. CreateOrderDirectory drives the flow. It builds
 * everything in a temporary sibling directory and asks GeneratePdfFile to render the pages through
 * ConvertToPdf, which cuts each page after the first into left and right halves via Divide.
 * GenerateXMLFiles then fills two fixed templates through GetXElement. The PDF step and the XML
 * step each fetch the single order line from the envelope on their own, and the temporary
 * directory is renamed to the envelope number only at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Globalization;

using System.Drawing;

using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.Library.Domain.Products;

using ValnoRa.DiLand.WebReferences;
using ValnoRa.DiLand.Library.Jobs;

using System.Xml.Linq;

using iTextSharp.text;
using iTextSharp.text.pdf;



namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.CalmelioBooks
{
   internal class CalmelioBooksProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
   {
      /// <summary>
      /// Forces "." as the decimal separator so the price written into the XML does not follow the
      /// machine culture: 12.5 becomes 12.50 even where the culture would give 12,50.
      /// </summary>
      private readonly NumberFormatInfo formatInfo = new NumberFormatInfo { NumberDecimalSeparator = "." };

      /// <summary>
      /// Source of the temporary files that Divide saves each half page into.
      /// </summary>
      private readonly TemporaryContext temporaryContext = new TemporaryContext();

      public CalmelioBooksProcessOrderEnvelopeJob(Object orderEnvelopeKey) : base(orderEnvelopeKey, null)
      { }
      protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
      {
         CalmelioBooksOutputProfile outputProfile = (CalmelioBooksOutputProfile)orderEnvelope.OutputProfile;
         // The envelope number is both the final folder name and the id in the XML files. For
         // example, envelope 00042 is built in 00042.TMP and renamed to 00042 once the PDF and XML
         // files exist, so the folder carries its final name only when complete.
         String serverDirName = GetOrderDirectoryName(orderEnvelope);

         //Qui vanno generati i file PDF e XML
         DirectoryInfoEx serverDir = directory.GetChildDirectory(Path.ChangeExtension(serverDirName, ".TMP"));

         // Single() throws when the envelope has no order line or more than one, so this job
         // handles exactly one line per envelope.
         var pdfFiles = GeneratePdfFile(orderEnvelope.GetSortedOrderLines().Single(), serverDir);
         GenerateXMLFiles(serverDir, orderEnvelope, serverDirName);


         // Finally the order directory gets its final name
         serverDir.Rename(serverDirName);
      }

      protected String GetClientVersion()
      {
         System.Version version = Assembly.GetExecutingAssembly().GetName().Version;

         return (String.Concat(version.Major, ".", version.Minor, ".", version.Build));
      }

      /// <summary>
      /// Writes one PDF page per image. The first composed page becomes a single page, and every
      /// later composed page becomes two pages, its left half then its right half. Each PDF page is
      /// sized to its image at the chosen DPI, so the image fills the page exactly. The cast throws
      /// unless the line's product is a QuickBookProduct.
      /// </summary>
      private void ConvertToPdf(string pdfDestination, ICollection<OrderPage> pages, OrderLine orderLine, OutputProfileChannel channel)
      {
         QuickBookProduct product = (QuickBookProduct)orderLine.Product;
         using (var fs = new FileStream(pdfDestination, FileMode.Create))
         {
            using (var doc = new Document())
            {
               using (var writer = PdfWriter.GetInstance(doc, fs))
               {
                  doc.Open();

                  PdfContentByte cb = writer.DirectContent;

                  foreach (var page in pages)
                  {
                     // Compose renders the page to an image file, and only that file's path is
                     // used below.
                     var image = page.Compose();
                     var imagesToConvert = new List<string>();

                     bool isInternalPageDouble = product.IsInternalPageDouble;
                     // Matches by reference against the first element, relying on the collection
                     // yielding the same first page on every enumeration.
                     if (page == pages.First())
                     {
                        imagesToConvert.Add(image.FullName);
                     }
                     else
                     {
                        // One row and two columns gives the left and right halves, so this page
                        // contributes two PDF pages.
                        imagesToConvert.AddRange(Divide(image.FullName, 1, 2));
                     }

                     foreach (var imageToConvert in imagesToConvert)
                     {
                        var originalSize = ImagingUtils.GetImageSizeInPixel(imageToConvert);

                        var width = (int)originalSize.Width;
                        var height = (int)originalSize.Height;

                        // Fits the pixel size into the channel's maximum print area given in
                        // inches; dividing the pixel width by the fitted width gives the DPI, e.g.
                        // 3000 px fitted to 10 in gives 300.
                        var adjustedSize = SizeUtils.GetAdjustedSize(new System.Windows.Size(channel.MaxWidthInInches, channel.MaxHeightInInches), new System.Windows.Size(width, height));

                        var dpi = ((double)width) / adjustedSize.Width;
                        // For QuickBookProduct lines the channel's horizontal DPI is used instead
                        // of the fitted value.
                        if (orderLine.Product is QuickBookProduct)
                           dpi = channel.GetDpiX();

                        // PDF units are points at 72 per inch, so a 2400 x 3000 px image at 300
                        // dpi becomes 576 x 720 pt (8 x 10 in); the height uses the same DPI as
                        // the width.
                        var newWidth = width * 72 / (float)dpi;
                        var newHeight = height * 72 / (float)dpi;

                        var customRectangleSize = new iTextSharp.text.Rectangle((float)newWidth, (float)newHeight);

                        // In iTextSharp the new size applies only to pages started afterwards, so
                        // it must come before NewPage for each image to get its own page size.
                        doc.SetPageSize(customRectangleSize);
                        doc.NewPage();

                        var bmp = iTextSharp.text.Image.GetInstance(imageToConvert);
                        // Placed at the origin and scaled to the full page size, so the image
                        // covers the page with no margin; SetDpi truncates a fractional DPI to an
                        // integer.
                        bmp.SetAbsolutePosition(0, 0);
                        bmp.SetDpi((int)dpi, (int)dpi);
                        bmp.ScaleAbsoluteWidth((float)newWidth);
                        bmp.ScaleAbsoluteHeight((float)newHeight);

                        // Add image to the document
                        doc.Add(bmp);
                     }

                  }

                  // Closing the document flushes the remaining pages to the stream before the
                  // using blocks dispose the writer and the file.
                  doc.Close();
               }
            }
         }
      }

      /// <summary>
      /// Cuts the image into a grid of rows by columns equal tiles, saves each as a JPEG at quality
      /// 99 and returns the paths row by row, left to right. Integer division drops leftover
      /// pixels, so a 4001 x 1500 image split into 1 row and 2 columns gives two 2000 x 1500 tiles
      /// and loses the last pixel column. The source image stays open until every tile is saved.
      /// </summary>
      private List<string> Divide(string path, int rows, int columns)
      {
         var res = new List<string>();
         using (var image = System.Drawing.Image.FromFile(path))
         {
            var width = image.Width / columns;
            var height = image.Height / rows;

            var y = 0;
            for (var i = 0; i < rows; i++)
            {
               var x = 0;
               for (var j = 0; j < columns; j++)
               {
                  using (var bmp = new System.Drawing.Bitmap(width, height))
                  {
                     // Each tile gets its own temporary file, given a .jpg extension.
                     var newPath = temporaryContext.GetFile().GetFileWithChangedExtension(".jpg").FullName;
                     res.Add(newPath);

                     using (var graph = Graphics.FromImage(bmp))
                     {
                        // Copies the tile-sized source rectangle at offset x,y onto the tile's
                        // origin, pixel for pixel.
                        graph.DrawImage(image,
                                         new System.Drawing.Rectangle(0, 0, width, height),
                                         new System.Drawing.Rectangle(x, y, width, height),
                                         GraphicsUnit.Pixel);
                     }

                     ImageCodecInfo myImageCodecInfo = ImageCodecInfo.GetImageDecoders().FirstOrDefault(enc => enc.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);
                     System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;

                     EncoderParameters myEncoderParameters = new EncoderParameters(1);
                     EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 99L);

                     myEncoderParameters.Param[0] = myEncoderParameter;
                     bmp.Save(newPath, myImageCodecInfo, myEncoderParameters);
                  }

                  // Offsets advance by one tile: columns move x, rows move y, and x restarts at 0
                  // on each row.
                  x += width;
               }

               y += height;
            }
         }

         return res;
      }

      /// <summary>
      /// Renders all sorted pages of the line into one PDF named File_001.pdf in the given
      /// directory and returns it in a list. Both XML templates name File_001.pdf literally, so
      /// that name must stay the same in both places.
      /// </summary>
      private List<FileInfoEx> GeneratePdfFile(OrderLine orderLine, DirectoryInfoEx directory)
      {
         var channel = orderLine.OutputProfileChannel;

         var res = new List<FileInfoEx>();

         var pages = orderLine.GetSortedPages();

         {
            String fileName = "File_001.pdf";

            var pdfFile = directory.GetUniqueChildFile(fileName);
            ConvertToPdf(pdfFile.FullName, pages, orderLine, channel);

            res.Add(pdfFile);
         }

         return res;
      }

      /// <summary>
      /// Fills two fixed order-description templates, for the 1.3 and 2.0 schemas named in their
      /// schemaLocation, from one dictionary of values. It saves them as order.xml and
      /// order_v2.xml. Each %key% in a template is replaced by the dictionary value with the same
      /// key.
      /// </summary>
      private void GenerateXMLFiles(DirectoryInfoEx directory, OrderEnvelope orderEnvelope, String serverDirName)
      {
         var xmlFile = directory.GetChildFile("order.xml");
         var xmlFile2 = directory.GetChildFile("order_v2.xml");

         var outputProfile = (CalmelioBooksOutputProfile)orderEnvelope.OutputProfile;
         var orderLine = orderEnvelope.GetSortedOrderLines().Single();
         var outputProfileChannel = (CalmelioBooksOutputProfileChannel)orderLine.OutputProfileChannel;

         var variabili = new Dictionary<string, object>();
         variabili["partnerName"] = outputProfile.ShopCompany;
         // OrDefault supplies the fixed fallback operator id in place of the profile's value when
         // that value is absent.
         variabili["opId"] = outputProfile.OpId.OrDefault("31000784");
         variabili["externalBranchId"] = outputProfile.ExternalBranchId;
         variabili["version"] = new AssemblyInformation(Assembly.GetExecutingAssembly()).InformationalVersion;
         variabili["quantity"] = orderLine.Quantity;
         variabili["id"] = orderEnvelope.Number;
         // Date and time go into separate attributes, formatted as yyyy-MM-dd and HH:mm:ss.
         variabili["date"] = orderEnvelope.Order.Date.ToString("yyyy-MM-dd");
         variabili["time"] = orderEnvelope.Order.Date.ToString("HH:mm:ss");
         // Leaves out the first page and counts each remaining page twice, matching the two halves
         // per page in the PDF; for example, 11 pages give 2 * (11 - 1) = 20.
         variabili["pages"] = 2 * (orderLine.CountTotalPages() - 1);
         variabili["paperType"] = String.Empty;
         variabili["productId"] = outputProfileChannel.ProductId;
         variabili["marketingName"] = outputProfileChannel.MarketingName;
         variabili["price"] = String.Format(formatInfo, "{0:0.00}",  orderLine.Price);
         variabili["company"] = outputProfile.ShopCompany;
         // The address fields describe the shop, and only firstName comes from the order's end
         // user.
         variabili["firstName"] = orderLine.Order.PurgedEndUserName;
         variabili["lastName"] = String.Empty;
         variabili["street"] = outputProfile.ShopStreet;
         variabili["zip"] = outputProfile.ShopZip;
         variabili["city"] = outputProfile.ShopCity;
         variabili["province"] = outputProfile.ShopProvince;
         variabili["phone"] = outputProfile.ShopPhone;
         variabili["email"] = outputProfile.ShopEmail;


         // Written with single-quoted attributes, which GetXElement turns into double quotes
         // before filling in the placeholders.
         var xml = @"<?xml version='1.0' encoding='UTF-8'?>
            <order xmlns='http://ips.poi.de/schemas/orderexport' xmlns:ext='de.iplabs.ips.postfinishing.impl.tasks.orderxml.XslExtensionFunctions' xmlns:ipg='IPG order extension' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' baseFee='0.00' currency='EUR' id='%id%' isExtended='true' opId='%opId%' partnerName='%partnerName%' renderCount='' schemaLocation='http://ips.poi.de/schemas/orderexport  http://ips.poi.de/schemas/orderexport/schemaV1_3.xsd' tax='0.00' total='%price%' version='1.0.0.0'>
              <orderProperties>
            <property name='productionSite' value='maintainer' />
              </orderProperties>
              <processor action='' date='%date%' locale='' location='' product='' productType='' softwareManufacturer='LANRENEX' time='%time%' version='%version%' />
              <user acceptNewsletter='false' acceptPromotion='false' customerCardId='' email='%email%' id='' language='' loyaltyId='' paybackId='' test='false'>
            <address area='' city='%city%' cityPart='' company='%company%' countryCode='ITA' firstName='%firstName%' lastName='' phone='%phone%' province='%province%' salutation='' street='%street%' zip='%zip%' />
              </user>
              <shipping fee='0.00' branchId='' externalBranchId='%externalBranchId%' shippingType='SHOP'>
            <locationAddress area='' city='%city%' cityPart='' company='%company%' countryCode='ITA' firstName='%firstName%' lastName='' phone='%phone%' province='%province%' salutation='' street='%street%' zip='%zip%' />
            <address area='' city='%city%' cityPart='' company='%company%' countryCode='ITA' firstName='%firstName%' lastName='' phone='%phone%' province='%province%' salutation='' street='%street%' zip='%zip%' />
              </shipping>
              <payment fee='0.00' referenceId=''>
            <cash />
              </payment>
              <items indexPrintTitle=''>
            <article id='1' marketingName='%marketingName%' netprice='%price%' outputFormat='' papertype='%paperType%' price='%price%' printHeight='' printWidth='' productId='%productId%' productclass='COMPLEX' quantity='%quantity%' resolution='' tax='0.00'>
              <book pages='%pages%' />
              <file ipg:ommittable='true' name='File_001.pdf' pageIndex='1' usage='rendered/all' />
              <option name='pagecount' value='%pages%' />
            </article>
              </items>
            </order>";

         var xml2 = @"<?xml version='1.0' encoding='UTF-8'?>
            <order xmlns='http://ips.poi.de/schemas/orderexport' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' currency='EUR' id='%id%' opId='%opId%' price-model-id='' xsi:schemaLocation='http://ips.poi.de/schemas/orderexport http://ips.poi.de/schemas/orderexport/schemaV2_0.xsd'>
              <processor application='' client-version='%version%' date='%date%' delivery-date='%date%' delivery-date-meridian='PM' delivery-period='0' delivery-time='00:00:00' finisher='' locale='it_IT' orderdir='' product='' producttype='' software-manufacturer='LANRENEX' source='' time='12:29:00' userhandler='' version='%version%'>
            <opconfig active='true' finisher-id='0' name='%partnerName%' postfinisher='calmelio-minilab' temporary-out-of-service='false' type='retailer' />
              </processor>
              <addresses>
            <address area='' city='%city%' cityPart='' company='%company%' countryCode='ITA' firstName='%firstName%' lastName='' phone='%phone%' province='%province%' salutation='' street='%street%' zip='%zip%' />
              </addresses>
              <user accept-newsletter='false' accept-promotion='false' customer-card-id='' email='%email%' id='' language='it' loyalty-id='' payback-id=''>
            <ref-address id='' />
              </user>
              <shipping id='1' title-key='shipping.shop.title'>
            <shipping-type>SHOP</shipping-type>
            <ref-address id='' />
            <plans>
              <plan>
            <ref-product id='' />
              </plan>
            </plans>
              </shipping>
              <base>
            <plans>
              <plan>
            <ref-product id='' />
              </plan>
            </plans>
              </base>
              <payment export-name='SHOP' id='1' is-online-payment='false' reference-id='' title-key='payment.shop.title'>
            <offline-payment mode='shop' />
              </payment>
              <products indexprint=''>
            <product delivery-date='%date%' delivery-period='0' delivery-time='00:00:00' exportname='PRINT' has-images='true' id='' print-height='0' print-width='0' productClass='PRINT' productclass-id='' productionsite='' resolution='' title-key=''>
              <orderitem id='1' quantity='%quantity%'>
            <book pages='%pages%' predator='true' />
            <option name='paperType' value='%paperType%' />
            <file crc='' image-enhancement='false' name='File_001.pdf' org-filename='File_001.pdf' pixel-height='' pixel-width='' ratio='var' />
            <option name='pagecount' value='%pages%' />
              </orderitem>
            </product>
              </products>
            </order>";

         // Both templates are filled from the same dictionary; a key with no placeholder in a
         // template simply has no effect there.
         XElement xe = GetXElement(xml, variabili);
         xe.Save(xmlFile.FullName);

         xe = GetXElement(xml2, variabili);
         xe.Save(xmlFile2.FullName);
      }


      private String GetOrderDirectoryName(OrderEnvelope envelope)
      {
         return envelope.Number;
      }

      /// <summary>
      /// Turns every single quote in the template into a double quote, then replaces each %key%
      /// with its value as text, with null giving an empty string. The quotes are converted first,
      /// so an apostrophe inside a value is left alone by that step. SecurityElement.Escape then
      /// turns it into &amp;apos;, along with &lt;, &gt;, &amp; and double quotes, so a value like
      /// A &amp; B's stays a valid attribute. Placeholders with no matching key stay as literal
      /// text, and XElement.Parse throws if the result is not well-formed.
      /// </summary>
      private XElement GetXElement(String text, Dictionary<String, Object> values)
      {
         text = text.Replace("'", "\"");

         foreach (var val in values)
         {
            String s = String.Empty;
            if (val.Value != null)
               s = val.Value.ToString();

            text = text.Replace("%" + val.Key + "%", System.Security.SecurityElement.Escape(s));
         }
         return XElement.Parse(text);
      }
   }
}
