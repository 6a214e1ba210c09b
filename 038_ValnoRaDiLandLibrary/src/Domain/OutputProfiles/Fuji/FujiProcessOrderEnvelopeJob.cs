/*
 * Turns an order envelope into Fuji order directories. For each group of pages of the envelope's
 * single order line, it composes the pages and copies each image into a directory named from the
 * envelope number plus the group suffix. It then writes condition.txt with the device, the
 * numbered image list and per-image print settings. end.txt is written last in each directory.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Fuji {

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    using ValnoRa.Base;
    using ValnoRa.Base.IO;
    using ValnoRa.DiLand.Library.Jobs;

    internal class FujiProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob {

        public FujiProcessOrderEnvelopeJob(object orderEnvelopeKey, string destinationDirectory):
            base(orderEnvelopeKey, destinationDirectory) {
        }

		protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory) {
			// Single throws unless the envelope holds exactly one order line.
			OrderLine orderLine = orderEnvelope.OrderLinesInThisEnvelope.Single();

			foreach(OrderLine.GroupOfPages group in orderLine.GetGroupsOfPages()) {
                group.ComposeAllPages();
				FujiOutputProfile outputProfile = (FujiOutputProfile)orderEnvelope.OutputProfile;
			    // For example, envelope number "1234" with group suffix "_A" gives directory
			    // "1234_A".
			    DirectoryInfoEx orderDirectory = directory.GetChildDirectory(orderEnvelope.Number + group.Suffix);
				FileInfoEx configurationFile = orderDirectory.GetChildFile("condition.txt");
				FileInfoEx endFile = orderDirectory.GetChildFile("end.txt");

				StringBuilder sbImages = new StringBuilder();
				StringBuilder sbImageList = new StringBuilder();
				int noOfImages = 0;

				FujiOutputProfileChannel channel = (FujiOutputProfileChannel)orderLine.OutputProfileChannel;
				string sizeName = channel.GetChannelByPaperType(orderLine.PaperType);

				foreach(OrderPage page in group.Pages) {
					// CheckStatus(true) is called once per page, before any work on that page.
					CheckStatus(true);

					// The counter starts at 1 and gives both ImageCnt and the keys of the image
					// list.
					noOfImages++;

					FileInfoEx imageFile = page.Compose();
					string imageFileName = PathUtils.GetStrongPurgedFileName(page.FileName, '_', 20);
					// The purged name, built with '_' and 20 as passed to PathUtils, goes through
					// GetUniqueChildFile, and the condition file then uses the returned name so
					// its entries match the copied file.
					FileInfoEx imageFileInOrderDirectory = orderDirectory.GetUniqueChildFile(imageFileName);

					imageFile.CopyTo(imageFileInOrderDirectory.FullName, true);

					string backPrint1 = page.GetBackPrint1();
					string backPrint2 = page.GetBackPrint2();

					// Empty back prints get defaults, for example "File: a.jpg - Quantity: 2" and
					// "Order: 1234 - Total prints: 10", where the total counts pages over the
					// whole envelope.
					if(StringUtils.IsNullOrEmpty(backPrint1)) backPrint1 = string.Format("File: {0} - Quantity: {1}", page.FileName, page.Quantity);
					if(StringUtils.IsNullOrEmpty(backPrint2)) backPrint2 = string.Format("Order: {0} - Total prints: {1}",orderEnvelope.Number, orderEnvelope.CountTotalPages());

					sbImages.AppendFormat("[{0}]\n", imageFileInOrderDirectory.Name);
					sbImages.AppendFormat("SizeName={0}\n", sizeName);
					sbImages.AppendFormat("PrintCnt={0}\n", page.Quantity);
					sbImages.AppendFormat("BackPrint={0}\n", "FREE");
					sbImages.AppendFormat("BackPrintLine1={0}\n", backPrint1);
					sbImages.AppendFormat("BackPrintLine2={0}\n", backPrint2);
					sbImages.AppendFormat("Resize={0}\n", GetResize(page));
					sbImages.AppendFormat("DSC_Chk={0}\n", outputProfile.ApplyDSCCnk ? "TRUE" : "FALSE");

					sbImages.Append("\n");
					sbImages.Append("\n");

					// For example, "1=a.jpg" and then "2=b.jpg", in page order.
					sbImageList.AppendFormat("{0}={1}\n", noOfImages, imageFileInOrderDirectory.Name);
				}

				// The per-image sections are passed as sb and the numbered list as sbImages. The
				// list is written under [ImageList], and the sections follow it.
				CreateConditionFile(configurationFile, outputProfile.DeviceName, noOfImages, sbImages, sbImageList);
				CreateEndFile(endFile);
			}
        }

		/// <summary>
		/// Uses a plain StreamWriter, so an existing condition.txt is overwritten.
		/// </summary>
		private void CreateConditionFile(FileInfoEx conditionFile, string deviceName, int noOfImages, StringBuilder sb, StringBuilder sbImages) {
			using(StreamWriter sw = new StreamWriter(conditionFile.FullName)) {
                // Lines end with a bare LF instead of the platform default CRLF.
                sw.NewLine = "\n";
				sw.WriteLine("[OutDevice]");
				sw.WriteLine("DeviceName={0}", deviceName);
				sw.WriteLine();
				sw.WriteLine("[ImageList]");
				sw.WriteLine("ImageCnt={0}", noOfImages);
				sw.WriteLine();
				sw.WriteLine(sbImages.ToString());
				sw.WriteLine();
				sw.Write(sb.ToString());
				// The file ends with a carriage return followed by the LF newline.
				sw.WriteLine("\r");
				sw.Flush();
			}
		}

		private void CreateEndFile(FileInfoEx endFile) {
			// Content goes to a temporary file that is then moved onto end.txt. The final name
			// therefore appears only with its content complete, and only after condition.txt is
			// written.
			FileInfoEx tempFile = endFile.GetTemporary(true);
			using(StreamWriter sw = new StreamWriter(tempFile.FullName, false)) {
				sw.Write("\n\r\n");
				sw.Flush();
			}
			tempFile.MoveTo(endFile.FullName, true);
		}

		private string GetResize(OrderPage page) {
			// Pages set to UniformToFill print as FILLIN, and all others as FITIN.
			if(page.UniformToFill) return "FILLIN";
			return "FITIN";
		}
    }

}
