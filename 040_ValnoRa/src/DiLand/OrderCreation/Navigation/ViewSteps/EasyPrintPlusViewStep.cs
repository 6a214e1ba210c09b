/*
 * Hands the order over to an external EasyPrint Plus program and blocks until that program reports
 * it has finished. It sends "ORDER", then on the view's UI thread unlocks the disc and marks the
 * helper as activated. It clears the main window's topmost flag and starts the program through its
 * starter executable if it is not already running. It then polls the program's status once a
 * second until it reads "DONE" and answers with "WAIT". A finally block resets the activated flag,
 * restores the topmost state and refocuses the view.
 */
using ValnoRa.Base.WindowsApp.Navigation;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Controls;
using ValnoRa.DiLand.WindowsApp.Helpers;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	class EasyPrintPlusViewStep : ExecuteRelayJobViewStep 
	{
		public EasyPrintPlusViewStep()
		{
			CanTimeout = false;
		}

		protected override void OnExecute()
		{
			DiLandEasyPrintPlusHelper.SendCommand("ORDER");
			// Dispatcher.Invoke runs the lambda synchronously on the UI thread, so the polling
			// loop below holds both that thread and OnExecute until the status reads DONE.
			View.Dispatcher.Invoke(new Action(() =>
			                                  	{
													DiLandApp.Core.DiscUnlock();

			                                  		DiLandEasyPrintPlusHelper.Activated = true;

			                                  		// The previous value is saved so the finally block
			                                  		// can put back whatever topmost state the main
			                                  		// window had. Clearing it lets other windows come
			                                  		// above the main window meanwhile.
			                                  		var topMost = Application.Current.MainWindow.Topmost;

			                                  		try
			                                  		{
			                                  			Application.Current.MainWindow.Topmost = false;

			                                  			if (!DiLandEasyPrintPlusHelper.IsRunning())
			                                  			{
			                                  				var path = Path.Combine(DiLandEasyPrintPlusHelper.GetInstallationDirectory(), "ValnoRa.Base.Starter.exe");

			                                  				// The starter runs with its own folder as working
			                                  				// directory.
			                                  				var startInfo = new ProcessStartInfo(path)
			                                  				                	{
			                                  				                		WorkingDirectory = (new FileInfoEx(path)).Parent.FullName
			                                  				                	};

			                                  				Process.Start(startInfo);
			                                  			}

			                                  			// Esperar a que EPP anuncie que ha terminado de descargar los trabajos

			                                  			while (true)
			                                  			{
			                                  				// The loop's only exit is a status equal to "DONE"
			                                  				// ignoring case, so "done" also ends it. Any other
			                                  				// status waits one more second.
			                                  				if (DiLandEasyPrintPlusHelper.ReadStatus().SafeEquals("DONE", StringComparison.OrdinalIgnoreCase))
			                                  				{
			                                  					DiLandEasyPrintPlusHelper.SendCommand("WAIT");
			                                  					break;
			                                  				}

			                                  				Thread.Sleep(1000);
			                                  			}
			                                  		}
			                                  		finally
			                                  		{
			                                  			DiLandEasyPrintPlusHelper.Activated = false;

			                                  			Application.Current.MainWindow.Topmost = topMost;

			                                  			View.Focus();
			                                  		}
			                                  	}));
		}
	}
}
