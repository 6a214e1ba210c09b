/*
 * Boots the application: Main runs an App that hooks its startup handler and loads App.xaml, then
 * turns command-line key=value arguments into a dictionary for ZenmeNixAppCore to start.
 */
using System;
using System.Linq;
using ValnoRa.Base.SL.SilverlightApp;
using ValnoRa.DiLand.SL.SilverlightApp;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValnoRa.ZenmeNix.SL.PhotoBookPLUS
{
	public partial class App : Application
	{
		/// <summary>
		/// Keeps App.xaml from being loaded more than once.
		/// </summary>
		private bool _contentLoaded;

		[STAThread]
		public static void Main()
		{
			new App().Run();
		}

		public App()
		{
			this.Startup += this.Application_Startup;
			InitializeComponent();
		}

		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			Application.LoadComponent(this, new Uri("/PhotoBookPLUS;component/App.xaml", UriKind.Relative));
		}

		/// <summary>
		/// Splits at the first '=' only, so a=b=c gives key a and value b=c; no '=' gives an empty
		/// value, and a repeated key makes ToDictionary throw.
		/// </summary>
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// The command line's key=value arguments are the initialization parameters passed to the core.
			new ZenmeNixAppCore(this).Start(e.Args.Select(x => x.Split(new[] { '=' }, 2)).ToDictionary(x => x[0], x => x.Length > 1 ? x[1] : string.Empty));
		}
	}

	class ZenmeNixAppCore: ZenmeNixAppCoreBase
	{
		public ZenmeNixAppCore(Application application) : base(application)
		{ 
		}
 
	}
}
