using System.Collections.Generic;
using System.Reflection;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>
	/// Where the navigator goes when a task ends, the options without argument, and the Next
	/// button of the activation steps.
	/// </summary>
	public class KioskNavigationTests
	{
		private static readonly List<string> Shown = new List<string>();

		static KioskNavigationTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>
		/// The step shown once a task started from "choice" (followed by "photos") ends, the task
		/// ending at the given position.
		/// </summary>
		private static string End(ViewStepPosition position)
		{
			var navigator = TestKiosk.Navigate(new OrderViewState(), new Named("choice"), new Named("photos"));
			navigator.ActivateNextView();
			navigator.StartTask(new SimpleViewTask(position, new Named("task")));
			navigator.ActivateNextView();
			return Shown[Shown.Count - 1];
		}

		[Fact]
		public void AnEndedTaskShowsTheStepItsStarterMeansAndTheActivationWayLeadsToTheCheck()
		{
			TestKiosk.Core.ToString();

			// A photo source's steps done, the photos are chosen next; an editor's added photos
			// bring the editor back.
			Assert.Equal("photos", End(new DirectoryPhotoSource(TestKiosk.Root).GetViewTask().GetPreviousViewTaskPosition()));
			Assert.Equal("choice", End(new AddPhotosToCompositionViewTask().GetPreviousViewTaskPosition()));

			// The activation way chosen and gone through, the activation is checked again. The
			// choice offers no Next button of its own (its options are the ways on), nor does the
			// WMI step, whose only way is quitting; a warning without operations keeps it.
			var state = new OrderViewState();
			var select = new SelectActivationModeViewStep();
			var wmi = new VerifyIfFixWmiIssueShouldBeExecutedViewStep();
			var warning = new FitOrFillImagesWarningViewStep();
			var navigator = TestKiosk.Navigate(state, select, new Named("check"), wmi, warning);
			typeof(ViewNavigator<OrderViewState>).GetMethod("GetView", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(navigator, new object[] { ViewStepPosition.Next });
			select.Initialize();
			wmi.PassThrough();
			wmi.Initialize();
			warning.Initialize();
			Assert.False(select.DisplayActivateNextViewButton);
			Assert.False(wmi.DisplayActivateNextViewButton);
			Assert.True(warning.DisplayActivateNextViewButton);
			TestKiosk.Call(select, "SelectOption", new Named("way"));
			Assert.Equal("way", Shown[Shown.Count - 1]);
			navigator.ActivateNextView();
			Assert.Equal("check", Shown[Shown.Count - 1]);
		}

		[Fact]
		public void AnOptionWithoutArgumentReachesItsStep()
		{
			TestKiosk.Core.ToString();
			var state = new OrderViewState();
			var step = new SelectQuickBookThemeViewStep { ViewNavigator = TestKiosk.Navigate(state) };

			// The images-as-backgrounds option carries no theme.
			TestKiosk.Call(step, "OnSelect", new object[] { null });
			Assert.True(state.UseImagesAsBackgrounds);
		}

		/// <summary>A step that records its showing (an order step: the activation choice starts one).</summary>
		private class Named : OrderViewStep
		{
			private readonly string name;

			public Named(string name)
			{
				this.name = name;
			}

			public override System.Windows.FrameworkElement GetContent()
			{
				Shown.Add(name);
				return null;
			}

			protected override System.Windows.FrameworkElement GetOrderContent()
			{
				return null;
			}
		}
	}
}
