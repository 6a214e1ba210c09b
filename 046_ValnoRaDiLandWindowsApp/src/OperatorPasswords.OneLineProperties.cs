/*
 * Holds the administrator and operator passwords with their confirmation fields, plus two
 * permission switches for the operator. Validate reports a resource key for each password whose
 * confirmation differs. That comparison ignores case, so "abc" confirmed as "ABC" passes. The
 * Changed flags compare the current passwords with the initial values set by the caller, using an
 * exact, case-sensitive comparison.
 */
using System;
using System.Collections.Generic;
using ValnoRa.DiLand.Library.Domain;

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
        /// Not a DomainField, so it is not shown as an editable setting. The caller fills it in to
        /// give IsAdministratorPasswordChanged a baseline.
        /// </summary>
        public string InitialAdministratorPassword { get; set; }

        public string InitialOperatorPassword { get; set; }

        /// <summary>
        /// Two null values count as equal, so the flag stays false until a value actually differs,
        /// case included.
        /// </summary>
        public bool IsAdministratorPasswordChanged { get { return !string.Equals(this.AdministratorPassword, this.InitialAdministratorPassword); } }

        public bool IsOperatorPasswordChanged { get { return !string.Equals(this.OperatorPassword, this.InitialOperatorPassword); } }

        [DomainField("S_Config_Settings_OperatorCanOpenOrders", DomainFieldType.Bool)]
        public bool OperatorCanOpenOrders { get; set; }

        [DomainField("S_Config_Settings_OperatorCanSetUpProductPrices", DomainFieldType.Bool)]
        public bool OperatorCanSetUpProductPrices { get; set; }

        [DomainField("S_Config_Settings_OperatorPassword", "S_Config_Settings_OperatorPassword_Help", DomainFieldType.Password)]
        public string OperatorPassword { get; set; }

        #endregion


        #region IValidable Members
        public ICollection<string> Validate()
        {
            var errors = new List<string>();
            // Also passes when both the password and its confirmation are null.
            if (!string.Equals(this.AdministratorPassword, this.ConfirmedAdministratorPassword, StringComparison.OrdinalIgnoreCase))
            {
                errors.Add("S_Config_Settings_AdministratorPasswordNotConfirmed");
            }

            if (!string.Equals(this.OperatorPassword, this.ConfirmedOperatorPassword, StringComparison.OrdinalIgnoreCase))
            {
                errors.Add("S_Config_Settings_PasswordNotConfirmed");
            }
            return errors;
        }

        #endregion
    }
}
