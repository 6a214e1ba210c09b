/*
 * Runs an external program given by its path and waits for it to exit before the order flow
 * continues. On the view's UI thread it unlocks the disc, clears the main window's topmost flag,
 * starts the process from its own folder and waits for it. A finally block restores the topmost
 * flag and locks the disc again, and the view then gets focus back.
 */
using ValnoRa.Base.WindowsApp.Navigation;
using System;
using System.Diagnostics;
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
	class ExternalProgramViewStep : ExecuteRelayJobViewStep 
	{
        /// <summary>
        /// Full path to the executable, set once by the constructor; its parent folder becomes the
        /// working directory.
        /// </summary>
        private string path;

        public ExternalProgramViewStep(string path)
		{
		    this.path = path;
		    CanTimeout = false;
		}

		protected override void OnExecute()
		{
			View.Dispatcher.Invoke(new Action(() =>
			                                  	{
													DiLandApp.Core.DiscUnlock();
			                                  		var topMost = Application.Current.MainWindow.Topmost;

			                                  		try
			                                  		{
			                                  			Application.Current.MainWindow.Topmost = false;

			                                  			var startInfo = new ProcessStartInfo(path)
			                                  			                	{
			                                  			                		WorkingDirectory = (new FileInfoEx(path)).Parent.FullName
			                                  			                	};

			                                  			// WaitForExit runs inside Dispatcher.Invoke, so the
			                                  			// UI thread stays blocked until the program closes.
			                                  			// The using block disposes the Process object
			                                  			// afterwards.
			                                  			using (var process = Process.Start(startInfo))
			                                  				process.WaitForExit();
			                                  		}
			                                  		finally
			                                  		{
			                                  			// This is in finally, so the topmost state is
			                                  			// restored and the disc relocked even if starting
			                                  			// the program throws. View.Focus below runs only
			                                  			// when no exception escaped.
			                                  			Application.Current.MainWindow.Topmost = topMost;
			                                  			DiLandApp.Core.DiscLock();
			                                  		}

			                                  		View.Focus();
			                                  	}));
		}
	}
}
