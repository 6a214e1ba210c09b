/*
 * Collects shop contact details and, on some systems, a two-level option choice, then writes them
 * to the application settings when confirmed. On load, WhenLoaded fills the text boxes from
 * DiLandApp.Core.Settings. It shows the option panel only when SystemSettings.IsQualanex is set,
 * and hooks the four option boxes to WhenIsCheckedChanged. That handler keeps each pair of boxes
 * exclusive and shows the second pair only while OptionA2 is checked. Confirm checks every text
 * box, the options and the email, and only then saves, storing the tags of the checked boxes as
 * one string.
 */
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{

    public partial class GetSLUpdatesMoreInformationProcessView : UserControl, IConfirmable
    {

        #region constructor


        public GetSLUpdatesMoreInformationProcessView()
        {
            InitializeComponent();
            Loaded += WhenLoaded;
        }


        #endregion


        #region IConfirmable members


        /// <summary>
        /// Returns false and leaves the settings untouched when any text box is blank or
        /// whitespace, when a Qualanex option is unanswered, or when the email fails validation;
        /// only a fully valid form is saved.
        /// </summary>
        public bool Confirm()
        {
            // Each check below only sets this flag, so every required-field failure ends in the
            // same generic message rather than stopping at the first one found.
            var anyMissingRequiredField = false;


            // Every TextBox in the visual tree counts as required, so a text box added to the
            // layout becomes mandatory here.
            foreach (var textBox in WindowsUtils.GetVisualChildren<TextBox>(this))
            {
                if (StringUtils.OrDefault(textBox.Text, "").Trim().IsNullOrEmpty())
                {
                    anyMissingRequiredField = true;
                }
            }


            // The option rules apply only when the option panel is shown; elsewhere the panel is
            // collapsed and its choices are not required.
            if (DiLandApp.Core.SystemSettings.IsQualanex)
            {
                if (
                    OptionA1.IsChecked == false
                    && OptionA2.IsChecked == false
                )
                {
                    anyMissingRequiredField = true;
                }


                // A second-level answer is required only when OptionA2 has opened that level.
                if (
                    OptionA2.IsChecked == true
                    && OptionB1.IsChecked == false
                    && OptionB2.IsChecked == false
                )
                {
                    anyMissingRequiredField = true;
                }
            }


            if (anyMissingRequiredField)
            {
                this.ShowMessage("S_Messages_PleaseVerifyTheInput");
                return false;
            }


            // This runs only after the required fields pass, so a blank email gets the generic
            // message rather than the invalid-email one.
            if (!CommonUtils.IsValidEmail(EmailTextBox.Text))
            {
                this.ShowMessage("S_Views_EndUserInformation_EndUserEmailIsInvalid");
                EmailTextBox.Focus();
                return false;
            }


            var settings = DiLandApp.Core.Settings;


            settings.ShopName = CompanyTextBox.Text;
            settings.ShopEmail = EmailTextBox.Text;
            settings.ShopAddressLine1 = AddressTextBox.Text;
            settings.ShopPostalCode = PostalCodeTextBox.Text;
            settings.ShopCity = CityTextBox.Text;


            // Joins the Tag of each checked box, in visual-tree order, and leaves out boxes
            // without a string Tag. For checked boxes tagged "A" and "B" this gives "A - B". With
            // none checked it gives an empty string.
            settings.GetRenewalInfoFlags = string.Join(" - ",
                WindowsUtils.GetVisualChildren<CheckBox>(this)
                    .Where(x => x.IsChecked == true && x.Tag is string && x.Tag != null)
                    .Select(x => x.Tag.ToString().Trim())
            );


            // Settings are saved only here, after every check has passed.
            settings.Save();
            return true;
        }
        
        
        #endregion


        #region private members


        /// <summary>
        /// Makes the boxes in the list act like radio buttons, with the box that raised the event
        /// taking priority over any other checked box.
        /// </summary>
        private void ApplyMutually(object sender, List<CheckBox> checkBoxes)
        {
            var sourceCheckBox = sender as CheckBox;


            // Moving the sender to the front lets it uncheck the rest before any of them is
            // visited. Example: OptionA1 is checked and the user checks OptionA2. The list becomes
            // [OptionA2, OptionA1], OptionA2 clears OptionA1, and OptionA1 then clears nothing.
            // Without the move, OptionA1 would be visited first and clear OptionA2. A sender that
            // is not in the list gives -1, so nothing moves.
            if (checkBoxes.IndexOf(sourceCheckBox) > 0)
            {
                checkBoxes.Remove(sourceCheckBox);
                checkBoxes.Insert(0, sourceCheckBox);
            }


            foreach (var checkBox in checkBoxes)
            {
                if (checkBox.IsChecked == true)
                {
                    var checkBoxOthers = checkBoxes.Except(new[]{ checkBox }).ToList();


                    // Clearing a box raises its Unchecked event, which re-enters
                    // WhenIsCheckedChanged with that box as sender.
                    checkBoxOthers.ForEach(x => x.IsChecked = false);
                }
            }
        }



        private void WhenIsCheckedChanged(object sender, RoutedEventArgs e)
        {
            // Both pairs are processed on every change; for the pair that does not contain the
            // sender, the order stays as listed.
            ApplyMutually(
                sender, 
                new List<CheckBox>()
                {
                    OptionA1, 
                    OptionA2
                }
            );


            ApplyMutually(
                sender,
                new List<CheckBox>()
                {
                    OptionB1,
                    OptionB2
                }
            );


            if(OptionA2.IsChecked == true)
            {
                OptionB.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed keeps the panel's layout space. Clearing B1 and B2
                // stops hidden choices from reaching the saved flag string.
                OptionB.Visibility = Visibility.Hidden;


                OptionB1.IsChecked = false;
                OptionB2.IsChecked = false;
            }
        }


        
        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            SLOptions.Visibility = Visibility.Collapsed;
            if(DiLandApp.Core.SystemSettings.IsQualanex)
            {
                SLOptions.Visibility = Visibility.Visible;
            }


            var settings = DiLandApp.Core.Settings;


            CompanyTextBox.Text = settings.ShopName;
            EmailTextBox.Text = settings.ShopEmail;
            AddressTextBox.Text = settings.ShopAddressLine1;
            PostalCodeTextBox.Text = settings.ShopPostalCode;
            CityTextBox.Text = settings.ShopCity;


            // Handlers are attached after the text boxes are filled. The option boxes start from
            // their markup state, since no saved choice is restored.
            foreach (var checkBox in new[]{ OptionA1, OptionA2, OptionB1, OptionB2 })
            {
                checkBox.Checked += WhenIsCheckedChanged;
                checkBox.Unchecked += WhenIsCheckedChanged;
            }


            CompanyTextBox.Focus();
        }


        #endregion





    }
}
