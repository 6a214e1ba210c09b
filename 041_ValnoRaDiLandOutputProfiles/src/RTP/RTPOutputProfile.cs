/*
 * Exports a lab order as a folder of image files plus an XML descriptor for the RTP output, and
 * gives the host this profile's product list and order numbering. ExportOrder sorts each order
 * into prints, composition, book or photo album through GetRTPOrderType. It then creates a
 * time-stamped folder under the configured orders folder and writes one descriptor whose
 * order_info and order_details sections come from per-type writer methods, which copy or render
 * image files into that folder. Composition orders also get a separate gadget.xml, while photo
 * albums go through ExportPhotoAlbumOrder with a different descriptor layout. Both paths end by
 * recording the start number and order number pattern in the orders INI file, under the folder
 * name. Shop identity values read once in the constructor are shared by every descriptor written.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Globalization;

using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;

using ValnoRa.Common;
using Org.Mentalis.Files;
using ValnoRa.DiLand;
using ValnoRa.DiLand.Domain;

using ValnoRa.Extensions.Atalasoft.DotImage;

using DevExpress.Xpo;
using System.Drawing;

namespace ValnoRa.DiLand.OutputProfiles.RTP
{
	/// <summary>
	/// Output profile bound to RTPOrderType-driven export; the attribute links it to
	/// RTPOutputProfileDescriptor, whose UniqueId GetRTPOrderType compares against the template's
	/// OutputProfile to decide whether a composition is handled as a composition, book or photo
	/// album rather than as plain prints.
	/// </summary>
	[OutputProfile(typeof(RTPOutputProfileDescriptor))]
	public class RTPOutputProfile : OutputProfile
	{
		/// <summary>
		/// One entry of the fixed size list in GetProfileProducts: Code ends up as the "Format"
		/// custom property and Format as the visible description prefix.
		/// </summary>
		private class RTPProductInfo
		{
			private string code = String.Empty;
			private string format = String.Empty;
			private int height = 0;
			private int width = 0;

			public RTPProductInfo(string code, string format, int height, int width)
			{
				this.code = code;
				this.format = format;
				this.height = height;
				this.width = width;
			}

			/// <summary>
			/// Uses the same string for code and format, so "15x20" gives Code and Format both
			/// "15x20"; only the open-ended sizes such as "10x00" with format "10x" use the
			/// four-argument form.
			/// </summary>
			public RTPProductInfo(string format, int height, int width)
			{
				this.code = format;
				this.format = format;
				this.height = height;
				this.width = width;
			}

			public string Code
			{
				get
				{
					return code;
				}
			}

			public string Format
			{
				get
				{
					return format;
				}
			}

			public int Height
			{
				get
				{
					return height;
				}
			}

			public int Width
			{
				get
				{
					return width;
				}
			}
		}

		/// <summary>
		/// Per-image entry for gadget.xml; only Rotate and Orientation are read when writing, since
		/// file names are regenerated from the counter.
		/// </summary>
		private class RTPGadgetFile
		{
			public readonly string Name;
			public readonly string OriginalName;
			public readonly int Rotate;
			public readonly string Orientation;

			public RTPGadgetFile(string name, string originalName, int rotate, bool isVertical)
			{
				this.Name = name;
				this.OriginalName = originalName;
				this.Rotate = rotate;
				// Orientation is "v" only for strictly vertical images; a square image gets "o".
				this.Orientation = isVertical ? "v" : "o";
			}
		}

		/// <summary>
		/// Flat set of already formatted strings for composition and book descriptors; every field
		/// stays null when GetGadgetOrderInfo finds no template manager.
		/// </summary>
		private struct RTPGadgetOrderInfo
		{
			public string Format;
			public string Type;
			public string Number;
			public string User;
			public string Product;
			public string Color;
			public string Size;
			public string Graphics;
			public string Effect;
			public string Paper;
			public string Text;
			public string Quantity;
			public string Price;
			public string UnitPrice;
			public string Mode;
			public string WorkingCost;
			public string WorkingCostValue;
			public string Pages;
		}

		private enum RTPOrderType
		{
			Print,
			Composition,
			Book,
			PhotoAlbum
		}

		/// <summary>
		/// Composite format string built once in the constructor, with a single {0} slot for the
		/// running order number.
		/// </summary>
		private readonly string orderNumberPattern = string.Empty;

		private string shopName = string.Empty;
		private string number = string.Empty;
		private string zone = string.Empty;
		private string group = string.Empty;
		private string email = string.Empty;
		private string suffix = string.Empty;
		private int startNumber = 0;

		/// <summary>
		/// Read from Settings once, when the profile is constructed; all export folders and the
		/// orders INI file live under it.
		/// </summary>
		private readonly string baseOrderFolder = Settings.Current.OrdersRemoteFolder;
		
		public RTPOutputProfile(string name, Hashtable customProperties)
			:base(name, customProperties)
		{
			// Each shop value is trimmed, and a missing key yields an empty string, so the
			// descriptors always get a value rather than null.
			this.shopName = DictionaryHelper.GetString(customProperties, "Name", string.Empty).Trim();
			this.number = DictionaryHelper.GetString(customProperties, "Number", string.Empty).Trim();
			this.zone = DictionaryHelper.GetString(customProperties, "Zone", string.Empty).Trim();
			this.group = DictionaryHelper.GetString(customProperties, "Group", string.Empty).Trim();
			this.email = DictionaryHelper.GetString(customProperties, "Email", string.Empty).Trim();
			this.suffix = DictionaryHelper.GetString(customProperties, "Suffix", string.Empty).Trim();
			this.startNumber = DictionaryHelper.GetInteger(customProperties, "StartNumber", 0);

			// Number is zero-padded to seven characters (longer values are kept whole), e.g.
			// number "123" and suffix "A" give "0000123{0}A", which GetNewOrderNumber later turns
			// into "000012345A" for 45.
			this.orderNumberPattern = this.number.PadLeft(7, '0') + "{0}" + this.suffix;
		}

		/// <summary>
		/// Gathers composition and book values from the order's template, its first order line and
		/// its prices; called separately for each descriptor that needs it, so each call recomputes
		/// the same values.
		/// </summary>
		private RTPGadgetOrderInfo GetGadgetOrderInfo(Order o)
		{
			RTPGadgetOrderInfo info = new RTPGadgetOrderInfo();

			TemplateManager tm = o.Product.GetTemplateManager();
			if (tm != null)
			{
				TemplateStyle ts = tm.GetStyle(o.CompositionStyleName);

				// Requires at least one order line; the remote code, graphics default and format
				// are all taken from the first line only.
				OrderLine line = (OrderLine) o.OrderLines[0];
				string code = tm.GetRemoteCode(o.CompositionStyleName, line.PageTemplateId);
				// A graphics value set on the order wins; otherwise the template's graphics for
				// this style and page template is used.
				string graphics = CommonHelper.IsValidString(o.CompositionGadgetGraphics) ? o.CompositionGadgetGraphics : tm.GetGraphics(o.CompositionStyleName, line.PageTemplateId);
				// Unit price is the product's quantity-based price plus the order's additional
				// unit price, later written with three decimals.
				decimal price = o.Product.GetPriceByQuantity(o.Quantity) + o.GetAdditionalUnitPrice();

				string paper = GetPaper(line);

				decimal fixFee = o.FixFee;
				// Flag is "1" only for a positive fixed fee; zero or negative gives "0".
				string workingCostValue = ((fixFee > 0) ? "1" : "0");

				info.Format = GetFormat(line);
				// Case-insensitive here, unlike GetRTPOrderType, so a group of "Book" yields
				// "Fotolibro" even when the order was not classified as a book.
				info.Type = string.Compare(tm.Template.Group, "book", true) == 0 ? "Fotolibro" : "Gadget";
				info.Number = o.DisplayedNumber;
				info.User = GetEndUser(o);
				info.Product = code;
				info.Color = o.CompositionGadgetColor;
				info.Size = o.CompositionGadgetSize;
				info.Graphics = graphics;
				info.Effect = ts.DefaultEffect;
				info.Paper = paper;
				info.Quantity = Convert.ToString(o.Quantity);
				info.Price = FormatCurrency(price, "#0.000");
				// Total price divided by the quantity; a zero quantity throws
				// DivideByZeroException from the decimal division.
				info.UnitPrice = FormatCurrency(o.TotalPrice / o.Quantity, "#0.00");
				info.Mode = GetMode(tm.Template);
				info.WorkingCost = FormatCurrency(fixFee);
				info.WorkingCostValue = workingCostValue;
				info.Pages = o.OrderLines.Count.ToString();
			}

			return info;
		}

		/// <summary>
		/// Maps the template's composition type to a three-letter mode; any other composition type
		/// gives an empty string.
		/// </summary>
		private string GetMode(Template template)
		{
			switch (template.OutputProfileCompositionType)
			{
				case OutputProfileCompositionType.Postcard:
				{
					return "RTP";
				}
				case OutputProfileCompositionType.ComplexCalendar:
				{
					return "RTM";
				}
				case OutputProfileCompositionType.ClassicCalendar:
				{
					return "RTC";
				}
				default:
				{
					return String.Empty;
				}
			}
		}

		/// <summary>
		/// The "Format" custom property of the line's output profile, falling back to the line
		/// product's code when the key is absent.
		/// </summary>
		private string GetFormat(OrderLine line)
		{
			return DictionaryHelper.GetString(line.ProductOutputProfile.CustomProperties, "Format", line.Product.Code);
		}

		/// <summary>
		/// The "Paper" custom property, or an empty string when absent.
		/// </summary>
		private string GetPaper(OrderLine line)
		{
			return DictionaryHelper.GetString(line.ProductOutputProfile.CustomProperties, "Paper", String.Empty);
		}

		private string FormatCurrency(decimal curr)
		{
			return FormatCurrency(curr, "#0.00");
		}

		/// <summary>
		/// The pattern alone sets the decimals shown; the NumberFormatInfo is there to force a "."
		/// separator whatever the machine culture, e.g. 12.5 gives "12.50" with "#0.00" and
		/// "12.500" with "#0.000".
		/// </summary>
		private string FormatCurrency(decimal curr, string format)
		{
			NumberFormatInfo nfi = new NumberFormatInfo();
			nfi.NumberDecimalDigits = 2;
			nfi.NumberDecimalSeparator = ".";

			return curr.ToString(format, nfi);
		}

		/// <summary>
		/// Writes &lt;elementName attrName="attrValue"&gt;elementValue&lt;/elementName&gt;, the
		/// shape used for working_cost, color_correction and param entries.
		/// </summary>
		private void WriteElementAttribute(XmlTextWriter writer, string elementName, string attrName, string attrValue, string elementValue)
		{
			writer.WriteStartElement(elementName);
			writer.WriteAttributeString(attrName, attrValue);
			writer.WriteString(elementValue);
			writer.WriteEndElement();
		}

		private string GetOrderFolderName(Order order)
		{
			string result = "{0:yyyy_MM_dd_HHmm}_{1}_{2}";
			// Folder name is the current time as year_month_day_hourminute, then the purged order
			// name, then the displayed number; because DateTime.Now is used, the name must be
			// computed once per export and reused for the folder and the INI entry.
			return String.Format(result, DateTime.Now, order.GetPurgedOrderNameForFolder(), order.DisplayedNumber);
		}

		private string GetNewOrderNumber()
		{
			// Fills the pattern's {0} with whatever LabHelper returns for the configured start
			// number.
			return string.Format(this.orderNumberPattern, LabHelper.GetNewRTPOrderNumber(this.startNumber));
		}

		private string GetClientVersion()
		{
			Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			// Three-part version of the executing assembly, e.g. 2.1.7 with the revision dropped.
			return v.Major + "." + v.Minor + "." + v.Build;
		}

		private string GetClientDate()
		{
			// Fixed string written as the client date in every printer descriptor.
			return "06/10/2006";
		}

		private ProfileProductInfo ConvertToProfileProductInfo(string description, string format, int paperType, int height, int width)
		{
			// Wraps one size as a host product; the code goes into the "Format" custom property,
			// which GetFormat later reads back when exporting prints.
			ProfileProductInfo info = new ProfileProductInfo(description, 254, 254, height, width);
			info.PaperType = paperType;
			info.CustomProps.Add("Format", format);
			return info;
		}

		/// <summary>
		/// Composition and book orders get their own descriptor names; prints, and any other value,
		/// use "order.xml".
		/// </summary>
		private string GetOrderDescriptorFileName(RTPOrderType rtpOrderType)
		{
			switch (rtpOrderType)
			{
				case RTPOrderType.Composition:
				{
					return "gadgetorder.xml";
				}
				case RTPOrderType.Book:
				{
					return "BooksOrder.xml";
				}
				default:
				{
					return "order.xml";
				}
			}
		}

		/// <summary>
		/// Shared customer block with the shop values from the constructor; used by both the
		/// printer descriptor and gadget.xml.
		/// </summary>
		private void WriteCustomerInfo(XmlTextWriter writer)
		{
			writer.WriteStartElement("customer_info");
			writer.WriteElementString("name", this.shopName);
			writer.WriteElementString("number", this.number);
			writer.WriteElementString("zone", this.zone);
			writer.WriteElementString("group", this.group);
			writer.WriteElementString("email", this.email);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Prints variant of order_info: fixed type "0", the order's byte size and the working cost
		/// from the fixed fee, followed by constant extras.
		/// </summary>
		private void WritePrintsOrderInfo(XmlTextWriter writer, Order o)
		{
			string byteSize = Convert.ToString(o.CalcSize());
			int paperType = o.Product.PaperType;

			decimal fixFee = o.FixFee;
			string workingCostValue = ((fixFee > 0) ? "1" : "0");

			// type
			writer.WriteElementString("type", "0");
			// byte_size
			writer.WriteElementString("byte_size", byteSize);
			// working_cost
			WriteElementAttribute(writer, "working_cost", "cost", FormatCurrency(fixFee), workingCostValue);
			// color_correction
			WriteElementAttribute(writer, "color_correction", "cost", "0.84", "0");
			// cd_viewer
			WriteElementAttribute(writer, "cd_viewer", "cost", "0.00", "0");
			// priority
			writer.WriteElementString("priority", "0");
		}

		/// <summary>
		/// Composition variant of order_info: the product is the template's remote code, with the
		/// three-decimal price.
		/// </summary>
		private void WriteCompositionOrderInfo(XmlTextWriter writer, Order o, RTPGadgetOrderInfo gadgetOrderInfo)
		{
			// type
			writer.WriteElementString("type", gadgetOrderInfo.Type);
			// work_type
			writer.WriteStartElement("work_type");
			WriteElementAttribute(writer, "param", "name", "nome_prodotto", gadgetOrderInfo.Product);
			WriteElementAttribute(writer, "param", "name", "prezzo_prodotto", gadgetOrderInfo.Price);
			WriteElementAttribute(writer, "param", "name", "quantita", gadgetOrderInfo.Quantity);
			WriteElementAttribute(writer, "param", "name", "grafica_prodotto", gadgetOrderInfo.Graphics);
			writer.WriteEndElement();

			// paper
			writer.WriteElementString("paper", gadgetOrderInfo.Paper);
			// working_cost
			WriteElementAttribute(writer, "working_cost", "cost", gadgetOrderInfo.WorkingCost, gadgetOrderInfo.WorkingCostValue);
		}

		/// <summary>
		/// Book variant of order_info: unlike compositions, the product name is the format and the
		/// price is the total divided by quantity.
		/// </summary>
		private void WriteBookOrderInfo(XmlTextWriter writer, Order o, RTPGadgetOrderInfo gadgetOrderInfo)
		{
			// type
			writer.WriteElementString("type", gadgetOrderInfo.Type);
			// work_type
			writer.WriteStartElement("work_type");
			WriteElementAttribute(writer, "param", "name", "nome_prodotto", gadgetOrderInfo.Format);
			WriteElementAttribute(writer, "param", "name", "prezzo_prodotto", gadgetOrderInfo.UnitPrice);
			WriteElementAttribute(writer, "param", "name", "quantita", gadgetOrderInfo.Quantity);
			WriteElementAttribute(writer, "param", "name", "pagine", gadgetOrderInfo.Pages);
			WriteElementAttribute(writer, "param", "name", "posizione", "1");
			WriteElementAttribute(writer, "param", "name", "copertina", "");
			writer.WriteEndElement();
			// working_cost
			WriteElementAttribute(writer, "working_cost", "cost", gadgetOrderInfo.WorkingCost, gadgetOrderInfo.WorkingCostValue);
			// color_correction
			WriteElementAttribute(writer, "color_correction", "cost", "0.00", "0");
			// cd_viewer
			WriteElementAttribute(writer, "cd_viewer", "cost", "0.00", "0");
			// priority
			writer.WriteElementString("priority", "0");
			// index
			writer.WriteElementString("index", "0");
		}

		/// <summary>
		/// Writes one detail block per distinct product and copies every line's prepared image into
		/// the order folder.
		/// </summary>
		private void WritePrintsOrderDetails(XmlTextWriter writer, string orderFolder, Order o)
		{
			// compose hash table of product => OrderLines
			Hashtable productTable = new Hashtable();
			// Lines are grouped by product reference in a Hashtable, so the order of detail blocks
			// follows the table's key order, not the order of the lines.
			foreach (OrderLine ol in o.GetOrderLines())
			{
				ArrayList lines = (ArrayList) productTable[ol.Product];
				if (lines == null)
				{
					lines = new ArrayList();
					productTable[ol.Product] = lines;
				}
				lines.Add(ol);
			}
			
			// Shared across all products so image names stay unique in the folder: the first
			// product's files become 001_, 002_ and the next product continues at 003_.
			int counter = 0;
			foreach (Product p in productTable.Keys)
			{
				ArrayList lines = (ArrayList) productTable[p];
				// Format and price of a group come from its first line only; quantities of all
				// lines in the group are summed.
				OrderLine ol = (OrderLine) lines[0];

				// calc total quantity
				int quantity = 0;
				foreach (OrderLine olOfProduct in lines)
				{
					quantity += olOfProduct.Quantity;
				}
					
				string format = GetFormat(ol);
				string price = FormatCurrency(ol.UnitPrice);
				// Paper type 0 is written as "Lucida", any other value as "Opaca".
				string paper = (p.PaperType == 0) ? "Lucida" : "Opaca";

				writer.WriteStartElement("detail");
					writer.WriteElementString("format", format);
					writer.WriteElementString("quantity", Convert.ToString(quantity));
					writer.WriteElementString("price", price);
					writer.WriteElementString("paper", paper);
					writer.WriteStartElement("file_list");
						foreach (OrderLine olOfProduct in lines)
						{
							counter++;							
																				
							// Prepare returns the path of the image to copy; the copy overwrites
							// an existing file of the same name.
							string srcImagePath = olOfProduct.Prepare();
					
							string imageName = string.Format("{0:000}_{1}.jpg", counter, o.DisplayedNumber);
							string dstImagePath = Path.Combine(orderFolder, imageName);
					
							File.Copy(srcImagePath, dstImagePath, true);
					
							writer.WriteStartElement("file");
								writer.WriteElementString("original_name", olOfProduct.OrigFileName);
								writer.WriteElementString("name", imageName);
								writer.WriteElementString("copy", Convert.ToString(olOfProduct.Quantity));
							writer.WriteEndElement();
						}
					writer.WriteEndElement();
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Composition detail: gathers page images in position order, renders them first for
		/// classic calendars, then copies each to a numbered name and lists it, plus any mask.
		/// </summary>
		private void WriteCompositionOrderDetails(XmlTextWriter writer, string orderFolder, Order o)
		{
			writer.WriteStartElement("detail");
			writer.WriteElementString("format", String.Empty);
			writer.WriteElementString("quantity", Convert.ToString(o.CountOrderImages()));
			writer.WriteElementString("price", "0");

			TemplateManager tm = o.Product.GetTemplateManager();
			TemplateStyle ts = tm.GetStyle(o.CompositionStyleName);
			// Only classic calendars have their page images rendered before copying; all other
			// compositions copy the page image files unchanged.
			bool isClassicCalendar = tm.Template.OutputProfileCompositionType == OutputProfileCompositionType.ClassicCalendar;

			string outputName = "{0:000}_" + o.DisplayedNumber + ".jpg";

			ArrayList preparedImagesPath = new ArrayList();

			// Lines and then their page images are visited in position order, the same order
			// GetRTPGadgetFiles uses, so the numbers here match the ids in gadget.xml.
			foreach (OrderLine ol in o.GetOrderLines(new OrderLinePositionComparer()))
			{
				if (isClassicCalendar)
				{
					ArrayList orderPageImages = ol.GetPageImages();

					if (orderPageImages.Count > 1) 
					{
						orderPageImages.Sort(new OrderPageImagePositionComparer());
					}

					foreach (OrderPageImage opi in orderPageImages)
					{
						string path = opi.FilePath;
						// Rendering overwrites the source file at its own path, so the path added
						// next already points to the prepared image.
						PrepareSingleImage(path, ts, opi);

						preparedImagesPath.Add(path);
					}
				}
				else
				{
						// For other compositions each page image file is copied as it is, with no
						// preparation.
						ArrayList orderPageImages = ol.GetPageImages();

						if (orderPageImages.Count > 1) 
						{
							orderPageImages.Sort(new OrderPageImagePositionComparer());
						}

						foreach (OrderPageImage opi in orderPageImages)
						{
							preparedImagesPath.Add(opi.FilePath);
						}
				}
			}

			writer.WriteStartElement("file_list");
			// Numbering starts at 1, e.g. "001_" followed by the displayed number and ".jpg".
			int counter = 1;
			foreach (String imagePath in preparedImagesPath)
			{
				string fileName = string.Format(outputName, counter);
				string fullImagePath = Path.Combine(orderFolder, fileName);
					
				File.Copy(imagePath, fullImagePath, true);

				WriteFileElement(writer, fileName, fileName);

				// A mask with the same base name and ".msk" extension travels with its image: it
				// is copied under the image's new base name and listed as a second file entry
				// whose original_name is the image name.
				string maskPath = Path.ChangeExtension(imagePath, ".msk");
				if (File.Exists(maskPath))
				{
					string dstImageMask = Path.ChangeExtension(fullImagePath, ".msk");
					string dstImageMaskName = Path.GetFileName(dstImageMask);
				
					File.Copy(maskPath, dstImageMask, true);

					WriteFileElement(writer, fileName, dstImageMaskName);
				}

				counter++;
			}

			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		/// <summary>
		/// Book detail: one fixed PDF entry whose copy count is the order quantity, with the book's
		/// format and unit price.
		/// </summary>
		private void WriteBookOrderDetails(XmlTextWriter writer, string orderFolder, Order o)
		{
			writer.WriteStartElement("detail");

			RTPGadgetOrderInfo info = GetGadgetOrderInfo(o);

			writer.WriteElementString("format", info.Format);
			writer.WriteElementString("quantity", Convert.ToString(o.Quantity));
			writer.WriteElementString("price", info.UnitPrice);
			writer.WriteElementString("paper", "Tipografica");
			writer.WriteElementString("envelope_out", "000000000");
			writer.WriteStartElement("file_list");
			writer.WriteStartElement("file");
			writer.WriteElementString("name", "photobook1.pdf");
			writer.WriteElementString("copy", Convert.ToString(o.Quantity));
			writer.WriteEndElement();
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		/// <summary>
		/// Every listed composition file gets rotate "0".
		/// </summary>
		private void WriteFileElement(System.Xml.XmlWriter writer, string originalName, string name)
		{
			writer.WriteStartElement("file");
			writer.WriteElementString("original_name", originalName);
			writer.WriteElementString("name", name);
			writer.WriteElementString("rotate", "0");
			writer.WriteEndElement();
		}
		
		/// <summary>
		/// Renders a page image to its reduced rectangle size, with its angle and the style's fill
		/// rule, and saves it as JPEG over the same path at the configured quality.
		/// </summary>
		private void PrepareSingleImage(string path, TemplateStyle ts, OrderPageImage pageImage)
		{
			PageImage pi = pageImage.GetPageImage();
			Rectangle r = pageImage.GetReducedRect();
            using (AtalaImage img = DotImageHelper.PreparePageImage(path, r.Width, r.Height, pi.HasToFillImage(ts), false, pageImage.Angle))
            {
                img.Save(path, new JpegEncoder(Settings.Current.JpegQuality), null);
            }
			
			// Forces a collection after the image is disposed, between successive renders of large
			// images.
			CommonHelper.CollectGC();
		}

        /// <summary>
        /// Builds the gadget.xml file list in the same line and page-image order as
        /// WriteCompositionOrderDetails, with orientation from each page image's own height and
        /// width.
        /// </summary>
        private ArrayList GetRTPGadgetFiles(Order o)
        {
            ArrayList result = new ArrayList();

            foreach (OrderLine ol in o.GetOrderLines(new OrderLinePositionComparer()))
            {
                ArrayList orderPageImages = ol.GetPageImages();

                if (orderPageImages.Count > 1)
                {
                    orderPageImages.Sort(new OrderPageImagePositionComparer());
                }

                foreach (OrderPageImage opi in orderPageImages)
                {
                    string path = opi.FilePath;
                    PageImage pi = opi.GetPageImage();
                    RTPGadgetFile file = new RTPGadgetFile(path, path, 0, pi.Height > pi.Width);
                    result.Add(file);
                }
            }

            return result;

        }

        /// <summary>
        /// An order counts as non-print only when its product is a composition whose template names
        /// this profile's descriptor; checks go PhotoAlbum by exact template name, then Book by
        /// exact group "book", else Composition.
        /// </summary>
        private RTPOrderType GetRTPOrderType(Order o)
        {
            Product p = o.Product;

            if (p != null && p.PrintType == PrintType.Composition)
            {
                TemplateManager tm = p.GetTemplateManager();
                if (tm != null && CommonHelper.IsValidString(tm.Template.OutputProfile))
                {
                    // Reads the descriptor through the first order line's output profile, so an
                    // order with no lines throws here once its template passes the checks above.
                    OrderLine ol = (OrderLine)o.OrderLines[0];
                    string descriptorId = ol.ProductOutputProfile.OutputProfile.OutputProfileType.OutputProfileDescriptor.UniqueId;
                    if (string.Compare(tm.Template.OutputProfile, descriptorId, true) == 0)
                    {
                        if (tm.Template.Name.Equals("PhotoAlbum"))
                        {
                            return RTPOrderType.PhotoAlbum;
                        }
                        else if (tm.Template.Group == "book")
                        {
                            return RTPOrderType.Book;
                        }
                        else
                        {
                            return RTPOrderType.Composition;
                        }
                    }
                }
            }

            // A null product, a non-composition product, a missing template manager or a template
            // bound to another descriptor all fall back to Print.
            return RTPOrderType.Print;
        }

		/// <summary>
		/// Joins the order name and an optional phone line, then trims, e.g. name "N" with phone
		/// "5" gives "N \r\nTel. 5"; with an empty name the result is "Tel. 5", and with no phone
		/// just "N".
		/// </summary>
		private string GetEndUser(Order o)
		{
			string phone = String.Empty;

			if (CommonHelper.IsValidString(o.PhoneNumber)) 
			{
				phone = "\r\nTel. " + o.PhoneNumber;
			}

            string endUser = o.OrderName + " " + phone;

            return endUser.Trim();
		}

		/// <summary>
		/// Writes the composition's gadget.xml in ISO-8859-1: customer block, order values and a
		/// numbered file list built from GetRTPGadgetFiles.
		/// </summary>
		private void CreateGadgetXml(Order o, string orderFolder, string filePath, RTPGadgetOrderInfo gadgetOrderInfo)
		{
			XmlTextWriter writer = new XmlTextWriter(filePath, System.Text.Encoding.GetEncoding("ISO-8859-1"));
			try
			{
				writer.Formatting = Formatting.Indented;
				writer.Indentation = 2;
		
				writer.WriteStartDocument();
				
				// The inner finally closes the document even when writing fails, and the outer one
				// always releases the file.
				try
				{
					writer.WriteStartElement("gadget");
				
					WriteCustomerInfo(writer);
						
					writer.WriteStartElement("order_info");
					writer.WriteElementString("number", gadgetOrderInfo.Number);
					writer.WriteElementString("user", gadgetOrderInfo.User);
					writer.WriteElementString("product", gadgetOrderInfo.Product);
					writer.WriteElementString("color", gadgetOrderInfo.Color);
					writer.WriteElementString("size", gadgetOrderInfo.Size);
					writer.WriteElementString("graphics", gadgetOrderInfo.Graphics);
					writer.WriteElementString("effect", gadgetOrderInfo.Effect);
					writer.WriteElementString("paper", gadgetOrderInfo.Paper);
					writer.WriteElementString("text", gadgetOrderInfo.Text);
					writer.WriteElementString("quantity", gadgetOrderInfo.Quantity);
					writer.WriteElementString("price", gadgetOrderInfo.Price);
					writer.WriteElementString("mode", gadgetOrderInfo.Mode);
					// The "back" element repeats the mode value.
					writer.WriteElementString("back", gadgetOrderInfo.Mode);
					writer.WriteEndElement();

					writer.WriteStartElement("files");
					ArrayList files = GetRTPGadgetFiles(o);

					int counter = 0;
					foreach (RTPGadgetFile f in files)
					{
						counter++;

						// Same naming as the copied images, so entry id 3 names "003_" followed by
						// the displayed number and ".jpg".
						string outputName = "{0:000}_" + o.DisplayedNumber + ".jpg";
						string filename = String.Format(outputName, counter);
						writer.WriteStartElement("file");
						writer.WriteAttributeString("id", counter.ToString());
						writer.WriteElementString("name", filename);
						writer.WriteElementString("originalName", filename);
						writer.WriteElementString("rotate", Convert.ToString(f.Rotate));
						writer.WriteElementString("orientation", f.Orientation);
						writer.WriteEndElement();
					}
					writer.WriteEndElement();

					writer.WriteEndElement();
				}
				finally
				{
					writer.WriteEndDocument();
				}
			}
			finally
			{
				writer.Close();
			}
		}

		/// <summary>
		/// Photo album export: writes an EP5 order.xml in UTF-8 into a new order folder, composes
		/// the album file under products/photoalbum, then records the order in the orders INI file.
		/// Loads the order itself and does not check it for null.
		/// </summary>
		public void ExportPhotoAlbumOrder(Session session, string orderId)
		{
			Order o = session.GetObjectByKey(typeof(Order), new Guid(orderId)) as Order;
			
			// order folder is based on date, order name and number
			string orderName = GetOrderFolderName(o);
			string orderFolder = Path.Combine(this.baseOrderFolder, orderName);
			CommonHelper.CreateDirectoryIfNeed(orderFolder);

			OrderLine ol = o.OrderLines[0] as OrderLine;
			string paper = GetPaper(ol);

            // create descriptor
            string xmlPath = Path.Combine(orderFolder, "order.xml");
            XmlTextWriter writer = new XmlTextWriter(xmlPath, Encoding.UTF8);
            try
            {
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 2;

                writer.WriteStartDocument();
                try
                {
                    writer.WriteStartElement("order");
                    writer.WriteAttributeString("type", "EP5");
                    writer.WriteAttributeString("version", "1");
                    // Namespace declarations are written as plain attributes so the root carries
                    // the service's schema namespace and location.
                    writer.WriteAttributeString("xmlns", "http://www.calmelio.com/xml/easyprint_order");
                    writer.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    writer.WriteAttributeString("xsi:schemaLocation", "http://www.calmelio.com/xml/easyprint_order easyprint_order.xsd");

                    writer.WriteElementString("id", o.DisplayedNumber);
                    writer.WriteElementString("revision", "1");
                    // Order date with its UTC offset, e.g. a date followed by "T", the time and
                    // "+01:00".
                    writer.WriteElementString("date", o.OrderDate.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'sszzz"));

                    writer.WriteStartElement("software");
                    writer.WriteAttributeString("version", GetClientVersion());
                    writer.WriteString("Diland");
                    writer.WriteEndElement();

                    writer.WriteStartElement("customer");
                    writer.WriteAttributeString("group", this.group);
                    writer.WriteAttributeString("number", this.number);
                    writer.WriteString(this.shopName);
                    writer.WriteEndElement();

                    writer.WriteElementString("endUser", GetEndUser(o));

                    NumberFormatInfo nfi = new NumberFormatInfo();
                    nfi.NumberDecimalDigits = 2;
                    nfi.NumberDecimalSeparator = ".";

                    // Unit price in "N" format with the default group separator kept, so 1234.5
                    // becomes "1,234.50"; a zero quantity throws.
                    decimal price = o.TotalPrice / Convert.ToDecimal(o.Quantity);
                    string unitPrice = price.ToString("N", nfi);

                    writer.WriteStartElement("detail");
                    writer.WriteStartElement("product");
                    writer.WriteAttributeString("id", "photoalbum");
                    writer.WriteAttributeString("quantity", o.Quantity.ToString());
                    writer.WriteStartElement("price");
                    writer.WriteAttributeString("quantity", o.Quantity.ToString());
                    writer.WriteString(unitPrice);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                finally
                {
                    writer.WriteEndDocument();
                }
            }
            finally
            {
                writer.Close();
            }

			string photoalbumFolder = CommonHelper.CombinePaths(orderFolder, "products", "photoalbum");
			CommonHelper.CreateDirectoryIfNeed(photoalbumFolder);

			// create composition file
			OrderComposer composer = new OrderComposer(o, o.Product);
			// The composer writes the album file into the photoalbum folder using the shop name
			// and the first line's paper.
			composer.ComposeToPhotoAlbumFile(photoalbumFolder, this.shopName, paper);

			// update Orders file
			IniReader iniReader = o.UpdateOrdersFile(baseOrderFolder, orderName, true);
			iniReader.Write(orderName, "RTPStartOrderNumber", this.startNumber);
			iniReader.Write(orderName, "RTPOrderNumberPattern", this.orderNumberPattern);
		}
		
		/// <summary>
		/// Main export entry: loads the order, sends photo albums to ExportPhotoAlbumOrder,
		/// otherwise writes the per-type descriptor and its files, adds gadget.xml for
		/// compositions, encrypts the folder's images and updates the INI file. A missing order
		/// makes it do nothing.
		/// </summary>
		public override void ExportOrder(Session session, string orderId)
		{
			Order o = session.GetObjectByKey(typeof(Order), new Guid(orderId)) as Order;
			if (o != null)
			{
                RTPOrderType orderType = GetRTPOrderType(o);

                if (orderType == RTPOrderType.PhotoAlbum)
                {
                    ExportPhotoAlbumOrder(session, orderId);
                    return;
                }
				// order folder is based on date, order name and number
				string orderName = GetOrderFolderName(o);
				string orderFolder = Path.Combine(this.baseOrderFolder, orderName);
				CommonHelper.CreateDirectoryIfNeed(orderFolder);

				OrderLine ol = o.OrderLines[0] as OrderLine;
	
				string orderDescriptorFileName = GetOrderDescriptorFileName(orderType);
				string xmlPath = Path.Combine(orderFolder, orderDescriptorFileName);

				// Unlike the photo album descriptor, this one is written in ISO-8859-1.
				XmlTextWriter writer = new XmlTextWriter(xmlPath, System.Text.Encoding.GetEncoding("ISO-8859-1"));
				try
				{
					writer.Formatting = Formatting.Indented;
					writer.Indentation = 2;
			
					writer.WriteStartDocument();
					
					try
					{
						writer.WriteStartElement("order");
						// file type
						writer.WriteAttributeString("type","EP4");	// it means that is a printer order

						// client info
						string version = GetClientVersion();
						string date = GetClientDate();
						writer.WriteStartElement("client_info");
						writer.WriteElementString("name", "DiLand");
						writer.WriteElementString("version", version);
						writer.WriteElementString("date", date);
						writer.WriteEndElement();

						// order_info
						writer.WriteStartElement("order_info");

						// A fresh DateTimeFormatInfo uses the invariant separators, so the date is
						// always written with "/" and the time with "." whatever the machine
						// culture.
						DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
						string strDate = o.OrderDate.ToString("dd/MM/yyyy", dtfi);
						string strTime = o.OrderDate.ToString("HH.mm.ss", dtfi);

						// creation_date e creation_time
						writer.WriteElementString("creation_date", strDate);
						writer.WriteElementString("creation_time", strTime);
						// building_date e building_time
						writer.WriteElementString("building_date", strDate);
						writer.WriteElementString("building_time", strTime);
						// enduser
						writer.WriteElementString("enduser", GetEndUser(o));
						// order_number
						writer.WriteElementString("order_number", o.DisplayedNumber);

						switch (orderType)
						{
							case RTPOrderType.Composition:
							{
								RTPGadgetOrderInfo gadgetOrderInfo = GetGadgetOrderInfo(o);
								WriteCompositionOrderInfo(writer, o, gadgetOrderInfo);
								break;
							}
							case RTPOrderType.Book:
							{
								RTPGadgetOrderInfo bookOrderInfo = GetGadgetOrderInfo(o);
								WriteBookOrderInfo(writer, o, bookOrderInfo);
								break;
							}
							default:
							{
								WritePrintsOrderInfo(writer, o);
								break;
							}
						}
						writer.WriteEndElement();//!order_info

						// customer
						WriteCustomerInfo(writer);

						// order_details
						writer.WriteStartElement("order_details");
						switch (orderType)
						{
							case RTPOrderType.Composition:
							{
								WriteCompositionOrderDetails(writer, orderFolder, o);
								break;
							}
							case RTPOrderType.Book:
							{
								// The book is composed into the order folder before its detail
								// block is written.
								OrderComposer composer = new OrderComposer(o, o.Product);
								composer.ComposeToFile(orderFolder);
								WriteBookOrderDetails(writer, orderFolder, o);
								break;
							}
							default:
							{
								WritePrintsOrderDetails(writer, orderFolder, o);
								break;
							}
						}
						writer.WriteEndElement();//!order_details
						
						writer.WriteEndElement();//!order
					}
					finally
					{
						writer.WriteEndDocument();
					}
				}
				finally
				{
					writer.Close();
				}

				// Written only after the main descriptor is closed, with a fresh
				// GetGadgetOrderInfo call giving the same values as the order_info block.
				if (orderType == RTPOrderType.Composition)
				{
					// the gadget descriptor is also written as a separate file
					string gadgetXmlPath = Path.Combine(orderFolder, "gadget.xml");
					
					RTPGadgetOrderInfo gadgetOrderInfo = GetGadgetOrderInfo(o);
					CreateGadgetXml(o, orderFolder, gadgetXmlPath, gadgetOrderInfo);
				}

				// Runs last among the file steps, after every image and mask has been copied into
				// the folder.
				CommonHelper.EncryptImagesDirectory(orderFolder);
				
				// Update Orders file
				IniReader iniReader = o.UpdateOrdersFile(baseOrderFolder, orderName, true);
				iniReader.Write(orderName, "RTPStartOrderNumber", this.startNumber);
				iniReader.Write(orderName, "RTPOrderNumberPattern", this.orderNumberPattern);
			}
		}

		/// <summary>
		/// Returns order number to be displayed.
		/// </summary>
		public override string GetDisplayedNumber(int orderNumber)
		{
			// Ignores the incoming number and returns a newly formatted RTP number each time it is
			// called.
			return GetNewOrderNumber();
		}

		/// <summary>
		/// Fixed list of 33 sizes, each offered twice, as paper type 0 "Lucida" and type 1 "Opaca",
		/// giving 66 products; the path argument is not used.
		/// </summary>
		public override ProfileProductInfo[] GetProfileProducts(string path)
		{
			ArrayList info = new ArrayList();
			info.Add(new RTPProductInfo("7.5x10", 75, 100));
			info.Add(new RTPProductInfo("10x00", "10x", 100, 0));
			info.Add(new RTPProductInfo("10x13.33", 100, 133));
			info.Add(new RTPProductInfo("10x15", 100, 150));
			info.Add(new RTPProductInfo("12x00", "12x", 120, 0));
			info.Add(new RTPProductInfo("12x16", 120, 160));
			info.Add(new RTPProductInfo("12x18", 120, 180));
			info.Add(new RTPProductInfo("13x00", "13x", 130, 0));
			info.Add(new RTPProductInfo("13x17.33", 130, 173));
			info.Add(new RTPProductInfo("13x19.5", 130, 195));
			info.Add(new RTPProductInfo("15x20", 150, 200));
			info.Add(new RTPProductInfo("15x22.5", 150, 225));
			info.Add(new RTPProductInfo("20x20", 200, 200));
			info.Add(new RTPProductInfo("20x25", 200, 250));
			info.Add(new RTPProductInfo("20x30", 200, 300));
			info.Add(new RTPProductInfo("24x24", 240, 240));
			info.Add(new RTPProductInfo("24x30", 240, 300));
			info.Add(new RTPProductInfo("24x36", 240, 360));
			info.Add(new RTPProductInfo("30x30", 300, 300));
			info.Add(new RTPProductInfo("30x40", 300, 400));
			info.Add(new RTPProductInfo("30x45", 300, 450));
			info.Add(new RTPProductInfo("30x60", 300, 600));
			info.Add(new RTPProductInfo("35x35", 350, 350));
			info.Add(new RTPProductInfo("35x50", 350, 500));
			info.Add(new RTPProductInfo("35x70", 350, 700));
			info.Add(new RTPProductInfo("40x40", 400, 400));
			info.Add(new RTPProductInfo("40x50", 400, 500));
			info.Add(new RTPProductInfo("40x60", 400, 600));
			info.Add(new RTPProductInfo("40x80", 400, 800));
			info.Add(new RTPProductInfo("50x50", 500, 500));
			info.Add(new RTPProductInfo("50x60", 500, 600));
			info.Add(new RTPProductInfo("50x70", 500, 700));
			info.Add(new RTPProductInfo("50x75", 500, 750));

			ArrayList result = new ArrayList();
			foreach (RTPProductInfo rtpProduct in info)
			{
				// E.g. "10x00" yields "10x Lucida" and "10x Opaca", both with format code "10x00",
				// height 100 and width 0.
				result.Add(ConvertToProfileProductInfo(rtpProduct.Format + " Lucida", rtpProduct.Code, 0, rtpProduct.Height, rtpProduct.Width));
				result.Add(ConvertToProfileProductInfo(rtpProduct.Format + " Opaca", rtpProduct.Code, 1, rtpProduct.Height, rtpProduct.Width));
			}

			return (ProfileProductInfo[]) result.ToArray(typeof(ProfileProductInfo));
		}

		public override bool PrintNow()
		{
			// Orders from this profile are not printed immediately; they are exported.
			return false;
		}

		public override bool SupportsMultiProduct()
		{
			// One order may mix several products, which WritePrintsOrderDetails handles by
			// grouping lines per product.
			return true;
		}

		public override int DefaultPrintType()
		{
			return 2;
		}

		public override Size GetVariableMaxSize()
		{
			return new Size(2, 3);
		}
	}
}
