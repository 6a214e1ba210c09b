namespace IXVONO.Shared
{
  using System;
  using System.IO;
  using System.Reflection;
  using System.Security;
  using System.Text;
  using System.Xml;
  using System.Xml.XPath;
  using log4net;

  /// <summary>
  /// Represents a collection of 
  /// PrintTurbine node info.
  /// </summary>
  public class PTNodeInfo
  {
    #region Members
    private object lockObj = new object();
    private static volatile PTNodeInfo instance;
    private static object syncRoot = new Object();
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    #endregion

    #region Constructors

    /// <summary>
    /// Prevents a default instance of the <see cref="PTNodeInfo"/> class from being created.
    /// </summary>
    private PTNodeInfo()
    {
      // The path is fixed when the singleton is built; a later change to CommonsDirectory does not
      // move it.
      if (CommonsDirectory.Instance.Directory != null)
      {
        this.ControlFile = new FileInfo(CommonsDirectory.Instance.Directory.FullName + "/" +"PrintTurbine.xml");
      }

      this.Load();
    }
    #endregion

    #region public

    /// <summary>
    /// Gets the singleton instance
    /// </summary>
    public static PTNodeInfo Instance
    {
      get
      {
        if (instance == null)
        {
          lock (syncRoot)
          {
            if (instance == null)
              instance = new PTNodeInfo();
          }
        }

        return instance;
      }
    }

    /// <summary>
    /// Gets or sets the control file
    /// </summary>
    public FileInfo ControlFile { get; set; }

    /// <summary>
    /// Gets or sets the NodeID of the node
    /// </summary>
    public int NodeID { get; set; }


    /// <summary>
    /// Gets or sets the Base URL of the PrintTurbine web interface
    /// </summary>
    public string BaseURL { get; set; }


    /// <summary>
    /// Load PrintTurbine values from saved file
    /// </summary>
    private void Load()
    {
      lock (this.lockObj)
      {
        try
        {
          // Same hardened reader settings as the colour parameters: no DTDs and no external
          // resolution.
          var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
          XPathDocument xpd;
          using (XmlReader reader = XmlReader.Create(this.ControlFile.FullName, readerSettings))
          {
            xpd = new XPathDocument(reader);
          }

          XPathNavigator xpn = xpd.CreateNavigator();
          XPathNodeIterator xpni = null;

          xpni = xpn.Select("settings/node_id");
          if (xpni.MoveNext())
          {
            // If node_id is absent, NodeID stays 0.
            this.NodeID = xpni.Current.ValueAsInt;
          }

          xpni = xpn.Select("settings/base_url");
          if (xpni.MoveNext())
          {
            this.BaseURL = xpni.Current.Value;
          }
        }

        catch (Exception e)
        {
          // A missing or unreadable file leaves NodeID at 0 and BaseURL null, and the singleton is
          // still created.
          log.Error("Unable to load PrintTurbine xml file:" + e);
        }
      }
    }

    /// <summary>
    /// Save the what was loaded, could be modified
    /// on a client or via the GUI.
    /// </summary>
    public void Save()
    {
      lock (this.lockObj)
      {
        try
        {
          StringBuilder XMLResultBuilder = new StringBuilder();
          XMLResultBuilder.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
          XMLResultBuilder.AppendLine("<settings>");

          XMLResultBuilder.AppendLine("<node_id>" + this.NodeID + "</node_id>");
          // Escape turns characters such as & and < into entities so the URL cannot break the
          // element.
          XMLResultBuilder.AppendLine("<base_url>" + SecurityElement.Escape(this.BaseURL) + "</base_url>");

          XMLResultBuilder.AppendLine("</settings>");

          // The old file is removed first because FileMode.OpenOrCreate does not truncate, and a
          // shorter write would leave old trailing bytes.
          if (File.Exists(CommonsDirectory.Instance.Directory.FullName + "/PrintTurbine.xml"))
          {
            File.Delete(CommonsDirectory.Instance.Directory.FullName + "/PrintTurbine.xml");
          }

          // Encoding.UTF8 writes a byte-order mark, which matches the utf-8 declaration above.
          var fileWriter = new StreamWriter(new FileStream(this.ControlFile.FullName, FileMode.OpenOrCreate), Encoding.UTF8);

          fileWriter.Write(XMLResultBuilder.ToString());
          fileWriter.Flush();
          // An exception before Close leaves the stream open until it is collected.
          fileWriter.Close();
        }

        catch (Exception e)
        {
          log.Error("Unable to save PrintTurbine xml file:" + e);

        }
      }
    }

    #endregion
  }
}
