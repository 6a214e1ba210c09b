namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using System;
    using ValnoRa.Base.Utils;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewStateParams;

    /// <summary>
    /// Step di vista per caricare uno schema di ricerca vincolato dalla slideshow nel <see cref="OrderViewState"/>.
    /// </summary>
    internal class LoadSlideshowPhotoSearchSchemaParametersViewStep : ExecuteRelayJobViewStep
    {
        #region Override

        protected override void OnExecute()
        {
            var schema = ViewNavigator.ViewState.SlideshowEventPhotoSearchSchema;
            var searchParams = ViewNavigator.ViewState.SearchEventPhotosParams;

            // Copia i parametri di ricerca direttamente dallo schema
            searchParams.Group = schema.Group;
            // Scalar criteria are assigned one by one; collections below are replaced in place, so
            // existing references to them stay valid.
            searchParams.VisibleIndex = schema.VisibleIndex;
            searchParams.ExaminedIndex = schema.ExaminedIndex;
            searchParams.CorrectedIndex = schema.CorrectedIndex;
            searchParams.ModifiedPhotoOrientationIndex = schema.ModifiedPhotoOrientationIndex;
            searchParams.OriginalPhotoOrientationIndex = schema.OriginalPhotoOrientationIndex;
            searchParams.Numbers = schema.Numbers;
            searchParams.PhotoAcquisitions.ReplaceWithRange(schema.PhotoAcquisitions);
            searchParams.Partecipations.ReplaceWithRange(schema.Partecipations);
            searchParams.Tags.ReplaceWithRange(schema.Tags);
            searchParams.Frames.ReplaceWithRange(schema.Frames);
            searchParams.Products.ReplaceWithRange(schema.Products);
            searchParams.MoreRecentPhotosCount = schema.MoreRecentPhotosCount;
            // A date not later than DomainHelper.NullDateTime means no limit and becomes null in
            // the search parameters.
            searchParams.TakenFrom = schema.TakenFrom > DomainHelper.NullDateTime ? schema.TakenFrom : (DateTime?)null;
            searchParams.TakenTo = schema.TakenTo > DomainHelper.NullDateTime ? schema.TakenTo : (DateTime?)null;
        }

        #endregion
    }
}
