/*
 * Shows a web page in an embedded Gecko browser and, when acceptance is required, makes the user
 * accept its terms before confirming. OnApplyTemplate initializes XPCOM, creates the browser and
 * places it through a WindowsFormsHost into the template's Border, and OnLoaded then navigates to
 * the stored url. The browser and container fields are set only in OnApplyTemplate, so every later
 * member depends on the template having been applied first. Confirm passes only when TermsAccepted
 * is true, while Cancel stops loading and always returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.Base.ComponentModel;
using Gecko;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class AcceptWebPageConditionsView : OrderViewBase, IConfirmable, ICancellable, IWindowsFormsWrapperProvider
    {
        #region Variable

        readonly string url;
        GeckoWebBrowser webBrowser;
        Border webBrowserContainer;
        /// <summary>
        /// Defaults to true, so a view built with the parameterless constructor requires acceptance
        /// and has a null url.
        /// </summary>
        readonly Boolean acceptTerms = true;

        #endregion

        #region ctor

        static AcceptWebPageConditionsView()
        {           
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AcceptWebPageConditionsView), new FrameworkPropertyMetadata(typeof(AcceptWebPageConditionsView)));
        }

        public AcceptWebPageConditionsView() : base(null) 
        {

        }

        public AcceptWebPageConditionsView(string url, Boolean acceptTerms)
            : this()
        {
            this.url = url;
            this.acceptTerms = acceptTerms;
        }

        #endregion

        #region Properties
       
        /// <summary>
        /// Collapsed when acceptTerms is false, otherwise Visible.
        /// </summary>
        public Visibility AcceptTermsVisibility
        {
            get {

                if (!this.acceptTerms)
                    return Visibility.Collapsed;

                return Visibility.Visible; 
            }            
        }

        /// <summary>
        /// Nullable, and VerifyTermsAccepted treats null the same as false.
        /// </summary>
        public Boolean? TermsAccepted { get; set; }

        #endregion

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            XpcomHelper.InitializeXpcom();

            this.webBrowser = new GeckoWebBrowser();
            // The template must contain a Border named PART_WebBrowser, because the next line sets
            // its Child without a null check.
            this.webBrowserContainer = GetTemplateChild("PART_WebBrowser") as Border;
            this.webBrowserContainer.Child = new WindowsFormsHost()
            {
                Child = this.webBrowser
            };
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            DialogControl.ExpandToMax(this);
            
            NavigateToPage(this.url);           
                        
            // When acceptance is required, the container is set Visible only in the callback,
            // after the user closes the prompt.
            if (this.acceptTerms)
                ViewUtils.ShowMessage(this, "S_Views_TransferHomeOrders_AcceptTerms", MessageBoxButton.OK, (result) =>
                {
                    this.webBrowserContainer.Visibility = Visibility.Visible;
                });
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            this.webBrowser.Stop();
        }

        public Boolean Cancel()
        {
            this.webBrowser.Stop();
            return true;
        }

        /// <summary>
        /// Shows the same acceptance prompt and returns false unless TermsAccepted is true; the
        /// prompt's result is ignored.
        /// </summary>
        Boolean VerifyTermsAccepted()
        {
            //Verify Terms
            if (!(this.TermsAccepted ?? false))
            {
                ViewUtils.ShowMessage(this,
                    "S_Views_TransferHomeOrders_AcceptTerms",
                    MessageBoxButton.OK,
                    (result) => { });
                return false;
            }

            return true;
        }

        public Boolean Confirm()
        {
            return VerifyTermsAccepted();
        }

        private void NavigateToPage(string uri) 
        {
            XpcomHelper.ClearCache();
            this.webBrowser.Navigate(uri);
        }

        /// <summary>
        /// Lets a caller hide or show the hosted WinForms browser, which a WindowsFormsHost draws
        /// above WPF content regardless of z-order.
        /// </summary>
        public void ChangeWindowsFormsControlsVisibility(Visibility visibility)
        {
            this.webBrowserContainer.Visibility = visibility;
        }
        #endregion
    }
}
