/*
 * Writes an order XML in ISO-8859-1 with the same layout as gadgetorder.xml: an order root typed
 * EP4 holding client_info, order_info, customer_info and order_details. The one difference is that
 * the detail quantity is always 1, whatever the number of files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio.XmlFiles
{
    internal class PhotoAlbumOrderCalmelioXmlFile : CalmelioXmlFile
    {
        #region Constructors
        public PhotoAlbumOrderCalmelioXmlFile(OrderLine orderLine, CalmeLioGadgetOrderInfo info, ICollection<FileInfoEx> files)
            : base("order", Encoding.GetEncoding("ISO-8859-1"))
        {
            // The root attribute is added before any child element exists.
            this.AddAttributeValue("type", "EP4");
            this.AddClientInfoElement();
            this.AddOrderInfoElement(orderLine, info);
            this.AddCustomerInfoElement((CalmelioOutputProfile)orderLine.OutputProfileChannel.OutputProfile);
            this.AddOrderDetailsElement(files);
        }
        #endregion

        #region Methods
        private void AddFileElement(string originalFileName, string fileName)
        {
            this.BeginElement("file");
            this.AddElementValue("original_name", originalFileName);
            this.AddElementValue("name", fileName);
            this.AddElementValue("rotate", 0);
            this.EndElement();
        }
        /// <summary>
        /// The file list pairs each photo with its .msk mask, both carrying the photo's name as
        /// original_name, so three photo files give six file elements while quantity stays 1.
        /// </summary>
        private void AddOrderDetailsElement(ICollection<FileInfoEx> files)
        {
            this.BeginElement("order_details");
            this.BeginElement("detail");
            this.AddElementValue("format", string.Empty);
            this.AddElementValue("quantity", 1);
            this.AddElementValue("price", 0);
            this.BeginElement("file_list");
            foreach (FileInfoEx file in files)
            {
                this.AddFileElement(file.Name, file.Name);
                this.AddFileElement(file.Name, file.GetFileWithChangedExtension(".msk").Name);
            }
            // Closes file_list, then detail, then order_details.
            this.EndElement();
            this.EndElement();
            this.EndElement();
        }
        /// <summary>
        /// Dates use literal slashes and times use a 24-hour clock with dots, so 9:07:03 AM becomes
        /// 09.07.03. The creation and building fields get the same order date.
        /// </summary>
        private void AddOrderInfoElement(OrderLine orderLine, CalmeLioGadgetOrderInfo info)
        {
            DateTimeFormatInfo formatoData = new DateTimeFormatInfo();
            string dataTicket = orderLine.Order.Date.ToString("dd/MM/yyyy", formatoData);
            string oraTicket = orderLine.Order.Date.ToString("HH.mm.ss", formatoData);

            this.BeginElement("order_info");
            this.AddElementValue("creation_date", dataTicket);
            this.AddElementValue("creation_time", oraTicket);
            this.AddElementValue("building_date", dataTicket);
            this.AddElementValue("building_time", oraTicket);
            this.AddElementValue("enduser", info.User);
            this.AddElementValue("order_number", info.Number);
            this.AddElementValue("type", info.Type);
            this.BeginElement("work_type");
            this.AddParamValue("nome_prodotto", info.Product);
            // The unit price is written with three decimals, and the quantity is written as a
            // plain integer.
            this.AddParamValue("prezzo_prodotto", this.GetFormattedCurrency(info.UnitPrice, 3));
            this.AddParamValue("quantita", info.Quantity);
            this.AddParamValue("grafica_prodotto", info.Graphics);
            this.EndElement();
            this.AddElementValue("paper", info.Paper);
            // The cost attribute holds the fixed fee with two decimals, and the content is the 1
            // or 0 fee flag.
            this.AddRawContent(new XElement("working_cost", new XAttribute("cost", this.GetFormattedCurrency(info.WorkingCost, 2)), info.WorkingCostValue));
            this.EndElement();
        }
        #endregion
    }
}
