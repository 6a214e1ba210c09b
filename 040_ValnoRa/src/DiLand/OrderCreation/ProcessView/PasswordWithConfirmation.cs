namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System.Collections.Generic;
    using ValnoRa.DiLand.Library.Domain;

    /// <summary>
    /// A password typed twice, edited as two fields; it is valid only when both are the same.
    /// </summary>
    public class PasswordWithConfirmation : IValidable
    {
        [DomainField("S_Config_Settings_AdministratorPassword", DomainFieldType.Password)]
        public string Password { get; set; }

        [DomainField("S_Config_Settings_ConfirmedAdministratorPassword", DomainFieldType.Password)]
        public string ConfirmedPassword { get; set; }

        public ICollection<string> Validate()
        {
            var errors = new List<string>();
            if (Password != ConfirmedPassword)
            {
                errors.Add("S_Config_Settings_PasswordNotConfirmed");
            }

            return errors;
        }
    }
}
