/*
 * Holds the new station code for a reinit and checks that it was entered.
 */
namespace ValnoRa.DiLand.WindowsApp
{
    using System.Collections.Generic;
    using ValnoRa.Base;
    using ValnoRa.DiLand.Library.Domain;

    public class ANTSFNPReinitStationParams : IValidable
    {
        [DomainField("S_Config_Settings_ANTSFNPStationCode", DomainFieldType.Code20)]
        public string NewStationCode { get; set; }

        public ICollection<string> Validate()
        {
            var errorFields = new List<string>();
            // A null or empty code adds one message key; otherwise the returned list stays empty,
            // meaning the input passed.
            if (StringUtils.IsNullOrEmpty(NewStationCode))
            {
                errorFields.Add("S_Messages_PleaseVerifyTheInput");
            }
            return errorFields;
        }
    }
}
