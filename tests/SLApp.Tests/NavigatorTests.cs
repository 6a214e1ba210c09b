using System;
using System.Collections.Generic;
using System.Windows;
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using Xunit;

namespace SLApp.Tests
{
	// The program's navigator (031) walks the tasks and steps; the steps show no content here.
	public class NavigatorTests
	{
		static NavigatorTests()
		{
			WpfStandIn.Install();
		}

		class Host : IViewHost
		{
			public readonly List<string> Shown = new List<string>();
			public object ViewNavigator { get { return null; } }
			public void DisplayView(FrameworkElement view) { }
		}

		class Step : ViewStep<Host>
		{
			private readonly string name;
			public Step(string name) { this.name = name; }

			public override FrameworkElement GetContent()
			{
				ViewNavigator.ViewState.Shown.Add(name);
				return null;
			}
		}

		class Task : ViewTask<Host>
		{
			private readonly Step[] steps;
			private readonly Task next;
			public Task(Task next, params Step[] steps) { this.next = next; this.steps = steps; }
			public override void AddViewSteps(Action<ViewStep<Host>> add) { foreach (var s in steps) add(s); }
			public override ViewTask<Host> GetNextViewTask() { return next; }
		}

		// A main task without steps of its own chains to the task that shows the steps: going back
		// from its first step finds no earlier step and stays there.
		[Fact]
		public void GoingBackFromATaskChainedByAStepLessMainTaskStaysOnItsStep()
		{
			var host = new Host();
			var navigator = new ViewNavigator<Host>(host, host, new Task(new Task(null, new Step("x"), new Step("y"))));
			Assert.Equal(new[] { "x" }, host.Shown);

			navigator.ActivatePreviousView();
			navigator.ActivateNextView();
			Assert.Equal(new[] { "x", "y" }, host.Shown);
		}
	}
}
