using System;
using ValnoRa.Base.SL.SilverlightApp;
using ValnoRa.ZenmeNix.SL.SilverlightApp;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValnoRa.ZenmeNix.SL.PhotoBookPLUS
{
	public partial class App : Application
	{
		public App()
		{
			this.Startup += this.Application_Startup;
			InitializeComponent();
		}

		/// <summary>
		/// The _contentLoaded guard makes repeat calls no-ops, so App.xaml loads once.
		/// </summary>
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			Application.LoadComponent(this, new Uri("/PhotoBookPLUS;component/App.xaml", UriKind.Relative));
		}

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// InitParams passes the hosting page's initialization parameters to the core.
			new ZenmeNixAppCore(this).Start(e.InitParams);
		}
	}

	class ZenmeNixAppCore: ZenmeNixAppCoreBase
	{
		public ZenmeNixAppCore(Application application) : base(application)
		{ 
		}
 
	}
}
