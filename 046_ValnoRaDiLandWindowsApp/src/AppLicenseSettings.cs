/*
 * Groups five license-related strings, including activation data and serial numbers, as properties
 * of a settings object built on a file-based settings base.
 */
using ValnoRa.Base.Configuration;
namespace ValnoRa.DiLand.WindowsApp
{
  public class AppLicenseSettings: FileSettingsBase
  {
    /// <summary>
    /// Forwards the given path unchanged to the base, always with a fixed false flag.
    /// </summary>
    public AppLicenseSettings(string path)
      : base(path, false)
    {
    }

    public string ActivationCode
    {
      get;
      set;
    }

    public string ActivationSticker
    {
      get;
      set;
    }

    public string BioLicenseCode
    {
      get;
      set;
    }

    public string IxvonoSerialNumber
    {
      get;
      set;
    }

    public string SerialNumber
    {
      get;
      set;
    }
  }
}
