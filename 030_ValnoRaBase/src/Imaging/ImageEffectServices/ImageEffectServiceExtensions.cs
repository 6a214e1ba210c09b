using System.Collections.Generic;

namespace ValnoRa.Base.Imaging.ImageEffectServices
{
    public static class ImageEffectServiceExtensions
    {
        /// <summary>
        /// The filters a service applies through ImageEffect.DiLandFilter, by id. None of the
        /// services here carries a filter set, so the list is empty.
        /// </summary>
        public static ICollection<ImageFilter> GetImageFilters(this IImageEffectService service)
        {
            return new List<ImageFilter>();
        }
    }
}
