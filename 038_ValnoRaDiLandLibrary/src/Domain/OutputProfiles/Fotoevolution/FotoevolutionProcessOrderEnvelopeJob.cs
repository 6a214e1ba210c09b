/*
 * Writes one order envelope as a Fotoevolution order: a folder named after the shop code and
 * envelope number. The folder holds every composed page image and an ISO-8859-1 XML manifest of
 * the same name. CreateOrderDirectory builds the header, AddOrderItemNode adds one order_item per
 * order line and copies its images, and GetOrderLineProperties packs the color and size codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Fotoevolution
{
	class FotoevolutionProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
	{
		public FotoevolutionProcessOrderEnvelopeJob(object orderEnvelopeKey)
			: base(orderEnvelopeKey, null)
		{
		}

		protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
		{
			FotoevolutionOutputProfile profile = (FotoevolutionOutputProfile)orderEnvelope.OutputProfile;
			// The shop code is left-padded with zeros to six characters, so ShopCode "123" and
			// envelope number 42 give "000123-42"; codes already six characters or longer stay
			// unchanged.
			string orderDirName = profile.ShopCode.PadLeft(6, '0') + "-" + orderEnvelope.Number;
			DirectoryInfoEx orderDir = directory.GetChildDirectory(orderDirName);

			// creiamo l'XML
			XDocument doc = new XDocument(new XDeclaration("1.0", "ISO-8859-1", null));
			XElement root = new XElement("order");
			XElement orderHeader = new XElement("order_header");
			orderHeader.Add(new XElement("order_id", orderDirName));
			// The trailing Z is literal text; the date is written as stored, with no time zone
			// conversion here.
			orderHeader.Add(new XElement("order_datetime", orderEnvelope.Order.Date.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'")));
			orderHeader.Add(new XElement("order_merchant_code", profile.ShopCode));
			orderHeader.Add(new XElement("order_description", orderEnvelope.Order.PurgedEndUserName));
			orderHeader.Add(new XElement("order_items", orderEnvelope.OrderLinesInThisEnvelope.Count));
			root.Add(orderHeader);
			// Item ids start at 1 and follow the envelope's order of lines.
			int orderItemId = 1;
			foreach (OrderLine line in orderEnvelope.OrderLinesInThisEnvelope)
			{
				AddOrderItemNode(orderItemId, root, line, orderDir);
				orderItemId++;
			}
			doc.Add(root);
			doc.Save(orderDir.GetChildFile(orderDirName + ".xml").FullName);
		}

		private void AddOrderItemNode(int orderItemId, XElement node, OrderLine line, DirectoryInfoEx orderDir)
		{
			FotoevolutionOutputProfileChannel channel = (FotoevolutionOutputProfileChannel)line.OutputProfileChannel;
			XElement orderItem = new XElement("order_item");
			orderItem.Add(new XElement("order_item_id", orderItemId));
			orderItem.Add(new XElement("order_item_product_code", channel.ProductCode));
			orderItem.Add(new XElement("order_item_product_desc", StringUtils.Left(line.Product.Name,40)));
			orderItem.Add(new XElement("order_item_quantity", line.Quantity));
			orderItem.Add(new XElement("order_item_properties", GetOrderLineProperties(line)));
			int imgNumber = 1;
			// mandiamo le immagini
			foreach (OrderPage page in line.GetSortedPages())
			{
				FileInfoEx compiledFile = page.Compose();
				string fileName = page.FileName;
				// The copy goes to a unique name within the folder, and the manifest records that
				// final name, which may differ from page.FileName.
				FileInfoEx orderFile = orderDir.GetUniqueChildFile(fileName);
				compiledFile.CopyTo(orderFile.FullName, true);
				XElement image = new XElement("order_item_file");
				image.Add(new XElement("order_item_filenumber", imgNumber));
				image.Add(new XElement("order_item_filename", orderFile.Name));

				// Without a print format the three print elements are still written, but left
				// empty.
				if (string.IsNullOrEmpty(channel.ProductFormat))
				{
					image.Add(new XElement("order_item_printcopy", string.Empty));
					image.Add(new XElement("order_item_printformat", string.Empty));
					image.Add(new XElement("order_item_printfinishing", string.Empty));
				}
				else
				{
					image.Add(new XElement("order_item_printcopy", page.Quantity));
					image.Add(new XElement("order_item_printformat", channel.ProductFormat));
					// Every paper type other than Glossy maps to "1".
					string printFinishing = (line.PaperType == PaperType.Glossy) ? "0" : "1"; // 0 Lucida #1 Satinata
					image.Add(new XElement("order_item_printfinishing", printFinishing));
				}
				orderItem.Add(image);

				imgNumber++;
			}
			node.Add(orderItem);
		}

		private string GetOrderLineProperties(OrderLine line)
		{
			List<string> properties = new List<string>();
			// A null color or size is skipped; codes RED and XL give "RED|XL", and neither gives
			// an empty string.
			if (line.Color != null)
			{
				properties.Add(line.Color.Code);
			}
			if (line.Size != null)
			{
				properties.Add(line.Size.Code);
			}

			return string.Join("|", properties.ToArray());
		}

	}
}
