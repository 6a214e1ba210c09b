/*
 * Creates a new order with the default price list and the licensed demo flag, commits it, and
 * queues a job that verifies output profile channels.
 */
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class DummyViewStep : ExecuteRelayJobViewStep
  {
    protected override void OnExecute()
    {
      OrderViewState v = ViewNavigator.ViewState;
      PriceList priceList = Settings.GetSettings(v.UnitOfWork).DefaultPriceList;

      v.Order = new Order(v.UnitOfWork) { PriceList = priceList, IsDemo = DiLandApp.Core.LicensedFeatures.Demo };

      // On a home client the order is tagged as a from-home source. When account information
      // exists, it also gets the customer replication id and an end user name of first and last
      // name joined by a space, plus the phone.
      if (DiLandApp.Core.SystemSettings.IsVeryHomeClient)
      {
        v.Order.PhotoSource = PhotoSource.PhotosFromHome;
        if (DiLandApp.Core.AccountAndCustomerInformation != null)
          v.Order.CustomerReplicationId = DiLandApp.Core.AccountAndCustomerInformation.CustomerReplicationId;
        var info = DiLandApp.Core.AccountAndCustomerInformation;
        if (info != null)
        {
          v.Order.EndUserName = info.CustomerFirstName + " " + info.CustomerLastName;
          v.Order.EndUserPhone = info.CustomerPhone;
        }
      }

      v.UnitOfWork.CommitChanges();

      DiLandApp.Core.DefaultJobProcessor.Enqueue(new RelayJob(OutputProfileMonitor.VerifyOutputProfileChannels));
    }

    public DummyViewStep()
    {
    }
  }
}
