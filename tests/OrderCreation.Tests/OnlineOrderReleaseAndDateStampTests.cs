using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using DevExpress.Xpo;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PdfDocument;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>An online order released at the kiosk, and the date stamp chosen on a photo.</summary>
	public class OnlineOrderReleaseAndDateStampTests
	{
		static OnlineOrderReleaseAndDateStampTests()
		{
			WpfStandIn.Install();
		}

		[Fact]
		public void AnUnpaidSolnovexOrderFoundByItsBarcodeGoesToPaymentUnprocessed()
		{
			var core = TestKiosk.Core;
			int key;
			using (var uow = new UnitOfWork())
			{
				// As the Solnovex import makes it: completed, its line not yet in an envelope.
				var order = new Order(uow) { FromSolnovex = true, SolnovexPaid = false, SolnovexBarcode = "PG1", Status = OrderStatus.Completed };
				order.Lines.Add(new OrderLine(uow) { OutputProfileChannel = new PdfDocumentOutputProfileChannel(uow, 150.0, 100.0) { OutputProfile = new PdfDocumentOutputProfile(uow) } });
				uow.CommitChanges();
				key = order.Oid;
			}

			var state = new OrderViewState();
			var navigator = TestKiosk.Navigate(state);
			var view = FormatterServices.GetUninitializedObject(typeof(OrderView));
			typeof(OrderViewBase).GetField("viewNavigator", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, navigator);
			core.Settings.SupportsLocalPayment = true;
			try
			{
				// Mono cannot build the shown step's WPF view: the navigator is on that step by then.
				using (var uow = new UnitOfWork())
					Record.Exception(() => ((OrderView)view).VerifyAndProcessSolnovexOrder(DomainHelper.GetSolnovexOrderByBarcode(uow, "PG1")));
			}
			finally
			{
				core.Settings.SupportsLocalPayment = false;
			}

			// The payment choice shows, for that order, which nothing has processed.
			var steps = typeof(ViewNavigator<OrderViewState>).GetField("currentSteps", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(navigator);
			Assert.Equal("SelectProcessConfirmationModeViewStep", steps.GetType().GetProperty("Current").GetValue(steps).GetType().Name);
			Assert.Equal(key, state.OrderKey);
			using (var session = new Session())
				Assert.Empty(session.GetObjectByKey<Order>(key).Envelopes);
		}

		[Fact]
		public void ThePhotosDateStampReachesThePagePrintedFromIt()
		{
			TestKiosk.Core.ToString();
			string file = Path.Combine(TestKiosk.Root, Guid.NewGuid().ToString("N") + ".jpg");
			TestKiosk.DrawPhoto(file, 64, 48);
			var state = new OrderViewState();
			var photo = new FilePhotoItem(new Order(state.UnitOfWork), file, null) { PrintDateStamp = true };
			var line = new OrderLine(state.UnitOfWork);
			line.Images.Add(photo.GetOrderLineImage());

			new PreparePrintProductOrderPagesJob(line).Execute();
			Assert.True(line.Pages.Single().PrintDateStamp);
		}
	}
}
