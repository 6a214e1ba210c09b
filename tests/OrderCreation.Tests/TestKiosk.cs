using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;

/// <summary>The kiosk core of tests/Shared/TestKiosk.cs, for the tests of 040, with its steps' helpers.</summary>
public static partial class TestKiosk
{
	/// <summary>The core's data layer and application services (server, order processor, ..., not started).</summary>
	static partial void Started(DiLandAppCoreBase core)
	{
		// The repository's remoting port: a free one, so that runs side by side do not clash.
		var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		free.Start();
		new ConnectionSettings(core.FileSystemEntries.DefaultRepositoriesDirectory.GetChildDirectory("Default").GetChildFile("ConnectionSettings.xml").FullName) { Port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port }.Save();
		free.Stop();
		typeof(DiLandAppCoreBase).GetMethod("CreateDataLayer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(core, null);
		typeof(DiLandAppCoreBase).GetMethod("CreateApplicationServices", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(core, null);
	}

	/// <summary>A photo drawn here, in a folder made for it: a JPEG unless told.</summary>
	public static void DrawPhoto(string file, int width, int height, ImageFormat format = null)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		using (var bitmap = new Bitmap(width, height))
		using (var graphics = Graphics.FromImage(bitmap))
		{
			graphics.Clear(Color.SteelBlue);
			graphics.FillEllipse(Brushes.Orange, 10, 10, width / 2, height / 2);
			bitmap.Save(file, format ?? ImageFormat.Jpeg);
		}
	}

	/// <summary>
	/// A navigator resting on a step with no content, with the steps inserted after it as a
	/// task inserts them: they have their navigator and are shown only when it moves on.
	/// </summary>
	public static ViewNavigator<OrderViewState> Navigate(OrderViewState state, params ViewStep<OrderViewState>[] steps)
	{
		var navigator = new ViewNavigator<OrderViewState>(new Host(), state, new Steps(new[] { new Probe() }));
		navigator.InsertTask(new Steps(steps));
		return navigator;
	}

	/// <summary>The core's licence manager on a given machine id: Mono's WMI reads none.</summary>
	public static ValnoRa.Base.Licensing.LicenseManager LicenseManagerOf(string machineId)
	{
		var manager = Core.CreateLicenseManager();
		manager.MachineIdGenerators.Clear();
		manager.MachineIdGenerators.Add(new ValnoRa.Base.Licensing.MachineIdGenerators.GivenMachineIdGenerator(machineId));
		return manager;
	}

	/// <summary>Calls a protected member of a step.</summary>
	public static object Call(object step, string name, params object[] args)
	{
		for (var type = step.GetType(); type != null; type = type.BaseType)
		{
			var method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (method != null)
				return method.Invoke(step, args);
		}
		throw new MissingMethodException(name);
	}

	private class Host : IViewHost
	{
		public object ViewNavigator { get { return null; } }

		public void DisplayView(System.Windows.FrameworkElement view)
		{
		}
	}

	private class Probe : ViewStep<OrderViewState>
	{
		public override System.Windows.FrameworkElement GetContent()
		{
			return null;
		}
	}

	private class Steps : OrderViewTask
	{
		private readonly IEnumerable<ViewStep<OrderViewState>> steps;

		public Steps(IEnumerable<ViewStep<OrderViewState>> steps)
		{
			this.steps = steps;
		}

		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			foreach (var step in steps)
				add(step);
		}
	}
}
