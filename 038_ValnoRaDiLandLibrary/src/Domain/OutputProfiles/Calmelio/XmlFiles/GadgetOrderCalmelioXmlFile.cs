/*
 * Writes gadgetorder.xml in ISO-8859-1: an order root marked with type EP4, holding client_info,
 * order_info, customer_info and order_details in that order. The details list every photo file
 * together with its .msk mask.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio.XmlFiles
{
    internal class GadgetOrderCalmelioXmlFile : CalmelioXmlFile
    {
        #region Constructors
        public GadgetOrderCalmelioXmlFile(OrderLine orderLine, CalmeLioGadgetOrderInfo info, ICollection<FileInfoEx> files)
            : base("order", Encoding.GetEncoding("ISO-8859-1"))
        {
            // Set on the root before any child is begun, so it lands on the order element.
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
        /// quantity counts the photo files only. Each photo is listed twice, once as itself and
        /// once as its mask, both with the photo's name as original_name. For example, two pages
        /// give a quantity of 2 and four file elements.
        /// </summary>
        private void AddOrderDetailsElement(ICollection<FileInfoEx> files)
        {
            this.BeginElement("order_details");
            this.BeginElement("detail");
            this.AddElementValue("format", string.Empty);
            this.AddElementValue("quantity", files.Count);
            this.AddElementValue("price", 0);
            this.BeginElement("file_list");
            foreach (FileInfoEx file in files)
            {
                this.AddFileElement(file.Name, file.Name);
                this.AddFileElement(file.Name, file.GetFileWithChangedExtension(".msk").Name);
            }
            // These three calls close file_list, detail and order_details, returning the cursor to
            // the root.
            this.EndElement();
            this.EndElement();
            this.EndElement();
        }
        /// <summary>
        /// A new DateTimeFormatInfo keeps the slashes literal and uses a 24-hour clock, so 3:05:09
        /// PM becomes 15.05.09. The building fields repeat the order's creation date and time.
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
            // The unit price is written with three decimals, the same as the price in gadget.xml.
            this.AddParamValue("prezzo_prodotto", this.GetFormattedCurrency(info.UnitPrice, 3));
            this.AddParamValue("quantita", info.Quantity);
            this.AddParamValue("grafica_prodotto", info.Graphics);
            this.EndElement();
            this.AddElementValue("paper", info.Paper);
            // The working_cost element carries the fee with two decimals in its cost attribute and
            // the 1 or 0 flag as its content; for example, a FixFee of 2.5 gives cost 2.50 with
            // content 1.
            this.AddRawContent(new XElement("working_cost", new XAttribute("cost", this.GetFormattedCurrency(info.WorkingCost, 2)), info.WorkingCostValue));
            this.EndElement();
        }
        #endregion
    }
}
