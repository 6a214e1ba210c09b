/*
 * Renders each order line's composed pages into PDF files for an order envelope and defines the
 * size channels those pages can use. GetProcessJob hands the resolved destination directory to
 * PdfDocumentProcessOrderEnvelopeJob. That job's CreateOrderDirectory walks the sorted order
 * lines, has ConvertToPdf write PDFs into a temporary work directory, then copies the files into a
 * dated per-envelope folder. The OneFilePerPage and PhotoBookCoverOnSeparateFile settings, kept as
 * custom properties, choose between one PDF per line, a cover file plus a body file, or one PDF
 * per page.
 */
using DevExpress.Xpo;
using System;
using System.Linq;

using System.IO;
using System.Collections.Generic;
using System.Windows;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Domain.Products;


using iTextSharp.text.pdf;
using iTextSharp.text;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PdfDocument
{
	/// <summary>
	/// Output profile whose channels are PdfDocumentOutputProfileChannel instances and whose
	/// processing job is PdfDocumentProcessOrderEnvelopeJob.
	/// </summary>
	[MapInheritance(MapInheritanceType.ParentTable)]
	[CreableType("PDF")]
	public class PdfDocumentOutputProfile : MinilabOutputProfile
	{
		public PdfDocumentOutputProfile(Session session)
			: base(session)
		{ }

		public override bool ComposeAllPagesBeforeProcess
		{
			get { return true; }
		}

		[DomainField("S_Config_OutputProfiles_Pdf_OneFilePerPage", DomainFieldType.Boolean, ImplementationDate = "2020-02")]
		[NonPersistent]
		public bool OneFilePerPage
		{
			// Kept through the custom-property helpers rather than a mapped column (it is
			// NonPersistent), and reads as false until a value has been set.
			get { return GetCustomPropertyValue<bool>("OneFilePerPage", false); }
			set { SetCustomPropertyValue("OneFilePerPage", value); }
		}

		[DomainField("S_Config_OutputProfiles_Pdf_PhotoBookCoverOnSeparateFile", DomainFieldType.Boolean, ImplementationDate = "2020-03")]
		[NonPersistent]
		public bool PhotoBookCoverOnSeparateFile
		{
			// Only has an effect when OneFilePerPage is false and the line's product is a
			// QuickBookProduct.
			get { return GetCustomPropertyValue<bool>("PhotoBookCoverOnSeparateFile", false); }
			set { SetCustomPropertyValue("PhotoBookCoverOnSeparateFile", value); }
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
			// Defaults for a newly created profile: the name, a "Pdf" folder under the system
			// drive root, and the full channel set below.
			Name = "PDF";
			Destination = Path.Combine(PathUtils.SystemDriveRoot, "Pdf");
			GenerateChannels(null);
		}

		public override bool ApplyWhiteBorders()
		{
			return true;
		}

		public override bool CanEnlarge()
		{
			return false;
		}

		public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
		{
			return true;
		}

		public override bool CanReduce()
		{
			return true;
		}

		public override void GenerateChannels(FileInfoEx file)
		{
			base.GenerateChannels(file);

			// The six-argument constructor takes min height, max height, min width, max width in
			// that order, so "Var" accepts 9 to 999 mm in both directions.
			GenerateChannel("Var", (s) => new PdfDocumentOutputProfileChannel(s, true, 9, 999, 9, 999));

			// The two-argument constructor takes height first, so A4 is 297 mm high and 210 mm
			// wide, with min equal to max.
			GenerateChannel("A0", (s) => new PdfDocumentOutputProfileChannel(s, 1189.0, 841.0));
			GenerateChannel("A1", (s) => new PdfDocumentOutputProfileChannel(s, 841.0, 594.0));
			GenerateChannel("A2", (s) => new PdfDocumentOutputProfileChannel(s, 594.0, 420.0));
			GenerateChannel("A3", (s) => new PdfDocumentOutputProfileChannel(s, 420.0, 297.0));
			GenerateChannel("A4", (s) => new PdfDocumentOutputProfileChannel(s, 297.0, 210.0));
			GenerateChannel("A5", (s) => new PdfDocumentOutputProfileChannel(s, 210.0, 148.0));
			GenerateChannel("A6", (s) => new PdfDocumentOutputProfileChannel(s, 148.0, 105.0));
			GenerateChannel("A7", (s) => new PdfDocumentOutputProfileChannel(s, 105.0, 74.0));
			GenerateChannel("A8", (s) => new PdfDocumentOutputProfileChannel(s, 74.0, 52.0));

			// Variable height with fixed... read by argument order: "10x" fixes height at 100 mm
			// and lets width range from 100 to 200 mm; the others double the same way.
			GenerateChannel("10x", (s) => new PdfDocumentOutputProfileChannel(s, true, 100, 100, 100, 200));
			GenerateChannel("12x", (s) => new PdfDocumentOutputProfileChannel(s, true, 120, 120, 120, 240));
			GenerateChannel("13x", (s) => new PdfDocumentOutputProfileChannel(s, true, 130, 130, 130, 260));
			GenerateChannel("15x", (s) => new PdfDocumentOutputProfileChannel(s, true, 150, 150, 150, 300));
			GenerateChannel("20x", (s) => new PdfDocumentOutputProfileChannel(s, true, 200, 200, 200, 400));
			GenerateChannel("30x", (s) => new PdfDocumentOutputProfileChannel(s, true, 300, 300, 300, 600));

			// Channel names give centimetres and the arguments millimetres, height first: "7,5x10"
			// becomes 75 mm high by 100 mm wide.
			GenerateChannel("7,5x10", (s) => new PdfDocumentOutputProfileChannel(s, 75, 100));
			GenerateChannel("10x13", (s) => new PdfDocumentOutputProfileChannel(s, 100, 130));
			GenerateChannel("10x15", (s) => new PdfDocumentOutputProfileChannel(s, 100, 150));
			GenerateChannel("11x15", (s) => new PdfDocumentOutputProfileChannel(s, 110, 150));
			GenerateChannel("12x16", (s) => new PdfDocumentOutputProfileChannel(s, 120, 160));
			GenerateChannel("12x18", (s) => new PdfDocumentOutputProfileChannel(s, 120, 180));
			GenerateChannel("13x17", (s) => new PdfDocumentOutputProfileChannel(s, 130, 170));
			GenerateChannel("13x18", (s) => new PdfDocumentOutputProfileChannel(s, 130, 180));
			GenerateChannel("13x19", (s) => new PdfDocumentOutputProfileChannel(s, 130, 190));
			GenerateChannel("15x20", (s) => new PdfDocumentOutputProfileChannel(s, 150, 200));
			GenerateChannel("15x22", (s) => new PdfDocumentOutputProfileChannel(s, 150, 220));
			GenerateChannel("20x20", (s) => new PdfDocumentOutputProfileChannel(s, 200, 200));
			GenerateChannel("20x25", (s) => new PdfDocumentOutputProfileChannel(s, 200, 250));
			GenerateChannel("20x27", (s) => new PdfDocumentOutputProfileChannel(s, 200, 270));
			GenerateChannel("20x30", (s) => new PdfDocumentOutputProfileChannel(s, 200, 300));
			GenerateChannel("23x30", (s) => new PdfDocumentOutputProfileChannel(s, 230, 300));
			GenerateChannel("24x24", (s) => new PdfDocumentOutputProfileChannel(s, 240, 240));
			GenerateChannel("24x30", (s) => new PdfDocumentOutputProfileChannel(s, 240, 300));
			GenerateChannel("24x36", (s) => new PdfDocumentOutputProfileChannel(s, 240, 360));
			GenerateChannel("30x30", (s) => new PdfDocumentOutputProfileChannel(s, 300, 300));
			GenerateChannel("30x40", (s) => new PdfDocumentOutputProfileChannel(s, 300, 400));
			GenerateChannel("30x45", (s) => new PdfDocumentOutputProfileChannel(s, 300, 450));
			GenerateChannel("30x60", (s) => new PdfDocumentOutputProfileChannel(s, 300, 600));
			GenerateChannel("35x35", (s) => new PdfDocumentOutputProfileChannel(s, 350, 350));
			GenerateChannel("35x50", (s) => new PdfDocumentOutputProfileChannel(s, 350, 500));
			GenerateChannel("35x70", (s) => new PdfDocumentOutputProfileChannel(s, 350, 700));
			GenerateChannel("40x40", (s) => new PdfDocumentOutputProfileChannel(s, 400, 400));
			GenerateChannel("40x50", (s) => new PdfDocumentOutputProfileChannel(s, 400, 500));
			GenerateChannel("40x60", (s) => new PdfDocumentOutputProfileChannel(s, 400, 600));
			GenerateChannel("40x80", (s) => new PdfDocumentOutputProfileChannel(s, 400, 800));
			GenerateChannel("50x50", (s) => new PdfDocumentOutputProfileChannel(s, 500, 500));
			GenerateChannel("50x60", (s) => new PdfDocumentOutputProfileChannel(s, 500, 600));
			GenerateChannel("50x70", (s) => new PdfDocumentOutputProfileChannel(s, 500, 700));
			GenerateChannel("50x75", (s) => new PdfDocumentOutputProfileChannel(s, 500, 750));
			GenerateChannel("70x100", (s) => new PdfDocumentOutputProfileChannel(s, 700, 1000));
		}

		public override string GetCustomFields()
		{
			// When SupportsOrderTransfer is false, "Destination," is placed between the transfer
			// fields and the two PDF options; otherwise nothing is inserted.
			var hideDestinationCustomField = SupportsOrderTransfer ? string.Empty : "Destination,";
			return MinilabTransferOrderFields + hideDestinationCustomField + "OneFilePerPage+PhotoBookCoverOnSeparateFile*";
		}

		public override Type GetOutputProfileChannelType()
		{
			return typeof(PdfDocumentOutputProfileChannel);
		}

		public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
		{
			// The destination directory is resolved once, when the job is created.
			return new PdfDocumentProcessOrderEnvelopeJob(orderEnvelopeKey, GetDestinationDirectory());
		}
	}

	[MapInheritance(MapInheritanceType.ParentTable)]
	public class PdfDocumentOutputProfileChannel : OutputProfileChannel
	{
		public PdfDocumentOutputProfileChannel(Session session)
			: base(session)
		{ }

		/// <summary>
		/// A channel built here is variable only if isVariable says so; the ranges are stored as
		/// given.
		/// </summary>
		public PdfDocumentOutputProfileChannel(Session session, bool isVariable, double minHeightInMm, double maxHeightInMm, double minWidthInMm, double maxWidthInMm)
			: base(session)
		{
			IsVariable = isVariable;
			MinHeightInMm = minHeightInMm;
			MaxHeightInMm = maxHeightInMm;
			MinWidthInMm = minWidthInMm;
			MaxWidthInMm = maxWidthInMm;
		}

		/// <summary>
		/// Fixed-size channel: min and max match in each direction and IsVariable is false.
		/// </summary>
		public PdfDocumentOutputProfileChannel(Session session, double heightInMm, double widthInMm)
			: base(session)
		{
			IsVariable = false;
			MinHeightInMm = heightInMm;
			MaxHeightInMm = heightInMm;
			MinWidthInMm = widthInMm;
			MaxWidthInMm = widthInMm;
		}
	}

	class PdfDocumentProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
	{
		public PdfDocumentProcessOrderEnvelopeJob(object orderEnvelopeKey, string destinationDirectory)
			: base(orderEnvelopeKey, destinationDirectory)
		{ }

		protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
		{
			// The cast throws if the envelope's profile is any other type, so this job must only
			// be used for PDF profiles.
			PdfDocumentOutputProfile p = (PdfDocumentOutputProfile)orderEnvelope.OutputProfile;

			var createdFileList = new List<FileInfoEx>();
			// All PDFs are first written inside this temporary context and only the ones that
			// exist are copied out afterwards.
			using (var context = new TemporaryContext())
			{
				// work directory
				var rootDirectory = context.GetDirectory();
				// Counts from 1, giving names like "Ln1_", "Ln2_" in sorted line order.
				var orderLineIndex = 0;
				foreach (var orderLine in orderEnvelope.GetSortedOrderLines())
				{
					orderLineIndex++;
					// PDF foreach pdf
					var pdfFileName = "Ln"+ orderLineIndex + "_" + StringUtils.PurgeFileName(orderLine.Product.Name, '_')+"_Qty"+orderLine.Quantity + ".pdf";
					var pdfFile = rootDirectory.GetUniqueChildFile(pdfFileName);
					var orderPages = orderLine.GetSortedPagesForOutput().ToList();
					// Three layouts: one PDF per line, a cover PDF plus a body PDF for QuickBook
					// lines, or one PDF per page.
					if (!p.OneFilePerPage)
					{
						if (p.PhotoBookCoverOnSeparateFile && orderLine.Product is QuickBookProduct)
						{
							// The cover file takes the main name with a "_Cover" suffix added.
							var extraFileName = PathUtils.AppendSuffixToFileName(pdfFileName, "_Cover");
							var extraPdfFile = rootDirectory.GetUniqueChildFile(extraFileName);
							// With the cover on its own file, the first sorted page goes to the
							// cover PDF and the rest to the main PDF. A line with a single page
							// yields no main PDF.
							ConvertToPdf(extraPdfFile.FullName, orderPages.Take(1).ToList(), orderLine, orderLine.OutputProfileChannel);
							createdFileList.Add(extraPdfFile);
							if (orderPages.Count > 1)
							{
								ConvertToPdf(pdfFile.FullName, orderPages.Skip(1).ToList(), orderLine, orderLine.OutputProfileChannel);
								createdFileList.Add(pdfFile);
							}
						} else
						{
							ConvertToPdf(pdfFile.FullName, orderPages, orderLine, orderLine.OutputProfileChannel);
							createdFileList.Add(pdfFile);
						}
					} else
					{
						// Page numbers are 1-based and padded to two digits, so page 3 is "Pg03"
						// and page 100 is "Pg100".
						var pageIndex = 0;
						foreach (var orderPage in orderPages)
						{
							pageIndex++;
							// PDF foreach page
							var pdfPageFileName = "Ln"+ orderLineIndex + "_" + "Pg" + pageIndex.ToString("00") + "_" + StringUtils.PurgeFileName(orderLine.Product.Name, '_') + "_Qty" + orderPage.Quantity + ".pdf";
							var pdfPageFile = rootDirectory.GetUniqueChildFile(pdfPageFileName);
							ConvertToPdf(pdfPageFile.FullName, new OrderPage[] { orderPage }, orderLine, orderLine.OutputProfileChannel);
							createdFileList.Add(pdfPageFile);
						}
					}
				}

				// Output lands in a folder named after today's date as yyyy-MM-dd, then one named
				// envelope number, a dash and the purged end-user name.
				var dateDirectoryName = DateTime.Today.ToString("yyyy-MM-dd");
				var finalOrderDirectory = directory.GetChildDirectory(dateDirectoryName).GetChildDirectory(orderEnvelope.Number + "-" + orderEnvelope.Order.PurgedEndUserName);
				// The Exists filter keeps only files that were written, so a planned file that was
				// never produced is not copied.
				foreach (var f in createdFileList.Where(x => x.Exists))
				{
					f.CopyThroughtTo(finalOrderDirectory.GetChildFile(f.Name).FullName);
				}
			}
		}

		private void ConvertToPdf(string pdfDestination, ICollection<OrderPage> pages, OrderLine orderLine,
			OutputProfileChannel channel)
		{
			// FileMode.Create replaces any file already at the destination.
			using (FileStream fs = new FileStream(pdfDestination, FileMode.Create))
			{
				using (Document documento = new Document())
				{
					using (PdfWriter writer = PdfWriter.GetInstance(documento, fs))
					{
						// The document must be open before the writer's direct content is read and
						// before pages are added.
						documento.Open();
						PdfContentByte cb = writer.DirectContent;

						foreach (OrderPage page in pages)
						{
							// Each page is composed into one image file; the list holds just that
							// path, so the inner loop runs once per page.
							FileInfoEx[] fileExArray = new FileInfoEx[] { page.Compose() };
							var a_paths = new List<string>();
							a_paths.Add(fileExArray[0].FullName);

							foreach (string filePath in a_paths)
							{

								Size s = ImagingUtils.GetImageSizeInPixel(filePath);
								int pixelWidth = (int)s.Width;
								int pixelHeight = (int)s.Height;
								// Fits the image's pixel proportions into the channel's maximum
								// width and height in inches.
								var newSize = SizeUtils.GetAdjustedSize(new Size(channel.MaxWidthInInches, channel.MaxHeightInInches), new Size(pixelWidth, pixelHeight));

								// Pixels per adjusted width: a 3000 px wide image whose adjusted
								// width is 10 gives 300.
								var dpi = ((double)pixelWidth / newSize.Width);

								if (orderLine.Product is QuickBookProduct)
								{
									// QuickBook lines ignore the computed value and use the
									// channel's horizontal dpi for both axes.
									dpi = channel.GetDpiX(); // qnd for QB
								}


								// PDF points are 1/72 inch: 3000 px at 300 dpi gives 720 points,
								// that is 10 inches.
								float width = ((float)pixelWidth * 72) / (float)dpi;
								float height = ((float)pixelHeight * 72) / (float)dpi;

								Rectangle pageSize = new Rectangle(width, height);
								// The size is set before NewPage so the new page takes the image's
								// dimensions.
								documento.SetPageSize(pageSize);


								documento.NewPage();

								iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(filePath);

								// Anchored at the bottom-left origin and scaled to the page's
								// exact width and height, the image fills the whole page.
								image.SetAbsolutePosition(0f, 0f);
								// Records the resolution in the image, truncated to whole dots per
								// inch.
								image.SetDpi((int)dpi, (int)dpi);
								image.ScaleAbsoluteWidth(width);
								image.ScaleAbsoluteHeight(height);

								documento.Add(image);

							}


						}
						// Closing the document writes out the finished PDF before the writer and
						// file stream are disposed.
						documento.Close();

					}
				}

			}
		}
	}
}
