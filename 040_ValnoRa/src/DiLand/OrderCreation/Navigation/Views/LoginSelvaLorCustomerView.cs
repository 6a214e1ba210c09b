/*
 * Implements a WPF login step for the SelvaLor output profile. On load it fills the user name and
 * password fields from the stored profile. On confirm it checks the input, validates the
 * credentials with the remote service on a thread-pool thread, then returns to the UI thread to
 * save them and move to the next view. Confirm returns false on every path, so navigation happens
 * later through ViewNavigator.ActivateNextView. Confirm and OnFocused share the nextElementToFocus
 * field, and OnApplyTemplate must fill the control fields before OnLoaded or Confirm uses them.
 */
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.SelvaLor;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Action = System.Action;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class LoginSelvaLorCustomerView : OrderViewBase, IConfirmable
    {
        #region Static Constructor

        static LoginSelvaLorCustomerView()
        {
            // Points the default style key at this type so a theme style keyed to it supplies the
            // template whose named parts OnApplyTemplate looks up.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LoginSelvaLorCustomerView),
                new FrameworkPropertyMetadata(typeof(LoginSelvaLorCustomerView)));
        }

        #endregion // Static Constructor

        #region Constructor

        public LoginSelvaLorCustomerView()
            : base(null)
        {
        }

        #endregion // Constructor

        #region Methods

        private void ForgotPassword()
        {
            var inputControl = new InputControl(string.Empty, false);
            ViewUtils.OpenDialog(this, "S_Texts_TypeYourEmail", inputControl,
                                 () =>
                                 {
                                     var proxy = ProxyManager.GetProxies().RemoteService;
                                     // The boolean result only picks which message key is shown,
                                     // and the empty callbacks ignore the user's reply to the
                                     // message.
                                     var result = proxy.SendEmailForPasswordRecovery(inputControl.TypedText);
                                     if (result)
                                     {
                                         ViewUtils.ShowMessage(this, "S_Views_LoginSelvaLorCustomer_EmailForPasswordRecoveryOK", MessageBoxButton.OK, r => { });
                                     }
                                     else
                                     {
                                         ViewUtils.ShowMessage(this, "S_Views_LoginSelvaLorCustomer_EmailForPasswordRecoveryError", MessageBoxButton.OK, r => { });
                                     }
                                 });
        }

        private void RegisterCustomer()
        {
            // Adds the registration step directly after the current step rather than replacing it.
            ViewNavigator.StartTask(new SimpleViewTask(ViewStepPosition.AfterCurrent, new RegisterSelvaLorCustomerViewStep()), false, true);
        }

        #endregion Methods

        #region Public Methods

        public bool Confirm()
        {
            // A null or empty user name records the text box for OnFocused, shows the message and
            // returns false, so the view does not advance.
            if (string.IsNullOrEmpty(userNameTextBox.Text))
            {
                this.nextElementToFocus = this.userNameTextBox;

                ViewUtils.DisplayMessage(this, "S_Views_SocialNetworkUserNameAndPasswordLogin_UserNameIsRequired");
                ViewNavigator.ViewState.HasToRestartApplicationAfterFirstExecution = true;
                return false;
            }
            if (string.IsNullOrEmpty(passwordBox.Password))
            {
                this.nextElementToFocus = this.passwordBox;

                ViewUtils.DisplayMessage(this, "S_Views_SocialNetworkUserNameAndPasswordLogin_PasswordIsRequired");
                ViewNavigator.ViewState.HasToRestartApplicationAfterFirstExecution = true;
                return false;
            }
            // The wait indicator is hidden again only on the failure path. On success the next
            // view is activated instead.
            this.FindAncestor<IOrderView>().DisplayWait();
            var viewState = ViewNavigator.ViewState;
            var uow = viewState.UnitOfWork;
            var proxies = ProxyManager.GetProxies();
            var service = proxies.RemoteService;
            // First throws InvalidOperationException if the unit of work holds no SelvaLor
            // profile.
            var selvaLor = uow.GetOutputProfiles().OfType<SelvaLorOutputProfile>().First();
            // Control values are read here on the UI thread because the worker below must not
            // touch WPF controls.
            var userName = userNameTextBox.Text;
            var password = passwordBox.Password;

            ThreadPool.QueueUserWorkItem(
                state =>
                {
                    bool logged;
                    // Any exception from the service call is logged and treated as a failed login,
                    // so the user sees the login error message instead of the worker thread
                    // failing.
                    try
                    {
                        logged = service.IsCustomerValid(selvaLor.AccountCode, userName, password);
                    }
                    catch (Exception e)
                    {
                        DiLandApp.Core.Logger.Error(e);
                        logged = false;
                    }
                    // Invoke runs the remaining work on the UI thread, which owns the controls and
                    // the wait display and makes the navigation call.
                    Dispatcher.Invoke((Action)(() =>
                    {
                        if (logged)
                        {
                            selvaLor.UserName = userName;
                            selvaLor.Password = password;
                            
                            // Credentials are stored and committed only after the service accepts
                            // them.
                            uow.CommitChanges();
                            
                            ViewNavigator.ActivateNextView();
                        }
                        else
                        {
                            this.FindAncestor<IOrderView>().HideWait();
                            ViewUtils.DisplayMessage(this, "S_Views_SocialNetworkUserNameAndPasswordLogin_LoginError");
                        }
                    }));
                });
            
            ViewNavigator.ViewState.HasToRestartApplicationAfterFirstExecution = true;
            // The false result stops the caller from advancing now. The queued callback calls
            // ActivateNextView once validation succeeds.
            return false;
        }

        #endregion Public Methods

        #region Protected Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // GetTemplateChild returns null when a part is missing, which leaves the field null. A
            // part of another type makes the cast throw.
            this.userNameTextBox = (TextBox)this.GetTemplateChild("PART_UserNameTextBox");
            this.passwordBox = (PasswordBox)this.GetTemplateChild("PART_PasswordBox");
        }

        public override void OnFocused()
        {
            try
            {
                // With no field recorded by Confirm, focus defaults to the user name box.
                if (this.nextElementToFocus == null)
                {
                    this.nextElementToFocus = this.userNameTextBox;
                }

                if (this.nextElementToFocus != null)
                {
                    this.nextElementToFocus.Focus();
                    // Cleared after use so the next focus falls back to the user name box again.
                    this.nextElementToFocus = null;
                }
            }
            catch (Exception e)
            {
                DiLandApp.Core.Logger.Error(e);
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Reads from its own short-lived Session, not the view state's unit of work, and
            // disposes it after copying the values. First throws if no SelvaLor profile exists.
            using (var session = new Session())
            {
                var selvaLor = session.GetOutputProfiles().OfType<SelvaLorOutputProfile>().First();

                this.userNameTextBox.Text = selvaLor.UserName;
                this.passwordBox.Password = selvaLor.Password;
            }
        }

        protected override void RegisterCommands(ValnoRa.Base.Commanding.CommandRegistry r)
        {
            base.RegisterCommands(r);
            // Binds the command names used by the template to the registration and password
            // recovery handlers.
            r.Register("RegisterCustomer", this.RegisterCustomer);
            r.Register("ForgotPassword", this.ForgotPassword);
        }

        #endregion Protected Methods

        #region Non-Public Properties

        private UIElement nextElementToFocus;
        private PasswordBox passwordBox;
        private TextBox userNameTextBox;

        #endregion Non-Public Properties
    }
}
