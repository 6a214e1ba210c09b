/*
 * Turns one order envelope into files for a lab. Inside an "ord" subfolder named with the envelope
 * number, it copies one composed image per page and writes subpacked.ord, with one block per page.
 * It then writes client.dat with shop and customer data. Finally it appends one URL per order line
 * to __UrlsToGet.txt in the parent directory. Paper types are mapped to finishing codes and names
 * by a table built in GetFinishingData, used for both the order file and the URLs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ValnoRa.Base.IO;
using ValnoRa.Base;
using System.IO;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.Base.Logging;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.GarlaRaDigital
{
    internal class GarlaRaDigitalProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
    {
        public GarlaRaDigitalProcessOrderEnvelopeJob(object orderEnvelopeKey)
            : base(orderEnvelopeKey, null)
        {
        }

        protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
        {
            var profile = (GarlaRaDigitalOutputProfile)orderEnvelope.OutputProfile;

            var ordSubFolderName = "ord" + orderEnvelope.Number;
            var ordSubFolder = directory.GetChildDirectory(ordSubFolderName);
            // Clearing the subfolder first stops files from an earlier run of the same envelope
            // from mixing with the new ones.
            ordSubFolder.SafeDeleteContent();
            var nfi = new System.Globalization.NumberFormatInfo();
            nfi.NumberDecimalDigits = 6;
            nfi.NumberDecimalSeparator = ",";
           
            var fileCounter = 0;
            var subpackedOrdBuilder = new StringBuilder();

            var finishings = GetFinishingData();

            foreach (var orderLine in orderEnvelope.OrderLinesInThisEnvelope)
            {
                // This lookup expects a Glossy, Matte or Velvet line; any other paper type throws
                // KeyNotFoundException.
                var finishing = finishings[orderLine.PaperType];

                // With "as", a line whose channel is of another type gives null here, and reading
                // its Code and Name below then throws.
                var garlaRaDigitalOutputProfileChannel = orderLine.OutputProfileChannel as GarlaRaDigitalOutputProfileChannel;

                foreach (var orderPage in orderLine.GetSortedPages())
                {
                    // Called once before each page, ahead of any copying.
                    CheckStatus();
                    fileCounter++;
                    var imageDestinationFile = ordSubFolder.GetUniqueChildFile(orderPage.StrongPurgedFileName);
                    var imageSourceFile = orderPage.Compose();
                    // If the composed image does not exist, nothing is copied, but the page block
                    // is still written below.
                    if (imageSourceFile.Exists)
                    {
                        imageSourceFile.CopyTo(imageDestinationFile.FullName, true);
                    }

                    // The counter is incremented before use, so subtracting 1 numbers blocks from
                    // zero: the first page is sub0000.ord and the third is sub0002.ord.
                    subpackedOrdBuilder.AppendLine(String.Format("-- BEGIN sub{0:0000}.ord", fileCounter - 1));
                    subpackedOrdBuilder.AppendLine("Magic Number=96ab23ce");
                    // Uses the destination file's name, so the block refers to the copy inside the
                    // subfolder.
                    subpackedOrdBuilder.AppendLine("Image name=" + imageDestinationFile.Name);
                    subpackedOrdBuilder.AppendLine("Aspect ratio=1,5");
                    subpackedOrdBuilder.AppendLine("Product code=0");
                    subpackedOrdBuilder.AppendLine("Format code=" + garlaRaDigitalOutputProfileChannel.Code);
                    subpackedOrdBuilder.AppendLine("Finishing code=" + finishing.Code.ToString());
                    subpackedOrdBuilder.AppendLine("Quantity=" + orderPage.Quantity.ToString());
                    subpackedOrdBuilder.AppendLine("Professional=0");
                    // Decimal values are written as fixed literals with a comma separator.
                    subpackedOrdBuilder.AppendLine("Price=0,000000");
                    subpackedOrdBuilder.AppendLine("Product name=Foto");
                    subpackedOrdBuilder.AppendLine("Format name=" + garlaRaDigitalOutputProfileChannel.Name);
                    subpackedOrdBuilder.AppendLine("Finishing name=" + finishing.Name);
                    subpackedOrdBuilder.AppendLine("-- END");
                    // The empty line separates consecutive blocks.
                    subpackedOrdBuilder.AppendLine();
                }
            }

            // client.dat is written only after every page has been copied, and subpacked.ord comes
            // after it.
            CreateClientDatFile(ordSubFolder.GetChildFile("client.dat"), orderEnvelope);

            File.WriteAllText(ordSubFolder.GetChildFile("subpacked.ord").FullName, subpackedOrdBuilder.ToString());

            // This file sits in the parent directory, not in the subfolder, so URLs from several
            // envelopes build up in one list.
            AddUrlsToGet(orderEnvelope, directory.GetChildFile("__UrlsToGet.txt"));
        }

        

        /// <summary>
        /// Builds one GET URL per order line from the shop code, shop zone, envelope number,
        /// channel name, finishing name and total page quantity. It appends these to any lines the
        /// file already holds, then rewrites the whole file.
        /// </summary>
        private void AddUrlsToGet(OrderEnvelope orderEnvelope, FileInfoEx urlsToGetFile)
        {
            var profile = (GarlaRaDigitalOutputProfile)orderEnvelope.OutputProfile;
            const string BaseAddress = "http://lab-orders.example/ServerSelector/script.php?";
            var codicicli = StringUtils.OrDefault(profile.ShopCode, "");
            var giro = StringUtils.OrDefault(profile.ShopZone, "");
            var idOrdice = orderEnvelope.Number;

            var finishings = GetFinishingData();

            // Reading the existing lines first keeps earlier envelopes' URLs when the file is
            // rewritten.
            var lines = urlsToGetFile.Exists ? File.ReadAllLines(urlsToGetFile.FullName).ToList() : new List<string>();

            foreach (var orderLine in orderEnvelope.OrderLinesInThisEnvelope)
            {
                var garlaRaDigitalOutputProfileChannel = orderLine.OutputProfileChannel as GarlaRaDigitalOutputProfileChannel;
                var formato = garlaRaDigitalOutputProfileChannel.Name;
                var finishing = finishings[orderLine.PaperType];
                var carta = finishing.Name;
                // Quantity is the sum over all the line's pages, so two pages with quantities 2
                // and 3 give qta=5.
                var qta = orderLine.GetSortedPages().Sum(x => x.Quantity);

                // Text values are escaped with Uri.EscapeDataString, so a code such as "A 1" is
                // sent as "A%201". The envelope number and quantity are inserted as they stand.
                var url = String.Format("{0}codicecli={1}&giro={2}&idordine={3}&formato={4}&carta={5}&qta={6}",
                    BaseAddress,
                    Uri.EscapeDataString(codicicli),
                    Uri.EscapeDataString(giro),
                    idOrdice,
                    Uri.EscapeDataString(formato),
                    Uri.EscapeDataString(carta),
                    qta
                    );

                lines.Add(url);

                base.Logger.Info("UrlsToGet", LogParams.Add("Url", url));
            }


            // WriteAllLines replaces the file with the earlier lines plus this envelope's URLs.
            File.WriteAllLines(urlsToGetFile.FullName, lines.ToArray());

            base.Logger.Info("UrlsToGet DONE");

        }

        /// <summary>
        /// Writes a fixed list of key=value lines. Shop fields come from the profile; order number,
        /// date, customer name and phone come from the envelope and its order. All other fields are
        /// constant or empty.
        /// </summary>
        private void CreateClientDatFile(FileInfoEx file, OrderEnvelope orderEnvelope)
        {
            var profile = (GarlaRaDigitalOutputProfile)orderEnvelope.OutputProfile;

            var clientDatBuilder = new StringBuilder();
            // The quoted slashes keep '/' literal, so the current culture's date separator cannot
            // change the format.
            var creationDate = orderEnvelope.Order.Date.ToString("dd'/'MM'/'yyyy");

            clientDatBuilder.AppendLine("Magic Number=96ab23ce");
            clientDatBuilder.AppendLine("Shop name=" + StringUtils.OrDefault(profile.ShopName, ""));
            clientDatBuilder.AppendLine("Shop address=" + StringUtils.OrDefault(profile.ShopAddress, ""));
            clientDatBuilder.AppendLine("Shop city=" + StringUtils.OrDefault(profile.ShopCity, ""));
            clientDatBuilder.AppendLine("Envelope number=");
            clientDatBuilder.AppendLine("Shop code=" + StringUtils.OrDefault(profile.ShopCode, ""));
            clientDatBuilder.AppendLine("Shop zone=" + StringUtils.OrDefault(profile.ShopZone, ""));
            clientDatBuilder.AppendLine("Order number=" + orderEnvelope.Number);
            clientDatBuilder.AppendLine("Creation date=" + creationDate);
            clientDatBuilder.AppendLine("Name=" + orderEnvelope.Order.PurgedEndUserName);
            clientDatBuilder.AppendLine("Surname=");
            clientDatBuilder.AppendLine("Address=");
            clientDatBuilder.AppendLine("City=");
            clientDatBuilder.AppendLine("Tel. number=" + StringUtils.OrDefault(orderEnvelope.Order.EndUserPhone, ""));
            clientDatBuilder.AppendLine("Note=" );
            clientDatBuilder.AppendLine("Status=0" );
            // The order date serves as both creation date and send date.
            clientDatBuilder.AppendLine("Send date=" + creationDate);
            clientDatBuilder.AppendLine("Delivery date=30/12/1899");
            clientDatBuilder.AppendLine("Total price=0,000000" );
            clientDatBuilder.AppendLine("Advance payment=0,000000" );
            clientDatBuilder.AppendLine("Info Color=" );
            clientDatBuilder.AppendLine("Lab Name=ACF");
            clientDatBuilder.AppendLine("Lab Code=1");
            clientDatBuilder.AppendLine("Index Print=0");
            clientDatBuilder.AppendLine("Shop Agency=");
            clientDatBuilder.AppendLine("Program Name=DigitPrint Win");
            clientDatBuilder.AppendLine("App Version=KIOSK");
            clientDatBuilder.AppendLine("PRICE_TYPE=A");
            clientDatBuilder.AppendLine("AUTOMATIC CORRECTION=" + (profile.AutoCorrection ? "True" : "False"));

            File.WriteAllText(file.FullName, clientDatBuilder.ToString());
        }

        /// <summary>
        /// Builds a new dictionary on every call: Glossy maps to 0, Matte to 1 and Velvet to 5,
        /// each with the name written to the files.
        /// </summary>
        private Dictionary<PaperType, FinishingInfo> GetFinishingData()
        {
            return new Dictionary<PaperType, FinishingInfo>()
            {
                {PaperType.Glossy, new FinishingInfo(0, "Lucida")},
                {PaperType.Matte, new FinishingInfo(1, "Lux")},
                {PaperType.Velvet, new FinishingInfo(5, "Velvet")},
            };
        }

        /// <summary>
        /// An immutable pair of finishing code and name; the setters are private, so values are
        /// fixed at construction.
        /// </summary>
        private class FinishingInfo
        {
            public FinishingInfo(int code, string name)
            {
                Code = code;
                Name = name;
            }
            public int Code { get; private set; }
            public string Name { get; private set; }
        }
    }
}
