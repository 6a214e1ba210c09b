/*
 * Administrator and operator passwords, each with a confirmation field, plus two operator
 * permission flags. Validate requires each password to match its confirmation, ignoring case. The
 * Initial values are set from outside and let the IsChanged properties detect edits, which compare
 * case-sensitively.
 */
using System;
using System.Collections.Generic;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Localization;
namespace ValnoRa.DiLand.WindowsApp
{
    public class OperatorPasswords : IValidable
    {

        #region Properties
        [DomainField("S_Config_Settings_AdministratorPassword", "S_Config_Settings_AdministratorPassword_Help", DomainFieldType.Password)]
        public string AdministratorPassword { get; set; }

        [DomainField("S_Config_Settings_ConfirmedAdministratorPassword", "S_Config_Settings_ConfirmedAdministratorPassword_Help", DomainFieldType.Password)]
        public string ConfirmedAdministratorPassword { get; set; }

        [DomainField("S_Config_Settings_ConfirmedOperatorPassword", "S_Config_Settings_ConfirmedOperatorPassword_Help", DomainFieldType.Password)]
        public string ConfirmedOperatorPassword { get; set; }

        /// <summary>
        /// No DomainField attribute, so these are not offered as editable fields.
        /// </summary>
        public string InitialAdministratorPassword { get; set; }
        public string InitialOperatorPassword { get; set; }

        public bool IsAdministratorPasswordChanged
        {
            // Plain string.Equals compares ordinally and case-sensitively, and null equals null.
            // With an initial "abc" and a new value "ABC", this reports a change, although
            // Validate accepts "ABC" against a confirmation of "abc".
            get { return !string.Equals(AdministratorPassword, InitialAdministratorPassword); }
        }

        public bool IsOperatorPasswordChanged
        {
            get { return !string.Equals(OperatorPassword, InitialOperatorPassword); }
        }

        [DomainField("S_Config_Settings_OperatorCanOpenOrders", DomainFieldType.Boolean)]
        public bool OperatorCanOpenOrders { get; set; }

        [DomainField("S_Config_Settings_OperatorCanSetUpProductPrices", DomainFieldType.Boolean)]
        public bool OperatorCanSetUpProductPrices { get; set; }

        [DomainField("S_Config_Settings_OperatorPassword", "S_Config_Settings_OperatorPassword_Help", DomainFieldType.Password)]
        public string OperatorPassword { get; set; }
        #endregion

        #region Methods
        public ICollection<string> Validate() {
            var errors = new List<string>();
            // OrdinalIgnoreCase: null matches null, but null does not match "". Each mismatch adds
            // its own localization key, so both errors can be returned together.
            if (!string.Equals(AdministratorPassword, ConfirmedAdministratorPassword, StringComparison.OrdinalIgnoreCase)) {
                errors.Add("S_Config_Settings_AdministratorPasswordNotConfirmed");
            }
            if (!string.Equals(OperatorPassword, ConfirmedOperatorPassword, StringComparison.OrdinalIgnoreCase)) {
                errors.Add("S_Config_Settings_PasswordNotConfirmed");
            }
            return errors;
        }
        #endregion

    }
}
