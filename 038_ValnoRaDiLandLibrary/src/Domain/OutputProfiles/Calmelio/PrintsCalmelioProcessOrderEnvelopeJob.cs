/*
 * Writes an order envelope to an output directory as printable files plus an order.xml descriptor.
 * CreateCalmeLioOrderDirectory stores the profile and directory in fields, then builds the client,
 * order, customer and detail sections in that order. The later helpers read those fields, so they
 * work only after that method has set them. Building the file list composes each page and copies
 * its image into the directory under the next generated name. The descriptor is saved in
 * ISO-8859-1.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio
{
    internal class PrintsCalmelioProcessOrderEnvelopeJob : CalmelioProcessOrderEnvelopeJob
    {
        #region Fields

        private DirectoryInfoEx orderDirectory;

        private CalmelioOutputProfile outputProfile;

        #endregion


        #region Constructors and other methods

        public PrintsCalmelioProcessOrderEnvelopeJob(object orderEnvelopeKey)
            : base(orderEnvelopeKey)
        {
        }

        #endregion


        #region Protected methods

        protected override void CreateCalmeLioOrderDirectory(CalmelioOutputProfile outputProfile, OrderEnvelope orderEnvelope, DirectoryInfoEx orderDirectory)
        {
            // Must be set first: GetColorCorrection and GetFileList, reached through GetOrderInfo
            // and GetOrderDetails, read these fields.
            this.outputProfile = outputProfile;
            this.orderDirectory = orderDirectory;

            var orderXml = new XElement("order");

            orderXml.Add(new XAttribute("type", "EP4"));
            orderXml.Add(this.GetClientInfo());
            orderXml.Add(this.GetOrderInfo(orderEnvelope));
            orderXml.Add(this.GetCustomerInfo(outputProfile));
            // Building the details also copies every composed page into the order directory, so
            // this call does the file work.
            orderXml.Add(this.GetOrderDetails(orderEnvelope));

            var orderXmlPathname = orderDirectory.GetChildFile("order.xml").FullName;
            this.SaveOrderDescriptor(orderXml, orderXmlPathname);
        }


        protected string GetClientDate()
        {
            return "06/10/2006";
        }


        protected XElement GetClientInfo()
        {
            var clientInfo = new XElement("client_info");

            clientInfo.Add(new XElement("name", "DiLand"));
            clientInfo.Add(new XElement("version", this.GetClientVersion()));
            clientInfo.Add(new XElement("date", this.GetClientDate()));

            return clientInfo;
        }


        protected XElement GetCustomerInfo(CalmelioOutputProfile outputProfile)
        {
            var customerInfo = new XElement("customer_info");

            customerInfo.Add(new XElement("name", outputProfile.ShopName));
            customerInfo.Add(new XElement("number", outputProfile.Number));
            customerInfo.Add(new XElement("zone", outputProfile.Zone));
            customerInfo.Add(new XElement("group", outputProfile.Group));
            customerInfo.Add(new XElement("email", outputProfile.Email));

            return customerInfo;
        }


        protected string GetFormattedCurrency(decimal value)
        {
            // Fixed two decimals and a dot separator whatever the current culture; 1234.5 becomes
            // "1,234.50", because the N format also adds the group separator, which a new
            // NumberFormatInfo sets to a comma.
            var numberFormatInfo = new NumberFormatInfo { NumberDecimalDigits = 2, NumberDecimalSeparator = "." };
            return value.ToString("N", numberFormatInfo);
        }


        private Int64 GetByteSize()
        {
            return 0;
        }


        private int GetColorCorrection(OrderEnvelope orderEnvelope)
        {
            // Only event-photo orders can get a nonzero value, taken from the profile's events
            // color-correction setting; any other setting or photo source gives 0.
            if (orderEnvelope.Order.PhotoSource == PhotoSource.EventsPhotos)
            {
                if (this.outputProfile.EventsColorCorrection == CalmelioColorCorrection.ProfWithCorrection)
                {
                    return 1;
                }
                if (this.outputProfile.EventsColorCorrection == CalmelioColorCorrection.ProfWithoutCorrection)
                {
                    return 2;
                }
            }

            return 0;
        }


        private XElement GetFileList(OrderLine orderLine)
        {
            var filesXml = new XElement("file_list");

            foreach (var page in orderLine.Pages)
            {
                // Status is checked once per page, before that page is composed or copied.
                this.CheckStatus(true);

                // The generated name is the file's name in the directory; the page's own name is
                // recorded separately as original_name.
                var fileName = this.GetNextFileName();
                var tempFileToPrint = page.Compose();
                // An existing file with the same name is overwritten.
                tempFileToPrint.CopyTo(this.orderDirectory.GetChildFile(fileName).FullName, true);

                var fileXml = new XElement("file");
                fileXml.Add(new XElement("original_name", page.FileName));
                fileXml.Add(new XElement("name", fileName));
                // Each copy count is the page's own quantity, and the line's quantity element is
                // the sum of these.
                fileXml.Add(new XElement("copy", page.Quantity));
                filesXml.Add(fileXml);
            }

            return filesXml;
        }


        private XElement GetOrderDetails(OrderEnvelope orderEnvelope)
        {
            var orderDetailsXml = new XElement("order_details");

            foreach (var orderLine in orderEnvelope.OrderLinesInThisEnvelope)
            {
                orderDetailsXml.Add(this.GetOrderLineDetail(orderLine));
            }

            return orderDetailsXml;
        }


        private XElement GetOrderInfo(OrderEnvelope orderEnvelope)
        {
            // A new DateTimeFormatInfo is culture-independent, so day 5, month 3 at 14:07:09 gives
            // a date starting "05/03/" and the time "14.07.09".
            var dateTimeInfo = new DateTimeFormatInfo();
            var creationDate = orderEnvelope.Order.Date.ToString("dd/MM/yyyy", dateTimeInfo);
            var creationTime = orderEnvelope.Order.Date.ToString("HH.mm.ss", dateTimeInfo);

            var orderInfoXml = new XElement("order_info");

            orderInfoXml.Add(new XElement("creation_date", creationDate));
            orderInfoXml.Add(new XElement("creation_time", creationTime));
            // Building date and time repeat the order's creation values.
            orderInfoXml.Add(new XElement("building_date", creationDate));
            orderInfoXml.Add(new XElement("building_time", creationTime));
            orderInfoXml.Add(new XElement("enduser", this.GetEndUser(orderEnvelope.Order)));
            orderInfoXml.Add(new XElement("order_number", orderEnvelope.Number));
            orderInfoXml.Add(new XElement("type", 0));
            orderInfoXml.Add(new XElement("byte_size", this.GetByteSize()));

            // The working cost goes into the cost attribute; the element's own value is always 1.
            var workingCost = this.GetWorkingCost(orderEnvelope);
            orderInfoXml.Add(new XElement("working_cost", new XAttribute("cost", this.GetFormattedCurrency(workingCost)), 1));
            orderInfoXml.Add(new XElement("color_correction", new XAttribute("cost", this.GetFormattedCurrency(0.84M)), this.GetColorCorrection(orderEnvelope)));
            orderInfoXml.Add(new XElement("cd_viewer", new XAttribute("cost", this.GetFormattedCurrency(0.0M)), 0));
            orderInfoXml.Add(new XElement("priority", "0"));

            return orderInfoXml;
        }


        private XElement GetOrderLineDetail(OrderLine orderLine)
        {
            // The cast throws InvalidCastException when the line's channel is of another profile
            // channel type.
            var outputChannel = (CalmelioOutputProfileChannel)orderLine.OutputProfileChannel;
            var orderLineSummaries = orderLine.GetOrderLineSummary("en");

            // Quantity sums the page quantities; price is the lowest unit price among the line's
            // summaries, and Min throws on an empty summary list.
            var quantity = orderLine.GetSortedPages().Sum(x => x.Quantity);
            var price = orderLineSummaries.Min(x => x.UnitPrice);

            var orderLineDetailXml = new XElement("detail");
            orderLineDetailXml.Add(new XElement("format", outputChannel.Format));
            orderLineDetailXml.Add(new XElement("quantity", quantity));
            orderLineDetailXml.Add(new XElement("price", this.GetFormattedCurrency(price)));
            orderLineDetailXml.Add(new XElement("paper", this.GetPaper(orderLine)));
            orderLineDetailXml.Add(this.GetFileList(orderLine));

            return orderLineDetailXml;
        }


        private string GetPaper(OrderLine orderLine)
        {
            switch (orderLine.PaperType)
            {
                case PaperType.Matte:
                    return "Opaca";
                case PaperType.Glossy:
                    return "Lucida";
            }
            // Any paper type other than matte or glossy throws NotSupportedException and stops the
            // descriptor build.
            throw new NotSupportedException("Formato carta non supportato");
        }


        private decimal GetWorkingCost(OrderEnvelope orderEnvelope)
        {
            // Starts from the envelope price and, per line, subtracts the lowest unit price times
            // the summed summary quantity; price 20.00 with one line of quantity 10 at 1.50 leaves
            // 5.00, and the result can be negative.
            var workingCost = orderEnvelope.Price;

            foreach (var orderLine in orderEnvelope.OrderLinesInThisEnvelope)
            {
                var orderLineSummaries = orderLine.GetOrderLineSummary("en");
                var price = orderLineSummaries.Min(x => x.UnitPrice);
                workingCost -= price * orderLineSummaries.Sum(x => x.Quantity);
            }
            return workingCost;
        }


        private void SaveOrderDescriptor(XElement root, string path)
        {
            var doc = new XDocument(root);
            // XDocument.Save takes the writer's encoding, so the XML declaration names ISO-8859-1,
            // and characters outside it go through the encoder's replacement fallback.
            var enc = Encoding.GetEncoding("ISO-8859-1");
            // Passing false overwrites any existing order.xml instead of appending to it.
            using (var txt = new StreamWriter(path, false, enc))
            {
                doc.Save(txt);
            }
        }

        #endregion
    }
}
