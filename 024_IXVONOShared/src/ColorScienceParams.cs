/*
 * Holds one process-wide set of image-adjustment settings, read from ColorScienceParams.xml in the
 * directory that CommonsDirectory resolves. There is an activation integer and a float parameter
 * for each of seven named stages, plus a group of float tone and color values. The first read of
 * Instance builds the object, and the constructor runs Load, so the file is read before any caller
 * sees a value. Load can be called again later to reread the file; Save takes the same lock and
 * writes nothing. UseDefaults records whether Load applied the file or fell back.
 */
namespace IXVONO.Shared
{
  using System;
  using System.IO;
  using System.Reflection;
  using System.Xml;
  using System.Xml.XPath;
  using log4net;

  /// <summary>
  /// Represents a collection of 
  /// color science info.
  /// </summary>
  public class ColorScienceParams
  {
    #region Members
    /// <summary>
    /// Per-instance lock that makes Load and Save run one at a time, so a reload cannot interleave
    /// with another reload on the same object.
    /// </summary>
    private object lockObj = new object();
    /// <summary>
    /// Volatile so that a thread reading instance outside the lock in Instance sees either null or
    /// a fully constructed object.
    /// </summary>
    private static volatile ColorScienceParams instance;
    private static object syncRoot = new Object();
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    #endregion

    #region Constructors

    /// <summary>
    /// Prevents a default instance of the <see cref="ColorScienceParams"/> class from being created.
    /// </summary>
    private ColorScienceParams()
    {
      // Loading in the constructor means the object is filled from the file, or flagged to use
      // defaults, before Instance returns it.
      this.Load();
    }
    #endregion

    #region public

    /// <summary>
    /// Gets the singleton instance
    /// </summary>
    public static ColorScienceParams Instance
    {
      get
      {
        // Double-checked locking: the outer test skips the lock once the instance exists, and the
        // inner test under syncRoot stops two threads that both saw null from constructing two
        // instances.
        if (instance == null)
        {
          lock (syncRoot)
          {
            if (instance == null)
              instance = new ColorScienceParams();
          }
        }

        return instance;
      }
    }

    public int ABE_Activation { get; set; }
    public float ABE_Parameters { get; set; }
    public int ACE_Activation { get; set; }
    public float ACE_Parameters { get; set; }
    public int SHE_Activation { get; set; }
    public float SHE_Parameters { get; set; }
    public int MCE_Activation { get; set; }
    public float MCE_Parameters { get; set; }
    public int LSE_Activation { get; set; }
    public float LSE_Parameters { get; set; }
    public int LNR_Activation { get; set; }
    public float LNR_Parameters { get; set; }
    public int RER_Activation { get; set; }
    public float RER_Parameters { get; set; }
    public float Brightness { get; set; }
    public float HLContrast { get; set; }
    public float SHContrast { get; set; }
    public float Saturation { get; set; }
    public float B { get; set; }
    public float G { get; set; }
    public float R { get; set; }
    public float Highlights { get; set; }
    public float Shadows { get; set; }
    public float Shadowdesat { get; set; }
    public float HueRotation { get; set; }
    public float OrderFac { get; set; }
    public bool UseDefaults { get; set; }

