/*
 * Collects a user name and password for a social network photo source and logs in with them off
 * the UI thread. Confirm validates both fields, stores them in the view state and queues the
 * login. The result comes back through the dispatcher, which either advances the navigator or
 * shows an error. nextElementToFocus carries the field to focus from a failed check to the next
 * OnFocused call.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class SocialNetworkUserNameAndPasswordLoginView : OrderViewBase, IConfirmable
    {
        static SocialNetworkUserNameAndPasswordLoginView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SocialNetworkUserNameAndPasswordLoginView), new FrameworkPropertyMetadata(typeof(SocialNetworkUserNameAndPasswordLoginView)));
        }

        private UIElement nextElementToFocus;
        private PasswordBox passwordBox;
        private TextBox userNameTextBox;

        public Boolean Confirm()
        {
            if (String.IsNullOrEmpty(this.userNameTextBox.Text))
            {
                // Remembering the empty field lets OnFocused put the cursor there.
                this.nextElementToFocus = this.userNameTextBox;
                ViewUtils.DisplayMessage(this, "S_Views_SocialNetworkUserNameAndPasswordLogin_UserNameIsRequired");

            }
            else if (String.IsNullOrEmpty(this.passwordBox.Password))
            {
                this.nextElementToFocus = this.passwordBox;
                ViewUtils.DisplayMessage(this, "S_Views_SocialNetworkUserNameAndPasswordLogin_PasswordIsRequired");
            }
            else
            {
                // The wait display is hidden again only on failure; on success the next view is
                // activated instead.
                WindowsUtils.FindAncestor<IOrderView>(this).DisplayWait();

                var viewState = this.ViewNavigator.ViewState;
                // Credentials are stored in the view state, which is the object later passed to
                // Login.
                viewState.SocialNetworkUserName = this.userNameTextBox.Text;
                viewState.SocialNetworkPassword = this.passwordBox.Password;
                ThreadPool.QueueUserWorkItem(a =>
                {
                    var photoSource = (SocialNetworkPhotoSource)this.ViewNavigator.ViewState.PhotoSource;
                    var logged = photoSource.Login(this.ViewState);
                    // The result is handled through the dispatcher because the login ran on a
                    // thread-pool thread.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (!logged)
                        {
                            WindowsUtils.FindAncestor<IOrderView>(this).HideWait();
                            ViewUtils.DisplayMessage(this, "S_Views_SocialNetworkUserNameAndPasswordLogin_LoginError");

                        }
                        else
                        {
                            this.ViewNavigator.ActivateNextView();
                        }
                    }));
                });
            }
            // Always returns false; advancing happens only through ActivateNextView in the
            // callback after a successful login.
            return false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.userNameTextBox = (TextBox)this.GetTemplateChild("PART_UserNameTextBox");
            this.passwordBox = (PasswordBox)this.GetTemplateChild("PART_PasswordBox");
        }

        public override void OnFocused()
        {
            if (this.nextElementToFocus == null)
            {
                this.nextElementToFocus = this.userNameTextBox;
            }
            this.nextElementToFocus.Focus();
            // Clearing it makes the user name box the default again on the next focus.
            this.nextElementToFocus = null;
        }
    }
}
