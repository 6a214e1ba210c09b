using System.IO;
using ValnoRa.Base.Services;
using ValnoRa.Base.Services.UsedDirectory;

namespace ValnoRa.Base.Utils
{
  /// <summary>
  /// Utility per accedere alla cartella in uso dalla libreria GraphAlchemy e salvata
  /// in IsolatedStorage
  /// </summary>
  public static class UsedDirectoryUtils
  {
    /// <summary>
    /// Ottiene la  cartella associata all'usedDirectoryId indicato
    /// Se la cartella non è impostata o non esiste, restuisce defaultDirectory
    /// </summary>
    /// <param name="usedDirectoryId"></param>
    /// <param name="defaultDirectory"></param>
    public static string GetUsedDirectory(string usedDirectoryId, string defaultDirectory = null)
    {
      // A null or empty id never reaches the service and returns defaultDirectory.
      if (!string.IsNullOrEmpty(usedDirectoryId))
      {
        IUsedDirectoryService service = ServiceManager.GetService<IUsedDirectoryService>();
        string res = service.GetUsedDirectory(usedDirectoryId);
        // A stored path that no longer exists on disk is ignored, so the caller gets
        // defaultDirectory instead of a missing folder.
        if (res != null && Directory.Exists(res))
        {
          return res;
        }
      }
      return defaultDirectory;
    }

    /// <summary>
    /// Imposta la cartella usata per il salvataggio di particolari tipologie di file
    /// eventualmente identificate da usedDirectoryId
    /// </summary>
    /// <param name="usedDirectoryId"></param>
    /// <param name="value"></param>
    public static void SetUsedDirectory(string usedDirectoryId, string value)
    {
      // The id and value are passed on as given. The folder is not required to exist here.
      IUsedDirectoryService service = ServiceManager.GetService<IUsedDirectoryService>();
      service.SetUsedDirectory(usedDirectoryId, value);
    }

  }
}
