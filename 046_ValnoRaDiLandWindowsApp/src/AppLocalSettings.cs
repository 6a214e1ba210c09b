/*
 * Holds local application state (accepted software and privacy policy versions, update and
 * expiration dates, database maintenance flags and installation identity) as plain properties on a
 * settings object built over a file path given to FileSettingsBase.
 */
namespace ValnoRa.DiLand.WindowsApp
{
  using System;
  using System.ComponentModel;
  using ValnoRa.Base.Configuration;

  public class AppLocalSettings : FileSettingsBase
  {
    /// <summary>
    /// Callers choose only the file location; the second base argument is always false.
    /// </summary>
    public AppLocalSettings(string path)
      : base(path, false)
    {
    }

    public string BiosUpdateSoftwareVersion { get; set; }

    public int DaysOfLastDatabaseMaintenance { get; set; }

    public DateTime DisplayUpdatesExpirationDateWarningNextDate { get; set; }

    public bool DoNotDisplayUpdatesExpirationDateWarning { get; set; }

    /// <summary>
    /// DefaultValue does not assign the value by itself, so this starts false unless the base class
    /// applies the attribute.
    /// </summary>
    [DefaultValue(true)]
    public bool ForceDatabaseMaintenanceOnNextStartup { get; set; }

    public bool HasToInitializeAfterRestore { get; set; }

    public DateTime InstallationDate { get; set; }

    public string InstallationId { get; set; }

    [DefaultValue(true)]
    public bool IsFirstExecution { get; set; }

    public DateTime LastUpdateDate { get; set; }

    public string LastUpdateIxvonoQuickLabConfigurationVersion { get; set; }

    public string LastUpdateVersion { get; set; }

    public string SoftwarePrivacyPolicyVersionAccepted { get; set; }

    public string SoftwareVersionAccepted { get; set; }

    public DateTime UpdatesExpirationDate { get; set; }
  }
}
