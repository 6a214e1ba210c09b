using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValnoRa.Base;
using WindowsInput.Native;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.SocialNetworks;
using ValnoRa.DiLand.WindowsApp;
using static ValnoRa.Base.Lang;
using System.Windows.Controls.Primitives;
using WindowsInput;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Optional end-user e-mail entry, validated on confirm.
    /// </summary>
    public class EndUserEmailInformationView : OrderViewBase, IConfirmable
    {
        TextBox endUserEmailTextBox;


        static EndUserEmailInformationView()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EndUserEmailInformationView), new FrameworkPropertyMetadata(typeof(EndUserEmailInformationView)));     
           
        }
        public EndUserEmailInformationView() : base(null)
        {
        }
        public bool Confirm()
        {

            // Blank input is accepted, and the order's e-mail and marketing flag are then left
            // unchanged.
            var endUserEmail = endUserEmailTextBox.Text.Trim();
            if (endUserEmail.HasContent()) {
                if (!CommonUtils.IsValidEmail(endUserEmail)) {
                    // Focus returns to the box once the message is closed, so the user can correct
                    // the address.
                    ViewUtils.ShowMessage(this, "S_Views_EndUserInformation_EndUserEmailIsInvalid", MessageBoxButton.OK, (result) => endUserEmailTextBox.Focus());
                    return false;
                }
                ViewState.Order.EndUserEmail = endUserEmail;
                // Entering an address is treated as agreement to marketing e-mail.
                ViewState.Order.AgreeToReceiveEmailMarketing = true;
            }

            return true;
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            endUserEmailTextBox = GetTemplateChild("PART_EndUserEmailTextBox") as TextBox;
            // Runs whenever the template is applied, before the user starts typing.
            EnsureNoCapital();                  
        }
        protected override void OnLoaded()
        {
            base.OnLoaded();
            if (endUserEmailTextBox != null) {
                endUserEmailTextBox.Text = ViewState.Order.EndUserEmail;
                endUserEmailTextBox.Focus();
            }

        }
        private void EnsureNoCapital()
        {
            // True when Caps Lock is toggled on.
            var isCapsLockNO = (((Keyboard.GetKeyStates(Key.CapsLock)) & KeyStates.Toggled) == KeyStates.Toggled);
            if (isCapsLockNO)
            {
                // A simulated Caps Lock press switches it off, so the address is typed in lower
                // case.
                IKeyboardSimulator keyboard = new InputSimulator().Keyboard;
                keyboard.KeyPress(VirtualKeyCode.CAPITAL);
            }
         
        }
    }
}