    /// <summary>
    /// Load ColorScienceParams from saved file
    /// </summary>
    public void Load()
    {
      lock (this.lockObj)
      {
        try
        {
          // The path is read from CommonsDirectory on every call; if that singleton found no
          // directory, Directory is null, this access throws, and the catch below sets
          // UseDefaults.
          if (!File.Exists(CommonsDirectory.Instance.Directory.FullName + "/ColorScienceParams.xml"))
          {
            log.Info("Unable to load ColorScienceParams xml file. Using default values");
            this.UseDefaults = true;
            return;
          }

          // Cleared before parsing; any exception during parsing or value conversion sets it back
          // to true in the catch.
          this.UseDefaults = false;
          // With DTD processing prohibited, a file that contains a DOCTYPE throws during reading
          // and is handled like any other unreadable file.
          var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
          XPathDocument xpd;
          using (XmlReader reader = XmlReader.Create(CommonsDirectory.Instance.Directory.FullName + "/ColorScienceParams.xml", readerSettings))
          {
            xpd = new XPathDocument(reader);
          }

          // Each query below selects from the document root, so "settings/X" matches an X element
          // directly under a root element named settings; only the first match is read, so a
          // duplicated element uses its first occurrence.
          XPathNavigator xpn = xpd.CreateNavigator();
          XPathNodeIterator xpni = null;





          // A missing element leaves its property unchanged: on the first load that is 0, and on a
          // reload it is the value from the earlier load, while UseDefaults still stays false.
          xpni = xpn.Select("settings/ABE_Activation");
          if (xpni.MoveNext())
          {
            // ValueAsInt converts the element text and throws if it is not an integer, for example
            // "1.5", which ends the load in the catch with the earlier properties already
            // assigned.
            this.ABE_Activation = xpni.Current.ValueAsInt;
          }

          xpni = xpn.Select("settings/ABE_Parameters");
          if (xpni.MoveNext())
          {
            // The value is read as a double and narrowed to float, so 0.1 is stored as the nearest
            // single-precision value and magnitudes beyond float range become infinity.
            this.ABE_Parameters = (float)xpni.Current.ValueAsDouble;
          }

          xpni = xpn.Select("settings/ACE_Activation");
          if (xpni.MoveNext())
          {
            this.ACE_Activation = xpni.Current.ValueAsInt;
          }

          xpni = xpn.Select("settings/ACE_Parameters");
          if (xpni.MoveNext())
          {
            this.ACE_Parameters = (float)xpni.Current.ValueAsDouble;
          }


          xpni = xpn.Select("settings/SHE_Activation");
          if (xpni.MoveNext())
          {
            this.SHE_Activation = xpni.Current.ValueAsInt;
          }

          xpni = xpn.Select("settings/SHE_Parameters");
          if (xpni.MoveNext())
          {
            this.SHE_Parameters = (float)xpni.Current.ValueAsDouble;
          }


          xpni = xpn.Select("settings/MCE_Activation");
          if (xpni.MoveNext())
          {
            this.MCE_Activation = xpni.Current.ValueAsInt;
          }

          xpni = xpn.Select("settings/MCE_Parameters");
          if (xpni.MoveNext())
          {
            this.MCE_Parameters = (float)xpni.Current.ValueAsDouble;
          }


          xpni = xpn.Select("settings/LSE_Activation");
          if (xpni.MoveNext())
          {
            this.LSE_Activation = xpni.Current.ValueAsInt;
          }

          xpni = xpn.Select("settings/LSE_Parameters");
          if (xpni.MoveNext())
          {
            this.LSE_Parameters = (float)xpni.Current.ValueAsDouble;
          }


          // A LNR_Parameters element in the file is read after LNR_Activation, like the other
          // parameters.
          xpni = xpn.Select("settings/LNR_Activation");
          if (xpni.MoveNext())
          {
            this.LNR_Activation = xpni.Current.ValueAsInt;
          }

          xpni = xpn.Select("settings/LNR_Parameters");
          if (xpni.MoveNext())
          {
            this.LNR_Parameters = (float)xpni.Current.ValueAsDouble;
          }

          xpni = xpn.Select("settings/RER_Activation");
          if (xpni.MoveNext())
          {
            this.RER_Activation = xpni.Current.ValueAsInt;
          }

          xpni = xpn.Select("settings/RER_Parameters");
          if (xpni.MoveNext())
          {
            this.RER_Parameters = (float)xpni.Current.ValueAsDouble;
          }


          xpni = xpn.Select("settings/Brightness");
          if (xpni.MoveNext())
          {
            this.Brightness = (float)xpni.Current.ValueAsDouble;
          }

          xpni = xpn.Select("settings/HLContrast");
          if (xpni.MoveNext())
          {
            this.HLContrast = (float)xpni.Current.ValueAsDouble;
          }


          xpni = xpn.Select("settings/SHContrast");
          if (xpni.MoveNext())
          {
            this.SHContrast = (float)xpni.Current.ValueAsDouble;
          }


          xpni = xpn.Select("settings/Saturation");
          if (xpni.MoveNext())
          {
            this.Saturation = (float)xpni.Current.ValueAsDouble;
          }


          xpni = xpn.Select("settings/B");
          if (xpni.MoveNext())
          {
            this.B = (float)xpni.Current.ValueAsDouble;
          }


          xpni = xpn.Select("settings/G");
          if (xpni.MoveNext())
          {
            this.G = (float)xpni.Current.ValueAsDouble;
          }


          xpni = xpn.Select("settings/R");
          if (xpni.MoveNext())
          {
            this.R = (float)xpni.Current.ValueAsDouble;
          }


          xpni = xpn.Select("settings/Highlights");
          if (xpni.MoveNext())
          {
            this.Highlights = (float)xpni.Current.ValueAsDouble;
          }


          xpni = xpn.Select("settings/Shadows");
          if (xpni.MoveNext())
          {
            this.Shadows = (float)xpni.Current.ValueAsDouble;
          }


          xpni = xpn.Select("settings/Shadowdesat");
          if (xpni.MoveNext())
          {
            this.Shadowdesat = (float)xpni.Current.ValueAsDouble;
          }


          xpni = xpn.Select("settings/HueRotation");
          if (xpni.MoveNext())
          {
            this.HueRotation = (float)xpni.Current.ValueAsDouble;
          }


          xpni = xpn.Select("settings/OrderFac");
          if (xpni.MoveNext())
          {
            this.OrderFac = (float)xpni.Current.ValueAsDouble;
          }
        }

        catch (Exception e)
        {
          // Properties assigned before the failing step keep their new values even though
          // UseDefaults is set to true here; the failure is logged at Info level, not Error.
          log.Info("Unable to load ColorScienceParams xml file:" + e);
          this.UseDefaults = true;
        }
      }
    }

    /// <summary>
    /// Saving is not supported; the values are left unchanged.
    /// </summary>
    public void Save()
    {
      // Taking lockObj means a call waits for any Load in progress on this instance to finish
      // before returning.
      lock (this.lockObj)
      {
      }
    }

    #endregion
  }
}
