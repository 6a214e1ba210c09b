/*
 * Keeps settings backed by the file whose path is passed to the base constructor.
 */
using System.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp {
  public class AppLocalSettings : ValnoRa.Base.Configuration.FileSettingsBase {
    public AppLocalSettings(string path) : base(path) { 
      
    }
    
    public int DaysOfLastDatabaseMaintenance { get; set; }

    /// <summary>
    /// The attribute only records true as a default; the property itself starts false unless the
    /// base class applies the attribute.
    /// </summary>
    [DefaultValue(true)]
    public bool ForceDatabaseMaintenanceOnNextStartup { get; set; }

    public string InstallationId { get; set; }

    [DefaultValue(true)]
    public bool IsFirstExecution { get; set; }

    public string SoftwareVersionAccepted { get; set; }

  }

}
