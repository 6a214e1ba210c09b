namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using System.Collections.Generic;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;

    /// <summary>
    /// Step di vista per elencare le operazioni eseguibili relative alle foto dell'evento sulle quali
    /// si sono appena svolte le operazioni di ricerca cos così come eseguite dallo step <see cref="ExportingEventPhotosViewStep"/>.
    /// </summary>
    internal class ExportEventPhotosNextOperationViewStep : NextOperationViewStep
    {
        #region Override

        /// <summary>
        /// Restituisce le eventuali operazioni da associare a questa vista.
        /// </summary>
        /// <returns>il metodo può restituire <b>null</b></returns>
        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            // The only operation offered here; the export task starts without arguments and takes
            // its photos from the view state.
            yield return new NextOperationItem("S_Views_NextOperations_ExportPhotos", () =>
            {
                ViewNavigator.StartTask(new ExportEventPhotosViewTask());
            });
        }

        #endregion
    }
}
