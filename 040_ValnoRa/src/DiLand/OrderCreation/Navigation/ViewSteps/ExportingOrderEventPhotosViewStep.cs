/*
 * Exports the order's selected photos once for each event export profile, then empties the profile
 * list. Each file is written under Destination, then a folder named from the order number and end
 * user name, then a folder named after the profile. The photo name gets a .jpg extension, and the
 * export uses the profile's crop mode, commands and size limit.
 */
using System.Linq;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ExportingOrderEventPhotosViewStep : ExecuteRelayJobViewStep
    {
        protected override bool IgnoreExceptions
        {
            get
            {
                return true;
            }
        }

        protected override string GetMessage()
        {
            return "Esportazione delle foto in corso";
        }

        protected override void OnExecute()
        {
            OrderViewState viewState = ViewNavigator.ViewState;

            // Lazy query, enumerated again for every profile.
            var allPhotos = viewState.PhotoLoader.Items.OfType<PhotoItem>();

            // For example, order number 12 with end user name X gives the folder name 12-X.
            string orderName = viewState.Order.Number + "-" + viewState.Order.EndUserName;

            //per ogni profilo di export
            foreach (var profile in viewState.EventPhotoExportProfiles)
            {
                // A failure preparing one profile's destination is logged, and the loop moves on
                // to the next profile.
                try
                {
                    ValnoRa.Base.IO.DirectoryInfoEx baseDir = new ValnoRa.Base.IO.DirectoryInfoEx(profile.Destination,true);
                    
                    // per ogni immagine contenuta nella corrispondente selezione
                    foreach (var img in allPhotos)
                    {
                        // A failure exporting one photo is logged, and the remaining photos are
                        // still exported.
                        try
                        {
                            // se non è stata selezionata esco
                            if (img.Quantity > 0 && img.Selected)
                            {
                                // aggiungo alla stringa le info necessarie a comporre il nome dell'img
                                string fileName = System.IO.Path.ChangeExtension(img.Name, ".jpg");

                                // A photo named a.png, for example, is written as a.jpg inside the
                                // profile's subfolder of the order folder.
                                var dir = baseDir.GetChildDirectory(orderName).GetChildDirectory(profile.Name);
                                var targetFile = dir.GetChildFile(fileName);

                                img.ExportTo(targetFile, profile.CropMode, profile.ApplyCommands, profile.MaxSize, Logger);
                            }
                        }
                        catch (System.Exception exc)
                        {
                            Logger.Error(exc);
                        }
                    }
                }
                catch (System.Exception exc)
                {
                    Logger.Error(exc);
                }
            }

            // Runs after every profile has been tried, even when some exports failed, so a later
            // run of this step finds no profiles left to export.
            viewState.EventPhotoExportProfiles.Clear();
        }
    }
}
