/*
 * Holds the administrator and operator passwords with their confirmation copies and two operator
 * permission flags, for editing through the DomainFieldAttribute markings. The Initial values let
 * callers tell whether a password was edited. Validate checks that each password matches its
 * confirmation and returns identifiers for the checks that failed.
 */
using System;
using System.Collections.Generic;

using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.WindowsApp
{
    public class OperatorPasswords : IValidable
    {
        [DomainFieldAttribute(
            "S_Config_Settings_AdministratorPassword",
            "S_Config_Settings_AdministratorPassword_Help",
            DomainFieldType.Password)]
        public string AdministratorPassword { get; set; }
        [DomainFieldAttribute(
            "S_Config_Settings_ConfirmedAdministratorPassword",
            "S_Config_Settings_ConfirmedAdministratorPassword_Help",
            DomainFieldType.Password)]
        public string ConfirmedAdministratorPassword { get; set; }
        [DomainFieldAttribute(
            "S_Config_Settings_ConfirmedOperatorPassword",
            "S_Config_Settings_ConfirmedOperatorPassword_Help",
            DomainFieldType.Password)]
        public string ConfirmedOperatorPassword { get; set; }
        /// <summary>
        /// Set by the caller to the value before editing; IsAdministratorPasswordChanged compares
        /// the current password against it.
        /// </summary>
        public string InitialAdministratorPassword { get; set; }
        public string InitialOperatorPassword { get; set; }
        /// <summary>
        /// object.Equals compares strings exactly and treats two nulls as equal. So "abc" becoming
        /// "ABC" counts as changed, while null staying null does not.
        /// </summary>
        public bool IsAdministratorPasswordChanged { get { return !Equals(AdministratorPassword, InitialAdministratorPassword); } }
        public bool IsOperatorPasswordChanged { get { return !Equals(OperatorPassword, InitialOperatorPassword); } }
        [DomainFieldAttribute("S_Config_Settings_OperatorCanOpenOrders", DomainFieldType.Boolean)]
        public bool OperatorCanOpenOrders { get; set; }
        [DomainFieldAttribute("S_Config_Settings_OperatorCanSetUpProductPrices", DomainFieldType.Boolean)]
        public bool OperatorCanSetUpProductPrices { get; set; }
        [DomainFieldAttribute(
            "S_Config_Settings_OperatorPassword",
            "S_Config_Settings_OperatorPassword_Help",
            DomainFieldType.Password)]
        public string OperatorPassword { get; set; }

        #region IValidable

        /// <summary>
        /// Returns an empty list when both pairs match; each mismatch adds one identifier.
        /// </summary>
        public ICollection<string> Validate()
        {
            List<string> errors = new List<string>();
            // The comparison ignores case: "Secret" confirmed as "SECRET" passes, while null
            // against an empty string fails.
            if (!string.Equals(AdministratorPassword, ConfirmedAdministratorPassword, StringComparison.OrdinalIgnoreCase))
            {
                errors.Add("S_Config_Settings_AdministratorPasswordNotConfirmed");
            }
            if (!string.Equals(OperatorPassword, ConfirmedOperatorPassword, StringComparison.OrdinalIgnoreCase))
            {
                errors.Add("S_Config_Settings_PasswordNotConfirmed");
            }
            return errors;
        }

        #endregion
    }
}
