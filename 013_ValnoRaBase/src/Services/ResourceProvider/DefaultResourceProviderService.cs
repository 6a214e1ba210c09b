using System.IO;

namespace ValnoRa.Base.Services.ResourceProvider
{
    /// <summary>
    /// Resource keys are paths relative to the resources directory, such as
    /// "ColorProfiles/sRGB.icc".
    /// </summary>
    public class DefaultResourceProviderService :
        IResourceProviderService
    {
        private readonly string resourcesDirectory;

        public DefaultResourceProviderService(string resourcesDirectory)
        {
            this.resourcesDirectory = resourcesDirectory;
        }

        public string GetFile(string resourceKey)
        {
            return Path.Combine(this.resourcesDirectory, resourceKey);
        }
    }
}
