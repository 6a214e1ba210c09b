/*
 * Shared web-messenger photo source, parameterised by display name and web URL. Every step works
 * on the same Bluetooth directory: after the Gecko requirements check and the instructions, the
 * web step receives files into it. Duplicates are then deleted and zip files extracted, and
 * finally the media group is set from the folder.
 */
using System.Collections.Generic;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Controls;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Configuration;
using ValnoRa.Base;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    internal class WhatsAppPhotoSourceBase : PhotoSource
    {
        readonly string name;
        readonly string url;

        public WhatsAppPhotoSourceBase(string name, string url)
        {
            this.name = name;
            this.url = url;
        }

        public override string Name
        {
            get { return name; }
        }

		public override IEnumerable<OrderViewStep> GetViewSteps()
		{
			// The directory is read once, so all yielded steps share the same instance.
			var directory = DiLandApp.Core.FileSystemEntries.BluetoothDirectory;
			yield return new GeckoRequirementsViewStep();
			yield return new WhatsAppInstructionsViewStep();
			yield return new WhatsAppViewStep(url, directory);
			// Clean-up and extraction are yielded before SetMediaGroupViewStep, so the group is
			// set from the folder only after it has been tidied.
			yield return new DeleteDuplicatedFilesViewStep(directory);
			yield return new ExtractZipFilesViewStep(directory);
			yield return new SetMediaGroupViewStep(directory.FullName);
		}
    }
}
