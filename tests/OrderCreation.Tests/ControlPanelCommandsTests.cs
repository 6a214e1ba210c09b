using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.SelvaLor;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using Xunit;

[assembly: Xunit.TestFramework("WpfStandInFramework", "OrderCreation.Tests")]

namespace OrderCreation.Tests
{
	/// <summary>Control-panel commands that CommandVisibilityHelper names, joined to the first commit's task or step for them.</summary>
	public class ControlPanelCommandsTests
	{
		static ControlPanelCommandsTests()
		{
			WpfStandIn.Install();
		}

		private static bool Offered(string command)
		{
			var menu = new GenericDiLandMenuViewStep("S_Menus_Configuration", "DiLandKioskControlPanelMenu");
			TestKiosk.Navigate(new OrderViewState(), menu);
			return (bool)TestKiosk.Call(menu, "IsMenuCommandVisible", command);
		}

		[Fact]
		public void OnASystemWithBiosUpdatesTheBiosUpdateIsOfferedAndRunsTheUpdateThenTheReboot()
		{
			var core = TestKiosk.Core;
			core.SystemSettings.SupportsBiosUpdate = true;
			try
			{
				Assert.True(Offered("UpdateBios"));
			}
			finally
			{
				core.SystemSettings.SupportsBiosUpdate = false;
			}

			var steps = new List<ViewStep<OrderViewState>>();
			((OrderViewTask)MenuCommands.Get("UpdateBios")).AddViewSteps(steps.Add);
			Assert.Equal(new[] { "PerformBiosUpdateViewStep", "RebootAfterBiosUpdateViewStep" }, steps.Select(x => x.GetType().Name));
		}

		[Fact]
		public void WithReleaseNotesTheSoftwareUpdatesAreOfferedAndTheKioskRunsThem()
		{
			var settings = TestKiosk.Core.SystemSettings;
			string url = settings.ReleaseNotesUrl;
			settings.DisplayUpdatesExpirationDateWarning = true;
			settings.ReleaseNotesUrl = "http://localhost/release-notes";
			try
			{
				Assert.True(Offered("ShowSoftwareUpdates"));
				Assert.True(MenuCommands.IsHandled("ShowSoftwareUpdates"));
			}
			finally
			{
				settings.DisplayUpdatesExpirationDateWarning = false;
				settings.ReleaseNotesUrl = url;
			}
		}

		[Fact]
		public void WithTheWebOrdersProcessConfirmationTheWebOrdersAreOfferedAndOpenTheirList()
		{
			var core = TestKiosk.Core;
			int key;
			using (var uow = new UnitOfWork())
			{
				var profile = new SelvaLorOutputProfile(uow) { Name = "SelvaLor" };
				uow.CommitChanges();
				key = profile.Oid;
			}
			core.Settings.DiLandWebProcessConfirmationEnabled = true;
			try
			{
				Assert.True(Offered("ZenmeNixWebOrders"));
				Assert.IsType<DiLandWebOrdersViewStep>(MenuCommands.Get("ZenmeNixWebOrders"));
			}
			finally
			{
				core.Settings.DiLandWebProcessConfirmationEnabled = false;
				using (var uow = new UnitOfWork())
				{
					uow.GetObjectByKey<SelvaLorOutputProfile>(key).Delete();
					uow.CommitChanges();
				}
			}
		}
	}
}
