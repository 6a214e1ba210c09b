namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using static ValnoRa.DiLand.WindowsApp.DiLandApp;

    /// <summary>
    /// Step di vista per elencare le operazioni eseguibili relative alle foto dell'evento sulle quali
    /// si sono appena svolte le operazioni di ricerca così come eseguite dallo step <see cref="ProcessingEventPhotosViewStep"/>.
    /// </summary>
    internal class ProcessEventPhotosNextOperationViewStep : NextOperationViewStep
    {
        #region From ViewStep

        public override void PassThrough()
        {
            // The base behaviour runs first, then the order processor is woken so that the new
            // print orders are handled without waiting.
            base.PassThrough();

            Core.Server.WakeUpOrderProcessor();
        }

        #endregion
    }
}
