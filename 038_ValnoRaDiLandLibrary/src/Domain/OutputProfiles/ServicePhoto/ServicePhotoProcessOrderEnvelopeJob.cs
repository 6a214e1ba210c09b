/*
 * Lays out the files for one order envelope under a directory named "<envelope number>-<purged
 * end-user name>". Each order line gets its own folder, with photo books adding cover and
 * copy-count suffixes to the name. Each composed page is written into a subfolder named after an
 * output channel. For default print products, GetFormat and GetChannelRatio pick that channel by
 * comparing the image's aspect ratio with the ratios of the channel's sibling variants. Image
 * files are numbered by one counter that runs across the whole envelope.
 */
using System;
using System.Linq;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.ServicePhoto
{
	internal class ServicePhotoProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
	{
		public ServicePhotoProcessOrderEnvelopeJob(object orderEnvelopeKey, string destinationDirectory)
			: base(orderEnvelopeKey, destinationDirectory)
		{
		}

		protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
		{
			var imageCount = 0;
			// The cast result is discarded, but it still throws InvalidCastException when the
			// envelope's profile is not a ServicePhotoOutputProfile.
			_ = (ServicePhotoOutputProfile)orderEnvelope.OutputProfile;

			string orderDirectoryName = null;

			orderDirectoryName = string.Format("{0}-{1}", orderEnvelope.Number, orderEnvelope.Order.PurgedEndUserName);

			foreach (OrderLine orderLine in orderEnvelope.OrderLinesInThisEnvelope)
			{
				bool isPhotoBook = orderLine.Product is ServicePhotoPhotoBookProduct;
				var channel = (ServicePhotoOutputProfileChannel)orderLine.OutputProfileChannel;

				// Photo book suffixes are appended to a per-line copy of orderDirectoryName, so
				// each line starts from the envelope's base name.
				string lineDirectoryName = orderDirectoryName;
				if (isPhotoBook)
				{
					if (orderLine.Cover != null)
						lineDirectoryName = lineDirectoryName + "-Cover_" + orderLine.Cover.GetCodeOrName();

					lineDirectoryName = lineDirectoryName + "-Copies_" + orderLine.Quantity;
				}

				DirectoryInfoEx productDirectory = directory.GetChildDirectory(lineDirectoryName);

				foreach (OrderPage orderPage in orderLine.GetSortedPages())
				{
					// The counter is never reset between lines, so file names stay unique within
					// the envelope. For example, the third page overall becomes 000003.jpg.
					imageCount++;

					var fileName = string.Format ("{0:000000}.jpg", imageCount);

					FileInfoEx imageFile = orderPage.Compose();
					// The page goes into a subfolder named after the channel that GetFormat
					// returns.
					string imagePath = GetFormat(orderLine, imageFile.FullName, channel);

					DirectoryInfoEx dirInfo = productDirectory.GetChildDirectory(imagePath);

					// A photo book writes one file per page, because its copies are already
					// encoded in the "-Copies_" folder suffix.
					if (isPhotoBook)
					{
						FileInfoEx fileCopy = dirInfo.GetChildFile(fileName);
						imageFile.CopyTo(fileCopy.FullName, true);
					}
					else
					{
						for (int i = 0; i < orderPage.Quantity; i++)
						{
							// Copies of one page share a number: a quantity of 3 gives 000003.jpg,
							// 000003_01.jpg and 000003_02.jpg. A quantity of 0 writes nothing, and
							// fileName is local to the page, so the suffix does not leak to the
							// next page.
							if (i > 0)
								fileName = string.Format("{0:000000}_{1:00}.jpg", imageCount, i);

							FileInfoEx fileCopy = dirInfo.GetChildFile(fileName);
							imageFile.CopyTo(fileCopy.FullName, true);
						}
					}
				}

				if (isPhotoBook)
				{
					// The cover image is the original file of the image with the lowest Position.
					// First throws if the line has no images.
					FileInfoEx firstPhoto = orderLine.Images.OrderBy(x => x.Position).First().GetOriginalImageFile();
					if (firstPhoto.Exists)
					{
						string coverPath = productDirectory.GetChildFile("Cover_Image.jpg").FullName;
						firstPhoto.CopyThroughtTo(coverPath);
					}
				}
			}
		}

		private double GetChannelRatio(OutputProfileChannel channel, Size refSize)
		{
			// Width is taken from MinHeight and height from MinWidth before the size is adjusted
			// against the same reference size used for the image. The result is a height/width
			// ratio that GetFormat can compare directly.
			Size channelSize = new Size(channel.MinHeight, channel.MinWidth);
			Size channelAdjSize = SizeUtils.GetAdjustedSize(channelSize, refSize);
			return channelAdjSize.Height / channelAdjSize.Width;
		}

		private string GetFormat(OrderLine orderLine, string fileName , ServicePhotoOutputProfileChannel channel)
		{
			if(orderLine.IsUsingDefaultPrintProduct)
			{
				// Channels are treated as variants of each other when the first four characters of
				// their names match. Only default print products with more than one such variant
				// are re-routed; all other lines keep their own channel's name.
				var orientedChannels = channel.OutputProfile.Channels.Where(x => StringUtils.Left(x.Name, 4) == StringUtils.Left(channel.Name, 4)).ToList();
				if (orientedChannels.Count > 1)
				{
	
					Size imageSize = ImagingUtils.GetImageSizeInPixel(fileName);
					Size refSize = new Size(3, 2);
					Size imageAdjSize = SizeUtils.GetAdjustedSize(imageSize, refSize);
	
					var ratio = imageAdjSize.Height / imageAdjSize.Width;
	
					// The variant whose ratio is nearest the image's wins. OrderBy is stable, so
					// on a tie the first variant in the list is chosen.
					var closerChannel = orientedChannels.OrderBy(x => Math.Abs(GetChannelRatio(x, refSize) - ratio)).First();
					return closerChannel.Name;
				}
			}

			return channel.Name;
		}
	}
}
