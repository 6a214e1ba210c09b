using System.Collections.Generic;

namespace ValnoRa.Base.Imaging.ImageEffectServices
{
    public static class ImageEffectServiceExtensions
    {
        /// <summary>
        /// The filters a service applies through ImageEffect.Filter, by id; none for a service
        /// that carries no filter set.
        /// </summary>
        public static ICollection<ImageFilter> GetImageFilters(this IImageEffectService service)
        {
            var provider = service as IImageFiltersProvider;
            return provider != null ? provider.GetImageFilters() : new List<ImageFilter>();
        }
    }
}
