/*
 * Writes every page of each order line in an envelope into the order directory. Each page is
 * composed into a file and copied under a path built from two templates. The channel's Code
 * separates the order lines by folder.
 */
using System.Collections.Generic;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixrevex
{
	using System;
	using ValnoRa.Base.Utils;

	class IxrevexProcessOrderEnvelopeJob : TransferOrderCreationProcessOrderEnvelopeJob
	{
		public IxrevexProcessOrderEnvelopeJob(object orderEnvelopeKey, string destinationDirectory) : base(orderEnvelopeKey, destinationDirectory)
		{

		}
		protected override void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory)
		{
			var outputProfile = (IxrevexOutputProfile)orderEnvelope.OutputProfile;
			foreach (var item in orderEnvelope.OrderLinesInThisEnvelope)
			{
				var outputProfileChannel = (IxrevexOutputProfileChannel)item.OutputProfileChannel;

				// Placeholders are filled in per page by ResolveTemplate. The channel Code is
				// inserted as it stands, as the last folder, so lines of different channels end up
				// in separate folders.
				var directoryTemplate = String.Format(@"%date%\%order%-%enduser%\{0}", outputProfileChannel.Code);
				var filenameTemplate = @"%qty%-%filename%.jpg";
				foreach (var page in item.GetSortedPages())
				{
					var relativeDirectoryPath = page.ResolveTemplate(directoryTemplate, false);
					var thisDirectory = directory.GetChildDirectory(relativeDirectoryPath);
					var relativeFilename = page.ResolveTemplate(filenameTemplate, false);
					// The composed file is copied over, with overwrite, to a file name taken from
					// GetUniqueChildFile.
					var thisFile = page.Compose();
					var destinationFile = thisDirectory.GetUniqueChildFile(relativeFilename);
					thisFile.CopyTo(destinationFile.FullName, true);
				}
			}
		}
	}
}
