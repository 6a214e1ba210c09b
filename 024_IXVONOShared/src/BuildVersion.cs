/*
 * Reads a version and a date from a version.properties file in a root directory and exposes them
 * for display. Every constructor chains to the DirectoryInfo one, which sets empty defaults and
 * then loads the file at once. If the file is missing or reading fails, the loader logs it and the
 * values keep their defaults.
 */
using log4net;
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Reflection;

namespace IXVONO.Shared {
 /*
  * Purpose:  Encapsulate version  string
  */
  public class BuildVersion {

    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public BuildVersion(string appRootPath) : this(new DirectoryInfo(appRootPath)) { }
    /// <summary>
    /// Uses the process's current working directory as the root.
    /// </summary>
    public BuildVersion() : this(new System.IO.DirectoryInfo(".")) { }
    private Object lockObj = new Object();
    public BuildVersion(DirectoryInfo rootDirectory) {

      RootDirectory = rootDirectory;
      // These empty values remain if the file is missing or has no usable matching line.
      VersionString = "";
      Date = "";
      Load();

    }

    public DirectoryInfo RootDirectory {
      get;
      private set;
    }

    public String VersionString {
      get;
      private set;
    }

    public String Date {
      get;
      private set;
    }

    public string UIString {
      get {
        // With version 1.2 and no date line this yields "1.2 " with a trailing space.
        return VersionString + " " + Date;
      }
    }

    private void Load() {
      lock (lockObj) {
        try {
          FileInfo file = new FileInfo(RootDirectory.FullName + "/version.properties");
          if (!file.Exists) {
            log.WarnFormat("Unable to find file {0}",file);
            return;
          }
          StreamReader r = new StreamReader(file.FullName);

          string line = "";
          while ((line = r.ReadLine()) != null) {
            // Any trimmed line starting with version matches, so versionX=... counts too, and a
            // later match overwrites an earlier one.
            if (line.Trim().StartsWith("version")) {
              string[] parts = line.Split(new char[] { '=' });
              // A value containing another '=' splits into more than two parts, so version=a=b is
              // ignored.
              if (parts.Length == 2) {
                VersionString = parts[1].Trim();
              }
            }

            if (line.Trim().StartsWith("date")) {
              string[] parts = line.Split(new char[] { '=' });
              if (parts.Length == 2) {
                Date = parts[1].Trim();
              }
            }
          }

          r.Close();
        } catch (Exception e) {
          log.Error("Unable to load version file:" + e);
        }
      }
    }
  }
}
