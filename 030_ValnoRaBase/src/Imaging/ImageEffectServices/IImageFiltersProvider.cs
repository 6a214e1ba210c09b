using System.Collections.Generic;

namespace ValnoRa.Base.Imaging.ImageEffectServices
{
    /// <summary>
    /// An image effect service that carries a set of filters, applied through ImageEffect.Filter by id.
    /// </summary>
    public interface IImageFiltersProvider
    {
        ICollection<ImageFilter> GetImageFilters();
    }
}
