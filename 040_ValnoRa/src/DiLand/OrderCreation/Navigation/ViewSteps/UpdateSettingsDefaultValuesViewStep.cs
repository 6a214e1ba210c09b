/*
 * Copies the system-wide default VAT rate into the stored settings. Only a positive default is
 * applied, and only while the stored rate is still zero, so a rate the user has set is never
 * overwritten.
 */
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class UpdateSettingsDefaultValuesViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            var vatRate = DiLandApp.Core.SystemSettings.DefaultVatRate;
            if (vatRate > 0)
            {
                using (var uow = new UnitOfWork())
                {
                    var settings = Settings.GetSettings(uow);
                    if (settings.VatRate == 0)
                    {
                        settings.VatRate = vatRate;
                        // The commit happens only when the value actually changed.
                        uow.CommitChanges();
                    }
                }
            }
        }
    }
}
