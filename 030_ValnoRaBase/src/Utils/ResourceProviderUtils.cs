using ValnoRa.Base.Services;
using ValnoRa.Base.Services.ResourceProvider;

namespace ValnoRa.Base.Utils
{
  /// <summary>
  /// Consente di accedere alle risorse di sistema branchose il protocollo utilizzato, così da non utilizzare
  /// direttamente il ResourceProvideService e delegarne l'accesso ad eventuali client aususiliari
  /// </summary>
  public static class ResourceProviderUtils
  {

    /// <summary>
    /// Restituisce la rappresentazione locale di una risorsa e ne restituisce il path su filesystem
    /// </summary>
    /// <param name="resourceKey"></param>
    public static string GetFile(string resourceKey)
    {
      // The service is fetched from ServiceManager on every call. The returned path is whatever
      // the registered provider gives for the key.
      IResourceProviderService resourceService = ServiceManager.GetService<IResourceProviderService>();
      return resourceService.GetFile(resourceKey);
    }
  }
}
