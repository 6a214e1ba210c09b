/*
 * Copies the current photo-search parameters in the view state onto the slideshow search schema
 * that is held in the same view state. It then commits the unit of work and calls the server's
 * photo export. It runs as a relay job, so SlideshowEventPhotoSearchSchema and
 * SearchEventPhotosParams must both be set by earlier steps. Scalar fields are overwritten
 * outright, and each collection is brought in line by removing stale entries and appending the
 * parameter entries.
 */
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewStateParams;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SaveSlideshowPhotoSearchSchemaParametersViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            var parameters = this.ViewNavigator.ViewState.SearchEventPhotosParams;
            var schema = this.ViewNavigator.ViewState.SlideshowEventPhotoSearchSchema;

            schema.Group = parameters.Group;
            schema.VisibleIndex = parameters.VisibleIndex;
            schema.ExaminedIndex = parameters.ExaminedIndex;
            schema.CorrectedIndex = parameters.CorrectedIndex;
            schema.ModifiedPhotoOrientationIndex = parameters.ModifiedPhotoOrientationIndex;
            schema.OriginalPhotoOrientationIndex = parameters.OriginalPhotoOrientationIndex;
            schema.Numbers = parameters.Numbers;
            schema.MoreRecentPhotosCount = parameters.MoreRecentPhotosCount;
            // When the parameters have no date, DomainHelper.NullDateTime is stored instead of
            // null.
            schema.TakenFrom = parameters.TakenFrom ?? DomainHelper.NullDateTime;
            schema.TakenTo = parameters.TakenTo ?? DomainHelper.NullDateTime;
            // ToList takes a snapshot of the entries that are in the schema but not in the
            // parameters, so Remove does not change the collection while Except is still reading
            // it. The same pattern repeats for every collection below.
            foreach (var photoAcquisition in schema.PhotoAcquisitions.Except(parameters.PhotoAcquisitions).ToList())
                schema.PhotoAcquisitions.Remove(photoAcquisition);
            schema.PhotoAcquisitions.AddRange(parameters.PhotoAcquisitions);
            foreach (var partecipation in schema.Partecipations.Except(parameters.Partecipations).ToList())
                schema.Partecipations.Remove(partecipation);
            schema.Partecipations.AddRange(parameters.Partecipations);
            foreach (var tag in schema.Tags.Except(parameters.Tags).ToList())
                schema.Tags.Remove(tag);
            schema.Tags.AddRange(parameters.Tags);
            foreach (var frame in schema.Frames.Except(parameters.Frames).ToList())
                schema.Frames.Remove(frame);
            schema.Frames.AddRange(parameters.Frames);
            foreach (var product in schema.Products.Except(parameters.Products).ToList())
                schema.Products.Remove(product);
            schema.Products.AddRange(parameters.Products);
            // The flag is set before the commit so that it is saved together with the copied
            // values.
            schema.IsInitialized = true;

            // The commit goes through the view state's shared unit of work and happens before the
            // export call.
            this.ViewNavigator.ViewState.UnitOfWork.CommitChanges();

            DiLandApp.Core.Server.ExportPhotos();
        }
    }
}
