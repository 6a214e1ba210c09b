/*
 * Hosts an embedded Gecko browser for paying an order. The browser sits in a WindowsFormsHost
 * inside the template's PART_WebBrowser border. On load, browser history and cookies are cleared,
 * and the browser opens a payment address that the remote service builds from the order's price,
 * its transaction id and the customer id. Payment is recognised in two ways: navigation reaches an
 * address ending in "ppok.aspx", or the user confirms. Each check asks the remote service whether
 * the transaction is paid. ConfirmPaymentAndContinue guards the step forward so that it happens
 * only once.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Gecko;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public class PayPalView : OrderViewBase, IConfirmable, ICancellable, IWindowsFormsWrapperProvider
	{
		static PayPalView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PayPalView), new FrameworkPropertyMetadata(typeof(PayPalView)));
		}

		public PayPalView()
			: base(null)
		{
		}

		public bool Cancel()
		{
			// Stops any page load in progress, and always allows the cancel.
			this.webBrowser.Stop();
			return true;
		}

		/// <summary>
		/// WindowsFormsHost content draws over WPF elements, so callers hide the browser container
		/// through this method.
		/// </summary>
		public void ChangeWindowsFormsControlsVisibility(Visibility visibility)
		{
			this.webBrowserContainer.Visibility = visibility;
		}

		/// <summary>
		/// Always returns false, so the navigator never advances through this return value. A paid
		/// order moves on through ConfirmPaymentAndContinue instead. An unpaid one only shows a
		/// notice.
		/// </summary>
		public bool Confirm()
		{
			if (this.IsPaid())
			{
				this.ConfirmPaymentAndContinue();
			}
			else
			{
				ViewUtils.ShowConfirmation(this, "S_Views_PayPal_PaymentNotDone", () => { });
			}

			return false;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			this.urlsToBlock = new string[]
			{
				"https://www.facebook.com/login/identify?ctx=recover",
				"https://www.facebook.com/login/help.php",
			};

			// Xpcom has to be initialized before a GeckoWebBrowser is created.
			this.InitializeXpcom();

			this.webBrowser = new GeckoWebBrowser();
			this.webBrowser.Navigated += this.WhenWebBrowserNavigated;
			// Every request to open a new window is cancelled, so pages stay in the embedded
			// browser.
			this.webBrowser.CreateWindow += this.WhenWebBrowserCreateWindow;

			// The direct cast throws if the template has no Border named PART_WebBrowser.
			this.webBrowserContainer = (Border)this.GetTemplateChild("PART_WebBrowser");
			this.webBrowserContainer.Child = new WindowsFormsHost { Child = this.webBrowser };
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();

			this.NavigateToPaymentPage();
			// The browser container is made visible in the message callback.
			ViewUtils.ShowMessage(this, "S_Views_PayPal_InitialMessage", MessageBoxButton.OK, x => { this.webBrowserContainer.Visibility = Visibility.Visible; }, TimeSpan.FromSeconds(4));
		}

		protected override void OnUnloaded()
		{
			base.OnUnloaded();
			this.webBrowser.Stop();
		}

		private void ConfirmPaymentAndContinue()
		{
			// Both the Navigated handler and Confirm can reach this method. The lock and hasDone
			// make sure only the first caller activates the next view.
			lock (this)
			{
				if (this.hasDone)
				{
					return;
				}

				this.hasDone = true;
			}

			ViewNavigator.ActivateNextView();
		}

		private void InitializeXpcom()
		{
			if (!Xpcom.IsInitialized)
			{
				// The XULRunner runtime is expected in a "xulrunner" folder under the application
				// base directory.
				string xulDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xulrunner");
				Xpcom.Initialize(xulDirectory);
			}
		}

		private bool IsPaid()
		{
			Library.Domain.Order order = ViewNavigator.ViewState.Order;
			WebReferences.RemoteServiceProxy.RemoteService remoteService = DiLandApp.Core.GetProxies().RemoteService;
			return remoteService.IsPaymentTransactionPaid(order.PaymentTransactionId);
		}

		private void NavigateToPaymentPage()
		{
			nsIBrowserHistory historyService = Xpcom.GetService<nsIBrowserHistory>("@mozilla.org/browser/nav-history-service;1");
			// Clearing history and cookies starts each payment without a session left from an
			// earlier one.
			historyService.RemoveAllPages();

			nsICookieManager cookieManager = Xpcom.GetService<nsICookieManager>("@mozilla.org/cookiemanager;1");
			cookieManager.RemoveAll();

			Library.Domain.Order order = ViewNavigator.ViewState.Order;
			WebReferences.RemoteServiceProxy.RemoteService remoteService = DiLandApp.Core.GetProxies().RemoteService;
			string uri = remoteService.GetPayPalAddress(new WebReferences.RemoteServiceProxy.GetPayPalAddressInput { Amount = order.Price, PaymentTransactionId = order.PaymentTransactionId, CustomerReplicationId = DiLandApp.Core.AccountAndCustomerInformation.CustomerReplicationId });
			this.webBrowser.Navigate(uri);
		}

		private void WhenWebBrowserCreateWindow(object sender, GeckoCreateWindowEventArgs e)
		{
			e.Cancel = true;
		}

		private void WhenWebBrowserNavigated(object sender, GeckoNavigatedEventArgs e)
		{
			string uri = e.Uri.ToString();
			// The address check ignores case. The remote service still has to report the
			// transaction as paid, so reaching the page alone does not advance.
			if (uri.ToLower().EndsWith("ppok.aspx") && this.IsPaid())
			{
				this.ConfirmPaymentAndContinue();
			}
		}

		private const string AboutBlankUriString = "about:blank";

		private bool hasDone;

		private string[] urlsToBlock;

		private GeckoWebBrowser webBrowser;

		private Border webBrowserContainer;
	}
}
