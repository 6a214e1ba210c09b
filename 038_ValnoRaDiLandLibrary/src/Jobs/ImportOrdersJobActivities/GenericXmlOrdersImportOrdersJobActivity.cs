/*
 * Imports order folders whose name ends in .COM and that hold an Order.xml describing lines and
 * pages. AcceptOrderDirectory filters folders by reading that XML. ImportOrderDirectory builds a
 * completed Order with one OrderLine per Line element and one image per Page element, copying each
 * page file into the order's images directory. Both the source and destination path of every page
 * are checked by EnsureFileInsideDirectory before copying, and a missing or unknown product stops
 * the import with an exception.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.Imaging;
using System.Windows;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Jobs.ImportOrdersJobActivities
{
	class GenericXmlOrdersImportOrdersJobActivity : OrderDirectoryImportOrdersJobActivity
	{
		#region Overrides

		protected override bool AcceptOrderDirectory(DirectoryInfoEx directory)
		{
			// Accepts a folder only when Order.xml has at least one Line and at least one Page
			// element at any depth; a folder without the file, or with either element missing, is
			// rejected.
			if (directory.Extension.Equals(".COM", StringComparison.OrdinalIgnoreCase) == true)
			{
				var orderFile = directory.GetChildFile("Order.xml");
				if (orderFile.Exists == true)
				{
					var document = XDocument.Load(orderFile.FullName);
					return document.Descendants("Line").Any() && document.Descendants("Page").Any();
				}
			}
			return false;
		}

		protected override Order ImportOrderDirectory(Session session, DirectoryInfoEx directory)
		{
			var orderFile = directory.GetChildFile("Order.xml");
			var document = XDocument.Load(orderFile.FullName);
			var result = new Order(session) { PriceList = Settings.GetSettings(session).DefaultPriceList, Status = OrderStatus.Completed, MediaInput = "GenericXml" };
			// Elements on an XDocument yields only the root, so this loop runs once when the root
			// is named Order and not at all otherwise.
			foreach (var xOrder in document.Elements("Order"))
			{
				var rawNumber = xOrder.GetAttributeValueOrDefault("Number", string.Empty);
				int intNumber;
				// A non-numeric value such as "A-17" is kept in RawNumber, and the attribute is
				// replaced by a generated number before SetPropertiesFromXElement reads it; an
				// empty or missing attribute also fails the parse.
				if (int.TryParse(rawNumber, out intNumber) == false)
				{
					result.RawNumber = rawNumber;
					xOrder.SetAttributeValue("Number", DomainHelper.GenerateNewOrderNumber());
				}
				result.SetPropertiesFromXElement(xOrder);
				foreach (var xLine in xOrder.Elements("Line"))
				{
					var xProduct = xLine.GetAttributeValueOrDefault<string>("Product", string.Empty);
					if (StringUtils.IsNullOrEmpty(xProduct) == true)
					{
						throw new ApplicationException("Prodotto non specificato");
					}
					// The product attribute is matched by alias; an empty or unmatched value
					// aborts the whole import.
					var product = DomainHelper.FindProductByAlias(session, xProduct);
					if (product == null)
					{
						throw new ApplicationException("Il prodotto con codice " + xProduct + " non è stato trovato!");
					}

					PaperType paperType;
					// A missing or unparsable PaperType falls back to the first paper type the
					// product offers.
					if (Enum.TryParse(xLine.GetAttributeValueOrDefault("PaperType", string.Empty), out paperType) == false)
					{
						paperType = product.GetPaperTypes().First();
					}

					var line = new OrderLine(session) { Position = DomainHelper.GetNewOrderLinePriority(), OriginalOrderNumber = result.Number, 
						Product = product, OutputProfileChannel = product.DefaultOutputProfileChannel, PaperType = paperType };
					result.Lines.Add(line);
					var index = 0;
					foreach (var xImage in xLine.Elements("Page"))
					{
						var rawFileName = xImage.Attribute("FileName").Value;
						// The stored name always gets a .jpg extension, so "p1.png" becomes
						// "p1.jpg", while the source is still read under its original name.
						var fileName = System.IO.Path.ChangeExtension(rawFileName, ".jpg");
						var fromFile = directory.GetChildFile(rawFileName);
						var toFile = result.FullImagesDirectory.GetChildFile(fileName);
						EnsureFileInsideDirectory(directory.FullName, fromFile.FullName, rawFileName);
						EnsureFileInsideDirectory(result.FullImagesDirectory.FullName, toFile.FullName, rawFileName);
						fromFile.CopyThroughtTo(toFile.FullName);
						var size = ImagingUtils.GetImageSizeInPixel(toFile.FullName);
						// UniformToFill defaults to true and becomes ApplyCrop. The crop rectangle
						// is left at zero with IsDefaultCropChanged set, and Position counts pages
						// from 0 within each line.
						var uniformToFill = xImage.GetAttributeValueOrDefault<bool>("UniformToFill", true);
						var image = new OrderImageOrderLineImage(session) 
						{ 
							OriginalFileName = xImage.GetAttributeValueOrDefault("OriginalFileName", rawFileName), 
							Quantity = xImage.GetAttributeValueOrDefault<int>("Quantity", 1), 
							FileName = fileName, 
							Width = (int)size.Width,
							Height = (int)size.Height,
							ApplyCrop = uniformToFill,
							CropX = 0,
							CropY = 0,
							CropWidth = 0,
							CropHeight = 0,
							IsDefaultCropChanged = true,
							Position = index++
						};
						line.Images.Add(image);
					}					
				}
			}
			return result;
		}

		#endregion

		#region Helpers

		private static void EnsureFileInsideDirectory(string directoryPath, string filePath, string rawFileName)
		{
			// The base path ends in exactly one separator, so "C:\In\A.COM2\x.jpg" is not taken as
			// inside "C:\In\A.COM". A raw name like "..\x.jpg" resolves outside and throws; case
			// is ignored in the comparison.
			var basePath = System.IO.Path.GetFullPath(directoryPath).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
			var fullPath = System.IO.Path.GetFullPath(filePath);
			if (fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) == false)
			{
				throw new ApplicationException("Nome file non valido: " + rawFileName);
			}
		}

		#endregion
	}
}
