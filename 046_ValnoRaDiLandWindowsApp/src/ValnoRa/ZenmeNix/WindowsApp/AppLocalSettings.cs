using System;
using System.ComponentModel;
using ValnoRa.Base.Configuration;

namespace ValnoRa.ZenmeNix.WindowsApp
{
  /// <summary>
  /// Application properties that are stored only locally.
  /// </summary>
  public class AppLocalSettings : FileSettingsBase
  {
    /// <summary>
    /// Create and load the local settings file.
    /// </summary>
    /// <param name="path">The file path.</param>
    public AppLocalSettings(String path) : base(path) { }

    /// <summary>
    /// Specify days after that a DB Maintenance should be performed.
    /// You can configure with this property a more frequent DB Maintenance.
    /// </summary>
    public Int32 DaysOfLastDatabaseMaintenance { get; set; }

    /// <summary>
    /// Force the DB Maintenance on next startup.
    /// </summary>
    [DefaultValue(true)]
    public Boolean ForceDatabaseMaintenanceOnNextStartup { get; set; }

    /// <summary>
    /// Informs that the application should recalculate all data
    /// that is cached, like the jobs percentage.
    /// </summary>
    public Boolean HasToInitializeAfterRestore { get; set; }

    /// <summary>
    /// The installation date.
    /// </summary>
    public DateTime InstallationDate { get; set; }

    /// <summary>
    /// Installation Id.
    /// </summary>
    public String InstallationId { get; set; }
    /// <summary>
    /// Is first application execution.
    /// </summary>
    [DefaultValue(true)]
    public Boolean IsFirstExecution { get; set; }
    /// <summary>
    /// Last time that the application was updated.
    /// </summary>
    public DateTime LastUpdateDate { get; set; }
    /// <summary>
    /// Last installed IXVONO workstation configuration version.
    /// </summary>
    public String LastUpdateIxvonoQuickLabConfigurationVersion { get; set; }
    /// <summary>
    /// Last installed version.
    /// </summary>
    public String LastUpdateVersion { get; set; }
    /// <summary>
    /// The executed console could have a different version from the installed one,
    /// and in some situations we ignore that (configuration step and update step),
    /// storing the current version in this settings to avoid ask again in the maintenance service step.
    /// </summary>
    public String SoftwareVersionAccepted { get; set; }
    /// <summary>
    /// The updates expiration date.
    /// </summary>
    public DateTime UpdatesExpirationDate { get; set; }
  }
}
