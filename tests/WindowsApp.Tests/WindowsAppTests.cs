using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using ValnoRa.Base.IO;
using ValnoRa.Base.WindowsApp.IO;
using ValnoRa.Base.WindowsApp.Navigation;
using Xunit;

[assembly: Xunit.TestFramework("WpfStandInFramework", "WindowsApp.Tests")]

namespace WindowsApp.Tests
{
	public class WindowsAppTests
	{
		/// <summary>Mono has no WPF, and a view step's GetContent names FrameworkElement: stand-ins of the WPF types make the steps load.</summary>
		static WindowsAppTests()
		{
			WpfStandIn.Install();
		}

		class Host : IViewHost
		{
			public readonly List<string> Shown = new List<string>();
			public object ViewNavigator { get { return null; } }
			public void DisplayView(FrameworkElement view) { }
		}

		class State
		{
			public Host Host = new Host();
		}

		class Step : ViewStep<State>
		{
			private readonly string name;
			private readonly bool autoForward;

			public Step(string name, bool hideGoingForward = false, bool autoForward = false)
			{
				this.name = name;
				this.autoForward = autoForward;
				ForceHideGoingForward = hideGoingForward;
				ForceHideGoingBack = autoForward;
			}

			public override FrameworkElement GetContent()
			{
				ViewNavigator.ViewState.Host.Shown.Add(name);
				return null;
			}

			public override bool VerifyAndApplyAutoForward()
			{
				if (autoForward)
					ViewNavigator.ActivateNextView();
				return autoForward;
			}

			protected override bool Display() { return name != "skip"; }
		}

		class Task : ViewTask<State>
		{
			private readonly Step[] steps;
			public Task(params Step[] steps) { this.steps = steps; }
			public override void AddViewSteps(Action<ViewStep<State>> add) { foreach (var s in steps) add(s); }
		}

		[Fact]
		public void NavigatorWalksATaskForwardAndBack()
		{
			var state = new State();
			var navigator = new ViewNavigator<State>(state.Host, state, new Task(new Step("a"), new Step("skip"), new Step("hidden", hideGoingForward: true), new Step("auto", autoForward: true), new Step("b")));
			Assert.Equal(new[] { "a" }, state.Host.Shown);
			Assert.False(navigator.CanActivatePreviousView());

			// "skip" does not display, "hidden" is hidden going forward, "auto" moves on by itself.
			navigator.ActivateNextView();
			Assert.Equal(new[] { "a", "b" }, state.Host.Shown);
			Assert.False(navigator.CanActivateNextView());
			navigator.ActivateNextView();
			Assert.Equal(2, state.Host.Shown.Count);

			// Going back, "auto" (hidden that way) and "skip" are passed over, "hidden" shows.
			state.Host.Shown.Clear();
			navigator.ActivatePreviousView();
			navigator.ActivatePreviousView();
			Assert.Equal(new[] { "hidden", "a" }, state.Host.Shown);

			// A started task goes back to the earlier one when it ends or when going back past it.
			state.Host.Shown.Clear();
			navigator.StartTask(new Task(new Step("x"), new Step("y")));
			navigator.ActivatePreviousView();
			navigator.StartTask(new Task(new Step("x"), new Step("y")));
			navigator.ActivateNextView();
			navigator.ActivateNextView();
			Assert.Equal(new[] { "x", "a", "x", "y", "a" }, state.Host.Shown);

			navigator.StartTask(new Task(new Step("z")), reset: true);
			Assert.False(navigator.CanActivatePreviousView());
			Assert.False(navigator.CanActivateNextView());
		}

		class ChainingTask : Task
		{
			private readonly Task next;
			public ChainingTask(Task next) { this.next = next; }
			public override ViewTask<State> GetNextViewTask() { return next; }
		}

		[Fact]
		public void GoingBackFromATaskChainedByAStepLessMainTaskStaysOnItsStep()
		{
			var state = new State();
			var navigator = new ViewNavigator<State>(state.Host, state, new ChainingTask(new Task(new Step("x"), new Step("y"))));
			Assert.Equal(new[] { "x" }, state.Host.Shown);

			// The main task has no step to go back to.
			navigator.ActivatePreviousView();
			navigator.ActivateNextView();
			Assert.Equal(new[] { "x", "y" }, state.Host.Shown);
		}

		class Entries : FileSystemEntriesBase
		{
			public Entries(FileSystem fileSystem) : base(fileSystem) { }
			public DirectoryInfoEx LogsDirectory { get; private set; }
			public FileInfoEx SettingsFile { get; private set; }
		}

		class MissingEntries : FileSystemEntriesBase
		{
			public MissingEntries(FileSystem fileSystem) : base(fileSystem) { }
			public FileInfoEx LicenseFile { get; private set; }
		}

		[Fact]
		public void FileSystemEntriesComeFromTheXmlTree()
		{
			string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			string xml = "<FileSystem><BaseDirectory Type=\"Program\" Path=\"" + root + "\">" +
				"<Directory Path=\"Data\"><Directory Name=\"LogsDirectory\" Path=\"Logs\" /><File Name=\"SettingsFile\" Path=\"Settings.xml\" /></Directory>" +
				"</BaseDirectory></FileSystem>";
			var fileSystem = FileSystem.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

			var entries = new Entries(fileSystem);
			Assert.Equal(Path.Combine(root, "Data", "Logs"), entries.LogsDirectory.FullName);
			Assert.True(Directory.Exists(entries.LogsDirectory.FullName));
			Assert.Equal(Path.Combine(root, "Data", "Settings.xml"), entries.SettingsFile.FullName);
			Assert.Throws<ApplicationException>(() => new MissingEntries(fileSystem));
			Directory.Delete(root, true);
		}
	}
}
