/*
 * Builds a SearchPhotoCondition for the current event from the search parameters in the view state
 * and runs it through DomainHelper.SearchEventPhotos with a limit of 10000. The results replace
 * the FoundPhotos list in those same parameters. Combo indices for the visible, examined,
 * corrected and orientation filters become nullable booleans through
 * ConvertOptionToNullableBoolean. After the search, the order is flagged so that cancelling asks
 * for confirmation.
 */
using System.Collections.Generic;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SearchingEventPhotosViewStep : ExecuteRelayJobViewStep
    {
        protected override string GetMessage() { return "S_Views_SearchingEventPhotos_Message"; }

        protected override void OnExecute()
        {
            OrderViewState state = this.ViewNavigator.ViewState;
            ViewStateParams.SearchEventPhotosParams parameters = state.SearchEventPhotosParams;

            SearchPhotoCondition condition = new SearchPhotoCondition()
            {
                Event = DomainHelper.GetCurrentEvent(state.UnitOfWork),
                MoreRecentPhotosCount = parameters.MoreRecentPhotosCount,
                MoreRecentPhotosInterval = parameters.MoreRecentPhotosInterval,
                TakenFrom = parameters.TakenFrom,
                TakenTo = parameters.TakenTo,
                Visible = this.ConvertOptionToNullableBoolean(parameters.VisibleIndex),
                Examined = this.ConvertOptionToNullableBoolean(parameters.ExaminedIndex),
                Corrected = this.ConvertOptionToNullableBoolean(parameters.CorrectedIndex),
                IsOriginalPhotoHorizontal = this.ConvertOptionToNullableBoolean(parameters.OriginalPhotoOrientationIndex),
                IsModifiedPhotoHorizontal = this.ConvertOptionToNullableBoolean(parameters.ModifiedPhotoOrientationIndex)
            };
            // Group holds comma-separated names, so "A,B" adds the two groups "A" and "B". Parts
            // are not trimmed, so "A, B" yields " B". A null or empty Group adds no groups.
            if (!string.IsNullOrEmpty(parameters.Group))
                condition.Groups.AddRange(parameters.Group.Split(','));
            // The free-text Numbers field is turned into number ranges by
            // StringUtils.ConvertStringToRanges.
            condition.NumberRanges.AddRange(StringUtils.ConvertStringToRanges(parameters.Numbers));
            condition.PhotoAcquisitions.AddRange(parameters.PhotoAcquisitions);
            condition.Partecipations.AddRange(parameters.Partecipations);
            condition.Tags.AddRange(parameters.Tags);
            condition.Products.AddRange(parameters.Products);
            condition.Frames.AddRange(parameters.Frames);
            IEnumerable<EventPhoto> photoes = DomainHelper.SearchEventPhotos(state.UnitOfWork, condition, 10000);
            // ReplaceWithRange swaps the previous results for this search's photos and keeps the
            // same list instance.
            state.SearchEventPhotosParams.FoundPhotos.ReplaceWithRange(photoes);

            state.RequiresCancelConfirmation = true;
        }

        /// <summary>
        /// Maps a combo index to a filter value: 0 gives null, 1 gives true, and any other value (2
        /// or -1, for example) gives false.
        /// </summary>
        private bool? ConvertOptionToNullableBoolean(int option)
        {
            switch (option)
            {
                case 0: return null;
                case 1: return true;
                default: return false;
            }
        }
    }
}
