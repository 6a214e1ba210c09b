/*
 * Builds index print pages for an order of one product: an IndexPrintBuilder is configured from
 * the product size and settings, then fed that product's ordinary lines sorted by original file
 * name. Each page it produces is copied into the order's images folder under a page-numbered name,
 * and the builder's page files are then removed through DeleteIndexPrints.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;

using ValnoRa.Common;
using ValnoRa.Extensions.Atalasoft.DotImage;

namespace ValnoRa.DiLand.Domain
{
	public sealed class OrderIndexPrint
	{
		private OrderIndexPrint()
		{
		}

		public static void AddIndexPrints(Order order, Product indexPrintProd)
		{
			// Any failure leaves the order with the pages copied so far and is passed to the caller.
			try
			{
				IndexPrintBuilder indButilder = new IndexPrintBuilder();
				// The same size serves as both the page size and the per-image size.
				Size size = indexPrintProd.GetSizeForIndexPrint();
				indButilder.PageSize = size;
				indButilder.SingleImageProp = size;
                indButilder.FillImages = indexPrintProd.GetPrintTypeToDraw() == PrintType.FillImage;
				indButilder.LogoPath = Settings.Current.GetLogoPath();
				indButilder.OrderNumber = Convert.ToString(order.DisplayedNumber);
				indButilder.OrderDate = order.OrderDate;
				indButilder.CustomerName = order.OrderName;
				indButilder.Caption = Settings.Current.IndexPrintTitle;

				Color color = indButilder.BackColor;
				// The builder's default back color is the starting value passed in; the resulting
				// color also fills the header box.
				color = CommonHelper.GetFirstKnownColorFromName(color, new string[] { Settings.Current.IndexPrintBackColor });
				indButilder.BackColor = color;
				indButilder.HeaderBoxFillColor = color;
			
				indButilder.ColsAndRows = new Size(Settings.Current.IndexPrintCols, Settings.Current.IndexPrintRows);
				int indexPrintCaptionType = Settings.Current.IndexPrintCaptionType;
				// Setting 1 selects progressive captions and 2 file names; any other value means
				// no caption.
				switch (indexPrintCaptionType)
				{
					case 1:
						indButilder.CaptionType = ValnoRa.Extensions.Atalasoft.DotImage.IndexPrintBuilder.IndexPrintCaptionType.Progressive;
						break;
					case 2:
						indButilder.CaptionType = ValnoRa.Extensions.Atalasoft.DotImage.IndexPrintBuilder.IndexPrintCaptionType.FileName;
						break;
					default:
						indButilder.CaptionType = ValnoRa.Extensions.Atalasoft.DotImage.IndexPrintBuilder.IndexPrintCaptionType.None;

						break;
				}

				ArrayList olines = new ArrayList(order.OrderLines);
				// Sorting a copy leaves order.OrderLines in its own order and lays images out by
				// original file name.
				olines.Sort(new OrderLineOrigFileNameComparer());

				foreach(OrderLine ol in olines)
				{
					// Existing index print lines are skipped so they are not placed on the new
					// pages.
					if (!ol.IsIndexPrint && ol.Product == indexPrintProd)
					{
						indButilder.Files.Add(ol.FileName);
						indButilder.FileNames.Add(ol.OrigFileName);
					}
				}
				
				
				try
				{
					indButilder.BuildIndexPrints();
					int page = 0;
					foreach (string fl in indButilder.IndexPrints)
					{					
						// Pages are numbered from 0, and an existing file with the same name is
						// overwritten.
						string indLineFileName = DomainHelper.GetIndexPrintLineFileName(indexPrintProd, page);
						string indLineFullName = Path.Combine(order.GetImagesFolder(), indLineFileName);
						File.Copy(fl, indLineFullName, true);
				
						page++;
					}
				}
				finally
				{
					// Runs even when building or copying throws.
					indButilder.DeleteIndexPrints();
				}
			}
			catch 
			{
				throw;
			}

		}
	}
}
