using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>
	/// The Lanrenex order view's button bar, and an order step's back button once the archive step
	/// has barred it.
	/// </summary>
	public class LanrenexButtonsTests
	{
		static LanrenexButtonsTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>The commands a view registers by name, as its registry takes them in once loaded.</summary>
		private static Dictionary<string, Command> Registered(Type viewType, object view)
		{
			var registry = (CommandRegistry)FormatterServices.GetUninitializedObject(typeof(CommandRegistry));
			var onLoaded = new List<Action>();
			var commands = new Dictionary<string, Command>();
			typeof(CommandRegistry).GetField("registerCommandActions", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(registry, onLoaded);
			typeof(CommandRegistry).GetField("registeredCommands", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(registry, commands);
			viewType.GetMethod("RegisterCommands", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, new object[] { registry });
			onLoaded.ForEach(x => x());
			return commands;
		}

		private class Step : ViewStep<OrderViewState>
		{
			public override System.Windows.FrameworkElement GetContent()
			{
				return null;
			}
		}

		[Fact]
		public void TheLanrenexOrderViewsNextAndBackButtonsMoveItsNavigator()
		{
			var navigator = TestKiosk.Navigate(new OrderViewState(), new Step());
			var view = FormatterServices.GetUninitializedObject(typeof(LanrenexOrderView));
			typeof(OrderViewBase).GetField("viewNavigator", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, navigator);
			var commands = Registered(typeof(LanrenexOrderView), view);
			Assert.Contains("CancelOrder", commands.Keys);

			commands["ActivateNextView"].Execute(null);
			Assert.True(navigator.CanActivatePreviousView());
			commands["ActivatePreviousView"].Execute(null);
			Assert.False(navigator.CanActivatePreviousView());
		}

		private class Content : OrderViewStep
		{
			protected override System.Windows.FrameworkElement GetOrderContent()
			{
				return null;
			}

			public override System.Windows.FrameworkElement GetContent()
			{
				return null;
			}
		}

		[Fact]
		public void OnceTheArchiveStepIsReachedNoStepOffersTheBackButton()
		{
			TestKiosk.Core.ToString();
			var step = new Content();
			var navigator = TestKiosk.Navigate(new OrderViewState(), step);
			navigator.ActivateNextView();
			Assert.True(step.DisplayActivatePreviousViewButton);
			var archive = (OrderViewStep)Activator.CreateInstance(typeof(OrderViewStep).Assembly.GetType("ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps.StartArchiveOnUsbViewStep"), true);
			archive.ViewNavigator = navigator;
			archive.Initialize();
			Assert.False(step.DisplayActivatePreviousViewButton);
		}
	}
}
