using System;
using System.Reflection;
using System.Runtime.Serialization;
using DevExpress.Xpo;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Views;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>
	/// What the kiosk's order view does with the requests from outside the steps: the window's
	/// administration gesture and an output profile's volume found (their handlers: Mono runs no
	/// window and no dispatcher to hand the events on).
	/// </summary>
	public class KioskServiceRequestsTests
	{
		static KioskServiceRequestsTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>
		/// The order view (made without its WPF constructor) over a navigator of the state; the task
		/// the navigator runs.
		/// </summary>
		private static object View(OrderViewState state, out Func<object> task)
		{
			var view = FormatterServices.GetUninitializedObject(typeof(OrderCreationView));
			var navigator = TestKiosk.Navigate(state);
			typeof(OrderCreationView).GetField("viewState", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, state);
			typeof(OrderCreationView).GetField("viewNavigator", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, navigator);
			task = () => typeof(ViewNavigator<OrderViewState>).GetField("currentTask", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(navigator);
			return view;
		}

		/// <summary>
		/// Calls the view's handler. A task it starts shows its first step at once, once the
		/// navigator is on it: Mono cannot build that step's WPF view, the one failure let through.
		/// </summary>
		private static void Raise(object view, string handler, EventArgs e)
		{
			try
			{
				TestKiosk.Call(view, handler, null, e);
			}
			catch (TargetInvocationException x) when (x.InnerException.StackTrace.Contains("Views.ExecuteJobView..ctor"))
			{
			}
		}

		[Fact]
		public void TheAdministrationGestureOpensTheControlPanelWhereTheKioskServiceOffersIt()
		{
			TestKiosk.Core.ToString();
			var state = new OrderViewState();
			Func<object> task;
			var view = View(state, out task);
			var before = task();

			Raise(view, "WhenOpenAdministrationRequested", EventArgs.Empty);
			Assert.Same(before, task());

			state.SupportsControlPanel = true;
			Raise(view, "WhenOpenAdministrationRequested", EventArgs.Empty);
			Assert.IsType<OpenControlPanelViewTask>(task());
		}

		[Fact]
		public void AnOutputProfilesVolumeFoundWhileTheKioskServiceWaitsTakesItsOrdersOnce()
		{
			TestKiosk.Core.ToString();
			var state = new OrderViewState();
			Func<object> task;
			var view = View(state, out task);
			var before = task();
			using (var uow = new UnitOfWork())
			{
				var profile = new IxvonoOutputProfile(uow, "Ixvono");
				var found = new OutputProfileVolumeFoundEventArgs(profile, TestKiosk.Root, profile.GetMoveOrdersJob(TestKiosk.Root));

				Raise(view, "WhenOutputProfileVolumeFound", found);
				Assert.Same(before, task());

				state.VerifyOutputProfileVolume = true;
				Raise(view, "WhenOutputProfileVolumeFound", found);
				var transfer = Assert.IsType<OutputProfileVolumeViewTask>(task());
				Assert.False(state.VerifyOutputProfileVolume);

				// Found again a second later, it starts no second transfer.
				Raise(view, "WhenOutputProfileVolumeFound", found);
				Assert.Same(transfer, task());
			}
		}
	}
}
