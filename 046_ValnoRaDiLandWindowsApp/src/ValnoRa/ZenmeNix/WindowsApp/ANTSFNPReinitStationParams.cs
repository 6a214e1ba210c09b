using System;
using System.Collections.Generic;
using ValnoRa.Base;
using ValnoRa.ZenmeNix.Library.Domain;

namespace ValnoRa.ZenmeNix.WindowsApp
{
  /// <summary>
  /// The class that contains all required data to reinit a station.
  /// </summary>
  public class ANTSFNPReinitStationParams : IValidable
  {
    /// <summary>
    /// The new Station Code.
    /// </summary>
    [DomainField("S_Config_Settings_ANTSFNPStationCode", DomainFieldType.String)]
    public String NewStationCode { get; set; }
    /// <summary>
    /// Validate the object data and return if it has a correct value.
    /// </summary>
    /// <returns>A list of invalid fields, empty if correct.</returns>
    public ICollection<String> Validate()
    {
      List<String> errorFields = new List<String>();
      // A missing station code is the only check made, and it adds a general message key rather
      // than the field's own key.
      if (StringUtils.IsNullOrEmpty(NewStationCode)) { errorFields.Add("S_Messages_PleaseVerifyTheInput"); }
      // Never null; an empty list means the parameters are valid.
      return errorFields;
    }
  }
}
