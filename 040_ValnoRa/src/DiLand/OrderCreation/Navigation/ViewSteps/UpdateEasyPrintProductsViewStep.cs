/*
 * Refreshes products from the EasyPrint directory through a background job. The step appears only
 * when that directory holds a gadget.ini file, and job failures do not stop startup.
 */
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class UpdateEasyPrintProductsViewStep : ExecuteJobViewStep
    {
        protected override bool IgnoreExceptions
        {
            get { return true; }
        }

        protected override bool Display()
        {
            // Without gadget.ini the step is skipped and the job never runs.
            return DiLandRepository.Current.EasyPrintDirectory.GetChildFile("gadget.ini").Exists;
        }

        protected override Job GetJob()
        {
            return new UpdateEasyPrintProductsJob(DiLandRepository.Current.EasyPrintDirectory);
        }

        protected override string GetMessage()
        {
            return "Aggiornamento dei prodotti in corso...";
        }
    }
}
