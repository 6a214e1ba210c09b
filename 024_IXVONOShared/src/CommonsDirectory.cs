namespace IXVONO.Shared
{
  using System;
  using System.IO;
  using System.Reflection;
  using log4net;
  using Microsoft.Win32;

  /// <summary>
  /// Locates the commons directory
  /// configured in the registry.
  /// </summary>
  public class CommonsDirectory
  {
    #region Members
    private object lockObj = new object();
    private static volatile CommonsDirectory instance;
    private static object syncRoot = new Object();
    /// <summary>
    /// Each singleton loads once on first access; Load may be called again later to re-read the
    /// registry.
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    #endregion

    #region Constructors

    /// <summary>
    /// Prevents a default instance of the <see cref="CommonsDirectory"/> class from being created.
    /// </summary>
    private CommonsDirectory()
    {
      this.Load();
    }
    #endregion

    #region public

    /// <summary>
    /// Gets the singleton instance
    /// </summary>
    public static CommonsDirectory Instance
    {
      get
      {
        if (instance == null)
        {
          lock (syncRoot)
          {
            if (instance == null)
              instance = new CommonsDirectory();
          }
        }

        return instance;
      }
    }


    /// <summary>
    /// Gets or sets the commons directory
    /// </summary>
    public System.IO.DirectoryInfo Directory { get; set; }

    /// <summary>
    /// Load the commons directory location from the registry
    /// </summary>
    public void Load()
    {

      string sKeyName;
      Microsoft.Win32.RegistryKey oKey = null;

      lock (this.lockObj)
      {
        sKeyName = "SOFTWARE\\IXVONO Photo Imaging America";

        try
        {
          // Open the subkey for reading
          oKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sKeyName);

          if (oKey != null)
          {
            object oFullPathName = oKey.GetValue("Commons Directory");
            // A missing value jumps straight to the catch block, so Directory keeps whatever it
            // held before.
            if (oFullPathName == null) { throw new Exception("Unable to find key value"); }

            this.Directory = new DirectoryInfo(oFullPathName.ToString());
          }

          oKey.Close();

          if (this.Directory == null)
          {
            log.Error("The commons directory location was not found in the registry");
          }

          // If Directory is still null here, this line throws and the catch block logs the null
          // reference as well.
          if (!this.Directory.Exists)
          {
            log.Error("The path to the commons directory was not found on this system.");
          }
        }
        catch (Exception e)
        {
          log.Error("Unable to read registry key " + sKeyName + ":" + e);
        }
      }
    }
    #endregion
  }
}
