/*
 * Writes gadget.xml in ISO-8859-1 with no namespace: a gadget root holding customer_info, then
 * order_info from the shared CalmeLioGadgetOrderInfo, then a files list with one entry per photo
 * file.
 */
using System.Collections.Generic;
using System.Text;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio.XmlFiles
{
    internal class GadgetCalmelioXmlFile : CalmelioXmlFile
    {
        #region Constructors
        /// <summary>
        /// The calls run in document order, so their order sets the order of the child elements.
        /// </summary>
        public GadgetCalmelioXmlFile(OrderLine orderLine, CalmeLioGadgetOrderInfo info, ICollection<FileInfoEx> files)
            : base("gadget", Encoding.GetEncoding("ISO-8859-1"))
        {
            this.AddCustomerInfoElement((CalmelioOutputProfile)orderLine.OutputProfileChannel.OutputProfile);
            this.AddOrderInfoElement(info);
            this.AddFilesElement(files);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Numbers the photo files from 1 in collection order, so ids follow page order. name and
        /// originalName both hold the file name, and mask files are not listed here.
        /// </summary>
        private void AddFilesElement(ICollection<FileInfoEx> files)
        {
            this.BeginElement("files");
            int id = 0;
            foreach (FileInfoEx file in files)
            {
                this.BeginElement("file");
                this.AddAttributeValue("id", ++id);
                this.AddElementValue("name", file.Name);
                this.AddElementValue("originalName", file.Name);
                this.AddElementValue("rotate", 0);
                this.AddElementValue("orientation", "o");
                this.EndElement();
            }
            this.EndElement();
        }
        private void AddOrderInfoElement(CalmeLioGadgetOrderInfo info)
        {
            this.BeginElement("order_info");
            this.AddElementValue("number", info.Number);
            this.AddElementValue("user", info.User);
            this.AddElementValue("product", info.Product);
            this.AddElementValue("color", info.Color);
            this.AddElementValue("size", info.Size);
            this.AddElementValue("graphics", info.Graphics);
            // effect and text come out as empty elements because GetGadgetOrderInfo never sets
            // them.
            this.AddElementValue("effect", info.Effect);
            this.AddElementValue("paper", info.Paper);
            this.AddElementValue("text", info.Text);
            this.AddElementValue("quantity", info.Quantity);
            // The unit price, not the line total, is written with three decimals; for example, 4.5
            // becomes 4.500.
            this.AddElementValue("price", this.GetFormattedCurrency(info.UnitPrice, 3));
            this.AddElementValue("mode", "RTM");
            this.AddElementValue("back", "RTM");
            this.EndElement();
        }
        #endregion
    }
}
