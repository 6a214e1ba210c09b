/*
 * Service contract that applies a sequence of ImageCommand objects to an IImage, reports support
 * for an ImageEffect, and updates a command list.
 */
using System.Collections.Generic;

namespace ValnoRa.Base.Imaging.ImageEffectServices
{
    public interface IImageEffectService
    {
        void ApplyCommands(IImage image, IEnumerable<ImageCommand> commands);
        ImageEffectSupport GetImageEffectSupport(ImageEffect effect);
        void UpdateCommands(IList<ImageCommand> commands);
    }
}
