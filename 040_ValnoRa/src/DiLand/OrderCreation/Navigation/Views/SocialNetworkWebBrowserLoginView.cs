/*
 * Hosts an embedded Gecko browser that shows the social network's login page and completes the
 * photo source login from the pages it reaches. OnApplyTemplate initialises XPCOM once, creates
 * the browser inside a Windows Forms host in the PART_WebBrowser border and wires its events.
 * OnLoaded then clears history and cookies and navigates to the login URI from the view state.
 * Each navigation is passed to the photo source's Login, and a successful login activates the next
 * view. A set of blocked pages sends the browser back to a fresh login page.
 */
using Gecko;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.Base.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class SocialNetworkWebBrowserLoginView : OrderViewBase, ICancellable, IWindowsFormsWrapperProvider
    {
        private const String AboutBlankUriString = "about:blank";

        static SocialNetworkWebBrowserLoginView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SocialNetworkWebBrowserLoginView), new FrameworkPropertyMetadata(typeof(SocialNetworkWebBrowserLoginView)));
        }

        public SocialNetworkWebBrowserLoginView() : base() 
        { }

        private String[] urlsToBlock;
        private GeckoWebBrowser webBrowser;
        private Border webBrowserContainer;

        public System.Windows.Visibility NavigationButtonsOnTheRightVisibility
        {
            get
            {
                // The navigation buttons on the right are shown only on IsDSTmini systems.
                return DiLandApp.Core.SystemSettings.IsDSTmini ? Visibility.Visible : Visibility.Collapsed;                
            }
        }
        public Boolean Cancel()
        {
            this.webBrowser.Stop();
            return true;
        }

        public void ChangeWindowsFormsControlsVisibility(System.Windows.Visibility visibility)
        {
            // Visibility is applied to the border holding the Windows Forms host, so the browser
            // is hidden or shown along with it.
            this.webBrowserContainer.Visibility = visibility;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A prefix match against any of these recovery, help and registration pages sends the
            // browser back to the login page in WhenWebBrowserNavigated.
            this.urlsToBlock = new String[]
            {
                "https://www.facebook.com/login/identify?ctx=recover",
                "https://www.facebook.com/login/help.php",
                "https://www.instagram.com/accounts/password/reset",
                "https://www.facebook.com/reg/"
            };

            this.InitializeXpcom();
            this.webBrowser = new GeckoWebBrowser();
            this.webBrowser.Navigated += this.WhenWebBrowserNavigated;
            this.webBrowser.CreateWindow += this.WhenWebBrowserCreateWindow;
            this.webBrowserContainer = (Border)this.GetTemplateChild("PART_WebBrowser");
            this.webBrowserContainer.Child = new WindowsFormsHost { Child = this.webBrowser };
          
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            this.NavigateToLoginPage();

            if (DiLandApp.Core.SystemSettings.IsDSTmini)
            {
                // IsDSTmini systems get a 55-unit keyboard button height resource.
                Resources.Add("KeyboardButtonHeight", 55d);
            }

            if (!DiLandApp.Core.SystemSettings.IsLanrenex)
            {

                // Outside Lanrenex systems, the browser is made visible only after the security
                // warning is acknowledged or its four seconds run out.
                ViewUtils.ShowMessage(this, "S_Views_SocialNetworkLogin_SecurityWarning", MessageBoxButton.OK, (x) => webBrowserContainer.Visibility = Visibility.Visible, TimeSpan.FromSeconds(4));
            }
            else
            {
                webBrowserContainer.Visibility = Visibility.Visible;
            }
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            this.webBrowser.Stop();
        }

        private void InitializeXpcom()
        {
            // The static IsInitialized check means the xulrunner folder beside the application is
            // loaded only once, however many instances of this view are created.
            if (!Xpcom.IsInitialized)
            {
                var xulRunnerLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xulrunner");
                Xpcom.Initialize(xulRunnerLocation);
            }
        }

        private void NavigateToLoginPage()
        {
            // History and all cookies are cleared before each visit to the login page, so no
            // earlier session carries into the new login.
            Xpcom.GetService<nsIBrowserHistory>("@mozilla.org/browser/nav-history-service;1").RemoveAllPages();
            Xpcom.GetService<nsICookieManager>("@mozilla.org/cookiemanager;1").RemoveAll();

            CookieManager.Add(".instagram.com", "/", "ig_cb", "1", false, false, true, 9999999999999);

            this.webBrowser.Navigate(this.ViewState.SocialNetworkLoginUri.ToString());
        }

        private void WhenWebBrowserCreateWindow(Object sender, GeckoCreateWindowEventArgs e)
        {
            // Cancelling every new-window request keeps all navigation inside this one browser.
            e.Cancel = true;
        }

        private void WhenWebBrowserNavigated(Object sender, GeckoNavigatedEventArgs e)
        {
            try
            {
                // Every loaded page, not only the final one, is stored as the result URI and
                // passed to Login; about:blank loads are skipped.
                if (!e.Uri.ToString().Contains(SocialNetworkWebBrowserLoginView.AboutBlankUriString))
                {
                    var photoSource = (SocialNetworkPhotoSource)this.ViewNavigator.ViewState.PhotoSource;
                    this.ViewState.SocialNetworkLoginResultUri = e.Uri;
                    if (photoSource.Login(this.ViewState))
                    {
                        this.ViewNavigator.ActivateNextView();
                    }
                }
                // The block check runs after the login attempt, and returning to the login page
                // also clears cookies and history again.
                if (this.urlsToBlock != null)
                {
                    if (this.urlsToBlock.Any(x => e.Uri.ToString().StartsWith(x, StringComparison.OrdinalIgnoreCase)))
                    {
                        this.NavigateToLoginPage();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failing navigation does not propagate out
                // of the browser's event handler.
                DiLandApp.Core.Logger.Error("Errore in WhenWebBrowserNavigated", ex);
            }
        }
    }
}
