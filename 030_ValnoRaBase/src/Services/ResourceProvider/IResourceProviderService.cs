/*
 * Service contract that maps a resource key to a file string.
 */
namespace ValnoRa.Base.Services.ResourceProvider
{
    public interface IResourceProviderService
    {
        string GetFile(string resourceKey);
    }
}
