/*
 * Login step for local photo storage. Confirm joins the user name and password as name_password.
 * It requires both fields to be non-empty. It then requires the joined name to pass
 * GetRelativeChildName and to match an existing folder in the default photo storage directory. On
 * success it stores the credentials in the navigator's shared view state. The RegisterUser command
 * starts a separate navigation task with the registration step.
 */
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.Base.ComponentModel;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Utils;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;
using DevExpress.Data;
using ValnoRa.DiLand.WindowsApp.Windows;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using DevExpress.Xpo.DB;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views {
    /// <summary>
    /// Login view for local photo storage. The only credential check is whether a folder with the
    /// matching name exists inside the storage folder.
    /// </summary>
    public class PhotoStorageUserNameAndPasswordLoginView : OrderViewBase, IConfirmable {

        private PasswordBox passwordBox;

        private TextBox userNameTextBox;

        protected override void RegisterCommands(CommandRegistry r) {
            base.RegisterCommands(r);
            // Lets the template offer registration from the login screen.
            r.Register("RegisterUser", this.RegisterUser);
        }

        private void RegisterUser() {
            // Starts a new navigation task. The login step itself is not confirmed.
            ViewNavigator.StartTask(new SimpleViewTask(new PhotoStorageRegistrationViewStep()));
        }

        static PhotoStorageUserNameAndPasswordLoginView() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PhotoStorageUserNameAndPasswordLoginView), new FrameworkPropertyMetadata(typeof(PhotoStorageUserNameAndPasswordLoginView)));
        }

        public bool Confirm() {
            // For example, user "anna" with password "x1" gives the folder name "anna_x1". The
            // emptiness checks below test the fields themselves, not this key.
            string key = this.userNameTextBox.Text + "_" + this.passwordBox.Password;
            if (string.IsNullOrEmpty(this.userNameTextBox.Text)) {
                this.userNameTextBox.Focus();
                ViewUtils.DisplayMessage(this, "Il nome utente non è stato inserito!");
            } else if (string.IsNullOrEmpty(this.passwordBox.Password)) {
                this.passwordBox.Focus();
                ViewUtils.DisplayMessage(this, "La password non è stata inserita!");
            } else if (!IsRelativeChildName(key) || !DiLandApp.Core.FileSystemEntries.DefaultLocalPhotoStorageDirectory.GetChildDirectory(key, false).Exists) {
                this.userNameTextBox.Focus();
                ViewUtils.DisplayMessage(this, "I dati inseriti non sono validi!");
            } else {
                OrderViewState viewState = ViewNavigator.ViewState;
                // Writes the same view state fields as the registration step.
                viewState.PhotoStorageUserName = this.userNameTextBox.Text;
                viewState.PhotostoragePassword = this.passwordBox.Password;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Whether the name stays inside the storage folder, by the rule the folders are made
        /// with (PhotoStoragePreparationViewStep.GetRelativeChildName).
        /// </summary>
        private static bool IsRelativeChildName(string name) {
            try {
                PhotoStoragePreparationViewStep.GetRelativeChildName(name);
                return true;
            } catch (System.ArgumentException) {
                return false;
            }
        }

        public override void OnFocused() {
            base.OnFocused();

            // Puts the cursor in the user name field when the step becomes active.
            this.userNameTextBox.Focus();
        }

        public override void OnApplyTemplate() {

            base.OnApplyTemplate();

            // Confirm and OnFocused depend on both parts being found.
            this.userNameTextBox = (TextBox)this.GetTemplateChild("PART_UserNameTextBox");
            this.passwordBox = (PasswordBox)this.GetTemplateChild("PART_PasswordBox");

        }
    }
}
