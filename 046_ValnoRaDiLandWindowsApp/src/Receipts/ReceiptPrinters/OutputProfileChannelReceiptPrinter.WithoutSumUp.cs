/*
 * Renders order receipts from XAML templates into PNG images and submits each one as a system
 * order on an output profile channel, so receipts pass through the normal order processing and
 * printer queue. A public print method hands PrintReceipt a template name and a callback.
 * PrintReceipt makes sure the work runs on an STA thread, and DoPrintReceipt loads the template
 * under a lock shared by all instances and lets the callback fill it. PrintElement then translates
 * the placeholder texts, sizes and renders the panel, and commits the order.
 */
namespace ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Markup;
	using System.Xml.Linq;

	using BarcodeLib;

	using DevExpress.Xpo;

	using ValnoRa.Base;
	using ValnoRa.Base.Collections;
	using ValnoRa.Base.Imaging;
	using ValnoRa.Base.IO;
	using ValnoRa.Base.Logging;
	using ValnoRa.Base.Printing;
	using ValnoRa.DiLand.Library.Components;
	using ValnoRa.DiLand.Library.Domain;
	using ValnoRa.DiLand.Library.Jobs;
	using ValnoRa.Base.Configuration;
	using ValnoRa.Base.Utils;
	using ValnoRa.Base.WindowsApp;
	using ValnoRa.Base.Workers;

	/// <summary>
	/// Receipt printer that prints receipts to an output profile channel.
	/// </summary>
	internal class OutputProfileChannelReceiptPrinter : IReceiptPrinter
	{
		#region ENUMS
		/// <summary>
		/// Selects what BuildOrderReceipt adds beyond the common rows: OrderSummary adds EAN images
		/// per line and an optional QR code, UnlockByBarcode shows the barcode container, and
		/// UnlockByCode shows a barcode plus the unlock code text.
		/// </summary>
		private enum OrderReceiptType
		{
			OrderSummary,
			UnlockByBarcode,
			UnlockByCode
		}
		#endregion

		#region COSTANTS
		/// <summary>
		/// Static, so all instances share it: template loading, building and order creation in
		/// DoPrintReceipt run one receipt at a time across every printer.
		/// </summary>
		private static readonly object locker = new object();
		#endregion

		#region ATTRIBUTES
		private readonly string language;
		private readonly Logger logger;
		private readonly int outputProfileChannelKey;
		/// <summary>
		/// Holds the XAML templates; Translate reads Texts.txt from this directory's parent.
		/// </summary>
		private readonly DirectoryInfoEx receiptsDirectory;
		/// <summary>
		/// Supplies the temporary files for barcode and QR images over this printer's lifetime;
		/// PrintElement uses its own separate context for the rendered receipt.
		/// </summary>
		private readonly TemporaryContext temporaryContext = new TemporaryContext();
		#endregion

		#region PUBLIC STUFF METHODS

		#region CONSTRUCTORS

		public OutputProfileChannelReceiptPrinter(int outputProfileChannelKey, string receiptsDirectory, string language)
		{
			this.outputProfileChannelKey = outputProfileChannelKey;
			this.receiptsDirectory = new DirectoryInfoEx(receiptsDirectory, true);
			this.language = language;
			this.logger = LogManager.GetLogger(this, LoggerInformation.TechnicalUser);
		}

		#endregion

		#region IReceiptPrinter Members

		public void PrintOrderEnvelopeReceipt(ReceiptParameters receiptParameters, string orderEnvelopeElement)
		{

		}

		public void PrintOrderProcessConfirmationReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
		{
		}

		public void PrintOrderProcessUnlockBarcodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
		{
			// All three order receipt kinds use Generic.xaml and differ only in the
			// OrderReceiptType passed to BuildOrderReceipt.
			this.PrintReceipt("Generic.xaml", grid => this.BuildOrderReceipt(grid, receiptParameters, orderReceiptElement, OrderReceiptType.UnlockByBarcode));
		}

		public void PrintOrderProcessUnlockCodeReceipt(ReceiptParameters receiptParameters, string orderReceiptElement, decimal price)
		{
			this.PrintReceipt("Generic.xaml", grid => this.BuildOrderReceipt(grid, receiptParameters, orderReceiptElement, OrderReceiptType.UnlockByCode));
		}

		public void PrintOrderSummaryReceipt(ReceiptParameters receiptParameters, string orderReceiptElement)
		{
			this.PrintReceipt("Generic.xaml", grid => this.BuildOrderReceipt(grid, receiptParameters, orderReceiptElement, OrderReceiptType.OrderSummary));
		}

		/// <summary>
		/// WPF elements need an STA thread. On an STA caller the receipt is printed synchronously
		/// and exceptions propagate. On any other caller a background STA thread does the work,
		/// this method returns at once, and exceptions are only logged.
		/// </summary>
		public void PrintReceipt(string fileName, Action<Grid> buildReceiptElement)
		{
			if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
			{
				this.DoPrintReceipt(fileName, buildReceiptElement);
			}
			else
			{
				var thread = new Thread(() =>
				                        	{
				                        		try
				                        		{
				                        			this.DoPrintReceipt(fileName, buildReceiptElement);
				                        		}
				                        		catch(Exception exception)
				                        		{
				                        			LogManager.GetLogger(this, LoggerInformation.TechnicalUser).Error(exception);
				                        		}
				                        	})
				                	{ IsBackground = true };
				// Must be set before Start, because the apartment state can't be changed once the
				// thread runs.
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
			}
		}

		public void PrintTestReceipt(ReceiptParameters receiptParameters)
		{
			// The empty callback leaves Test.xaml as loaded, so only the translation, sizing and
			// rendering in PrintElement apply.
			this.PrintReceipt("Test.xaml", grid => { });
		}

		#endregion

		#endregion

		#region PRIVATE STUFF METHODS

		/// <summary>
		/// Places the text in the given column of the grid's last row, so the caller must add a
		/// RowDefinition first; with no rows the row index would be -1. Right alignment is used for
		/// the numeric columns.
		/// </summary>
		private void AddText(Grid grid, string text, int column, bool alignOnRight)
		{
			var textBlock = new TextBlock(){ Text=text, Padding=new Thickness(5) };
			grid.Children.Add(textBlock);
			Grid.SetColumn(textBlock, column);
			Grid.SetRow(textBlock, grid.RowDefinitions.Count - 1);
			if(alignOnRight)
			{
				textBlock.HorizontalAlignment = HorizontalAlignment.Right;
			}
		}

		/// <summary>
		/// Fills a Generic.xaml grid from the receipt parameters and an order XML element. Named
		/// parts are looked up with FindName, so the template must define them. Header, totals and
		/// info rows are two-column key/value rows whose S_ keys are placeholders that Translate
		/// replaces later. Missing XML attributes fall back to empty strings or 0.
		/// </summary>
		private void BuildOrderReceipt(Grid grid, ReceiptParameters receiptParameters, string orderReceiptElement, OrderReceiptType receiptType)

		{
			Grid genericReceiptInfo = grid.FindName("PART_ReceiptParameters") as Grid;
			Grid detailsGrid = grid.FindName("PART_Grid") as Grid;
			Grid infoDetails = grid.FindName("PART_Details") as Grid;
			Grid totalsGrid = grid.FindName("PART_Totals") as Grid;
			Image qrCodeImage = grid.FindName("QRCodeImage") as Image;
			Image barcodeImage = grid.FindName("BarcodeImage") as Image;
			Image logoImage = grid.FindName("LogoImage") as Image;
			Panel eanCodesPanel = grid.FindName("PART_ProductEanCodes") as Panel;
			TextBlock footer = (TextBlock)grid.FindName("Footer");

			footer.Text = receiptParameters.Footer;

			// The product description takes the remaining width, while the quantity, unit price
			// and price columns size to their content.
			detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
			detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
			detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });


			XElement element = XElement.Parse(orderReceiptElement);
			string solnovexbarcode = element.GetAttributeValueOrDefault("SolnovexBarcode", String.Empty);
			bool solnovex = StringUtils.HasContent(solnovexbarcode);
			String barcode = element.GetAttributeValueOrDefault("Barcode", String.Empty);
			String unlockCode = element.GetAttributeValueOrDefault("UnlockCode", String.Empty);
			String number = element.GetAttributeValueOrDefault("Number", String.Empty);
			String endUserName = element.GetAttributeValueOrDefault("EndUserName", String.Empty);
			String endUserPhone = element.GetAttributeValueOrDefault("EndUserPhone", String.Empty);
			Decimal vatAmount = element.GetAttributeDecimalValueOrDefault("VatAmount", 0);
			Decimal priceWithoutVat = element.GetAttributeDecimalValueOrDefault("PriceWithoutVat", 0);
			Decimal totalPrice = element.GetAttributeDecimalValueOrDefault("Price", 0);

			// Each header line is paired with a single space rather than an empty value, so it
			// passes the emptiness check in PutInfoInGrid and its row is always emitted.
			var genericInfo = new ListWithDuplicates();
			genericInfo.Add(receiptParameters.Title, " ");
			genericInfo.Add(receiptParameters.DescriptionLine1, " ");
			genericInfo.Add(receiptParameters.DescriptionLine2, " ");
			PutInfoInGrid(genericInfo, genericReceiptInfo);

			var details = new ListWithDuplicates();
			// The VAT breakdown rows appear only when the VAT amount is positive, but the total
			// row is always added. Amounts use the current culture's currency format; under en-US,
			// 12.5 becomes "$12.50".
			if(vatAmount > 0)
			{
				details.Add("S_VatAmount", vatAmount.ToString("C"));
				details.Add("S_PriceWithoutVat", priceWithoutVat.ToString("C"));
			}
			details.Add("S_TotalPrice", totalPrice.ToString("C"));
			PutInfoInGrid(details, totalsGrid);	

			// Date and time are the moment of printing, not values from the XML. PutInfoInGrid
			// drops rows whose value is empty, such as a missing EndUserPhone.
			var info = new ListWithDuplicates();
			info.Add("S_Order", number);
			info.Add("S_Date", DateTime.Now.ToShortDateString());
			info.Add("S_Time", DateTime.Now.ToShortTimeString());
			info.Add("S_Customer", endUserName);
			info.Add("S_Phone", endUserPhone);
			PutInfoInGrid(info, infoDetails);

			// Header row of the product table, again using placeholders for Translate.
			detailsGrid.RowDefinitions.Add(new RowDefinition());
			AddText(detailsGrid, "S_Product", 0, false);
			AddText(detailsGrid, "S_Quantity", 1, true);
			AddText(detailsGrid, "S_UnitPrice", 2, true);
			AddText(detailsGrid, "S_Price", 3, true);

			var logoFile = DiLandApp.Core.FileSystemEntries.ReceiptLogoFile;
			// The logo image stays as the template defines it unless the logo file exists.
			if (logoFile.Exists)
			{
				logoImage.Source = ImagingUtils.GetBitmapImageOrNull(logoFile.FullName, true);
				logoImage.Visibility = Visibility.Visible;
			}

			// Descendants walks the whole subtree, so Envelope and Line elements are found at any
			// depth below the order element.
			foreach (XElement envelope in element.Descendants("Envelope"))
			{
				String orderNumber = envelope.GetAttributeValueOrDefault("Number", String.Empty);
				foreach (XElement line in envelope.Descendants("Line"))
				{
					String category = line.GetAttributeValueOrDefault("Category", String.Empty);
					String product = line.GetAttributeValueOrDefault("Product", String.Empty);
					String productCode = line.GetAttributeValueOrDefault("ProductCode", String.Empty);
					String eanCode = line.GetAttributeValueOrDefault("EanCode", String.Empty);
					String quantity = line.GetAttributeValueOrDefault("Quantity", String.Empty);
					Decimal price = line.GetAttributeDecimalValueOrDefault("Price", 0);
					Decimal unitPrice = line.GetAttributeDecimalValueOrDefault("UnitPrice", 0);
					Decimal shippingCost = line.GetAttributeDecimalValueOrDefault("ShippingCost", 0);

					// EAN images are only for order summaries. The barcode file is generated
					// whenever a code is present, but it is shown only if encoding produced a file
					// and the EanCodes option is on.
					if (StringUtils.HasContent(eanCode) && receiptType==OrderReceiptType.OrderSummary)
					{
						FileInfoEx temporaryFile = this.temporaryContext.GetFile();
						ReceiptPrinterHelper.EncodeBarcodeToFile(eanCode, TYPE.EAN13, temporaryFile.FullName, this.logger);
						if (temporaryFile.Exists && receiptParameters.EanCodes)
						{
							eanCodesPanel.Visibility = Visibility.Visible;
							eanCodesPanel.Children.Add(new Image() { Height = 45, Source = ImagingUtils.GetBitmapImageOrNull(temporaryFile.FullName, true), Margin=new Thickness(0,0,0,2) });
							// The S_Quantity prefix still gets translated, because Translate
							// replaces substrings within the whole text.
							eanCodesPanel.Children.Add(new TextBlock() { HorizontalAlignment = HorizontalAlignment.Center, Text = "S_Quantity: " + quantity.ToString(), FontSize=9, Margin=new Thickness(0,0,0,6) });
						}
					}
					detailsGrid.RowDefinitions.Add(new RowDefinition());
					// Trim removes the joining space when Category is missing, so a product
					// "Prints" yields "Prints" rather than " Prints".
					AddText(detailsGrid, (category + " " + product).Trim(), 0, false);
					AddText(detailsGrid, quantity, 1, true);
					AddText(detailsGrid, unitPrice.ToString("C"), 2, true);
					AddText(detailsGrid, price.ToString("C"), 3, true);
				}
			}

			// Generate QR-code if needed
			if (receiptType == OrderReceiptType.OrderSummary && receiptParameters.QRCode)
			{
				FileInfoEx temporaryFile = this.temporaryContext.GetFile();
				// The QR payload is taken from the raw XML string by the helper, not from the
				// values parsed above.
				String qRCodeData = ReceiptPrinterHelper.GetQRCodeDataFromOrderReceiptElement(orderReceiptElement);
				ReceiptPrinterHelper.EncodeQRCodeToFile(qRCodeData, temporaryFile.FullName, this.logger);
				// The QR image is hidden first and shown only if the encoder wrote the file, so a
				// failed encoding leaves no image on the receipt.
				qrCodeImage.Visibility = Visibility.Collapsed;
				if (temporaryFile.Exists)
				{
					qrCodeImage.Source = ImagingUtils.GetBitmapImageOrNull(temporaryFile.FullName, true);
					qrCodeImage.Visibility = Visibility.Visible;
				}
			}
			// Generate Barcode if needed
			else if (receiptType == OrderReceiptType.UnlockByBarcode)
			{
				FileInfoEx temporaryFile = this.temporaryContext.GetFile();
				ReceiptPrinterHelper.EncodeBarcodeToFile(barcode, TYPE.EAN13, temporaryFile.FullName, this.logger);
				// The Barcode attribute is encoded as EAN-13. Its container becomes visible only
				// when the encoder produced a file, otherwise the receipt prints without it.
				if (temporaryFile.Exists)
				{
					barcodeImage.Source = ImagingUtils.GetBitmapImageOrNull(temporaryFile.FullName, true);
					((FrameworkElement)grid.FindName("UnlockByBarcodeContainer")).Visibility = Visibility.Visible;
				}
			}
			// Generate Barcode if needed
			else if (receiptType == OrderReceiptType.UnlockByCode)
			{
				FileInfoEx temporaryFile = this.temporaryContext.GetFile();
				ReceiptPrinterHelper.EncodeBarcodeToFile(barcode, TYPE.EAN13, temporaryFile.FullName, this.logger);
				// Uses the same barcode as the barcode variant, and additionally fills the unlock
				// code text; both happen only if the image file exists.
				if (temporaryFile.Exists)
				{
					barcodeImage.Source = ImagingUtils.GetBitmapImageOrNull(temporaryFile.FullName, true);
					((FrameworkElement)grid.FindName("UnlockByCodeContainer")).Visibility = Visibility.Visible;
					((TextBlock)grid.FindName("UnlockCode")).Text = unlockCode;
				}
			}
		}

		/// <summary>
		/// Loading, filling and printing all run under the shared lock, so concurrent receipts
		/// can't interleave their templates or orders.
		/// </summary>
		private void DoPrintReceipt(string fileName, Action<Grid> buildReceiptElement)
		{
			Grid element;
			lock (locker)
			{
				element = this.GetElement<Grid>(fileName);
				buildReceiptElement(element);
				this.PrintElement(element);
			}
		}

		/// <summary>
		/// Loads the named XAML file from the receipts directory and closes the stream afterwards.
		/// The cast to T throws if the template's root element is of another type.
		/// </summary>
		private T GetElement<T>(string fileName)
		{
			FileInfoEx file = this.receiptsDirectory.GetChildFile(fileName);
			using(var stream = File.OpenRead(file.FullName))
			{
				return (T) XamlReader.Load(stream);
			}
		}

		/// <summary>
		/// Turns a built receipt into a print job. It translates the texts, renders the panel to a
		/// PNG and wraps the image in a new system order for the configured channel; the order is
		/// processed and committed in one unit of work.
		/// </summary>
		private void PrintElement(Panel receipt)
		{
			Translate(receipt);

			TemporaryContext temporaryContext = new TemporaryContext();
			FileInfoEx image = temporaryContext.GetFile();

			// The order is marked Processed and IsSystem, and gets a freshly generated number and
			// the default price list from the settings.
			Order newOrder;
			using (UnitOfWork unitOfWork = new UnitOfWork())
			{
				newOrder = new Order(unitOfWork);
				newOrder.PriceList = Settings.GetSettings(unitOfWork).DefaultPriceList;
				newOrder.Status = OrderStatus.Processed;
				newOrder.Number = DomainHelper.GenerateNewOrderNumber();
				newOrder.Date = DateTime.Now;
				newOrder.IsSystem = true;

				Order order = newOrder;

				order.FullImagesDirectory.Require();

				OutputProfileChannel channel = unitOfWork.GetObjectByKey<OutputProfileChannel>(this.outputProfileChannelKey);
				OutputProfile outputProfile = channel.OutputProfile;

				// The product is the first print product of the price list whose default channel
				// is the configured one. The order line takes its channel and its first paper type
				// from this product.
				Product product = DomainHelper.GetPrintProducts(unitOfWork, order.PriceList, PhotoSource.Any).FirstOrDefault(x => x.DefaultOutputProfileChannel == channel);
				// The panel's width and height come from the channel's maximum size, adjusted
				// against a 3:2 size.
				Size outputSize = SizeUtils.GetAdjustedSize(new Size((double)channel.MaxWidth, (double)channel.MaxHeight), new Size(3, 2));
				// The white background is set before rendering so the PNG has no transparent
				// areas.
				receipt.Background = Brushes.White;
				receipt.Width = outputSize.Width;
				receipt.Height = outputSize.Height;
				receipt.SaveToFileAsPng(600, 600, image.FullName);
				// The PNG is rendered into the local temporary context and then copied into the
				// order's images directory, where the order line image refers to it by the same
				// file name.
				image.CopyThroughtTo(order.FullImagesDirectory.GetChildFile(image.Name).FullName);
				OrderLine line= new OrderLine(unitOfWork)
				{
					Product = product,
					OutputProfileChannel = product.DefaultOutputProfileChannel,
					PaperType = product.GetPaperTypes().First()
				};

				// The image record stores the rendered PNG's pixel size.
				Size size = ImagingUtils.GetImageSizeInPixel(image.FullName);
				OrderImageOrderLineImage orderLineImage = new OrderImageOrderLineImage(unitOfWork)
				                                          	{
				                                          		FileName = image.Name,
				                                          		Position = 0,
				                                          		OriginalFileName = image.Name,
				                                          		Width = (int)size.Width,
				                                          		Height = (int)size.Height,
				                                          		ApplyCrop = false
				                                          	
				                                          	};
				line.Images.Add(orderLineImage);
				order.Lines.Add(line);
				// Pages are created for the single line before the order is processed and the unit
				// of work is committed.
				product.CreatePages(line, 1, null, CompositionPreparationMode.Normal);
				order.Process();
				unitOfWork.CommitChanges();
			}

			// Both workers are woken after the commit, so the new order is already stored when
			// they run.
			DiLandApp.Core.PrinterQueue.WakeUp();
			DiLandApp.Core.OrderProcessor.WakeUp();
			// The temporary context is disposed only after the image has been copied into the
			// order's directory.
			temporaryContext.Dispose();
		}

		/// <summary>
		/// Adds one row per pair in list order, with the key in column 0 and the value in column 1;
		/// pairs with a null or empty value are skipped.
		/// </summary>
		private void PutInfoInGrid(ListWithDuplicates info, Grid grid)
		{
			foreach (KeyValuePair<string, string> pair in info)
			{
				if (!pair.Value.IsNullOrEmpty())
				{
					grid.RowDefinitions.Add(new RowDefinition());
					AddText(grid, pair.Key, 0, false);
					AddText(grid, pair.Value, 1, false);
				}
			}
		}

		private void Translate(FrameworkElement element)
		{
			// Texts.txt sits next to the receipts directory, not inside it. Without it, texts keep
			// their placeholders.
			FileInfoEx file = this.receiptsDirectory.Parent.GetChildFile("Texts.txt");
			if (file != null && file.Exists)
			{
				var props = new Props(file.FullName);
				// Passes run in order: the configured language, then en, then it, and an empty
				// language is skipped. A key replaced in an earlier pass no longer occurs in the
				// text, so later passes only fill placeholders that the earlier languages lacked.
				foreach (var item in new string[] { this.language, "en", "it" })
				{
					if (!string.IsNullOrEmpty(item))
					{
						// Keys are applied longest first so that S_PriceWithoutVat is replaced
						// before S_Price. In the reverse order it would become the S_Price
						// translation followed by "WithoutVat".
						foreach (TextBlock t in element.GetVisualChildren<TextBlock>())
							foreach (KeyValuePair<string, string> pair in from x in props.GetProperties(item)
																		  orderby x.Key.Length descending
																		  select x)
								if (!string.IsNullOrEmpty(t.Text))
									t.Text = t.Text.Replace(pair.Key, pair.Value);
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Key/value list that keeps insertion order and allows repeated keys, so rows appear
		/// exactly as they were added.
		/// </summary>
		public class ListWithDuplicates : List<KeyValuePair<string, string>>
		{
			#region PUBLIC METHODS

			public void Add(string key, string value)
			{
				var kp = new KeyValuePair<string, string>(key, value);
				Add(kp);
			}

			#endregion
		}
	}
}
