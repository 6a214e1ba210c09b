using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.Base.Workers;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.SelvaLor;
using ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>
	/// The kiosk's menus and their commands: DiLand Home's menu going on into the order,
	/// the command names joined to what runs them, the output-profile administration they open.
	/// </summary>
	public class MenuCommandsTests
	{
		static MenuCommandsTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>Mono has no window: the step's showing is noted.</summary>
		private class Shown : ViewStep<OrderViewState>
		{
			public bool Displayed;

			public override System.Windows.FrameworkElement GetContent() { Displayed = true; return null; }
		}

		/// <summary>The items (their Command, null for none) of a menu of SinglePageOptionMenus.xml, as 040 ships it.</summary>
		internal static List<string> MenuItems(string menuId)
		{
			var assembly = typeof(MenuCommands).Assembly;
			using (var reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
			{
				var xml = XDocument.Load((Stream)reader.Cast<DictionaryEntry>().Single(x => (string)x.Key == "singlepageoptionmenus.xml").Value);
				return xml.Root.Elements("Menu").Single(x => (string)x.Attribute("Id") == menuId).Descendants("Item").Select(x => (string)x.Attribute("Command")).ToList();
			}
		}

		[Fact]
		public void DiLandHomesMenuOffersTheNewOrderAndHandledCommandsAndGoesOnIntoTheOrderSteps()
		{
			TestKiosk.Core.ToString();
			var state = new OrderViewState();
			var steps = new List<ViewStep<OrderViewState>>();
			new DiLandHomeMainViewTask().AddViewSteps(steps.Add);
			var home = steps.Single(x => x.GetType().Name == "HomeMainMenuViewStep");
			Assert.Equal(new[] { "InitializeOrderViewStep", "SelectProductViewStep" }, steps.Skip(steps.IndexOf(home) + 1).Select(x => x.GetType().Name));

			// Standard: the new order first, then the order envelopes; the software updates (no
			// release notes are set) are not offered.
			var next = new Shown();
			home.ViewNavigator = TestKiosk.Navigate(state, next);
			var offered = MenuItems("DiLandHomeMainMenu").Where(x => x == null || (bool)TestKiosk.Call(home, "IsMenuCommandVisible", x)).ToList();
			Assert.Equal(new[] { null, "OrderEnvelopes" }, offered.Take(2));
			Assert.DoesNotContain("ShowSoftwareUpdates", offered);

			// The new order, an item without a command, goes on to the step after the menu.
			TestKiosk.Call(home, "SelectOption", new object[] { null });
			Assert.True(next.Displayed);
		}

		[Fact]
		public void EachCommandNameReachesTheTaskStepOrCommandThatDoesItsJobAndTheMenusOfferNoOther()
		{
			TestKiosk.Core.ToString();
			var joined = new Dictionary<string, string>
			{
				{ "OrderEnvelopes", "OrderEnvelopesViewStep" }, { "Orders", "OrdersViewStep" }, { "TransferOrders", "TransferOrdersViewTask" },
				{ "SetUpDigitalSignage", "EditDigitalSignageSequenceViewStep" }, { "SetUpOutputProfiles", "EditDomainObjectsViewStep" },
				{ "TestConnectivity", "VerifyConnectivityCommand" }, { "ExportDefaultData", "ExportDefaultDataCommand" },
			};
			Assert.Equal(joined.Values, joined.Keys.Select(x => MenuCommands.Get(x).GetType().Name));

			// The control panel's menus offer only what runs.
			var menu = new ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps.GenericDiLandMenuViewStep("S_Menus_Orders", "DiLandKioskControlPanelMenu");
			TestKiosk.Navigate(new OrderViewState(), menu);
			foreach (string command in MenuItems("DiLandKioskControlPanelMenu").Concat(MenuItems("DiLandKioskOperatorControlPanelMenu")))
			{
				if ((bool)TestKiosk.Call(menu, "IsMenuCommandVisible", command))
					Assert.True(MenuCommands.IsHandled(command), command);
			}
		}

		[Fact]
		public void DownloadOrdersQueuesTheSelvaLorOrdersDownload()
		{
			var processor = TestKiosk.Core.DownloadOrdersJobProcessor;
			int key;
			using (var uow = new UnitOfWork())
			{
				var profile = new SelvaLorOutputProfile(uow) { Name = "SelvaLor" };
				uow.CommitChanges();
				key = profile.Oid;
			}
			try
			{
				Assert.True(MenuCommands.Execute("DownloadSelvaLorOrders", null));
				var queues = (Dictionary<int, Queue<Job>>)typeof(AsyncProcessor<Job>).GetField("queues", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(processor);
				Assert.IsType<DownloadOrdersJob>(queues.Values.SelectMany(x => x).Single());
			}
			finally
			{
				processor.ClearPendingOperations();
				using (var uow = new UnitOfWork())
				{
					uow.GetObjectByKey<SelvaLorOutputProfile>(key).Delete();
					uow.CommitChanges();
				}
			}
		}

		[Fact]
		public void TheOutputProfileAdministrationOpensAProfilesChannelsAndVolumes()
		{
			TestKiosk.Core.ToString();
			var step = MenuCommands.Get("SetUpOutputProfiles");
			var controller = Assert.IsType<OutputProfileController>(step.GetType().GetField("controller", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(step));

			using (var uow = new UnitOfWork())
			{
				var profile = new IxvonoOutputProfile(uow, "Ixvono");
				var actions = controller.GetObjectActions(null, profile).Select(x => x.Name).ToList();
				Assert.Contains("S_Config_OutputProfiles_Channels", actions);
				Assert.Contains("S_Config_OutputProfiles_Volumes", actions);
			}
		}
	}
}
