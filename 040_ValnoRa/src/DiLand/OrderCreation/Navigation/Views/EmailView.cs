/*
 * Collects an e-mail address, showing a caller-supplied localization key as the prompt and handing
 * the entered address to a callback on confirmation. OnApplyTemplate looks up the text box and
 * prompt label and switches Caps Lock off. Each time the view loads, OnLoaded clears and focuses
 * the box. Confirm rejects a malformed address, and rejects an empty one only when the view is
 * marked required.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.Base.ComponentModel;

using WindowsInput;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class EmailView : OrderViewBase, IConfirmable
    {
        /// <summary>
        /// When true, a blank entry fails Confirm; when false, a blank entry passes without
        /// onConfirm being called.
        /// </summary>
        private readonly bool isRequired;
        private readonly string message;
        private readonly Action<string> onConfirm;
        private TextBox endUserEmailTextBox;

        static EmailView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EmailView), new FrameworkPropertyMetadata(typeof(EmailView)));
        }

        public EmailView(string message, bool isRequired, Action<string> onConfirm) : base(null)
        {
            this.message = message;
            this.isRequired = isRequired;
            this.onConfirm = onConfirm;
        }

        public bool Confirm()
        {
            // Validation works on the trimmed text, so an entry of only spaces counts as empty.
            string email = endUserEmailTextBox.Text.Trim();
            if (email.HasContent())
            {
                if (!CommonUtils.IsValidEmail(email))
                {
                    this.ShowMessage("S_Views_EndUserInformation_EndUserEmailIsInvalid", MessageBoxButton.OK, result => endUserEmailTextBox.Focus());
                    return false;
                }

                onConfirm(endUserEmailTextBox.Text);
                
                return true;
            }

            if (isRequired)
            {
                this.ShowMessage("S_Views_EndUserInformation_EndUserEmailIsInvalid", MessageBoxButton.OK, result => endUserEmailTextBox.Focus());
                return false;
            }

            return true;
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.endUserEmailTextBox = GetTemplateChild("PART_EndUserEmailTextBox") as TextBox;
            TextBlock label = GetTemplateChild("PART_Message") as TextBlock;
            // The constructor's message is used as a localization key, not as literal text.
            label.Text = LocManager.GetString(message);

            this.EnsureNoCapital();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            if(this.endUserEmailTextBox != null)
            {
                this.endUserEmailTextBox.Text = string.Empty;
                this.endUserEmailTextBox.Focus();
            }
        }

        private void EnsureNoCapital()
        {
            // The Toggled bit reflects whether Caps Lock is on, not whether the key is held; one
            // simulated press flips it off so typing starts in lowercase.
            bool isCapitalPressed = (Keyboard.GetKeyStates(Key.Capital) & KeyStates.Toggled) > 0;
            if (isCapitalPressed)
            {
                var sim = new InputSimulator();
                // release caps lock
                sim.Keyboard.KeyPress(WindowsInput.Native.VirtualKeyCode.CAPITAL);
            }
        }
    }
}
