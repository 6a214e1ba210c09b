/*
 * Collects the end user's details for the current order in ViewState.Order. Which fields are asked
 * for depends on the application settings. OnLoaded fills the boxes from the order, splitting the
 * stored combined name, and decides whether a marketing-consent checkbox is shown and required.
 * Confirm validates the fields in a fixed order and writes all of them back to the order only when
 * every check passes. A failed check remembers its text box in nextElementToFocus, which OnFocused
 * focuses once. The casing of the text boxes and of the on-screen keyboard follows
 * IsMaiuscRequired.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.WindowsApp;
using DevExpress.Xpo;


namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class EndUserInformationView : OrderViewBase, IConfirmable
    {
        private readonly bool mandatory;
        private CheckBox agreeToReceiveEmailMarketingCheckBox;
        /// <summary>
        /// Set only when the conditions file has content. From then on Confirm refuses a non-empty
        /// email unless the consent box is ticked.
        /// </summary>
        private bool agreeToReceiveEmailMarketingIsRequiredWithEmail;
        private TextBox endUserCardTextBox;
        private TextBox endUserEmailTextBox;
        private TextBox endUserNameTextBox;
        private TextBox endUserPhoneTextBox;
        private TextBox endUserRoomNumberTextBox;
        private TextBox endUserSurnameTextBox;
        private KeyboardControl keyboardControl;
        /// <summary>
        /// Set by a failed VerifyInput or VerifyEmail and consumed, then reset, by the next
        /// OnFocused.
        /// </summary>
        private UIElement nextElementToFocus;
        private Button showPrivacyConditionsButton;

        static EndUserInformationView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EndUserInformationView), new FrameworkPropertyMetadata(typeof(EndUserInformationView)));
        }

        public EndUserInformationView(bool mandatory = false)
            : base(null)
        {
            this.mandatory = mandatory;
        }

        /// <summary>
        /// Each Computed*Visibility getter reads the matching Is*Required setting on every access.
        /// </summary>
        public Visibility ComputedEndUserCardVisibility
        {
            get { return GetVisibility(this.IsEndUserCardRequired); }
        }

        public Visibility ComputedEndUserEmailVisibility
        {
            get { return GetVisibility(this.IsEndUserEmailRequired); }
        }

        public Visibility ComputedEndUserPhoneVisibility
        {
            get { return GetVisibility(this.IsEndUserPhoneRequired); }
        }

        public Visibility ComputedEndUserRoomNumberVisibility
        {
            get { return GetVisibility(this.IsEndUserRoomNumberRequired); }
        }

        public Visibility ComputedEndUserSurnameVisibility
        {
            get { return GetVisibility(this.IsEndUserSurnameRequired); }
        }

        /// <summary>
        /// Each Is*Required property reads DiLandApp.Core.Settings on every access. The name has no
        /// such setting, because Confirm always treats it as required.
        /// </summary>
        public bool IsEndUserCardRequired
        {
            get { return DiLandApp.Core.Settings.EndUserCardRequired; }
        }

        public bool IsEndUserEmailRequired
        {
            get { return DiLandApp.Core.Settings.EndUserEmailRequired; }
        }

        public bool IsEndUserPhoneRequired
        {
            get { return DiLandApp.Core.Settings.EndUserPhoneRequired; }
        }

        public bool IsEndUserRoomNumberRequired
        {
            get { return DiLandApp.Core.Settings.EndUserRoomNumberRequired; }
        }

        public bool IsEndUserSurnameRequired
        {
            get { return DiLandApp.Core.Settings.EndUserSurnameRequired; }
        }

        /// <summary>
        /// Upper-case entry applies everywhere except on IxvonoPrintToolFamilyProduct systems. There
        /// the text boxes and the on-screen keyboard keep normal casing.
        /// </summary>
        private bool IsMaiuscRequired
        {
            get { return DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct == false; }
        }

        public bool Confirm()
        {
            string name = string.Empty;
            string surname = string.Empty;
            string roomNumber = string.Empty;
            string phone = string.Empty;
            string email = string.Empty;
            string card = string.Empty;

            // The && chain stops at the first failure, so only one message is shown and later
            // fields are not checked. On success each field's trimmed text is in its local
            // variable; a missing optional box leaves it empty.
            bool result = this.VerifyInput(endUserNameTextBox, true, "S_Views_EndUserInformation_EndUserNameIsMandatory", ref name) &&
                          this.VerifyInput(endUserSurnameTextBox, this.IsEndUserSurnameRequired, "S_Views_EndUserInformation_EndUserSurnameIsMandatory", ref surname) &&
                          this.VerifyInput(endUserRoomNumberTextBox, this.IsEndUserRoomNumberRequired, "S_Views_EndUserInformation_EndUserRoomNumberIsMandatory", ref roomNumber) &&
                          this.VerifyInput(endUserPhoneTextBox, this.IsEndUserPhoneRequired, "S_Views_EndUserInformation_EndUserPhoneIsMandatory", ref phone) &&
                          this.VerifyEmail(endUserEmailTextBox, ref email) &&
                          this.VerifyInput(endUserCardTextBox, this.IsEndUserCardRequired, "S_Views_EndUserInformation_EndUserCardIsMandatory", ref card);

            if (result)
            {
                    // Consent is demanded only when the conditions-file flag was set in OnLoaded
                    // and an email was entered; an empty email skips this check.
                    if (agreeToReceiveEmailMarketingIsRequiredWithEmail == true && email.HasContent())
                    {
                        if (agreeToReceiveEmailMarketingCheckBox.IsChecked == false)
                        {
                            ViewUtils.ShowMessage(this, "S_Views_TransferHomeOrders_AcceptTerms", MessageBoxButton.OK, x => { });
                            return false; //solo sino fue tildado el consentimiento y el checkbox tiene la propiedad Visible se muestra el mensaje. sino sigue 
                        }
                    }

                // The surname comes first. Surname "X" and name "Y" give "X Y"; with an empty
                // surname, " Y" is trimmed to "Y". OnLoaded splits this string back at its first
                // space.
                ViewState.Order.EndUserName = string.Join(" ", surname, name).Trim();
                // Fields whose boxes are absent from the template were left as empty strings, so
                // these assignments set them to empty on the order.
                ViewState.Order.EndUserRoomNumber = roomNumber;
                ViewState.Order.EndUserPhone = phone;
                ViewState.Order.EndUserEmail = email;
                ViewState.Order.EndUserCard = card;

                if (agreeToReceiveEmailMarketingCheckBox != null)
                {
                    // An indeterminate (null) IsChecked is stored as false. When there is no
                    // checkbox, the order's consent value is left unchanged.
                    ViewState.Order.AgreeToReceiveEmailMarketing = (agreeToReceiveEmailMarketingCheckBox.IsChecked == true); 
                }
            }
            return result;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The name and surname boxes are cast directly and must exist in the template; the
            // other parts are read with 'as' and may be null.
            endUserNameTextBox = (TextBox)GetTemplateChild("PART_EndUserNameTextBox");
            endUserSurnameTextBox = (TextBox)GetTemplateChild("PART_EndUserSurnameTextBox");
            endUserRoomNumberTextBox = GetTemplateChild("PART_EndUserRoomNumberTextBox") as TextBox;
            endUserPhoneTextBox = GetTemplateChild("PART_EndUserPhoneTextBox") as TextBox;
            endUserEmailTextBox = GetTemplateChild("PART_EndUserEmailTextBox") as TextBox;
            endUserCardTextBox = GetTemplateChild("PART_EndUserCardTextBox") as TextBox;

            agreeToReceiveEmailMarketingCheckBox = GetTemplateChild("PART_AgreeToReceiveEmailMarketingCheckBox") as CheckBox;

            keyboardControl = GetTemplateChild("PART_KeyboardControl") as KeyboardControl;
            // On IxvonoPrintToolFamilyProduct systems caps is turned off once here, and
            // WhenTextBoxGotFocus leaves it alone afterwards.
            if (!this.IsMaiuscRequired)
            {
                keyboardControl.IsMaiuscRequired = false;
            }

            showPrivacyConditionsButton = GetTemplateChild("PART_ShowPrivacyConditionsButton") as Button;


            // endUserCardTextBox is not in this list, so it gets no focus handler and keeps the
            // casing its template gives it.
            foreach (TextBox textBox in new[] { endUserNameTextBox, endUserSurnameTextBox, endUserRoomNumberTextBox, endUserPhoneTextBox, endUserEmailTextBox })
            {
                if (textBox != null)
                {
                    textBox.GotFocus += this.WhenTextBoxGotFocus;
                    if (!this.IsMaiuscRequired)
                    {
                        textBox.CharacterCasing = CharacterCasing.Normal;
                    }
                }
            }
        }

        public override void OnFocused()
        {
            // With no failed field pending, focus goes to the name box. Clearing afterwards makes
            // the next OnFocused default to it again.
            if (nextElementToFocus == null)
            {
                nextElementToFocus = endUserNameTextBox;
            }
            nextElementToFocus.Focus();
            nextElementToFocus = null;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // The checkbox is shown only when email is required and at least one of three
            // conditions holds; otherwise it keeps the template's visibility. Only the
            // conditions-file case makes consent mandatory and shows the privacy button.
            if (agreeToReceiveEmailMarketingCheckBox != null)
            {
                if (IsEndUserEmailRequired)
                {
                    if (DomainHelper.SupportsEmailMarketing())
                    {
                        agreeToReceiveEmailMarketingCheckBox.Visibility = Visibility.Visible;
                    }
                    if (DiLandApp.Core.Settings.DisplayFlagToReceiveEmailMarketing)
                    {
                        agreeToReceiveEmailMarketingCheckBox.Visibility = Visibility.Visible;
                    }
                    if (DiLandApp.Core.FileSystemEntries.EndUserInformationConditionsFile.HasContent())
                    {
                        agreeToReceiveEmailMarketingCheckBox.Content = LocManager.GetString("S_Views_OrderSummary_IHaveReadDataSafety");
                        if (DiLandApp.Core.Settings.IsValnetix)
                        {
                            // Valnetix replaces the wording just set with a wrapping offers text.
                            agreeToReceiveEmailMarketingCheckBox.Content = new TextBlock { Text = LocManager.GetString("S_Views_FullEndUserInformations_Valnetix_IAgreeToReceiveOffers"), TextWrapping = TextWrapping.Wrap };
                        }
                        agreeToReceiveEmailMarketingCheckBox.Visibility = Visibility.Visible;
                        showPrivacyConditionsButton.Visibility = Visibility.Visible;

                        agreeToReceiveEmailMarketingIsRequiredWithEmail = true;
                    }
                }

            }

            // The name box receives the stored combined name. Where a surname is asked for, the
            // stored "surname name" is split at its first space, so confirming again stores it unchanged.
            string endUserName = ViewState.Order.EndUserName ?? string.Empty;
            int space = endUserName.IndexOf(' ');
            // For a stored "X Y Z", the surname box gets "X" and the name box gets "Y Z". With no
            // space, or a leading space (space is 0), the whole string goes to the name box.
            if (endUserSurnameTextBox != null && this.IsEndUserSurnameRequired && space > 0)
            {
                endUserSurnameTextBox.Text = endUserName.Substring(0, space);
                endUserName = endUserName.Substring(space + 1);
            }
            endUserNameTextBox.Text = endUserName;
            if (endUserRoomNumberTextBox != null)
            {
                endUserRoomNumberTextBox.Text = ViewState.Order.EndUserRoomNumber;
            }
            if (endUserPhoneTextBox != null)
            {
                endUserPhoneTextBox.Text = ViewState.Order.EndUserPhone;
            }
            if (endUserEmailTextBox != null)
            {
                endUserEmailTextBox.Text = ViewState.Order.EndUserEmail;
            }
            // The name box takes focus as soon as the view loads.
            endUserNameTextBox.Focus();
        }

        protected override void RegisterCommands(Base.Commanding.CommandRegistry r)
        {
            base.RegisterCommands(r);
            r.Register("ShowPrivacyConditions", ShowPrivacyConditions);
        }

        private void ShowPrivacyConditions()
        {
            // The whole conditions file is read and shown as the message text.
            ViewUtils.ShowMessage(this, DiLandApp.Core.FileSystemEntries.EndUserInformationConditionsFile.ReadAllText(), MessageBoxButton.OK);
        }

        private bool VerifyEmail(TextBox textBox, ref string result)
        {
            // An empty email always passes here and leaves result empty; only a non-empty value is
            // matched against the pattern.
            string value = textBox.Text.Trim();

            if (StringUtils.IsNullOrEmpty(value))
            {
                return true;
            }
            var b = Regex.IsMatch(value, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
            if (b == false)
            {
                nextElementToFocus = textBox;
                ViewUtils.DisplayMessage(this, "S_Views_EndUserInformation_EndUserEmailIsInvalid");
                return false;
            }
            result = value;
            return true;
        }

        private bool VerifyInput(TextBox textBox, bool isRequired, string message, ref string result)
        {
            // A box absent from the template counts as passing and leaves result as it was.
            if (textBox != null)
            {
                string value = textBox.Text.Trim();

                // Whitespace-only text is empty after Trim, so it fails a required field.
                if (isRequired && string.IsNullOrEmpty(value))
                {
                    nextElementToFocus = textBox;
                    ViewUtils.DisplayMessage(this, message);
                    return false;
                }
                result = value;
            }
            return true;
        }

        private void WhenTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Without upper-case entry, the keyboard was set once in OnApplyTemplate and is not
            // touched here.
            if (this.IsMaiuscRequired == false)
            {
                return;
            }
            var endUserTextBox = sender as TextBox;
            if (endUserTextBox != null)
            {
                // The keyboard's caps setting follows the focused box's casing: Normal turns it
                // off, any other casing turns it on. VerifyKeys is called after each change.
                if (endUserTextBox.CharacterCasing == CharacterCasing.Normal)
                {
                    keyboardControl.IsMaiuscRequired = false;
                    keyboardControl.VerifyKeys();
                    return;
                }
                keyboardControl.IsMaiuscRequired = true;
                keyboardControl.VerifyKeys();
            }
        }
    }
}
