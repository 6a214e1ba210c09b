using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using ValnoRa.Base;
using ValnoRa.DiLand.Interfaces.Simulators;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PdfDocument;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;
using Xunit;

// Every test class of this assembly shares one DiLandApp.Core and its settings: they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OrderCreation.Tests
{
	/// <summary>
	/// The order steps below their WPF screens: an order from its
	/// photos to the summary, processing and receipt, the payment, the import of event photos and
	/// the reopening of an interrupted order.
	/// </summary>
	public class OrderStepsTests
	{
		static OrderStepsTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>A 10x15 print, sent to a PDF output profile's channel.</summary>
		private static PrintProduct Print(UnitOfWork uow)
		{
			var channel = new PdfDocumentOutputProfileChannel(uow, 150.0, 100.0) { Name = "10x15", OutputProfile = new PdfDocumentOutputProfile(uow) { Name = "Pdf" } };
			return new PrintProduct(uow) { Name = "10x15", DefaultOutputProfileChannel = channel };
		}

		/// <summary>
		/// An order of the view state for the end user: one print line of the photos drawn in its
		/// folder, sent to a PDF output profile's channel, priced 2 a print.
		/// </summary>
		private static Order NewOrder(OrderViewState state, string endUser, params string[] photos)
		{
			var uow = state.UnitOfWork;
			var product = Print(uow);
			var channel = product.DefaultOutputProfileChannel;
			var order = new Order(uow) { EndUserName = endUser, PriceList = Settings.GetSettings(uow).DefaultPriceList };
			var line = new OrderLine(uow) { Order = order, Product = product, OutputProfileChannel = channel, Quantity = photos.Length };
			foreach (var name in photos)
			{
				new OrderImageOrderLineImage(uow) { OrderLine = line, FileName = name, OriginalFileName = name, Position = line.Images.Count };
				TestKiosk.DrawPhoto(order.FullImagesDirectory.GetChildFile(name).FullName, 60, 40);
			}
			new OrderProductPrice(uow) { Order = order, Product = product, CurrentOrderLineGuid = line.CurrentOrderLineGuid, Quantity = photos.Length, UnitPrice = 2, Price = 2 * photos.Length };
			uow.CommitChanges();
			state.Order = order;
			return order;
		}

		private static void Run(ExecuteJobViewStep step)
		{
			var execution = step.GetJobInternal().Execute();
			Assert.Null(execution.ThrownException);
		}

		private static void Cancel(OrderViewState state)
		{
			var cancelling = new OrderCancellingViewStep();
			TestKiosk.Navigate(state, cancelling);
			Run(cancelling);
		}

		[Fact]
		public void AnOrderOfItsPhotosIsSummarisedProcessedIntoAnEnvelopeAndItsReceiptPrinted()
		{
			var core = TestKiosk.Core;
			// The 80 mm receipt printer on this machine, with the summary template the program ships.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			core.Settings.ReceiptPrinter = "80 Thermal Printer";
			core.Settings.ReceiptNetworkPrinterHost = "127.0.0.1";
			core.Settings.ReceiptNetworkPrinterPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			core.Settings.PrintReceipt = true;
			core.Settings.DisplayOrderSummary = true;
			try
			{
				var state = new OrderViewState();
				var order = NewOrder(state, "Rossi", "a.jpg", "b.jpg");
				var summary = new OrderSummaryViewStep(true);
				var processing = new OrderProcessingViewStep();
				var processed = new OrderProcessedViewStep();
				TestKiosk.Navigate(state, summary, processing, processed);

				Assert.True(summary.DisplayGoingForward());
				var receipt = listener.AcceptTcpClientAsync();
				Run(processing);

				Assert.Equal(OrderStatus.Completed, order.Status);
				Assert.True(order.Number > 0);
				var envelope = Assert.Single(order.Envelopes);
				Assert.Equal(order.Lines.Single(), envelope.OrderLinesInThisEnvelope.Single());
				Assert.Equal(new[] { envelope.Number }, state.ProcessedEnvelopeNumbers);
				Assert.True(receipt.Wait(10000));
				using (var reader = new StreamReader(receipt.Result.GetStream()))
					Assert.Contains("Customer: Rossi", reader.ReadToEnd());
				Assert.Equal("S_Views_OrderProcessed_Message", TestKiosk.Call(processed, "GetMessage"));

				// Saving for later passes the summary over.
				state.IsSavingForLater = true;
				Assert.False(summary.DisplayGoingForward());
			}
			finally
			{
				listener.Stop();
				core.Settings.PrintReceipt = false;
			}
		}

		[Fact]
		public void TheReceiptEmailBodyIsTheShippedTemplateFilledWithTheShopTheCustomerAndTheOrderLines()
		{
			var core = TestKiosk.Core;
			var shop = core.Settings.ShopName;
			core.Settings.ShopName = "Photo Corner";
			try
			{
				var state = new OrderViewState();
				var order = NewOrder(state, "Verdi", "d.jpg");
				var body = new SaveEmailBodyForSendReceiptByEmailViewStep();
				TestKiosk.Navigate(state, body);
				Run(body);

				// The template of the program's EmailTemplates folder (no language folder ships).
				Assert.Contains("<p>Photo Corner<br />", order.SendReceiptByEmailBody);
				Assert.Contains("Dear Verdi,", order.SendReceiptByEmailBody);
				Assert.Contains("</th></tr>\n<tr><td>", order.SendReceiptByEmailBody.Replace("\r\n", "\n"));
				Assert.DoesNotContain("%", order.SendReceiptByEmailBody);
			}
			finally
			{
				core.Settings.ShopName = shop;
			}
		}

		[Fact]
		public void APaymentLeftUnpaidByTheStandInLeavesTheOrderWaitingAndAPaidOneIsProcessed()
		{
			var core = TestKiosk.Core;
			var payment = new SimulatorPaymentSystem();
			core.PaymentSystem = payment;
			var mode = core.Settings.OrderConfirmationMode;
			core.Settings.OrderConfirmationMode = OrderConfirmationMode.SimulatePayment;
			try
			{
				foreach (var pays in new[] { false, true })
				{
					var state = new OrderViewState();
					var order = NewOrder(state, "Bianchi", "c.jpg");
					var pay = new PaymentViewStep();
					var processing = new OrderProcessingViewStep();
					TestKiosk.Navigate(state, pay, processing);

					Assert.True(pay.DisplayGoingForward());
					pay.Initialize();
					Assert.Equal(ValnoRa.DiLand.Interfaces.PaymentSystemStatus.Opened, payment.Status);
					Assert.Equal(0m, payment.Paid);
					if (pays)
					{
						// The test's own call: the customer pays the amount and the terminal confirms it.
						payment.Paid = 2m;
						state.PaidByCreditCard = true;
					}
					Run(processing);

					Assert.Equal(pays ? 1 : 0, order.Envelopes.Count);
					Assert.Equal(pays, state.ProcessOrderAtEnd);
					payment.Reset();
				}
			}
			finally
			{
				core.PaymentSystem = null;
				core.Settings.OrderConfirmationMode = mode;
			}
		}

		[Fact]
		public void PhotosOfAFolderAreImportedIntoTheCurrentEvent()
		{
			TestKiosk.Core.ToString();
			var folder = Path.Combine(TestKiosk.Root, Guid.NewGuid().ToString("N"));
			TestKiosk.DrawPhoto(Path.Combine(folder, "start.jpg"), 60, 40);
			TestKiosk.DrawPhoto(Path.Combine(folder, "finish.jpg"), 40, 60);
			var state = new OrderViewState();
			var product = Print(state.UnitOfWork);
			var race = new Event(state.UnitOfWork) { Name = "Race", DefaultProductForHorizontalPhotos = product, DefaultProductForVerticalPhotos = product };
			Settings.GetSettings(state.UnitOfWork).CurrentEvent = race;
			state.ImportEventPhotosParams.SourceDirectory = folder;
			state.ImportEventPhotosParams.Name = "Arrival";
			var products = new SelectEventPhotoProductsAndFramesViewStep();
			var importing = new ImportingPhotosViewStep();
			TestKiosk.Navigate(state, products, importing);

			// The event names its products: their choice is passed over and they go to the import.
			Assert.False(products.DisplayGoingForward());
			products.PassThrough();
			Run(importing);

			using (var uow = new UnitOfWork())
			{
				var photos = new XPCollection<EventPhoto>(uow).Where(x => x.Event.Oid == race.Oid).ToList();
				Assert.Equal(new[] { "finish.jpg", "start.jpg" }, photos.Select(x => x.OriginalFileName).OrderBy(x => x));
				Assert.All(photos, x => Assert.Equal(new object[] { "Arrival", product.Oid }, new object[] { x.PhotoAcquisition.Name, x.Product.Oid }));
			}
			Assert.Equal(2, state.LastCreatedPhotoAcquisitionPhotos.Count);
		}

		[Fact]
		public void APriorityOrderIsSavedAtItsEndWithItsLinesFirst()
		{
			TestKiosk.Core.ToString();
			var state = new OrderViewState();
			var order = NewOrder(state, "Gialli", "g.jpg");
			// A priority order's lines stand at position 0.
			order.PriorityOrder = true;
			state.SequenceOfProductSelection.Add(order.Lines.Single().Product);
			var saving = new CreateOrderLinesViewStep(true);
			TestKiosk.Navigate(state, saving);
			Run(saving);
			Assert.Equal(0, order.Lines.Single().Position);
		}

		[Fact]
		public void AnInterruptedOrderIsReopenedAsItIsAndAProcessedOneAsACopy()
		{
			TestKiosk.Core.ToString();
			var saved = new OrderViewState();
			int interrupted = NewOrder(saved, "Verdi", "d.jpg").Oid;
			var processedOrder = NewOrder(saved, "Neri", "e.jpg");
			processedOrder.Process();
			saved.UnitOfWork.CommitChanges();

			var state = new OrderViewState();
			var open = new InitializeOpenOrderSessionViewStep(interrupted);
			TestKiosk.Navigate(state, open);
			Run(open);
			Assert.Equal(interrupted, state.Order.Oid);
			Assert.False(state.DeleteOrderFolderOnCancelOrder);
			// Cancelled, the reopened order and its photos stay; a new order is trashed with them.
			Cancel(state);
			Assert.NotEqual(OrderStatus.Trashed, state.Order.Status);
			Assert.True(state.Order.FullImagesDirectory.GetChildFile("d.jpg").Exists);
			var fresh = new OrderViewState();
			var dropped = NewOrder(fresh, "Gialli", "f.jpg");
			Cancel(fresh);
			Assert.Equal(OrderStatus.Trashed, dropped.Status);
			Assert.False(dropped.Directory.Exists);

			var again = new OrderViewState();
			open = new InitializeOpenOrderSessionViewStep(processedOrder.Oid);
			TestKiosk.Navigate(again, open);
			Run(open);
			var copy = again.Order;
			Assert.NotEqual(processedOrder.Oid, copy.Oid);
			Assert.Equal(OrderStatus.Created, copy.Status);
			Assert.Equal("e.jpg", ((OrderImageOrderLineImage)copy.Lines.Single().Images.Single()).FileName);
			Assert.True(copy.FullImagesDirectory.GetChildFile("e.jpg").Exists);
			Assert.NotEqual(processedOrder.Directory.FullName, copy.Directory.FullName);
		}
	}
}
