/*
 * Declares a concrete view task for the print tool that adds nothing of its own. It inherits the
 * whole startup step sequence and the empty first-run step hook from ApplicationViewTask.
 */
using System.Printing;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using LanleDor;

namespace ValnoRa.DiLand.OrderCreation.Navigation
{
	public class PrintToolApplicationViewTask : ApplicationViewTask
	{	}
}
